using System.Collections.Generic;
using GarroTra.Core.Data;
using GarroTra.Core.Model;

namespace GarroTra.Core
{
    /// <summary>
    /// Per-port window state. One instance is kept for each port key.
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

        private static Dictionary<int, MultiWindowSettingManager> _windows = new Dictionary<int, MultiWindowSettingManager>();

        /// <summary>
        /// Lazily creates and caches an instance for the port. The dictionary has no locking, so
        /// calls are expected from one thread.
        /// </summary>
        public static MultiWindowSettingManager GetInstance(int port)
        {
            if(!_windows.ContainsKey(port))
            {
                MultiWindowSettingManager manager = new MultiWindowSettingManager();
                _windows.Add(port, manager); 
            }
            return _windows[port];
        }

        /// <summary>
        /// Removing an absent port is a no-op.
        /// </summary>
        public static void Stop(int port)
        {
            _windows.Remove(port);
        }

        public static void StopAll()
        {
            _windows.Clear();
        }
    }
}
