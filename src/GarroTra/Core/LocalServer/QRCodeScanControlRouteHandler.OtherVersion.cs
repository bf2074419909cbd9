/*
 * Handles a pairing request from a QR-code scan using request headers instead of a body. The
 * Device-Id, Type and name headers fill the static PairDevice, PairDevicePopup runs, and the reply
 * is JSON carrying this machine's name and transfer id. Any exception yields
 * ServerUtils.CreateNullResponse.
 */
using SimpleHttpServer.Models;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using Newtonsoft.Json;
using System;

namespace GarroTra.Core.LocalServer
{
    public class QRCodeScanControlRouteHandler
    {
        public static System.Action PairDevicePopup = null;
        public static HistoryDeviceInfo PairDevice;

        public QRCodeScanControlRouteHandler() { }

        public HttpResponse Handle(HttpRequest request)
        {
            try
            {
                PairDevice =new HistoryDeviceInfo();
                string value = string.Empty;
                // value is an out argument, so each GetHeaderValue call assigns it anew before it
                // is copied into PairDevice.
                ServerUtils.GetHeaderValue(request, "Device-Id", out value);
                PairDevice.Id =value;
                ServerUtils.GetHeaderValue(request, "Type", out value);
                PairDevice.Type = value;
                ServerUtils.GetHeaderValue(request, "name", out value);
                PairDevice.Name = value;
                PairDevicePopup?.Invoke();
                AnalyticsHelper.TrackEvent("FileTransfer", "QRCodeScanPair", PairDevice.Type, "0");
                var transferID = ConfigManager.Instance.SelfClientInfo.transfer_id;
                var macName = ConstantValues.MachineName;
                // The result is wrapped with status 0 and an empty message. After serialization,
                // plain text replacement turns the keys "Device_Name" and "Device_Id" into
                // "Device-Name" and "Device-Id".
                return ServerUtils.CreateResponse($"{JsonConvert.SerializeObject(new FileSendResultInfo<QRCodePairResult>(0, "", new QRCodePairResult(macName, transferID)))}".Replace("\"Device_Name\"", "\"Device-Name\"").Replace("\"Device_Id\"", "\"Device-Id\""));
            }
            catch
            {
                return ServerUtils.CreateNullResponse();
            }
        }
    }
}
