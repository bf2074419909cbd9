/*
 * Advertises this PC on the local network over SSDP through the Rssdp library, as a root device
 * with one service whose description location points at the local HTTP server's /ssdp path. Start
 * publishes once. The constructor subscribes to IPHelper.NetworkAddressChanged, so each change
 * that reports an available network rebuilds the publisher on the current address. Stop withdraws
 * the device and ends that subscription. Every rebuild goes through CreateDevice, which is
 * serialized by a static lock.
 */
using System;
using System.Linq;

using Rssdp;
using Rssdp.Infrastructure;
using SimpleHttpServer;
using GarroTra.Utilities;

namespace GarroTra.Core.Remote
{
    public class SSDPHelper
    {
        public const string SERVICE_NAME = "SwiftMirror";
        private static readonly object _lockObj = new object();
        private SsdpDevicePublisher _ssdpDevicePublisher;
        private SsdpRootDevice _ssdpRootDevice;
        public static SSDPHelper Instance
        {
            get
            {
                // Creates the shared instance on its first read, and that construction also
                // subscribes to network changes.
                if (_ssdpHelper == null)
                {
                    _ssdpHelper = new SSDPHelper();
                }
                return _ssdpHelper;
            }
        }
        /// <summary>
        /// When this is true, Start, Stop and network-change republishing all return without doing
        /// anything.
        /// </summary>
        private bool _isDisable = false;
        private static SSDPHelper _ssdpHelper;

        Log _log = new Log("SSDPHelper", true);
        public SSDPHelper()
        {
            IPHelper.NetworkAddressChanged += IPHelper_NetworkAddressChanged;
        }

        /// <summary>
        /// Only a change reported as available triggers a republish, and any failure here is
        /// swallowed without logging, unlike in Start.
        /// </summary>
        private void IPHelper_NetworkAddressChanged(string ipStr, bool isAvailable = true)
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

        public string GetDescription()
        {
            // Returns null until CreateDevice has built a root device.
            return _ssdpRootDevice?.ToDescriptionDocument();
        }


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
                // The old publisher is disposed before a new one is built, so only one publisher
                // exists at a time.
                _ssdpDevicePublisher?.Dispose();

            // The device UUID comes from the configured unique_id and stays the same across
            // republishes, while the service below gets a new GUID on every call.
            _ssdpRootDevice = new SsdpRootDevice
            {
                CacheLifetime = TimeSpan.FromMinutes(1), //How long SSDP clients can cache this info.
                FriendlyName = ConstantValues.MachineName,
                Manufacturer = "Ellemex AG",
                ManufacturerUrl = new Uri("https://ellemex.com"),
                ModelDescription = "PC",
                ModelName = ConstantValues.MachineName,
                ModelNumber = "1.0",
                DeviceType = SERVICE_NAME,
                Uuid = ConfigManager.Instance.SelfClientInfo.unique_id
            };

                // Uses the first address IPHelper reports. Both the description URL and the
                // publisher's socket are tied to it, so only that address is advertised.
                var localIP = IPHelper.GetIPAddress().FirstOrDefault();
                _ssdpRootDevice.Location = new Uri(string.Format("http://{0}:{1}/ssdp", localIP, LocalServer.ServerManager.RunningPort));
                _ssdpRootDevice.PresentationUrl = _ssdpRootDevice.Location;
                _ssdpRootDevice.UrlBase = _ssdpRootDevice.Location; //This must be set if the URL of the device description is not an absolute URI.

                // Notifications repeat every minute, matching the one-minute CacheLifetime set
                // above.
                _ssdpDevicePublisher = new SsdpDevicePublisher(new SsdpCommunicationsServer(new SocketFactory(localIP)), NullLogger.Instance) { NotificationBroadcastInterval = TimeSpan.FromMinutes(1) };//设置多长时间发送一次广播消息
                var service = new SsdpService
                {
                    Uuid = Guid.NewGuid().ToString(),
                    ServiceType = "MirrorScreen",
                    ServiceTypeNamespace = "schemas-upnp-org",
                    ControlUrl = new Uri("/control", UriKind.Relative),
                    EventSubUrl = new Uri("/event", UriKind.Relative),
                    ScpdUrl = new Uri("/servicedesc", UriKind.Relative)
                };

                _ssdpRootDevice.AddService(service);

                _ssdpDevicePublisher.AddDevice(_ssdpRootDevice);//添加一个设备
            }
        }

        public void Stop()
        {

            if (_isDisable)
                return;
            try
            {
                // Once this handler is removed, later network changes no longer republish, and
                // Start does not subscribe again.
                IPHelper.NetworkAddressChanged -= IPHelper_NetworkAddressChanged;

                    _ssdpDevicePublisher?.RemoveDevice(_ssdpRootDevice);
                _ssdpDevicePublisher?.Dispose();
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

    }
}
