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
                string deviceId = string.Empty;
                ServerUtils.GetHeaderValue(request, "Device-Id", out deviceId);
                PairDevice.Id = deviceId;
                ServerUtils.GetHeaderValue(request, "Type", out deviceId);
                PairDevice.Type = deviceId;
                ServerUtils.GetHeaderValue(request, "name", out deviceId);
                PairDevice.Name = deviceId;
                PairDevicePopup?.Invoke();
                AnalyticsHelper.TrackEvent("FileTransfer", "QRCodeScanPair", PairDevice.Type, "0");
                { 

                    var transfer_id = ConfigManager.Instance.SelfClientInfo.transfer_id;
                    var _name = ConstantValues.MachineName;
                    return ServerUtils.CreateResponse(JsonConvert.SerializeObject(new FileSendResultInfo<QRCodePairResult>(0, "",
                    new QRCodePairResult(_name, transfer_id))).Replace("\"Device_Name\"", "\"Device-Name\"")
                    .Replace("\"Device_Id\"", "\"Device-Id\""));
                }
            }
            catch
            {
                return ServerUtils.CreateNullResponse();
            }
            }
    }
}
