/*
 * Returns a fixed service description loaded once, at construction, from the first embedded
 * resource whose name contains "ServiceDescriptor". Every request gets the same UTF-8 text as
 * text/xml with status 200 and a two-second write delay.
 */
using System;

using SimpleHttpServer.Models;
using ManagedUPnP;
using System.Reflection;
using GarroTra.Utilities;
using System.IO;
using System.Linq;
using GarroTra.Core.Model;
using Newtonsoft.Json;

namespace GarroTra.Core.LocalServer
{
    public class SSDPServiceDescHandler
    {
        private readonly string ServiceDescriptor;

        public SSDPServiceDescHandler()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // FirstOrDefault takes the first match in manifest order, so any resource whose name
            // contains this substring can be chosen.
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("ServiceDescriptor"));
            var actionResultStream = assembly.GetManifestResourceStream(resourceName);
            using (var mStream = new MemoryStream())
            {
                actionResultStream.CopyTo(mStream);
                mStream.Seek(0, SeekOrigin.Begin);
                byte[] buffer = mStream.ToArray();
                this.ServiceDescriptor = System.Text.Encoding.UTF8.GetString(buffer);
            }
        }

        public HttpResponse Handle(HttpRequest request)
        {

            // No Server, Ext or Date headers are added here, unlike the control responses.
            var notifyResponse = new HttpResponse(ServiceDescriptor)
            {
                WriteDelay = TimeSpan.FromSeconds(2),
                StatusCode = "200",
                Headers = { { "Content-Type", "text/xml" } }
            };
            return notifyResponse;
        }
    }
}
