/*
 * A mutable record of one mirroring target: its network endpoint and SSID, device name and type,
 * both version strings, client info, and flags for manual addition and for a stop triggered by a
 * click.
 */
using GarroTra.Core.Model;

namespace CalraRio.Core.Capture.Model
{
    public class TargetInfo
    {
        public string Host;
        public string SSID;
        public int Port;
        public string SelfVersion;
        public string DeviceName;
        public string TargetVersion;
        public ClientType DeviceType;
        public MirrorClientInfo ClientInfo;
        public bool IsAddManually;
        public bool IsStopByClick;

        public TargetInfo()
        {
        }
    }
}
