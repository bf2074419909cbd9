/*
 * Finds mirror receivers on the LAN by UPnP. BeginSearch queues a background task that works under
 * _searchLock: it builds the discovery object for the MirrorScreen service type once, then
 * restarts its search on each call. Discovery status goes to ServiceAction, and the end of a
 * search raises OnSearchCompletedEvent. FoundDevices is the shared result table, and
 * GetAvailableDevice copies it into a list. A network address change empties the table and, while
 * the helper is enabled and the network is available, starts a fresh search. The constructor
 * subscribes to address changes, and Stop removes that subscription unless the helper is disabled.
 */
using ManagedUPnP;
using CalraRio.Core.Capture.Model;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarroTra.Core.LocalServer;

namespace GarroTra.Core.Remote
{
    public partial class UPNPSearchHelper
    {
        public const string SERVICE_NAME = "SwiftMirror";
        public const string New_SERVICE_NAME = "fenneRel";
        public const string Back_SERVICE_NAME = "MirrorScreen";
        public const string ACTION_NAME = "GetConnectionInfo";
        public const string SERVICE_IDENTIFIER = "urn:schemas-upnp-org:service:MirrorScreen:1";
        /// <summary>
        /// Shared result table: it is emptied on each address change, even when disabled, and by
        /// callers between searches. GetAvailableDevice snapshots its values.
        /// </summary>
        public Dictionary<string, TargetInfo> FoundDevices { get; private set; } = new Dictionary<string, TargetInfo>();

        private bool _isDisable = false;

        private static UPNPSearchHelper _instance;
        /// <summary>
        /// Created lazily on first access; because the constructor hooks network changes, creating
        /// the instance is what makes it react to them.
        /// </summary>
        public static UPNPSearchHelper Instance => _instance ?? (_instance = new UPNPSearchHelper());

        Utilities.Log _log = new Utilities.Log("UPNPSearchHelper", true);

        public UPNPSearchHelper()
        {
            Utilities.IPHelper.NetworkAddressChanged += IPHelper_NetworkAddressChanged;
        }

        private void IPHelper_NetworkAddressChanged(string ipStr, bool isAvailable = true)
        {
            // Results from the previous network are dropped before the disabled check, so a
            // disabled helper is also left with an empty table.
            FoundDevices.Clear();
            if (_isDisable)
                return;
            if (isAvailable)
            {
                _log.I("  search after network change");
                // Only exceptions thrown while queuing the search land in this catch; exceptions
                // inside the queued task do not reach this handler.
                try
                {
                    BeginSearch();
                }
                catch
                {

                }
            }
        }

        public void BeginSearch()
        {
            Task.Factory.StartNew(() =>
            {
                // Serializes searches, so two concurrent BeginSearch calls cannot both create the
                // discovery object or restart it at the same moment.
                lock (_searchLock)
                {
                    _log.I("BeginSearch  ");
                    if (services == null)
                    {
                        services = new AutoEventedDiscoveryServices<Service>(SERVICE_IDENTIFIER);
                        // Every discovered service is accepted, and the discovered service itself
                        // serves as the auto service, so no wrapper is built.
                        services.CanCreateServiceFor += (sender, a) => { a.CanCreate = true; };
                        services.CreateServiceFor += (sender, a) => { a.CreatedAutoService = a.Service; };
                        services.StatusNotifyAction += ServiceAction;
                        services.SearchComplete += Services_SearchComplete;
                    }
                    // Runs on the first call as well, so each later BeginSearch reuses the same
                    // discovery object and restarts its search.
                    services.ReStartAsync();
                }
            });
        }

        private void Services_SearchComplete(object sender, EventArgs e)
        {
            OnSearchCompletedEvent?.Invoke();
        }

        public event Action<string, TargetInfo> OnDeviceFoundEvent;

        public event Action OnSearchCompletedEvent;

        public List<CalraRio.Core.Capture.Model.TargetInfo> GetAvailableDevice()
        {
            return FoundDevices.Select(o => o.Value).ToList();
        }

        public void Stop()
        {
            if (_isDisable)
                return;
            try
            {
                Utilities.IPHelper.NetworkAddressChanged -= IPHelper_NetworkAddressChanged;
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        private AutoEventedDiscoveryServices<Service> services;

        private object _searchLock = new object();
    }

}
