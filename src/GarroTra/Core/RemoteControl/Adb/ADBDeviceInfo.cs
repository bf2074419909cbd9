/*
 * Holds one line of the adb device list: the serial number, and in Name the second column of that
 * line; only code inside this assembly can construct it.
 */
namespace GarroTra.Core.RemoteControl.Adb
{
    public class ADBDeviceInfo
    {
        public string SerialNumber { get; set; }
        public string Name { get; set; }

        internal ADBDeviceInfo()
        {

        }
    }
}
