/*
 * Holds a client's editable device details: name, remark, device type, IP address and port.
 */
namespace GarroTra.Core.Model
{
    public class ClientUpdateInfo
    {
        public string device_name { get; set; }

        public string remark { get; set; }

        public ClientType device_type { get; set; }

        public string client_ip { get; set; }

        public string client_port { get; set; }
    }
}
