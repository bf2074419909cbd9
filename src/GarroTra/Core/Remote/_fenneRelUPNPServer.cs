/*
 * Announces this PC on the local network as an SSDP/UPnP root device so other devices can discover
 * it. CreateDevice builds the device and its publisher, with a location URL that points at the
 * local HTTP server's port. It rebuilds them whenever IPHelper reports that a network address has
 * become available. Start performs the first publication, GetDescription returns the description
 * document of the current device, and Stop withdraws the device and drops the network
 * subscription.
 */
using System;
using System.Linq;
using GarroTra.Utilities;
using Rssdp;

namespace GarroTra.Core.Remote
{
    public class _fenneRelUPNPServer
    {
        public const string SERVICE_NAME = "fenneRel";

        private SsdpDevicePublisher _ssdpDevicePublisher;
        private SsdpRootDevice _ssdpRootDevice;
        private Log _log = new Log("fenneRelUPNPServer", true);

        public _fenneRelUPNPServer()
        {
            // Subscribing here means every created instance republishes on network changes until
            // Stop unsubscribes it.
            IPHelper.NetworkAddressChanged += IPHelper_NetworkAddressChanged;
        }

        private static _fenneRelUPNPServer _fenneRelServer;
        public static _fenneRelUPNPServer Instance
        {
            get
            {
                return _fenneRelServer = _fenneRelServer ?? new _fenneRelUPNPServer();
            }
        }

        private bool _isDisable = false;
        private void IPHelper_NetworkAddressChanged(string ipStr, bool isAvailable = true)
        {
            if (_isDisable) return;
            if(isAvailable)
            {
                _log.I("Republish after network change");

                try
                {
                    // Errors during republishing are discarded, so the network event handler does
                    // not throw.
                    CreateDevice();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Serializes CreateDevice, so a network-change republish and Start cannot build publishers
        /// at the same time.
        /// </summary>
        private static readonly object _lockObj = new object();

        public string GetDescription()
        {
            // Null until a device has been created.
            return _ssdpRootDevice?.ToDescriptionDocument();
        }

        public void Start()
        {
            if (_isDisable) return;

            try
            {
                CreateDevice();

                _log.I("publish a service");
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }

        private void CreateDevice()
        {
            lock (_lockObj)
            {
                // Disposing the previous publisher first leaves only one publisher announcing the
                // device after a rebuild.
                _ssdpDevicePublisher?.Dispose();
                _ssdpRootDevice = new SsdpRootDevice()
                {
                    CacheLifetime = TimeSpan.FromMinutes(1), //How long should the lifetime of the device be?
                    FriendlyName = ConstantValues.MachineName,
                    Manufacturer = "Ellemex AG",
                    ManufacturerUrl = new Uri("https://www.tvcast.example/"),
                    ModelDescription = "fenneRel service provide mirror screen, file transfer and other features.",
                    ModelName = ConstantValues.MachineName,
                    ModelNumber = "1.0",
                    DeviceType = SERVICE_NAME,
                    Uuid = ReplaceFirstChar(ConfigManager.Instance.SelfClientInfo.unique_id),
                };

                // Uses the first address IPHelper returns; the socket factory below binds the
                // publisher to that same address.
                string localAddress = IPHelper.GetIPAddress().FirstOrDefault();
                _ssdpRootDevice.Location = new Uri($"http://{localAddress}:{LocalServer.ServerManager.RunningPort}/fenneRelServer"); // This points to the location of the device description.  It can be absolute or relative.
                _ssdpRootDevice.PresentationUrl = _ssdpRootDevice.Location;
                _ssdpRootDevice.UrlBase = _ssdpRootDevice.Location;
                _ssdpDevicePublisher = new SsdpDevicePublisher(new Rssdp.Infrastructure.SsdpCommunicationsServer(new SocketFactory(localAddress)), NullLogger.Instance);
                // Devices are re-announced every minute, matching the one-minute cache lifetime
                // set above.
                _ssdpDevicePublisher.NotificationBroadcastInterval = TimeSpan.FromMinutes(1);

                // The service gets a new UUID on each rebuild, while the device UUID stays derived
                // from the client's unique id.
                var service = new SsdpService()
                {
                    Uuid = Guid.NewGuid().ToString(),
                    ServiceType = SERVICE_NAME,
                    ServiceTypeNamespace = "schemas-upnp-org",
                    ControlUrl = new Uri("/fenneRelControl", UriKind.Relative),
                    EventSubUrl = new Uri("/event", UriKind.Relative),
                    ScpdUrl = new Uri("/fenneRelDesc", UriKind.Relative),
                };

                _ssdpRootDevice.AddService(service);

                _ssdpDevicePublisher.AddDevice(_ssdpRootDevice);
                
            }
        }

        public void Stop()
        {
            if(_isDisable) return;

            try
            {
                IPHelper.NetworkAddressChanged -= IPHelper_NetworkAddressChanged;
                _ssdpDevicePublisher.RemoveDevice(_ssdpRootDevice);
                _ssdpDevicePublisher.Dispose();
            }
            catch(Exception e)
            {
                _log.E(e);
            }
        }

        /// <summary>
        /// Builds the device UUID from the unique id. Slashes become zeros, then the first
        /// character becomes D if it was C and C otherwise. For example, C1/2 gives D102 and a1/2
        /// gives C102. Null or empty input yields an empty string.
        /// </summary>
        public string ReplaceFirstChar(string str)
        {
            if (StringHelper.IsNullOrEmpty(str)) return string.Empty;
            string temp = str.Replace('/', '0');
            if (temp.StartsWith("C"))
            {
                return "D" + temp.Substring(1, temp.Length - 1);
            }
            return "C" + temp.Substring(1, temp.Length - 1);
        }
    }
}
