/*
 * Lets other code react when a client asks the app to launch: Handle raises the static
 * LaunchRequested event with a null sender, then replies 200 with an empty body.
 */
using SimpleHttpServer.Models;
using System;

namespace GarroTra.Core.LocalServer
{
    public static class LaunchRouteHandler
    {
        #region LaunchRequested
        public static event EventHandler LaunchRequested;
        #endregion LaunchRequested
        #region Handle
        public static HttpResponse Handle(HttpRequest request)
        {
            LaunchRequested?.Invoke(null, EventArgs.Empty);
            return new HttpResponse("")
            {
                StatusCode = "200"
            };
        }

        #endregion Handle
        private static Utilities.Log _log = new Utilities.Log(nameof(LaunchRouteHandler), ServerManager.Log4netWrapper);
    }
}
