/*
 * Builds HttpResponse objects for the route handlers and reads the request values they need.
 * Helpers that succeed return null and pass values back through out parameters. A non-null return
 * is a finished error reply that the handler passes straight on. The ResultTypes overload reports
 * errors inside a JSON body with HTTP 200, while the HttpStatusCode overload puts the code in the
 * status line. CheckAuthorization accepts a request only when its Device-Id header names a device
 * in the paired history list.
 */
using SimpleHttpServer.Models;
using SimpleHttpServer;
using GarroTra.Utilities;
using GarroTra.Core.Model;
using GarroTra.Core.Data;
using System.Linq;
using Newtonsoft.Json;
using CalraRio.Core.Mirror;
using SimpleHttpServer.Helper;
using System.Web;
using Newtonsoft.Json.Linq;

namespace GarroTra.Core.LocalServer
{
    public static class ServerUtils
    {
        private static Log _log = new Log("ServerUtils", ServerManager.Log4netWrapper);

        #region CreateResponse
        /// <summary>
        /// The error travels in the serialized ResultInfo body; the status line stays 200 OK, so
        /// clients must read the body to see the failure.
        /// </summary>
        public static HttpResponse CreateResponse(ResultTypes error, string msg)
        {
            HttpResponse response = new HttpResponse(JsonConvert.SerializeObject(new ResultInfo() { ResultType = error, msg = msg }));
            response.ReasonPhrase = "OK";
            response.StatusCode = "200";
            return response;

        }
        /// <summary>
        /// The message is sent as the raw body, without a ResultInfo wrapper.
        /// </summary>
        public static HttpResponse CreateResponse(string msg)
        {
            var lResponse = new HttpResponse(msg);
            lResponse.ReasonPhrase = "OK";
            lResponse.StatusCode = "200";
            return lResponse;
        }

        public static HttpResponse CreateResponseByRootKey(string msg)
        {
            var lResponse = new HttpResponse(msg);
            lResponse.ReasonPhrase = "OK";
            lResponse.StatusCode = "200";
            return lResponse;
        }

        public static HttpResponse CreateNullResponse()
        {
            return CreateResponse(ResultTypes.OK, string.Empty);
        }


        /// <summary>
        /// The enum member's name becomes the reason phrase and its integer value the status code.
        /// </summary>
        public static HttpResponse CreateResponse(HttpStatusCode statusCode, string extraMessage)
        {
            var response = new HttpResponse(extraMessage);
            response.ReasonPhrase = statusCode.ToString();
            response.StatusCode = ((int)statusCode).ToString();
            return response;
        }
        #endregion
        #region CheckAuthorization
        public static HttpResponse CheckAuthorization(HttpRequest request)
        {
            var lSessionid = string.Empty;
            return CheckAuthorization(request, out lSessionid);
        }
        /// <summary>
        /// authorization receives the raw Device-Id value even when the check fails. An empty
        /// header or an id absent from HistoryDeviceList gives Error_UnPairedClient in a 200 reply.
        /// </summary>
        public static HttpResponse CheckAuthorization(HttpRequest request, out string authorization)
        {
            HttpResponse lResponse = null;

            #region SessionId
            lResponse = GetHeaderValue(request, "Device-Id", out authorization);
            if (lResponse != null)
                return lResponse;
            var deviceId = authorization;
            if (string.IsNullOrEmpty(deviceId) || SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => o.Id == deviceId) == null)
                return CreateResponse(ResultTypes.Error_UnPairedClient, "Unpaired Device");
            #endregion
            return null;
        }
        #endregion
        #region GetContent
        /// <summary>
        /// content is always set to the request body; null or empty is an error only when
        /// isAllowNull is false.
        /// </summary>
        public static HttpResponse GetContent(HttpRequest request, out string content, bool isAllowNull = false)
        {
            content = request.Content;
            if (string.IsNullOrEmpty(content))
            {
                if (isAllowNull)
                {
                    return null;
                }
                else
                {
                    return CreateResponse(ResultTypes.Error_MissingParam, "body is null");
                }
            }
            return null;
        }


        /// <summary>
        /// Always returns null, so a missing header is never an error here, and callers must
        /// inspect value themselves.
        /// </summary>
        public static HttpResponse GetHeaderValue(HttpRequest request, string key, out string value)
        {
            value = string.Empty;
            request.Headers.TryGetValue(key, out value);
            return null;
        }
        /// <summary>
        /// A missing or unparsable value gives 0 with no error, e.g. "12a" yields 0, because
        /// long.TryParse writes 0 on failure.
        /// </summary>
        public static HttpResponse GetHeaderLongValue(HttpRequest request, string key, out long value)
        {
            string lTemp = string.Empty;
            value = 0;
            var lResponse = GetHeaderValue(request, key, out lTemp);
            if (lResponse != null)
                return lResponse;

            long.TryParse(lTemp, out value);
            return null;
        }
        /// <summary>
        /// As with the long variant, a missing or non-numeric header quietly gives 0.
        /// </summary>
        public static HttpResponse GetHeaderDoubleValue(HttpRequest request, string key, out double value)
        {
            string lTemp = string.Empty;
            value = 0;
            var lResponse = GetHeaderValue(request, key, out lTemp);
            if (lResponse != null)
                return lResponse;

            double.TryParse(lTemp, out value);
            return null;
        }
        #endregion
    }
}
