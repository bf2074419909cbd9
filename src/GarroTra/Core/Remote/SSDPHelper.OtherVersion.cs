/*
 * Advertises this machine on the local network over SSDP with the Rssdp library. The shared
 * instance subscribes to IPHelper's address-change event when constructed. Start builds and
 * publishes a root device, a change that reports an available address rebuilds it, and Stop
 * unsubscribes and withdraws it. CreateDevice runs under a static lock and disposes any earlier
 * publisher before making a new one, so Start and the event handler rebuild one after the other.
 * The advertised description URL points at the local HTTP server's running port.
 */
using System;
using System.Linq;
using Rssdp;
using GarroTra.Utilities;

namespace GarroTra.Core.Remote
{
    public class SSDPHelper
    {
        public const string SERVICE_NAME = "SwiftMirror";
        private SsdpDevicePublisher _ssdpDevicePublisher;
        private SsdpRootDevice _ssdpRootDevice;
        private bool _isDisable = false;
        private static readonly object _lockObj = new object();

        private static SSDPHelper _ssdpHelper;
        /// <summary>
        /// Created on first access, which also hooks the address-change handler.
        /// </summary>
        public static SSDPHelper Instance => _ssdpHelper ?? (_ssdpHelper = new SSDPHelper());

        Utilities.Log _log = new Utilities.Log("SSDPHelper", true);

        public SSDPHelper()
        {
            Utilities.IPHelper.NetworkAddressChanged += IPHelper_NetworkAddressChanged;
        }

        /// <summary>
        /// Does nothing when the address became unavailable. Otherwise it rebuilds the device, so
        /// the location URL picks up the address IPHelper now reports, and any exception from the
        /// rebuild is discarded here.
        /// </summary>
        void IPHelper_NetworkAddressChanged(string ipStr, bool isAvailable = true)
        {
            if (_isDisable)
                return;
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

        /// <summary>
        /// Null until a device has been created; afterwards it is the root device's SSDP
        /// description document.
        /// </summary>
        public string GetDescription()
        {
            return _ssdpRootDevice?.ToDescriptionDocument();
        }

        /// <summary>
        /// Any failure while building or publishing is logged, so callers of Start never see an
        /// exception.
        /// </summary>
        public void Start()
        {
            if (_isDisable)
                return;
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
                // Skipped on the first build; on later builds the old publisher is disposed before
                // the replacement device is advertised.
                _ssdpDevicePublisher?.Dispose();
                _ssdpRootDevice = new SsdpRootDevice()
                {
                    CacheLifetime = TimeSpan.FromMinutes(1), //How long SSDP clients can cache this info.
                    FriendlyName = ConstantValues.MachineName,
                    Manufacturer =  "Example Labs",
                    ManufacturerUrl = new Uri("https://vendor.example"),

                    ModelDescription = "This is for mirror service developed by Example Labs",
                    ModelName = ConstantValues.MachineName,
                    ModelNumber = "1.0",
                    DeviceType = SERVICE_NAME,
                    Uuid = ConfigManager.Instance.SelfClientInfo.unique_id,
                };
                // The first reported address is used both in the location URL and to bind the
                // socket factory, so announcements and description point at the same interface.
                var address = Utilities.IPHelper.GetIPAddress().FirstOrDefault();

                _ssdpRootDevice.Location = new Uri($"http://{address}:{LocalServer.ServerManager.RunningPort}/ssdp");
                _ssdpRootDevice.PresentationUrl = _ssdpRootDevice.Location;

                _ssdpRootDevice.UrlBase = _ssdpRootDevice.Location;
                _ssdpDevicePublisher = new SsdpDevicePublisher(new SsdpCommunicationsServer(new SocketFactory(address)), NullLogger.Instance);
                // Unsolicited notifications repeat every minute, the same span as the cache
                // lifetime set above.
                _ssdpDevicePublisher.NotificationBroadcastInterval = TimeSpan.FromMinutes(1);

                // The service gets a fresh random Uuid on each rebuild, while the device Uuid
                // stays the configured unique_id. Its MirrorScreen type under schemas-upnp-org
                // matches the identifier UPNPSearchHelper searches for.
                SsdpService service = new SsdpService()
                {
                    Uuid = Guid.NewGuid().ToString(),
                    ServiceType = "MirrorScreen",
                    ServiceTypeNamespace = "schemas-upnp-org",
                    ControlUrl = new Uri("/control", UriKind.Relative),
                    EventSubUrl = new Uri("/event", UriKind.Relative),
                    ScpdUrl = new Uri("/servicedesc", UriKind.Relative),
                };
                _ssdpRootDevice.AddService(service);

                // Adding the device to the publisher is what starts advertising it.
                _ssdpDevicePublisher.AddDevice(_ssdpRootDevice);

            }
        }

        /// <summary>
        /// Unsubscribes first, so a later address change cannot republish. If no device was ever
        /// built, the publisher is null and the resulting exception is logged.
        /// </summary>
        public void Stop()
        {
            if (_isDisable)
                return;
            try
            {
                Utilities.IPHelper.NetworkAddressChanged -= IPHelper_NetworkAddressChanged;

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
