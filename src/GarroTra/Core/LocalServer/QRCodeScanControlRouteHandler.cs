/*
 * Handles a pairing made by scanning a QR code. The device details come from request headers, a
 * subscriber is notified, and the reply is a JSON result carrying this machine's name and
 * transfer_id. No accept step exists here, so every request that gets through is answered with
 * code 0 and an empty message.
 */
using System;
using SimpleHttpServer.Models;
using Newtonsoft.Json;
using GarroTra.Utilities;
using GarroTra.Core.Model;
using GarroTra.Core.Data;
using GarroTra.Core.Remote;

namespace GarroTra.Core.LocalServer
{
    public class QRCodeScanControlRouteHandler
    {
        public static Action PairDevicePopup;
        public static HistoryDeviceInfo PairDevice;

        public QRCodeScanControlRouteHandler()
        {
        }

        public HttpResponse Handle(HttpRequest request)
        {
            try
            {
                PairDevice = new HistoryDeviceInfo();
                string headerValue = string.Empty;
                ServerUtils.GetHeaderValue(request, "Device-Id", out headerValue);
                PairDevice.Id = headerValue;
                ServerUtils.GetHeaderValue(request, "Type", out headerValue);
                PairDevice.Type = headerValue;
                ServerUtils.GetHeaderValue(request, "name", out headerValue);
                PairDevice.Name = headerValue;
                PairDevicePopup?.Invoke();
                AnalyticsHelper.TrackEvent("FileTransfer", "QRCodeScanPair", PairDevice.Type, "0");
                { 

                    var transfer_id = ConfigManager.Instance.SelfClientInfo.transfer_id;
                    var machineName = ConstantValues.MachineName;
                    // Serialization produces keys with underscores because C# member names cannot
                    // hold a hyphen; the Replace calls rename them to Device-Name and Device-Id in
                    // the JSON text.
                    return ServerUtils.CreateResponse(JsonConvert.SerializeObject(new FileSendResultInfo<QRCodePairResult>(0, "",
                    new QRCodePairResult(machineName, transfer_id))).Replace("\"Device_Name\"", "\"Device-Name\"")
                    .Replace("\"Device_Id\"", "\"Device-Id\""));
                }
            }
            catch
            {
                // Any failure, including one thrown by the subscriber or by analytics, yields
                // ServerUtils' null response instead of an error.
                return ServerUtils.CreateNullResponse();
            }
            }
    }
}
