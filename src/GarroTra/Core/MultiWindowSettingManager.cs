using System.Collections.Generic;
using GarroTra.Core.Data;
using GarroTra.Core.Model;

namespace GarroTra.Core
{
    /// <summary>
    /// Per-client window state. One instance is kept for each clientId key.
    /// </summary>
    public class MultiWindowSettingManager
    {
        public WindowConfiguration Setting;
        public MirrorClientInfo TargetClient;

        public MultiWindowSettingManager()
        {
            Setting = new WindowConfiguration();
            TargetClient = new MirrorClientInfo();
        }

        public bool IsTargetClientPaid
        {
            get
            {
                if (TargetClient == null)
                    return false;

                // Bit 0 of payment_info marks a paid client. For example, 3 gives true and 2 gives
                // false.
                if ((TargetClient.payment_info & 1) == 1)
                    return true;

                return false;
            }
        }

        public static MultiWindowSettingManager Instance { get; } = new MultiWindowSettingManager();

        private static Dictionary<string, MultiWindowSettingManager> _windows = new Dictionary<string, MultiWindowSettingManager>();

        /// <summary>
        /// Lazily creates and caches an instance for the client. The dictionary has no locking, so
        /// calls are expected from one thread.
        /// </summary>
        public MultiWindowSettingManager GetWindowSettingInfo(string clientId)
        {
            if(!_windows.ContainsKey(clientId))
            {
                _windows.Add(clientId, new MultiWindowSettingManager()); 
            }
            return _windows[clientId];
        }

        /// <summary>
        /// Removing an absent client is a no-op.
        /// </summary>
        public void Stop(string clientId)
        {
            _windows.Remove(clientId);
        }

        public void StopAll()
        {
            _windows.Clear();
        }
    }
}
