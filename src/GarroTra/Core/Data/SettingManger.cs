/*
 * Loads the application settings from a JSON file once at startup and writes them back on request.
 * The static constructor builds the log and the single Instance, whose constructor reads the file
 * into Data. Callers change properties on Data and then call Save, which overwrites the whole
 * file. A missing, empty or unreadable file yields default settings instead of an exception. The
 * remaining classes are plain data holders: the saved settings with their defaults, remembered
 * devices, file-transfer entries and window geometry.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;

namespace GarroTra.Core.Data
{
    using GarroTra.Utilities;

    public class SettingManager
    {
        public delegate void ListUpdated();
        public delegate void ListDeleted(string s);
        private static readonly Log _log;

        public static SettingManager Instance { get; set; }

        /// <summary>
        /// Static delegate fields that any code can assign or invoke. They are null until someone
        /// subscribes.
        /// </summary>
        public static ListUpdated OnPairDeviceListUpdated;
        public static ListDeleted OnPairDeviceListDeleted;
        public static ListUpdated OnDownloadListUpdated;



        /// <summary>
        /// Kept in memory only: Save serializes Data, so this dictionary is never written to disk.
        /// </summary>
        public Dictionary<string, ObservableCollection<FileStructure>> DeviceSendFileList = new Dictionary<string, ObservableCollection<FileStructure>>();

        /// <summary>
        /// Assigned once by the constructor and never replaced, so references to Data stay valid
        /// after Save.
        /// </summary>
        public SettingConfiguration Data { get; }

        /// <summary>
        /// _log is assigned before Instance because ReadFromDisk logs on failure. Reversing the two
        /// lines would make that catch path throw on a null _log.
        /// </summary>
        static SettingManager()
        {
            _log = new Log("SettingManager");
            Instance = new SettingManager();
        }

        private SettingManager()
        {
            Data = ReadFromDisk();
        }

        /// <summary>
        /// Any write failure is logged and swallowed, so callers cannot tell whether the save
        /// succeeded.
        /// </summary>
        public void Save()
        {
            try
            {
                var configPath = ConstantValues.AppSetting;
                var jsonCode = JsonConvert.SerializeObject(Data);
                File.WriteAllText(configPath, jsonCode);
            }
            catch (Exception ex)
            {
                _log.E($"Save|Failed to Save file. Exception:{ex}");
            }
        }

        private SettingConfiguration ReadFromDisk()
        {
            var configPath = ConstantValues.AppSetting;

            if (!File.Exists(configPath))
            {
                return new SettingConfiguration();
            }

            try
            {
                // Json.NET returns null for empty or "null" content, hence the fallback.
                // Properties missing from the file keep the initializer defaults below.
                return JsonConvert.DeserializeObject<SettingConfiguration>(File.ReadAllText(configPath)) ?? new SettingConfiguration();
            }
            catch (Exception ex)
            {
                _log.E($"Read|Failed to read from file. Exception:{ex}");
                return new SettingConfiguration();
            }
        }
    }

    public class SettingConfiguration
    {
        public string FileSavePath { get; set; } = ConstantValues.AppDataReceive;

        /// <summary>
        /// auto update
        /// </summary>
        public bool AutoUpdate { get; set; } = true;

        /// <summary>
        /// Defaults to the culture of the thread that first creates the settings, not a fixed
        /// language.
        /// </summary>
        public int SelectedLanguageLCID { get; set; } = Thread.CurrentThread.CurrentCulture.LCID;

        public bool NoDisturbWhenFullScreen { get; set; } = true;

        public bool PlayNotificationSound { get; set; } = true;

        public int NotificationTimeout { get; set; } = 5;

        public bool AutoStart { get; set; } = false;

        public bool ExitUponLastWindowClose { get; set; } = false;

        /// <summary>
        /// ScreenMirrorManager sends this value as the maximum frame rate and derives the minimum
        /// from it.
        /// </summary>
        public int SelectedFrameRate { get; set; } = 24;

        public bool MuteNotification { get; set; } = false;

        public bool IsAgreeLicense { get; set; } = false;

        public bool IsMirrorTopMost { get; set; } = false;

        public bool IsAutoRestoreCustomSize { get; set; } = false;

        public double LastHorizonalWindowCustomWidth { get; set; } = 0;

        public double LastHorizonalWindowCustomHeight { get; set; } = 0;

        public double LastVerticalWindowCustomWidth { get; set; } = 0;

        public double LastVerticalWindowCustomHeight { get; set; } = 0;

        public double LastHorizonalWindowsLeft { get; set; } = 0;
        public double LastHorizonalWindowsTop { get; set; } = 0;
        public double LastVerticalWindowsLeft { get; set; } = 0;
        public double LastVerticalWindowsTop { get; set; } = 0;

        public ObservableCollection<HistoryDeviceInfo> HistoryDeviceList { get; set; } = new ObservableCollection<HistoryDeviceInfo>();
    }

    public class HistoryDeviceInfo
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
    }

    public class FileStructure
    {
        public string name { get; set; }

        public string file_size { get; set; } = string.Empty;
        public string relative_path { get; set; }

        public string path { get; set; }

        public bool is_folder { get; set; }

        public string length { get; set; }

        public string last_modified { get; set; }

        public string mime_type { get; set; }

        public bool is_transfer { get; set; }
        public int depth { get; set; }

        public BitmapImage ImagePath { get; set; }
    }

    /// <summary>
    /// Holds the same window fields as SettingConfiguration, plus LastWindowsLeft and
    /// LastWindowsTop, all defaulting to zero or false.
    /// </summary>
    public class WindowConfiguration
    {
        public bool IsMirrorTopMost { get; set; } = false;

        public bool IsAutoRestoreCustomSize { get; set; } = false;

        public double LastHorizonalWindowCustomWidth { get; set; } = 0;

        public double LastHorizonalWindowCustomHeight { get; set; } = 0;

        public double LastVerticalWindowCustomWidth { get; set; } = 0;

        public double LastVerticalWindowCustomHeight { get; set; } = 0;
        public double LastHorizonalWindowsLeft { get; set; } = 0;
        public double LastHorizonalWindowsTop { get; set; } = 0;
        public double LastVerticalWindowsLeft { get; set; } = 0;
        public double LastVerticalWindowsTop { get; set; } = 0;
        public double LastWindowsLeft { get; set; } = 0;
        public double LastWindowsTop { get; set; } = 0;
    }
}
