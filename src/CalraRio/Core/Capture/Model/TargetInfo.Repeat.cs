/*
 * Mutable record of a remote mirror target: host, port and SSID, both sides' versions, and the
 * device's name, type and client info.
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
    }
}
