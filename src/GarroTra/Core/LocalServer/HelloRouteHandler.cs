/*
 * Answers a simple test route: Handle logs the call and returns a default ResultInfo, serialized
 * to JSON, through CreateResponseByRootKey.
 */
using Newtonsoft.Json;

using GarroTra.Core.Model;
using SimpleHttpServer.Models;
namespace GarroTra.Core.LocalServer
{
    public class HelloRouteHandler
    {
        private Utilities.Log _log = new Utilities.Log(nameof(HelloRouteHandler), ServerManager.Log4netWrapper);
        public HelloRouteHandler()
        {

        }
        #region Hello
        /// <summary>
        /// 最初的简单接口测试
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public HttpResponse Handle(HttpRequest request)
        {
            _log.I("Hello");

            // No request data is read, so every call gets the same reply.
            return ServerUtils.CreateResponseByRootKey(JsonConvert.SerializeObject(
            new ResultInfo()));
        }
        #endregion Hello
    }
}
