/*
 * Holds the application's fixed settings: server endpoints, feature switches, minimum peer
 * versions, file names, size and time limits, and the folder layout under the per-user data root.
 * The folder paths are computed properties built from AppData on every read, so they follow
 * whatever AppData holds at that moment. Global.Init expands the environment variable in AppData
 * before any folder is created. The static constructor runs once before first use and can point
 * WebServer at a test server read from TestServerConfig. The machine name, screen size and
 * assembly version are read live on each access.
 */
using CalraRio.Utilities;
using GarroTra.Core.Remote;
using System;
using System.IO;
using System.Reflection;

namespace GarroTra
{
    public static class ConstantValues
    {
        // when build for Microsoft Store, please change to false
        public static bool IsNotBuildForMicrosoftStore = true;

        public static readonly string MSLink = @"https://www.microsoft.com/store/productId/9NF33JPHSQ14";
        /// <summary>
        /// Readonly, yet the static constructor may replace it with a test server address. Code
        /// running after class initialization only ever sees the final value.
        /// </summary>
        public static readonly string WebServer = @"https://support.tvcast.example"; 
        public static readonly string SocketServerAddress = @"socket.tvcast.example"; // production
        public static readonly int SocketServerAddressPort = 443;

        public static string TrackID = "<tracking-id>";
        /// <summary>
        /// Get-only, and set to true only by the static constructor when a test server
        /// configuration is found.
        /// </summary>
        public static bool IsTestServer { get; } 
        public static readonly string ShortDownloadUrl = @"https://www.tvcast.example";
        public static readonly string HelpUrl = @"https://www.tvcast.example/faq/help.html ";
        public static readonly string PCToTVCNHelpUrl = @"https://tvcast.example/faq/cn/index.html";
        public static readonly string PCToTVENHelpUrl = @"https://tvcast.example/faq/en/index.html";
        public static readonly string EllemexMarketUrl = @"https://tvcast.example/ad/suite.html";
        public static readonly string TransferHelpUrl = @"https://tvcast.example/faq/file-transfer-windows.html";

        public static string ADConfig = @"https://tvcast.example/ad/suite.html";  
        public static string ADUrl = @"https://store.tvcast.example/order/checkout.php?ADDITIONAL_x_source=software...np2020.fennerel...&ORDERSTYLE=nLWonpa5kHQ%3D&CART=1&CARD=1&HIDEC=1&CLEAN_CART=1&PAY_TYPE=PAYPAL&COUPON=YKCRH8QDV&PRODS=22889392";

        public static readonly bool IsEnableLANCommunication = true;
        public static readonly bool IsEnableRemoteControl = true;
        public static readonly bool IsEncrypt = false;
        public static readonly Version[] BlackListAppVersion = new Version[] { new Version("9.2.0.5") };

        public static readonly string ProductName = "SwiftMirror";
        public static readonly string ReceiveFolderName = "fennerel";
        public static readonly string ProductLinkName = "1001 TVs (PC)";
        public static readonly string ProductMutexID = @"BD6AACB8-05E8-46BC-A095-F1DAD063C5FF";
        public static readonly Version MinAppVersion = new Version("2.0.0.0");
        public static readonly Version MinTargetTVVersion = new Version("2.3.0.0");
        public static readonly Version MinPhoneVersion = new Version("3.2.0.4");
        /// <summary>
        /// Machine-wide data folder, resolved once when the class is initialized.
        /// </summary>
        public static readonly string CommonAppdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// Standard Windows uninstall entry, under which the value named by VersionKeyName holds
        /// the installed version string.
        /// </summary>
        public static string RegistryKeyName = @"SOFTWARE\Microsoft\WINDOWS\CURRENTVERSION\UNINSTALL\" + ProductName;
        public static string VersionKeyName = "DisplayVersion";

        public static readonly string TokenScheme = "Basic";
        public static readonly string TokenParameter = "<token-parameter>";
        /// <summary>
        /// Holds an unexpanded environment variable until Global.Init replaces it with the expanded
        /// path. Every AppData-based path below reads this field, so reading them earlier yields a
        /// literal %appdata% path.
        /// </summary>
        public static string AppData = @"%appdata%\Nero\" + ProductName;  
        public static string DefaultCountryName = "China";
        public static readonly string TokenFileName = "token";
        public static readonly string ClientFileName = "client";
        public static readonly string ProfileFileName = "profile";
        public static readonly string TargetClientsFileName = "target_clients";
        public static readonly string EncryptionFileName = "encryption";
        private static readonly string SettingFileName = @"setting.json";
        public static readonly string DefaultContactName = @"default-contacts@2x.png";
        public static readonly string DefaultAvatarName = @"avatar-default@2x.png";
        public static readonly string DefaultAppName = @"android.png";

        public static readonly string UpdaterName = @"updater.exe";

        public const string AndroidPackageName = @"com.ellemex.garrotra.mirror";

        public const int MaxAvatarSize = 5; // MB
        public const int MaxContentLength = 4096; // content length;
        public const int SocketFeedbackWaitTimeout = 10; // seconds
        public const int SocketHeartbeatMaxInterval = 10; // seconds
        public const int SocketHeartbeatMinInterval = 3; // seconds
        public const long MaxFileSize = 50; // MB
        public const int MirrorTimeout = 10;
        public const int ShowTimeIntervalInConversation = 1; // minutes
        public const int MinimalBackupFreeSpace = 52428800; // byte, 50 MB
        public const int DefaultWebPort = 18888;
        public const int DefaultTVPort = 6001;

        /// <summary>
        /// Rebuilt on each access from AppDataLog, which in turn reads AppData. With AppData set to
        /// D, this yields D\Log\UnhandledException.
        /// </summary>
        public static string AppDataUnhandledException => AppDataLog + @"\UnhandledException";
        public static string AppDataLog => AppData + @"\Log";
        public static string AppDataConfig => AppData + @"\Config";
        public static string AppDataTemp => AppData + @"\Temp";
        public static string AppDataTempMirror => AppDataTemp + @"\Mirror";
        public static string AppDataUpdate => AppData + @"\Update";
        public static string AppDataCache => AppData + @"\Cache";
        public static string AppDataDB => AppData + @"\DB";
        /// <summary>
        /// Unlike the other folders, received files go under the user's Documents folder
        /// (SpecialFolder.Personal), not under AppData.
        /// </summary>
        public static string AppDataReceive => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ReceiveFolderName);
        /// <summary>
        /// Path of setting.json inside the Config folder; the file name itself stays private to
        /// this class.
        /// </summary>
        public static string AppSetting => AppDataConfig + @"\" + SettingFileName;

        /// <summary>
        /// Returns the four-part assembly version, for example 1.2.3.4. Any exception while reading
        /// it is swallowed, and the result is then an empty string.
        /// </summary>
        public static string AppVersion
        {
            get
            {
                try
                {
                    return Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch { }
                return string.Empty;
            }
        }

        /// <summary>
        /// Size of the primary monitor in pixels, read from Windows Forms on every access; other
        /// monitors are ignored.
        /// </summary>
        public static int ScreenWidth => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
        public static int ScreenHeight => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
        public static long QRCodeTimestamp { get; set; }
        /// <summary>
        /// Caps the name at 20 characters: a 25-character name returns its first 20, and a
        /// 12-character name is returned unchanged.
        /// </summary>
        public static string MachineName
        {
            get
            {
                if (Environment.MachineName.Length <= 20)
                    return Environment.MachineName;

                return Environment.MachineName.Substring(0, 20);
            }
        }

        public static string CurrentUILanguage { get; set; }

        public static HardwareHelper HardwareHelper = new HardwareHelper();

        /// <summary>
        /// Runs once before any static member is used. When TestServerConfig().Read() returns an
        /// object, its WebAddress replaces the production WebServer and IsTestServer becomes true.
        /// A null result keeps the production values.
        /// </summary>
        static ConstantValues()
        {
            TestServerConfig testServer = new TestServerConfig().Read();
            if(testServer != null)
            {
                WebServer = testServer.WebAddress;
                IsTestServer = true;
            }
        }

        public const int MaxClockSpeedForEncode = 3000;
        public const int NumberOfCoresForEncode = 4;
        public const int DefaultFrameRate = 24;
    }
}
