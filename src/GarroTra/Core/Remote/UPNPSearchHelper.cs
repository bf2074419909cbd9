/*
 * Finds mirroring peers on the local network with ManagedUPnP by searching for MirrorScreen
 * version 1 services. BeginSearch sets up one shared discovery object on a worker task under a
 * lock, then restarts it. Each service notification reaches ServiceAction, which filters by device
 * type and builds a TargetInfo. It uses the eight values returned by GetConnectionInfo, or the
 * description URL and device description if invoking that action throws. New hosts go into
 * FoundDevices, keyed by host, and are announced through OnDeviceFoundEvent. A network change
 * clears the dictionary and searches again, and Stop ends that resubscription.
 */
using System;
using System.Collections.Generic;
using ManagedUPnP;
using ManagedUPnP.Descriptions;
using CalraRio.Core.Capture.Model;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System.Threading.Tasks;
using System.Linq;

namespace GarroTra.Core.Remote
{
    public class UPNPSearchHelper
    {
        /// <summary>
        /// ServiceAction accepts a device whose type string contains any of these three names, by
        /// case-sensitive substring match.
        /// </summary>
        public const string SERVICE_NAME = "SwiftMirror";
        public const string New_SERVICE_NAME = "fenneRel";
        public const string Back_SERVICE_NAME = "MirrorScreen";
        /// <summary>
        /// The action invoked on an accepted service to fetch its connection details.
        /// </summary>
        public const string ACTION_NAME = "GetConnectionInfo";
       
        /// <summary>
        /// Given to the discovery object, so only services of this type are reported.
        /// </summary>
        public const string SERVICE_IDENTIFIER = "urn:schemas-upnp-org:service:MirrorScreen:1";

        private bool _isDisable = false;

        /// <summary>
        /// Keyed by host string, so a host found twice is kept once; filled from discovery
        /// callbacks and cleared on a network change.
        /// </summary>
        public Dictionary<string, TargetInfo> FoundDevices { get; private set; } = new Dictionary<string, TargetInfo>();

        public static UPNPSearchHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UPNPSearchHelper();
                }
                return _instance;
            }
        }
        private static UPNPSearchHelper _instance;

        private AutoEventedDiscoveryServices<Service> services;
        Log _log = new Log("UPNPSearchHelper", true);

        public UPNPSearchHelper()
        {
            IPHelper.NetworkAddressChanged += IPHelper_NetworkAddressChanged;
        }

        private object _searchLock = new object();

        /// <summary>
        /// Clears the found list even when disabled or when the network became unavailable, so
        /// hosts from the old network are dropped. A new search runs only when an address is
        /// available.
        /// </summary>
        private void IPHelper_NetworkAddressChanged(string ipStr, bool isAvailable = true)
        {
            FoundDevices.Clear();
            if (_isDisable)
                return;

            if (isAvailable)
            {
                _log.I("  search after network change");
                try
                {
                    BeginSearch();
                }
                catch
                {

                }
            }
        }

        public event Action<string, TargetInfo> OnDeviceFoundEvent;

        /// <summary>
        /// Returns at once while the work runs on a task. The lock makes concurrent calls create
        /// the discovery object once and restart it one at a time. Handlers are attached only at
        /// creation, so repeated searches do not add them again.
        /// </summary>
        public void BeginSearch()
        {
            Task.Factory.StartNew(() =>
            {
                lock (_searchLock)
                {

                    _log.I("BeginSearch  ");
                    if (services == null)
                    {
                        services = new AutoEventedDiscoveryServices<Service>(SERVICE_IDENTIFIER);
                        // Every discovered service is accepted, and the discovered Service itself
                        // becomes the auto service, so notifications carry the Service objects
                        // that ServiceAction casts.
                        services.CanCreateServiceFor += delegate (object sender, AutoEventedDiscoveryServices<Service>.CanCreateServiceForEventArgs e)
                        {
                            e.CanCreate = true;
                            return;
                        };

                        services.CreateServiceFor += delegate (object sender, AutoEventedDiscoveryServices<Service>.CreateServiceForEventArgs e)
                        {
                            e.CreatedAutoService = e.Service;
                            return;
                        };
                        services.StatusNotifyAction += new AutoEventedDiscoveryServices<Service>.StatusNotifyActionEventHandler(ServiceAction);

                        services.SearchComplete += Services_SearchComplete;

                    }
                    // Runs on every call, so each BeginSearch starts a fresh search with the same
                    // handlers.
                    services.ReStartAsync();
                }

            });

        }

        /// <summary>
        /// Handles one discovered service. It goes further only if the service has a description,
        /// its device type matches one of the three names, and it exposes GetConnectionInfo.
        /// Anything thrown outside the inner handlers is printed, and the device's host is removed
        /// from FoundDevices.
        /// </summary>
        void ServiceAction(object sender, AutoEventedDiscoveryServices<Service>.StatusNotifyActionEventArgs e)
        {
            Service service = e.Data as Service;
            try
            {
                var sDesc = service.Description();

                if (sDesc != null)
                {
                    if (service.Device.Type.Contains(SERVICE_NAME)
                        || service.Device.Type.Contains(New_SERVICE_NAME)
                        || service.Device.Type.Contains(Back_SERVICE_NAME))
                    {
                        ActionDescription action;
                        if (sDesc.Actions.TryGetValue(ACTION_NAME, out action))
                        {
                            object[] parameters = null;
                            try
                            {
                                // Calls the action with no arguments. Its return values drive the
                                // normal path below, while an exception switches to building the
                                // target from the device description.
                                parameters = service.InvokeAction(ACTION_NAME, new object[] { });
                            }
                            catch (Exception ex)
                            {
                                var docArray = service.Device.DocumentURL.Split(':');
                                var hostSplits = docArray[docArray.Length - 2].Split('/');

                                var portSplits = docArray[docArray.Length - 1].Split('/');

								var client = new TargetInfo
                                {
                                    Host = hostSplits[hostSplits.Length-1],
                                    Port = portSplits[0].ToInt(),
                                    DeviceName = (sDesc.Parent as DeviceServiceDescription).Device.FriendlyName,
                                };
                                try
                                {
                                    // A model description equal to "TV" per StringHelper.IsEqual
                                    // maps to AndroidTV. Any other value must be a ClientType
                                    // member name, or Enum.Parse throws and the device is skipped
                                    // by the catch below.
                                    var type = (sDesc.Parent as DeviceServiceDescription).Device.ModelDescription;
                                    if (StringHelper.IsEqual(type, "TV"))
                                    {
                                        client.DeviceType = ClientType.AndroidTV;
                                    }
                                    else
                                    {
                                        client.DeviceType = (ClientType)Enum.Parse(typeof(ClientType), type);
                                    }
                                    var localIp = IPHelper.GetLocalIPStr();
                                    // On this path only AppleTV and MAC devices, and PC devices
                                    // whose host differs from the local IP, are kept; devices of
                                    // any other type are not added.
                                    if ((client.DeviceType == ClientType.AppleTV
                                        || client.DeviceType == ClientType.MAC
                                         || ((client.DeviceType == ClientType.PC) && localIp != client.Host)))
                                    {
                                        // A host already in FoundDevices is neither added nor
                                        // announced again.
                                        if (!FoundDevices.ContainsKey(client.Host))
                                        {
                                            lock (FoundDevices)
                                            {
                                                FoundDevices.Add(client.Host, client);
                                                OnDeviceFoundEvent.Invoke(client.Host, client);
                                            }
                                        }
                                    }
                                }
                                catch(Exception dex)
                                {
                                    System.Diagnostics.Debug.WriteLine(dex);
                                }
                            }

                            // Null when the action threw; a result of any length other than eight
                            // is ignored.
                            if (parameters != null)
                            {
                                if (parameters.Length == 8)
                                {
                                    // Positions 0 to 5 hold host, SSID, port, device name and the
                                    // two version strings. The port must be a boxed int, or the
                                    // cast throws and the outer catch drops the host.
                                    var client = new TargetInfo
                                    {
                                        Host = parameters[0] as string,
                                        SSID = parameters[1] as string,
                                        Port = (int)parameters[2],
                                        DeviceName = parameters[3] as string,
                                        SelfVersion = parameters[4] as string,
                                        TargetVersion = parameters[5] as string
                                    };
                                    try
                                    {
                                        var type = parameters[6] as string;
                                        if (StringHelper.IsEqual(type, "TV"))
                                        {
                                            client.DeviceType = ClientType.AndroidTV;
                                        }
                                        else
                                        {
                                            client.DeviceType = (ClientType)Enum.Parse(typeof(ClientType), type);
                                        }

                                        // Here every parsed type is accepted except a PC whose
                                        // host equals this machine's local IP, which keeps this
                                        // machine out of its own list.
                                        if (!FoundDevices.ContainsKey(client.Host)
                                            && !(client.DeviceType == ClientType.PC && IPHelper.GetLocalIPStr() == client.Host))
                                        {
                                            lock (FoundDevices)
                                            {
                                                FoundDevices.Add(client.Host, client);
                                                OnDeviceFoundEvent.Invoke(client.Host, client);
                                            }
                                        }
                                    }
                                    catch (Exception ex) {
                                        System.Diagnostics.Debug.WriteLine(ex);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception pex)
            {
                Console.WriteLine(pex.Message);
                FoundDevices.Remove(service.Device.DeviceHost);
            }
        }

        public event Action OnSearchCompletedEvent;
        /// <summary>
        /// Passes the discovery object's search-complete signal on to subscribers, if there are
        /// any.
        /// </summary>
        private void Services_SearchComplete(object sender, EventArgs e)
        {
            OnSearchCompletedEvent?.Invoke();
        }

        /// <summary>
        /// Returns a new list of the found targets, so later discoveries do not change it.
        /// </summary>
        public List<TargetInfo> GetAvailableDevice() 
        {
            return FoundDevices.Select(o => o.Value).ToList<TargetInfo>();
        }
        
        /// <summary>
        /// Only unsubscribes from network changes. The discovery object and FoundDevices are left
        /// as they are, so a later BeginSearch still works.
        /// </summary>
        public void Stop()
        {
            if (_isDisable)
                return;
            try
            {
                IPHelper.NetworkAddressChanged -= IPHelper_NetworkAddressChanged;

            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }
    }
}
