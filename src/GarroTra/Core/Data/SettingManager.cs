/*
 * Holds the application's settings as one SettingConfiguration, read from the JSON file at
 * ConstantValues.AppSetting when the class is first used and rewritten in full by Save. Loading
 * never throws: a missing, unreadable or empty file yields the default settings, and history
 * entries whose Type is "2" or "3" are dropped. The static delegates let other code signal changes
 * to the paired-device and download lists. The remaining types are plain data for the settings,
 * history entries, file entries and per-window size and position.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace GarroTra.Core.Data
{
    public class SettingManager
    {
        /// <summary>
        /// Assigned by the static constructor, though the public setter lets other code replace it.
        /// </summary>
        public static SettingManager Instance { get; set; }

        private static readonly Log _log = new Log("SettingManager");

        public SettingConfiguration Data { get; private set; }

        /// <summary>
        /// Kept outside Data, so Save never writes it and it starts empty on each run.
        /// </summary>
        public Dictionary<string, ObservableCollection<FileStructure>> DeviceSendFileList = new Dictionary<string, ObservableCollection<FileStructure>>();

        public delegate void ListUpdated();
        /// <summary>
        /// These are plain static delegate fields rather than events, so any code can invoke or
        /// overwrite them, and callers must check for null before invoking.
        /// </summary>
        public static ListUpdated OnPairDeviceListUpdated;

        public delegate void ListDeleted(string s);
        public static ListDeleted OnPairDeviceListDeleted;

        public static ListUpdated OnDownloadListUpdated;

        #region Private Constructors

        /// <summary>
        /// Runs once, before the class is first used, so the settings file is read the first time
        /// SettingManager is touched.
        /// </summary>
        static SettingManager()
        {
            Instance = new SettingManager();
        }

        private SettingManager()
        {
            Data = ReadFromDisk();
        }
        #endregion Private Constructors

        #region Public Methods

        /// <summary>
        /// Overwrites the whole file with the current Data. Any failure is logged and swallowed, so
        /// callers cannot tell whether the save succeeded.
        /// </summary>
        public void Save()
        {
            try
            {
                var settingPath = ConstantValues.AppSetting;

                var json = JsonConvert.SerializeObject(Data);
                File.WriteAllText(settingPath, json);
            }
            catch (Exception ex)
            {
                _log.E($"Save|Failed to Save file. Exception:{ex}");

            }
        }
        #endregion Public Methods

        #region Private Methods
        private SettingConfiguration ReadFromDisk()
        {
            string settingPath = ConstantValues.AppSetting;
            // A missing file yields the defaults without logging anything.
            if (!File.Exists(settingPath))
            {
                return new SettingConfiguration();
            }

            try
            {
                var json = File.ReadAllText(settingPath);
                // Empty or "null" JSON deserializes to null; the inner block then throws on
                // setting.HistoryDeviceList, the catch swallows it, and the final check returns
                // the defaults.
                var setting = JsonConvert.DeserializeObject<SettingConfiguration>(json);

                // 不要带有U盘或蓝牙的历史链接
                try
                {
                    var list = new ObservableCollection<HistoryDeviceInfo>();
                    // Keeps only entries whose Type is neither "2" nor "3"; for example, types
                    // "1", "2" and "3" leave only the "1" entry. If the list is null, the
                    // exception is swallowed and the list stays as loaded.
                    var selected = setting.HistoryDeviceList.ToList().FindAll(o => { return o.Type != "3" && o.Type != "2"; }); ;
                    foreach (var item in selected)
                    {
                        list.Add(item);
                    }

                    // A new collection replaces the loaded one, so the filtered list is also what
                    // the next Save writes.
                    setting.HistoryDeviceList = list;
                }
                catch { }

                return setting == null ? new SettingConfiguration() : setting;
            }
            catch (Exception ex)
            {
                _log.E($"Read|Failed to read from file. Exception:{ex}");
                return new SettingConfiguration();
            }
        }

        #endregion Private Methods
    }

    #region Other Data Structures
    /// <summary>
    /// Serialized in full by Save, including its public fields; any setting missing from the file
    /// keeps the initializer default.
    /// </summary>
    public class SettingConfiguration
    {
        public bool AutoStart { get; set; } = false;

        public bool AutoUpdate { get; set; } = true;

        /// <summary>
        /// The default comes from ConstantValues.AppDataReceive when the object is constructed.
        /// </summary>
        public string FileSavePath { get; set; } = ConstantValues.AppDataReceive;

        /// <summary>
        /// Defaults to the culture of the thread that constructs the settings.
        /// </summary>
        public int SelectedLanguageLCID { get; set; } = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;

        // Default true
        public bool NoDisturbWhenFullScreen { get; set; } = true;

        public bool PlayNotificationSound { get; set; } = true;

        // Default 5 seconds
        public int NotificationTimeout { get; set; } = 5;

        public bool ExitUponLastWindowClose { get; set; }

        public bool MuteNotification { get; set; }

        // 12.11.2016  Add License  Agree Text
        public bool IsAgreeLicense { get; set; } = false;

        /// <summary>
        /// Sent to senders at the handshake as the maximum frame rate; a value above 24 also raises
        /// the minimum from 0 to 25.
        /// </summary>
        public int SelectedFrameRate { get; set; } = 24;

        public bool IsMirrorTopMost { get; set; } = false;

        // 20161213 Add AutoRestore CustomSize Setting
        public bool IsAutoRestoreCustomSize { get; set; } = false;

        // 20161213 Add LastWindowCustomSize setting
        public double LastHorizonalWindowCustomWidth { get; set; } = 0;
        public double LastHorizonalWindowCustomHeight { get; set; } = 0;

        public double LastVerticalWindowCustomWidth { get; set; } = 0;
        public double LastVerticalWindowCustomHeight { get; set; } = 0;

        public ObservableCollection<HistoryDeviceInfo> HistoryDeviceList { get; set; } = new ObservableCollection<HistoryDeviceInfo>();

        // 20161219 Add LastWindow position setting
        public double LastHorizonalWindowsLeft { get; set; } = 0;
        public double LastHorizonalWindowsTop { get; set; } = 0;
        public double LastVerticalWindowsLeft { get; set; } = 0;
        public double LastVerticalWindowsTop { get; set; } = 0;

        /// <summary>
        /// These are fields rather than properties, but Json.NET still saves and loads them.
        /// </summary>
        public bool IsSendUserdata0923 = false;

        public bool HaveUsedArtboardTool = false;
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
        public string relative_path { get; set; }
        public string path { get; set; }
        public bool is_folder { get; set; }
        /// <summary>
        /// length and last_modified are held as strings, not as numbers or dates.
        /// </summary>
        public string length { get; set; }
        public string last_modified { get; set; }
        public string mime_type { get; set; }
        public bool is_transfer { get; set; }
        public int depth { get; set; }

        public string file_size { get; set; } = string.Empty;

        public object ImagePath { get; set; }
    }

    /// <summary>
    /// Holds the same size and position values as SettingConfiguration, plus LastWindowsLeft and
    /// LastWindowsTop; SettingManager neither reads nor writes it.
    /// </summary>
    public class WindowConfiguration
    {
        public bool IsMirrorTopMost { get; set; } = false;

        // 20161213 Add AutoRestore CustomSize Setting
        public bool IsAutoRestoreCustomSize { get; set; } = false;

        // 20161213 Add LastWindowCustomSize setting
        public double LastHorizonalWindowCustomWidth { get; set; } = 0;
        public double LastHorizonalWindowCustomHeight { get; set; } = 0;

        public double LastVerticalWindowCustomWidth { get; set; } = 0;
        public double LastVerticalWindowCustomHeight { get; set; } = 0;

        // 20161219 Add LastWindow position setting
        public double LastHorizonalWindowsLeft { get; set; } = 0;
        public double LastHorizonalWindowsTop { get; set; } = 0;
        public double LastVerticalWindowsLeft { get; set; } = 0;
        public double LastVerticalWindowsTop { get; set; } = 0;

        public double LastWindowsLeft { get; set; } = 0;
        public double LastWindowsTop { get; set; } = 0;
    }
    #endregion Other Data Structures
}
