/*
 * Advertises this machine on the local network over SSDP as a device with one FileTransfer
 * service, whose URLs point at the local HTTP server's /transfer path. Start publishes the device.
 * A network-address change rebuilds and republishes it, and Stop unsubscribes from those changes
 * and withdraws the device. CreateDevice runs under a static lock, so a start and a network-change
 * rebuild cannot interleave.
 */
using Rssdp;
using Rssdp.Infrastructure;
using System;
using System.Linq;
using GarroTra.Core.LocalServer;
using GarroTra.Utilities;

namespace GarroTra.Core.Remote
{
    /// <summary>
    /// SsdpBroadcast
    /// </summary>
    public class FileTransferHelper
    {
        /// <summary>
        /// Public constant name for the service; no code here uses it.
        /// </summary>
        public const string SERVICE_NAME = "SwiftMirror";
        /// <summary>
        /// Static, so every FileTransferHelper instance shares it, which serializes CreateDevice
        /// calls across instances too.
        /// </summary>
        private static readonly object _lockObj = new object();
        private SsdpDevicePublisher _ssdpDevicePublisher = null;
        private SsdpRootDevice _ssdpRootDevice;
        /// <summary>
        /// When true, Start, Stop and the network-change handler all return without doing anything.
        /// </summary>
        private bool _isDisable;

        private static FileTransferHelper _instance = null;
        /// <summary>
        /// The instance is created on first access, and creating it subscribes to
        /// IPHelper.NetworkAddressChanged.
        /// </summary>
        public static FileTransferHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FileTransferHelper();
                }
                return _instance;
            }
        }

        private Log _log = new Log("FileTransfer", true);

        public FileTransferHelper()
        {
            IPHelper.NetworkAddressChanged += IPHelper_NetworkAddressChanged;
        }

        /// <summary>
        /// Runs whenever IPHelper reports an address change. It rebuilds the device only when the
        /// network is reported available, and it swallows errors so a failed republish does not
        /// propagate to the code raising the event.
        /// </summary>
        private void IPHelper_NetworkAddressChanged(string ipStr, bool isAvailable = true)
        {
            if (_isDisable)
            {
                return;
            }

            if (isAvailable)
            {
                _log.I("Republish after network change");
                try
                {
                    CreateDevice();
                }
                catch
                {
                }
            }
        }

        public string GetDescription()
        {
            // Returns null until CreateDevice has succeeded at least once.
            return _ssdpRootDevice?.ToDescriptionDocument();
        }

        public void Start()
        {
            if (_isDisable)
            {
                return;
            }

            try
            {
                CreateDevice();

                _log.I("publish a service");
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        private void CreateDevice()
        {
            lock (_lockObj)
            {
                // The previous publisher is disposed before a new one is built, so a republish
                // does not leave two publishers advertising.
                _ssdpDevicePublisher?.Dispose();

                // The one-minute cache lifetime matches the one-minute broadcast interval set
                // below. The device Uuid comes from the stored transfer_id, so it stays the same
                // across republishes, while the service Uuid below is new on each rebuild.
                _ssdpRootDevice = new SsdpRootDevice
                {
                    CacheLifetime = TimeSpan.FromMinutes(1), //How long SSDP clients can cache this info.
                    FriendlyName = ConstantValues.MachineName,
                    Manufacturer = "Ellemex AG",
                    ManufacturerUrl = new Uri("https://vendor.example"),
                    ModelDescription = "This is for mirror service developed by Ellemex",
                    ModelName = ConstantValues.MachineName,
                    ModelNumber = "1.0",
                    DeviceType = "FileTransfer",
                    Uuid = ConfigManager.Instance.SelfClientInfo.transfer_id
                };

                string ipAddress = IPHelper.GetIPAddress().FirstOrDefault();
                _ssdpRootDevice.Location = new Uri(string.Format("http://{0}:{1}/transfer", ipAddress, ServerManager.RunningPort)); // Must point to the URL that serves your devices UPnP description document. 
                _ssdpRootDevice.PresentationUrl = _ssdpRootDevice.Location;
                _ssdpRootDevice.UrlBase = _ssdpRootDevice.Location;

                // The socket factory gets the same address, so SSDP traffic goes through the
                // interface named in Location.
                _ssdpDevicePublisher = new SsdpDevicePublisher(new SsdpCommunicationsServer(new SocketFactory(ipAddress)), NullLogger.Instance);
                _ssdpDevicePublisher.NotificationBroadcastInterval = TimeSpan.FromMinutes(1);
                var service = new SsdpService
                {
                    Uuid = Guid.NewGuid().ToString(),
                    ServiceType = "FileTransfer",
                    ServiceTypeNamespace = "schemas-upnp-org",
                    ControlUrl = new Uri("/fileTransferControl", UriKind.Relative),
                    EventSubUrl = new Uri("/event", UriKind.Relative),
                    ScpdUrl = new Uri("/filetransfer", UriKind.Relative)
                };

                _ssdpRootDevice.AddService(service);
                _ssdpDevicePublisher.AddDevice(_ssdpRootDevice);
            }
        }

        public void Stop()
        {
            if (_isDisable)
            {
                return;
            }

            try
            {
                // Unsubscribing first prevents a network change during shutdown from publishing
                // the device again.
                IPHelper.NetworkAddressChanged -= IPHelper_NetworkAddressChanged;

                _ssdpDevicePublisher.RemoveDevice(_ssdpRootDevice);
                _ssdpDevicePublisher.Dispose();
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }
    }
}
