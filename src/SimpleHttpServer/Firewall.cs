/*
 * Integer codes naming firewall protocols and IP versions.
 */
namespace SimpleHttpServer
{
    public enum FirewallProtocol : int
    {
        /// <summary>
        /// These match the standard IP protocol numbers.
        /// </summary>
        tcp = 6,
        udp = 17,
    }
    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_V4 = 0,
        NET_FW_IP_VERSION_V6 = 1,
        NET_FW_IP_VERSION_ANY = 2,
        NET_FW_IP_VERSION_MAX = 3,
    }
}
