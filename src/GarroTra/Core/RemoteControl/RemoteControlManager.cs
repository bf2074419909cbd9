/*
 * Decides how one device, known by USB serial number and Wi-Fi IP, can be reached through adb, and
 * opens a shell to it. Init kills adb, reads the device list, tries a Wi-Fi connect when the
 * device is missing, and records the result as ConnectionWay. Setup relies on that result: it
 * restarts the adb server, reconnects over Wi-Fi when that path was found, and falls back to
 * checking USB. It then creates the AdbShell that Exec writes to. When that shell process ends,
 * ADBDead is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTra.Core.RemoteControl.Adb;
using GarroTra.Utilities;

namespace GarroTra.Core.RemoteControl
{
    public enum ConnectionWay
    {
        /// <summary>
        /// Both has the value of USB plus WiFi, but analysisDevice sets it as a separate value
        /// rather than combining flags.
        /// </summary>
        None = 0,
        USB = 1,
        WiFi = 2,
        Both = 3,
    }

    public enum SetupErrorTypes
    {
        /// <summary>
        /// 设置成功，可以工作
        /// </summary>
        OK,

        /// <summary>
        /// 未配置，不可用
        /// </summary>
        Unknown,

        /// <summary>
        /// 远程设备未开启Debug
        /// </summary>
        NoUSBDebuging,

        /// <summary>
        /// 未设置连接方式
        /// </summary>
        NoUSBDevice,
    }

    public class RemoteControlManager
    {
        private Log _log = new Log("RemoteControlManager");
        private readonly AdbServer _adbServer;
        private readonly AdbShell _adbShell;
        private readonly string _serialNumber = string.Empty;
        private readonly string _ip = string.Empty;
        private ConnectionWay _connectionWay;

        public event EventHandler ADBDead;

        public RemoteControlManager(string serialNumber, string ip)
        {
            _serialNumber = serialNumber;
            _ip = ip;
            _adbServer = new AdbServer();
            _adbShell = new AdbShell(_serialNumber, ip);
            // The shell process's exit is turned into ADBDead, with this manager as the sender.
            _adbShell.ShellDeadCallback = () => { ADBDead?.Invoke(this, EventArgs.Empty); };

        }

        public ConnectionWay ConnectionWay => _connectionWay;

        public void Init()
        {
            _log.I("Init");
            _adbServer.KillAdb();
            var connectedDevices = _adbServer.GetConnectedDevice();
            //如果没有设备
            //则尝试连接WiFI，重新获取设备
            if (connectedDevices.Count == 0)
            {
                // With no devices at all, a Wi-Fi connect is tried, and the list is read again
                // only if it succeeded.
                _log.I("no device,  try connect via ip");
                if (ConnectViaIP())
                {
                    connectedDevices = _adbServer.GetConnectedDevice();
                }
                else
                {
                    _log.I("no device via ip. exiting");
                }
            }

            // analysisDevice overwrites the WiFi value that a successful ConnectViaIP has just
            // set, so in Init the final way comes from the device list.
            analysisDevice(connectedDevices);

            // Also reached when the list was empty and the first connect failed, so the connect is
            // tried a second time. The way is re-read only on success and otherwise stays None.
            if (_connectionWay == ConnectionWay.None)
            {
                _log.I("has Wi-Fi Device, but not for me,  try to connect again");

                if (ConnectViaIP())
                {
                    connectedDevices = _adbServer.GetConnectedDevice();
                    analysisDevice(connectedDevices);
                }
            }

            _log.I("init result:" + _connectionWay);
        }

        public void UnInit()
        {
            _adbServer.KillAdb();
        }

        /// <summary>
        /// 解析连接设备
        /// </summary>
        /// <param name="connectedDevices"></param>
        private void analysisDevice(IReadOnlyList<ADBDeviceInfo> connectedDevices)
        {
            bool usb = CheckUSB(connectedDevices);
            var wifi = CheckWiFi(connectedDevices);

            if (usb && wifi)
            {
                _connectionWay = ConnectionWay.Both;
            }
            else if (usb)
            {
                _connectionWay = ConnectionWay.USB;
            }
            else if (wifi)
            {
                _connectionWay = ConnectionWay.WiFi;
            }
            else
            {
                _connectionWay = ConnectionWay.None;
            }

            _log.I("analysisDevice connectionWay:" + _connectionWay);
        }

        /// <summary>
        /// 此处只创建SHELL
        /// 不创建其他Server，如镜像或录像
        /// </summary>
        public SetupErrorTypes Setup()
        {
            //杀掉ADB Server
            //如果有其他ADB client，会冲突
            _adbServer.KillServer();

            // Killing the server also drops the Wi-Fi connection that Init made, so it is made again
            // and the way is read anew from the device list (None when the phone is gone).
            if (_connectionWay == ConnectionWay.WiFi || _connectionWay == ConnectionWay.Both)
            {
                ConnectViaIP();
                analysisDevice(_adbServer.GetConnectedDevice());
            }

            //准备创建ADB通道
            //前提有可用与连接方式
            //如果没有，返回失败
            if (_connectionWay == ConnectionWay.None)
            {
                // CheckUSB with no list queries adb afresh, which also brings the server back up
                // after KillServer.
                if (!CheckUSB())
                {
                    return SetupErrorTypes.NoUSBDevice;
                }

                // The shell is then created even though Init found nothing, as long as the serial
                // is now listed.
                _connectionWay = ConnectionWay.USB;
            }

            //创建ADB Shell
            _adbShell.TryCreateShell();

            return SetupErrorTypes.OK;
        }

        public bool ConnectViaIP()
        {
            _log.I("Connect...");
            var result = _adbServer.ConnectViaIP(_ip);
            if (result)
            {
                //强行设置
                _connectionWay = ConnectionWay.WiFi;
                return true;
            }
            else
            {
                _log.I("Connect...Fail");
                return false;
            }
        }


        public bool CheckUSB(IReadOnlyList<ADBDeviceInfo> connectedDevices = null)
        {
            if (connectedDevices == null)
            {
                connectedDevices = _adbServer.GetConnectedDevice();
            }

            // Serials are compared ignoring case.
            if (connectedDevices.Any(o => string.Compare(o.SerialNumber, _serialNumber, true) == 0))
            {
                return true;
            }

            return false;
        }

        public bool CheckWiFi(IReadOnlyList<ADBDeviceInfo> connectedDevices)
        {
            if (connectedDevices.Any(o => string.Compare(o.SerialNumber, _ip + ":5555", true) == 0))
            {
                return true;
            }

            return false;
        }

        public void Exec(string args)
        {
            // Does nothing when no shell is running, and the false that ShellExecute returns in
            // that case is not passed on.
            _adbShell.ShellExecute(args);
        }
    }
}
