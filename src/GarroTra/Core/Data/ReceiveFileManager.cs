/*
 * Keeps a per-device history of received files as a JSON list on disk, and turns it into display
 * rows with size text, timestamps and icons. Every operation reloads the whole list through
 * ReadFromDisk, changes it in memory and writes it back through Save, which deletes the old file
 * before writing the new one; no in-memory copy is shared between calls. The device whose Name
 * selects the file is looked up once in the constructor, so every later call depends on that
 * lookup having found an entry. Changes are announced through the static
 * OnReceiveFileInfoListUpdated callback, and the static OnReceiveFileDeleted callback routes
 * deletions to every constructed instance. Icons come from a chain: extension to category through
 * the types table, category to resource key, then resource key to a BitmapImage in the application
 * resources.
 */
using Newtonsoft.Json;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GarroTra.Core.Data
{
    /// <summary>
    /// One instance serves one device from the settings history; the static callbacks and the types
    /// table are shared by all instances.
    /// </summary>
    public class ReceiveFileManager
    {
        /// <summary>
        /// Row of the history, used both as the stored JSON shape and as the display item;
        /// Newtonsoft writes every public property by default, so these property names are the keys
        /// in the saved file.
        /// </summary>
        public class ReceiveFileInfo
        {
            /// <summary>
            /// Passed through unchanged from SaveReceiveFile's caller; nothing here reads or checks
            /// it.
            /// </summary>
            public string hash { get; set; }
            /// <summary>
            /// Display name, which may differ from the name the sender used: SaveReceiveFile
            /// appends _1, _2 and so on when the stored list already holds the same name.
            /// </summary>
            public string file_name { get; set; }
            /// <summary>
            /// Full path of the received file on disk; SelectInfos hides rows whose path no longer
            /// exists, and DeleteBySavePath matches on this exact string.
            /// </summary>
            public string save_path { get; set; }
            /// <summary>
            /// Stored as given by the caller of SaveReceiveFile; the file a row lives in is chosen
            /// by the instance's device Name, not by this value.
            /// </summary>
            public string device_id { get; set; }
            /// <summary>
            /// Formatted text from CountSize such as "1.5 KB", not a byte count; it defaults to an
            /// empty string so a row built without it still has a value.
            /// </summary>
            public string file_size { get; set; } = string.Empty;
            /// <summary>
            /// Milliseconds counted by GetTimeStamp, kept as decimal text; SelectInfos turns it
            /// into UpdateDateTime and leaves this property null on the rows it builds.
            /// </summary>
            public string update_time { get; set; }
            /// <summary>
            /// Filled only by SelectInfos with the result of GetImage, which is a BitmapImage, or
            /// null when the resource lookup fails.
            /// </summary>
            public object ImagePath { get; set; }
            /// <summary>
            /// Set only on rows produced by SelectInfos; rows written by SaveReceiveFile keep the
            /// default value.
            /// </summary>
            public DateTime UpdateDateTime { get; set; }
        }

        /// <summary>
        /// Shared logger; failures in Save and ReadFromDisk are reported here instead of being
        /// thrown to callers.
        /// </summary>
        private static readonly Log _log = new Log("ReceiveFileManager");

        /// <summary>
        /// Settings entry whose Name forms the JSON file name; when the constructor's Id lookup
        /// finds nothing, every method that reads Name throws.
        /// </summary>
        private HistoryDeviceInfo CurrentDeviceInfo;
        /// <summary>
        /// Raised after a save that changed the list, so listeners can call SelectInfos again; it
        /// is static, so one subscription hears changes from every instance.
        /// </summary>
        public static ListUpdated OnReceiveFileInfoListUpdated;
        /// <summary>
        /// Static multicast callback; each constructed instance adds its own DeleteBySavePath, so
        /// one invocation removes the path from the history of every device that has a live
        /// instance. Nothing here unsubscribes.
        /// </summary>
        public static FileDeleted OnReceiveFileDeleted;

        /// <summary>
        /// Parameterless: listeners get no details about what changed and must reread through
        /// SelectInfos.
        /// </summary>
        public delegate void ListUpdated();
        /// <summary>
        /// Carries the save_path to drop; handlers compare it with exact string equality.
        /// </summary>
        public delegate void FileDeleted(string savePath);

        /// <summary>
        /// deviceId must equal the Id of an entry in the settings history list for the other
        /// methods to work.
        /// </summary>
        public ReceiveFileManager(string deviceId)
        {
            // Once subscribed, this instance stays referenced by the static delegate after the
            // caller drops it, and building a second manager for the same device adds a second
            // handler that repeats the same removal.
            OnReceiveFileDeleted += DeleteBySavePath;

            // Find yields the first entry whose Id equals deviceId; the lookup runs only here, so
            // a device added to settings later is not seen by this instance.
            CurrentDeviceInfo = SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(m => m.Id == deviceId);
        }

        /// <summary>
        /// Writes the whole list as the named JSON file, replacing what was there. Callers in this
        /// file pass CurrentDeviceInfo.Name as jsonName; DeleteInfos always removes the current
        /// device's file, so with any other name that file is removed and a different one is
        /// written. Any exception from the delete, the serialization or the write is logged and
        /// swallowed, so the caller cannot tell a failed save from a good one.
        /// </summary>
        public void Save(string jsonName, ObservableCollection<ReceiveFileInfo> ReceiveFileInfoList)
        {
            try
            {
                // Deleting before writing means that if the write then fails, the previous file is
                // already gone and the next ReadFromDisk starts from an empty list.
                DeleteInfos();
                // ConstantValues.AppDataConfig is the folder and jsonName is used directly as the
                // file name, joined with a backslash; ReadFromDisk and DeleteInfos use the same
                // formula, and all three must stay identical to reach the same file.
                var path = $"{ConstantValues.AppDataConfig}\\{jsonName}.json";
                // Default Newtonsoft settings: no indentation and every public property, including
                // ImagePath and UpdateDateTime if the list came from SelectInfos.
                var str = JsonConvert.SerializeObject(ReceiveFileInfoList);
                File.WriteAllText(path, str);
            }
            catch (Exception ex)
            {
                // The whole exception, stack trace included, goes into the message through its
                // string form.
                _log.E(string.Format("Save|Failed to Save file. Exception:{0}", ex));
            }
        }

        #region Record receive file path
        /// <summary>
        /// Never returns null: a missing file, a file whose JSON is null, or any read or parse
        /// error all give a new empty collection, and only the last case is logged. A damaged file
        /// therefore looks like an empty history, and the next SaveReceiveFile writes a list
        /// holding only the new entry.
        /// </summary>
        private ObservableCollection<ReceiveFileInfo> ReadFromDisk(string jsonName)
        {
            var path = $"{ConstantValues.AppDataConfig}\\{jsonName}.json";
            // A missing file is the normal state before the first receive, so it is returned as
            // empty without logging.
            if (!File.Exists(path))
            {
                return new ObservableCollection<ReceiveFileInfo>();
            }

            try
            {
                // The ?? covers content that parses to null, such as the literal null, which
                // DeserializeObject returns without throwing.
                return JsonConvert.DeserializeObject<ObservableCollection<ReceiveFileInfo>>(File.ReadAllText(path))
                       ?? new ObservableCollection<ReceiveFileInfo>();
            }
            catch (Exception ex)
            {
                _log.E(string.Format("Read|Failed to read from file. Exception:{0}", ex));
                return new ObservableCollection<ReceiveFileInfo>();
            }
        }

        /// <summary>
        /// Records one finished receive for this instance's device: it picks a unique display name,
        /// measures the saved file, appends a row, rewrites the JSON, then notifies. savePath must
        /// name an existing file, because FileInfo.Length throws FileNotFoundException otherwise;
        /// nothing here catches it, so no row is added. deviceID is stored as given and is not
        /// compared with the instance's device.
        /// </summary>
        public void SaveReceiveFile(string hash, string fileName, string savePath, string deviceID)
        {
            // Suffix counter shared across all attempts, so each retry uses the next number.
            var i = 1;
            string receiveFileName = fileName;
            // Read fresh on every call, so rows written through other instances since the last
            // call are included.
            var ReceiveFileInfoList = ReadFromDisk(CurrentDeviceInfo.Name);
            // The while does the real work. On the first pass it advances receiveFileName until no
            // stored row has it, and on later passes its test is already false. With an empty list
            // the body never runs and the sender's name is kept.
            foreach (var item in ReceiveFileInfoList)
            {
                // Exact, case-sensitive comparison against file_name, so "A.txt" and "a.txt" count
                // as different names.
                while (ReceiveFileInfoList.ToList().Find(o => o.file_name == receiveFileName) != null)
                {
                    // Always splits the original fileName, not the current candidate, so suffixes
                    // replace each other instead of stacking: "a.txt" tries "a_1.txt", then
                    // "a_2.txt", never "a_1_1.txt".
                    var (name, ext) = SplitExtension(fileName);
                    // The dot is added back only when there was an extension. Traced: with stored
                    // names "a.txt" and "a_1.txt", an incoming "a.txt" gives "a_1.txt" (taken, i
                    // becomes 2), then "a_2.txt" (free). An incoming "notes" that is already
                    // stored becomes "notes_1".
                    receiveFileName = $"{name}" + $"_{i++}" + (ext.IsNullOrEmpty() ? "" : "." + ext);
                }
            }

            // Measures the file at savePath, where the received data landed, not the file named by
            // fileName.
            var fileInfo = new FileInfo(savePath);
            // update_time is DateTime.Now passed through GetTimeStamp and written as decimal text;
            // SelectInfos reverses it with GetDateTimeFromStamp and gets back the same clock
            // reading to the millisecond. file_size is fixed at receipt here, but SelectInfos
            // recalculates it from the file later.
            var info = new ReceiveFileInfo
            {
                hash = hash,
                file_name = receiveFileName,
                save_path = savePath,
                update_time = GetTimeStamp(DateTime.Now).ToString(),
                file_size = CountSize(fileInfo.Length),
                device_id = deviceID
            };

            // Built from the sender's fileName rather than the renamed one, so the event reports
            // the original extension with its leading dot, or an empty string when there is none.
            FileInfo fi = new FileInfo(fileName);
            // Reported before the row is appended and saved, so the event goes out even when the
            // later Save fails.
            AnalyticsHelper.TrackEvent("FileTransfer", "Receive", fi.Extension, "0");

            // Appended at the end, so the most recent row is last in the file; SelectInfos
            // reverses that order for display.
            ReceiveFileInfoList.Add(info);
            // Save rewrites the entire file from this list, so the JSON grows with every receive
            // and nothing here trims it.
            Save(CurrentDeviceInfo.Name, ReceiveFileInfoList);
            // The null-conditional call skips notification when nobody has subscribed; listeners
            // run synchronously on the caller's thread before this method returns.
            OnReceiveFileInfoListUpdated?.Invoke();
        }

        /// <summary>
        /// Removes every row whose save_path equals savePath exactly, not just the first, and saves
        /// and notifies only when at least one row was removed. It is reached directly or through
        /// the static OnReceiveFileDeleted callback, so with several instances alive each one runs
        /// it against its own device file.
        /// </summary>
        public void DeleteBySavePath(string savePath)
        {
            // Checked before any disk read, so a rejected path costs no I/O and raises no
            // notification.
            if (savePath.IsNullOrEmpty())
            {
                return;
            }

            bool result = false;
            // Works on a freshly read copy; removed rows leave the disk only when the Save below
            // runs.
            var ReceiveFileInfoList = ReadFromDisk(CurrentDeviceInfo.Name);
            for (int i = 0; i < ReceiveFileInfoList.Count; i++)
            {
                // Ordinal string equality, so the same file reached through another spelling of
                // its path, such as different letter case or a relative form, does not match.
                if (ReceiveFileInfoList[i].save_path == savePath)
                {
                    ReceiveFileInfoList.Remove(ReceiveFileInfoList[i]);
                    // Steps back after a removal because the following row has moved into slot i.
                    // With rows P, P, Q and savePath P: the first P is removed at 0, i returns to
                    // 0, the second P is removed, i returns to 0 again, and Q is kept. Without the
                    // step back, the second P would be skipped.
                    i--;
                    result = true;
                }
            }

            // Skipping the save when nothing matched avoids deleting and rewriting the file, and
            // avoids an update event with no change behind it.
            if (result)
            {
                Save(CurrentDeviceInfo.Name, ReceiveFileInfoList);
                OnReceiveFileInfoListUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Builds the display list. Rows whose save_path no longer exists are left out of the
        /// result but stay in the JSON file, so they reappear if the file comes back. The output is
        /// in reverse stored order, most recently recorded first, with the size recomputed from the
        /// file as it is now and an icon attached.
        /// </summary>
        public ObservableCollection<ReceiveFileInfo> SelectInfos()
        {
            var transPortHistory = new ObservableCollection<ReceiveFileInfo>();

            var ReceiveFileInfoList = ReadFromDisk(CurrentDeviceInfo.Name);

            foreach (var item in ReceiveFileInfoList)
            {
                // File.Exists is false for directories and when the path cannot be checked, so
                // such rows are hidden here even though GetImage has a folder case.
                if (File.Exists(item.save_path))
                {
                    // Uses the current length, so a file changed after receipt shows its new size
                    // instead of the stored file_size.
                    var fileInfo = new FileInfo(item.save_path);
                    // UpdateDateTime comes from update_time through the ToLong extension and
                    // GetDateTimeFromStamp; update_time itself is not copied, so a list built here
                    // and then passed to Save would write update_time as null.
                    var info = new ReceiveFileInfo
                    {
                        hash = item.hash,
                        file_name = item.file_name,
                        save_path = item.save_path,
                        UpdateDateTime = GetDateTimeFromStamp(item.update_time.ToLong()),
                        file_size = CountSize(fileInfo.Length),
                        device_id = item.device_id,
                        ImagePath = GetImage(item.save_path)
                    };

                    // Inserting at index 0 reverses the order: stored rows A, B, C come out as C,
                    // B, A.
                    transPortHistory.Insert(0, info);
                }
            }

            return transPortHistory;
        }

        /// <summary>
        /// Removes this device's JSON file outright, so ReadFromDisk then reports an empty history.
        /// It raises no update notification and, unlike Save, does not catch exceptions.
        /// </summary>
        public void DeleteInfos()
        {
            var path = $"{ConstantValues.AppDataConfig}\\{CurrentDeviceInfo.Name}.json";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Splits on the last dot, and the extension never includes the dot. "a.tar.gz" gives
        /// ("a.tar", "gz"); "readme" gives ("readme", ""); "name." gives ("name", "") because the
        /// last part is empty; ".bashrc" gives ("", "bashrc").
        /// </summary>
        private (string head, string ext) SplitExtension(string fileName)
        {
            var parts = fileName.Split('.');
            string ext = string.Empty;
            if (parts.Length > 1)
            {
                ext = parts[parts.Length - 1];
            }

            // Cutting ext.Length plus one character removes the extension and its dot from the end
            // of the original string, which keeps any earlier dots in the head.
            return (parts.Length > 1 ? fileName.Substring(0, fileName.Length - ext.Length - 1) : fileName, ext);
        }

        #endregion

        #region helper

        /// <summary>
        /// Returns the milliseconds between time and the fixed start value, rounded to a whole
        /// number and clamped below at zero. No time-zone conversion is applied, so the value
        /// follows the clock reading passed in. A time 1.5 seconds after the start gives 1500; any
        /// earlier time gives 0.
        /// </summary>
        public long GetTimeStamp(DateTime time)
        {
            TimeSpan span = (time - new DateTime(1970, 1, 1, 0, 0, 0, 0));
            // TotalMilliseconds is a double; Convert.ToInt64 rounds it to the nearest integer,
            // with ties to even, rather than truncating.
            long t = Convert.ToInt64(span.TotalMilliseconds);
            // Because of the clamp, every time before the start value reads back through
            // GetDateTimeFromStamp as the start value itself.
            t = t > 0 ? t : 0;
            return t;
        }

        /// <summary>
        /// Inverse of GetTimeStamp: adds the milliseconds to the same start value. 1500 gives a
        /// time 1.5 seconds after it; 0, which includes every clamped value, gives the start value.
        /// The result has Unspecified kind, and a count that goes past the DateTime range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DateTime GetDateTimeFromStamp(long timeStamp)
        {
            System.DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return startTime.AddMilliseconds(timeStamp);
        }

        /// <summary>
        /// Picks an icon for a path, checking in order for a folder, then a file with no extension
        /// or a .TXT extension, then the category table. Every branch reads
        /// Application.Current.Resources, so it must run where Application.Current is set. The as
        /// cast returns null when the key is missing or holds something other than a BitmapImage.
        /// </summary>
        public static BitmapImage GetImage(string filepath)
        {
            // Tested first because a folder path may still contain a dot, which would otherwise
            // send it down the extension lookup.
            if (Directory.Exists(filepath))
            {
                return Application.Current.Resources["FileTransfer-folder.png"] as BitmapImage;
            }

            FileInfo fi = new FileInfo(filepath);
            // FileInfo.Extension keeps the leading dot and covers only the part after the last
            // dot; upper-casing it matches the table, whose entries are upper case with a leading
            // dot.
            var ext = fi.Extension.ToUpper();
            // .TXT is handled here before the table, so it gets the generic file icon instead of
            // the one the text category maps to.
            if (ext.IsNullOrEmpty() || ext == ".TXT")
            {
                return Application.Current.Resources["FileTransfer-file.png"] as BitmapImage;
            }

            // Two-step lookup: ".MP3" finds the audio row, which maps to "FileTransfer-music.png".
            // An extension found in no row gives "other", which falls to the default case and then
            // the generic icon.
            var resourcesPath = GetImageResources(GetFileType(ext));

            return Application.Current.Resources[resourcesPath] as BitmapImage;
        }

        /// <summary>
        /// Maps a category from the types table to a resource key. Only page_layouts,
        /// raster_images, audio, spreadsheet, video, text and data have their own icons; every
        /// other category, "other" and any unknown string leave the switch and get the generic file
        /// icon at the end.
        /// </summary>
        public static string GetImageResources(string fileType)
        {
            switch (fileType)
            {
                case "page_layouts":
                    return "FileTransfer-pdf.png";
                case "raster_images":
                    return "FileTransfer-picture.png";
                // Cases that end in break reach the generic return after the switch, so listing a
                // category without a return behaves the same as leaving it out.
                case "vector_images":
                case "camera_raw_image":
                case "plugin":
                    break;
                case "audio":
                    return "FileTransfer-music.png";
                case "spreadsheet":
                    return "FileTransfer-excel.png";
                case "database":
                case "executables":
                case "game":
                case "cad":
                case "system":
                    break;
                case "encoded":
                    break;
                case "settings":
                    break;
                case "3dimages":
                    break;
                case "ebook":
                    break;
                case "compressed":
                    break;
                case "video":
                    return "FileTransfer-video.png";
                case "disk":
                    break;
                case "backup":
                    break;
                case "developer":
                    break;
                case "text":
                    return "FileTransfer-doc.png";
                // "data" is sent to the presentation icon; its list in the types table holds .PPT,
                // .PPTX and related formats alongside many others.
                case "data":
                    return "FileTransfer-ppt.png";
                case "gis":
                    break;
                case "web":
                    break;
                case "misc":
                    break;
                case "font":
                    break;
                default:
                    break;
            }

            return "FileTransfer-file.png";
        }

        /// <summary>
        /// Finds the first category whose list contains the extension as a whole entry. The key is
        /// the extension wrapped in commas; the list gets a comma in front so its first entry is
        /// wrapped too, and each list already ends in a comma so its last entry is covered. ".PNG"
        /// matches ",.PNG," in raster_images, but ".PN" matches nothing. The search is
        /// case-sensitive, so callers must pass the upper-case, dot-prefixed form that GetImage
        /// builds.
        /// </summary>
        public static string GetFileType(string extension)
        {
            var key = "," + extension + ",";
            // Rows are tried in table order, so an extension listed under two categories gets the
            // earlier one.
            for (int i = 0; i < types.GetLength(0); i++)
            {
                // With the table declared here with two columns, this test holds for every row; it
                // guards the read of column 1.
                if (types.GetLength(1) > 1)
                {
                    var fileType = types[i, 0];
                    if (("," + types[i, 1]).IndexOf(key) >= 0)
                    {
                        return fileType;
                    }
                }
            }

            // Returned for empty, unknown or differently cased extensions; GetImageResources has
            // no case for it, so it produces the generic icon.
            return "other";
        }

        /// <summary>
        /// Formats a byte count in binary units with at most two decimal places: 1000 gives "1000
        /// Byte", 1536 gives "1.5 KB", 5242880 gives "5 MB". The else-if chain covers every value,
        /// so the result is never empty, and a negative length falls into the first branch. The
        /// rounded number is formatted with the current culture, so the decimal separator follows
        /// the user's settings.
        /// </summary>
        public string CountSize(long length)
        {
            string result = "";
            if (length < 1024d)
            {
                result = length.ToString() + " Byte";
            }
            else if (length >= 1024d && length < 1048576d)
            {
                // The boundaries are 1024, 1024 squared and 1024 cubed. A value just under a
                // boundary rounds up within its own unit, so 1048575 bytes shows as "1024 KB"
                // rather than "1 MB".
                result = Math.Round(length / 1024d, 2).ToString() + " KB";
            }
            else if (length >= 1048576d && length < 1073741824d)
            {
                result = Math.Round(length / 1024d / 1024d, 2).ToString() + " MB";
            }
            else if (length >= 1073741824d)
            {
                // No unit above GB exists here, so a file of a terabyte or more reads as "1024 GB"
                // or higher.
                result = Math.Round(length / 1024d / 1024d / 1024d, 2).ToString() + " GB";
            }

            return result;
        }

        #endregion

        //get extension-type dictionary
        public static string[,] types = new string[,] {
            {
                "text",
                ".1ST,.ABW,.ADOC,.AIM,.ANS,.APKG,.APT,.ASCII,.ATY,.AWP,.AWT,.AWW,.BAD,.BBS,.BDP,.BDR,.BEAN,.BIB,.BIBTEX,.BNA,.BOC,.BTD,.BZABW,.CALCA,.CHARSET,.CHART,.CHORD,.CNM,.CRWL,.CYI,.DCA,.DFTI,.DGS,.DIZ,.DNE,.DOC,.DOCM,.DOCX,.DOCXML,.DOCZ,.DROPBOX,.DVI,.DX,.EIO,.EIT,.EML,.EMLX,.EMULECOLLECTION,.ETF,.EUC,.FADEIN.TEMPLATE,.FAQ,.FCF,.FDF,.FDX,.FDXT,.FGS,.FLR,.FODT,.FOUNTAIN,.FRT,.FWD,.FWDN,.GDOC,.GPN,.GTHR,.GV,.HBK,.HHT,.HWP,.HZ,.IIL,.IPSPOT,.JARVIS,.JIS,.JNP,.JOE,.JP1,.JRTF,.KES,.KLG,.KNT,.KON,.KWD,.LATEX,.LBT,.LIS,.LOG,.LP2,.LTR,.LUE,.LUF,.LWP,.LXFML,.LYT,.LYX,.MAN,.MBOX,.MCW,.MD5.TXT,.MELL,.MELLEL,.MNT,.MSG,.MWD,.MWP,.NDOC,.NGLOSS,.NJX,.NOTES,.NOW,.NWCTXT,.ODIF,.ODO,.ODT,.OFL,.OPEICO,.OPENBSD,.ORT,.OTT,.P7S,.PAGES,.PAGES-TEF,.PDPCMD,.PJT,.PLANTUML,.PMO,.PU,.PVJ,.PWDP,.PWDPL,.PWI,.PWR,.QDL,.QPF,.README,.RIS,.RTF,.RTFD,.RTX,.RVF,.RZN,.SAFETEXT,.SAM,.SAVE,.SCRIV,.SCRIVX,.SE,.SKCARD,.SLA,.SLA.GZ,.SSA,.STORY,.STRINGS,.STW,.SUBLIME-PROJECT,.SUBLIME-WORKSPACE,.SXG,.SXW,.TEMPLATE,.TEXT,.TEXTCLIPPING,.TM,.TPC,.TRELBY,.TVJ,.TXT,.U3I,.UNAUTH,.UNX,.UOF,.UOT,.UPD,.UTF8,.UTXT,.VNT,.VW,.WEBDOC,.WP,.WP4,.WP5,.WP6,.WP7,.WPA,.WPD,.WPS,.WRI,.WSD,.WTT,.WTX,.XBDOC,.XBPLATE,.XDL,.XWP,.XY,.XY3,.XYP,.XYW,.ZABW,.ZRTF,"
            },
            {
                "data",
                ".3DR,.3DT,.4DV,.AB1,.AB3,.ABCD,.ABP,.ADCP,.ADX,.AFT,.AIFB,.ALD,.ALI,.ANME,.AW,.BCI,.BDIC,.BGT,.BK,.BLB,.BLG,.BVP,.CAPT,.CELTX,.CKT,.CLP,.CNA,.CONTACT,.CSA,.CSV,.CTT,.CVN,.CWK,.CYO,.DAM,.DAS,.DBD,.DCMD,.DDC,.DDCX,.DFPROJ,.DII,.DMSP,.DOCKZIP,.DPN,.DRL,.DSZ,.DTR,.DVDPROJ,.DWI,.EBUILD,.EDI,.EFX,.EMB,.EMLXPART,.ENEX,.ENL,.EPW,.ER1,.EV,.EXIF,.EXX,.FA,.FASTA,.FCPEVENT,.FFWP,.FHC,.FLAME,.FLL,.FLO,.FMAT,.FMC,.FO,.FOB,.FOP,.FOX,.FRO,.FTW,.GAN,.GC,.GCW,.GCX,.GDT,.GEDCOM,.GGB,.GMS,.GPI,.GRA,.GRADE,.GRK,.GRR,.GTP,.GWK,.H12,.H13,.H16,.HDA,.HDF,.HDL,.HL,.HML,.HST,.I5Z,.ID2,.IGC,.II,.IIF,.IP,.IROCK,.ISF,.ITL,.ITM,.ITMSP,.ITN,.ITX,.IVT,.JDB,.JEF,.JNT,.JPH,.JRPRINT,.JUDE,.KEYCHAIN,.KID,.KPF,.KPP,.KPR,.KPX,.KPZ,.KTH,.L6T,.LCM,.LDIF,.LGH,.LGI,.LIB,.LIVEUPDATE,.LIX,.LLB,.LMS,.LP7,.LSL,.LW4,.MAI,.MBG,.MBX,.MC1,.MCDX,.MDJ,.MDSX,.MENC,.MEX,.MJK,.MMAP,.MMC,.MNK,.MNO,.MOSAIC,.MPH,.MPKT,.MPP,.MPT,.MTH,.MYI,.NCORX,.NDK,.NDX,.NETA,.NITF,.NMIND,.NOT,.NOTEBOOK,.NP,.NPT,.OAB,.ODP,.ODX,.OEACCOUNT,.OFC,.OFT,.OFX,.OND,.ONE,.OO3,.OPX,.OTL,.OTLN,.OTP,.OVA,.OVF,.PAB,.PC,.PCAP,.PCAPNG,.PCB,.PCR,.PDAS,.PDX,.PFC,.PHM,.PHOTOSLIBRARY,.PJ2,.PJM,.PKA,.PKB,.PKH,.PKS,.PKT,.POT,.POTM,.POTX,.PPS,.PPSM,.PPSX,.PPT,.PPTM,.PPTX,.PRJ,.PRO5PLX,.PRS,.PST,.PTZ,.PXJ,.QB2009,.QB2011,.QB2012,.QB2013,.QB2014,.QBW,.QDFM,.QFX,.QMTF,.QPB,.QUICKEN2015,.QUICKEN2017,.QUICKENDATA,.QVW,.RAL,.RBT,.RCG,.RET,.RGE,.RGO,.RNQ,.ROADTRIP,.RODZ,.ROU,.RSW,.RVT,.S85,.SC45,.SCD,.SDP,.SEO,.SGML,.SHW,.SKV,.SKX,.SLE,.SNAG,.SPV,.SQ,.SQR,.STK,.STYK,.STYKZ,.SWK,.SXI,.T05,.T06,.T07,.T08,.T09,.T10,.T11,.T12,.T13,.T16,.TA6,.TAR,.TAX2008,.TAX2009,.TAX2010,.TAX2011,.TAX2013,.TAX2015,.TAX2016,.TB,.TDA,.TE3,.TEF,.TET,.TFA,.TFD,.TKFL,.TMX,.TOPC,.TPB,.TRA,.TRD,.TRK,.TSV,.TT10,.TT12,.TT13,.TT16,.TTK,.TWB,.TWH,.TXA,.TXD,.U10,.UCCAPILOG,.ULF,.ULZ,.UPOI,.UVF,.UWL,.VCE,.VCF,.VCS,.VDB,.VI,.VMT,.VOK,.VRD,.VSCONTENT,.VSX,.VXML,.WAB,.WB3,.WINDOWSLIVECONTACT,.WJR,.WNK,.WTB,.XDNA,.XDP,.XEM,.XFD,.XFDF,.XFO,.XLC,.XLF,.XLT,.XMCD,.XMLPER,.XPG,.XPJ,.XRDML,.XRP,.XSL,.XSLT,.ZDC,"
            },
            {
                "audio",
                ".3GA,.4MP,.5XB,.5XE,.5XS,.669,.8SVX,.A2B,.A2I,.A2P,.A2T,.AA3,.AAC,.AAX,.AC3,.ACD-BAK,.ACD-ZIP,.ACM,.ADG,.ADTS,.AFC,.AGM,.AGR,.AHX,.AIFC,.AIFF,.AIMPPL,.AKP,.ALAW,.ALC,.ALS,.AMR,.AMXD,.AMZ,.ANG,.AOB,.AT3,.AU,.AUD,.AUP,.AVASTSOUNDS,.AY,.BAND,.BAP,.BDD,.BIDULE,.BUN,.BWF,.BWG,.BWW,.CAFF,.CDA,.CDDA,.CDO,.CFA,.CGRP,.CIDB,.CKB,.CKF,.CONFORM,.COPY,.CTS,.CWB,.CWP,.DEWF,.DF2,.DFC,.DIG,.DJR,.DLS,.DM,.DMSA,.DMSE,.DS2,.DSM,.DTM,.DTS,.DTSHD,.DVF,.DW,.EFA,.EFE,.EFK,.EFQ,.EFS,.EFV,.EMP,.EMX,.EMY,.EOP,.ESPS,.EXPRESSIONMAP,.EXS,.F2R,.F32,.F3R,.F4A,.F64,.FEV,.FLAC,.FLM,.FPA,.FRG,.FTM,.FTMX,.FZF,.FZV,.G721,.G723,.G726,.GBS,.GIG,.GMC,.GP5,.GPBANK,.GPK,.GROOVE,.GSF,.GSFLIB,.H3B,.H3E,.H4B,.H4E,.H5B,.H5E,.H5S,.HBB,.HSB,.IAA,.IFF,.IGP,.ISMA,.IT,.ITI,.ITLS,.K26,.KAR,.KFN,.KMP,.KOZ,.KRZ,.KSC,.KT2,.KT3,.LA,.LOGIC,.LOGICX,.LSO,.LVP,.LWV,.M3U,.M3U8,.M4A,.M4B,.M4P,.M4R,.M5P,.MA1,.MDR,.MED,.MIDI,.MINIGSF,.MINIPSF,.MINIPSF2,.MINIUSF,.MKA,.MLP,.MMLP,.MMPZ,.MO3,.MOGG,.MP1,.MP2,.MP3,.MP_,.MPA,.MPC,.MPDP,.MPGA,.MSCZ,.MSV,.MT2,.MTE,.MTI,.MTM,.MTP,.MU3,.MUSX,.MUX,.MX3,.MX4,.MX5,.MX5TEMPLATE,.MXL,.MXMF,.MYR,.NARRATIVE,.NKB,.NKC,.NKI,.NKM,.NKS,.NKX,.NML,.NMSV,.NOTE,.NRA,.NRT,.NSA,.NST,.NTN,.NVF,.OBW,.OGA,.OGG,.OKT,.OMA,.OMX,.OPUS,.OVE,.OVW,.PANDORA,.PCA,.PCAST,.PCG,.PCM,.PEAK,.PEK,.PJUNOXL,.PKF,.PLS,.PLST,.PNA,.PNO,.PSF1,.PSF2,.PTCOP,.PTXT,.Q1,.Q2,.QCP,.R1M,.RA,.RAM,.RAX,.RCY,.RFL,.RGRP,.RIP,.RMI,.RMJ,.RMX,.RNG,.RNS,.ROL,.RSF,.RSN,.RSO,.RTA,.RTI,.RX2,.S3I,.S3M,.SAP,.SBI,.SC2,.SCS11,.SD,.SD2,.SDAT,.SES,.SESX,.SF2,.SFK,.SFL,.SFPACK,.SFZ,.SGP,.SHN,.SIB,.SMA,.SMPX,.SND,.SNG,.SONG,.SOU,.SPPACK,.SPRG,.SSEQ,.SSND,.STAP,.SVQ,.SWA,.SXT,.SYH,.SYW,.SYX,.THX,.TRAK,.TTA,.TXW,.UAX,.ULT,.UNI,.USFLIB,.UST,.UW,.UWF,.VAG,.VAP,.VC3,.VIP,.VLC,.VOC,.VOXAL,.VPL,.VPW,.VQF,.VRF,.VSQ,.VSQX,.VYF,.W64,.WAV,.WAVE,.WAX,.WEM,.WFB,.WFM,.WFP,.WMA,.WOW,.WPROJ,.WUS,.WUT,.WV,.WVC,.WWU,.XBMML,.XFS,.XM,.XMU,.XMZ,.XPF,.XRNS,.XSP,.XSPF,.YOOKOO,.ZPL,.ZVD,"
            },
            {
                "video",
                ".264,.3G2,.3GP,.3GP2,.3GPP,.3GPP2,.3MM,.3P2,.60D,.787,.89,.AAF,.AEC,.AEPX,.AET,.AETX,.AJP,.ALE,.AM,.AMC,.AMV,.ANX,.AQT,.ARCUT,.ARF,.ASF,.ASX,.AVC,.AVCHD,.AVD,.AVI,.AVM,.AVP,.AVV,.AWLIVE,.AXM,.AXV,.BDM,.BDMV,.BDT2,.BDT3,.BNP,.BS4,.BSF,.BU,.BVR,.BYU,.CAMPROJ,.CAMREC,.CAMV,.CED,.CINE,.CIP,.CLK,.CLPI,.CMMP,.CMMTPL,.CMPROJ,.CMREC,.CMV,.CPVC,.CVC,.CX3,.D2V,.D3V,.DAV,.DCE,.DCK,.DDAT,.DIR,.DIVX,.DMSD,.DMSD3D,.DMSM,.DMSM3D,.DMSS,.DMX,.DNC,.DPA,.DPG,.DREAM,.DV,.DV-AVI,.DV4,.DVDMEDIA,.DVR,.DVR-MS,.DVX,.DXR,.DZM,.DZP,.DZT,.EDL,.EVO,.EXO,.EYE,.EYETV,.F4F,.F4M,.F4P,.F4V,.FBR,.FBZ,.FCARCH,.FCPROJECT,.FFD,.FFM,.FLC,.FLH,.FLI,.FLIC,.FLV,.FPDX,.FTC,.G2M,.G64,.GCS,.GFP,.GIFV,.GL,.GOM,.GRASP,.GTS,.GVI,.GVP,.H264,.HDMOV,.HDV,.HKM,.IFO,.IMOVIELIBRARY,.IMOVIEMOBILE,.IMOVIEPROJ,.IMOVIEPROJECT,.IRCP,.IRF,.ISMC,.ISMCLIP,.ISMV,.IVA,.IVF,.IVS,.IZZ,.IZZY,.JMV,.JTS,.JTV,.K3G,.KDENLIVE,.KMV,.KTN,.LREC,.LRV,.LSX,.LVIX,.M15,.M1PG,.M1V,.M21,.M2A,.M2T,.M2TS,.M2V,.M4E,.M4U,.M4V,.M75,.MANI,.META,.MJ2,.MJP,.MJPEG,.MJPG,.MK3D,.MKV,.MMV,.MNV,.MOB,.MODD,.MOFF,.MOI,.MOOV,.MOV,.MOVIE,.MP21,.MP2V,.MP4,.MP4.INFOVID,.MP4V,.MPE,.MPEG,.MPEG1,.MPEG2,.MPEG4,.MPG,.MPG2,.MPG4,.MPGINDEX,.MPL,.MPLS,.MPROJ,.MPSUB,.MPV,.MPV2,.MQV,.MSDVD,.MSWMM,.MT2S,.MTV,.MVB,.MVE,.MVEX,.MVP,.MVY,.MXV,.MYS,.N3R,.NCOR,.NFV,.NSV,.NTP,.NUT,.NUV,.OGM,.OGV,.OGX,.ORV,.OSP,.OTRKEY,.PGI,.PHOTOSHOW,.PIV,.PLAYLIST,.PLPROJ,.PPJ,.PREL,.PRO4DVD,.PRO5DVD,.PROQC,.PRPROJ,.PRTL,.PSH,.PSSD,.PVA,.PXV,.QT,.QTCH,.QTINDEX,.QTL,.QTM,.QTZ,.R3D,.RCPROJECT,.RCREC,.RCUT,.REC,.RM,.RMD,.RMV,.RMVB,.ROQ,.RSX,.RUM,.RV,.RVID,.RVL,.SAN,.SBT,.SBZ,.SCREENFLOW,.SDV,.SEDPRJ,.SFERA,.SFVIDCAP,.SIV,.SMIL,.SMK,.SML,.SMV,.SNAGPROJ,.SQZ,.SRT,.SVI,.SWF,.SWI,.SWT,.TDA3MT,.TDT,.TDX,.THEATER,.TID,.TIVO,.TIX,.TOD,.TP,.TP0,.TPD,.TPR,.TREC,.TRP,.TTXT,.TVLAYER,.TVRECORDING,.TVS,.TVSHOW,.USM,.V264,.VBC,.VC1,.VCPF,.VCR,.VCV,.VDR,.VEP,.VF,.VFT,.VFW,.VFZ,.VGZ,.VID,.VIDEO,.VIEWLET,.VIV,.VIVO,.VIX,.VLAB,.VMLF,.VMLT,.VP3,.VP6,.VP7,.VPJ,.VR,.VRO,.VS4,.VSE,.VTT,.WCP,.WEBM,.WFSP,.WGI,.WLMP,.WM,.WMD,.WMMP,.WMV,.WMX,.WP3,.WSVE,.WTV,.WVM,.WVX,.WXP,.XEJ,.XEL,.XESC,.XFL,.XLMV,.XMV,.XVID,.Y4M,.YOG,.ZEG,.ZMV,"
            },
            {
                "ebook",
                ".ACSM,.APNX,.AVA,.AZW,.AZW1,.AZW3,.AZW4,.BKK,.BPNUEB,.CBC,.CEB,.DNL,.EA,.EAL,.EBK,.EPUB,.ETD,.FB2,.FKB,.HAN,.HTML0,.HTMLZ,.HTXT,.HTZ4,.HTZ5,.IBOOKS,.KOOB,.LRX,.MART,.MBP,.MOBI,.NCX,.NVA,.OEBZIP,.OPF,.ORB,.PHL,.PML,.PMLZ,.POBI,.QMK,.RZB,.RZS,.TK3,.TPZ,.TR,.TR3,.WEBZ,"
            },
            {
                "3dimages",
                ".3D2,.3D4,.3DA,.3DF,.3DM,.3DMF,.3DMK,.3DON,.3DP,.3DV,.3DW,.3DX,.3DXML,.3MF,.A2C,.A3D,.A8S,.ALBUM,.AN8,.ANIMSET,.ANIMSET_INGAME,.ANM,.AOF,.ASAT,.ATF,.ATL,.ATM,.B3D,.BIP,.BLEND,.BR3,.BR4,.BR5,.BR6,.BR7,.BTO,.BVH,.C3Z,.C4D,.CCB,.CG,.CG3,.CGA,.CGFX,.CHRPARAMS,.CM2,.CMOD,.CMZ,.CRF,.CRZ,.D3D,.DAE,.DAZ,.DBL,.DDD,.DFS,.DRF,.DSA,.DSE,.DSI,.DSO,.DSV,.DUF,.DWF,.E57,.F3D,.FACEFX,.FACEFX_INGAME,.FBX,.FC2,.FCZ,.FG,.FPE,.FPF,.FPJ,.FRY,.FSH,.FSQ,.FUN,.FXA,.FXS,.GEO,.GLF,.GLM,.GMMOD,.GMT,.GRN,.HD2,.HDZ,.HIP,.HIPNC,.HLSL,.HR2,.HRZ,.HXN,.IFC,.IGES,.IGI,.IGM,.IK,.IRR,.IRRMESH,.IV,.IVE,.J3O,.KFM,.KMC,.KMCOBJ,.KTZ,.LDM,.LLM,.LND,.LP,.LPS,.LT2,.LTZ,.LWO,.LWS,.LXF,.LXO,.M3,.M3D,.MA,.MAKERBOT,.MAXC,.MC5,.MC6,.MCZ,.MD5ANIM,.MD5CAMERA,.MD5MESH,.MDD,.MEB,.MESH,.MGF,.MNM,.MOT,.MPJ,.MQO,.MRML,.MS3D,.MTL,.MU,.MXM,.MXS,.N2,.N3D,.NFF,.NIF,.NM,.NSBTA,.OBP,.OBZ,.OCT,.OFF,.OGF,.OL,.P21,.P2Z,.P3L,.P3M,.P3R,.P5D,.PHY,.PIGM,.PIGS,.PL0,.PL2,.PPZ,.PREFAB,.PRIMITIVES,.PRIMITIVES_PROCESSED,.PSK,.PZ2,.PZ3,.PZZ,.RAY,.RCS,.RDS,.S3G,.SC4MODEL,.SGN,.SH3D,.SH3F,.SI,.SKL,.SKP,.STEP,.STO,.TCN,.TDDD,.TGO,.THING,.THL,.TME,.TMO,.TRI,.TRUCK,.TS1,.TVM,.U3D,.UMS,.V3D,.V3O,.VAC,.VISUAL,.VISUAL_PROCESSED,.VRL,.VS,.VSH,.VSO,.VUE,.VVD,.W3D,.WFT,.WRL,.WRP,.WRZ,.X,.X3D,.X3G,.XAF,.XMM,.XOF,.XRF,.XSF,.XSI,.XV0,.YAODL,.YDL,.Z3D,.ZT,"
            },
            {
                "raster_images",
                ".2BP,.36,.411,.73I,.8CA,.8CI,.8PBS,.8XI,.9.PNG,.ACCOUNTPICTURE-MS,.ACORN,.ADC,.AFX,.AGIF,.AGP,.AIC,.AIS,.ALBM,.APM,.APNG,.APX,.ARTWORK,.AVATAR,.AWD,.BLKRT,.BM2,.BMP,.BMQ,.BMX,.BRK,.BRN,.BRT,.BSS,.BTI,.BW,.C4,.CALS,.CAN,.CD5,.CDC,.CDG,.CE,.CID,.CIMG,.CIN,.CIT,.CMR,.COLZ,.CPBITMAP,.CPC,.CUT,.DDB,.DDS,.DGT,.DIB,.DICOM,.DJV,.DJVU,.DM3,.DMI,.DRZ,.DTW,.DVL,.ECW,.EXR,.FAC,.FACE,.FAL,.FBM,.FITS,.FLIF,.FPOS,.FPPX,.FPX,.G3,.GCDP,.GFB,.GFIE,.GGR,.GIF,.GIH,.GIM,.GMBCK,.GMSPR,.GRO,.GROB,.GRY,.HDP,.HDRP,.HF,.HPI,.HR,.HRF,.I3D,.IC1,.IC2,.IC3,.ICB,.ICN,.ICON,.ICPR,.ILBM,.IMJ,.IPHOTOPROJECT,.IPICK,.IPX,.ITC2,.ITHMB,.IVUE,.IWI,.J2C,.J2K,.JB2,.JBF,.JBG,.JBIG,.JBIG2,.JBMP,.JBR,.JFI,.JFIF,.JIA,.JIF,.JIFF,.JNG,.JP2,.JPC,.JPD,.JPE,.JPEG,.JPF,.JPG,.JPG2,.JTF,.JWL,.JXR,.KDI,.KDK,.KFX,.KIC,.KODAK,.KPG,.LB,.LBM,.LIF,.LJP,.LRPREVIEW,.LZP,.MAC,.MBM,.MCS,.MIC,.MIFF,.MIP,.MNG,.MNR,.MPO,.MRB,.MRXS,.MSK,.MXI,.MYL,.NCR,.NCT,.NEO,.NLM,.NOL,.OC3,.OC4,.OC5,.OCI,.ODI,.OPLC,.OTA,.OTB,.OTI,.OZB,.OZJ,.OZT,.PAL,.PANO,.PAP,.PBM,.PC1,.PC2,.PCD,.PCX,.PDD,.PDN,.PE4,.PGF,.PGM,.PI1,.PI2,.PI3,.PI4,.PI5,.PI6,.PIC,.PICNC,.PICT,.PICTCLIPPING,.PISKEL,.PIXADEX,.PJPEG,.PJPG,.PNC,.PNG,.PNI,.PNM,.PNT,.PNTG,.POP,.POV,.PP4,.PP5,.PRW,.PSD,.PSDX,.PSE,.PSPBRUSH,.PSPIMAGE,.PTEX,.PTK,.PWP,.PX,.PXICON,.PXM,.PXR,.PYXEL,.PZA,.PZP,.PZS,.QMG,.QTI,.QTIF,.RCU,.RGB,.RGBA,.RGF,.RIC,.RIF,.RIFF,.RIX,.RLE,.RLI,.RPF,.RRI,.RSB,.RSR,.RTL,.RVG,.S2MV,.SAI,.SCG,.SCI,.SCP,.SCU,.SEP,.SFF,.SFW,.SGD,.SGI,.SHG,.SKITCH,.SKM,.SKYPEEMOTICONSET,.SOB,.SPA,.SPIFF,.SPJ,.SPP,.SPRITE2,.SPU,.SR,.SUMO,.SUN,.SUNIFF,.SVA,.SVM,.T2B,.TAAC,.TARGA,.TB0,.TBN,.TFC,.TG4,.TGA,.THUMB,.TIF,.TIFF,.TM2,.TN,.TN1,.TN2,.TN3,.TNY,.TRIF,.TSR,.TUB,.UFO,.UGA,.UGOIRA,.URT,.USERTILE-MS,.VDA,.VFF,.VIC,.VICAR,.VIFF,.VNA,.VPE,.VRIMG,.VRPHOTO,.VSS,.WB0,.WB1,.WB2,.WBC,.WBD,.WBMP,.WBP,.WBZ,.WEBP,.WI,.WIC,.WMP,.WVL,.XBM,.XCF,.XPM,.XWD,.YSP,.ZIF,"
            },
            {
                "vector_images",
                ".AC5,.AC6,.AF2,.AF3,.AFDESIGN,.AI,.ARTB,.CAG,.CDD,.CDDZ,.CDMM,.CDMT,.CDMTZ,.CDMZ,.CDS,.CDSX,.CDTX,.CGM,.CIL,.CLARIFY,.CMX,.CNV,.CSY,.CV5,.CVG,.CVS,.CVX,.DCS,.DDRW,.DED,.DESIGN,.DHS,.DIA,.DPP,.DRAWING,.DRAWIT,.DRW,.EGC,.EMZ,.EP,.EPS,.EPSF,.ESC,.EZDRAW,.FH10,.FH11,.FH3,.FH4,.FH5,.FH6,.FH7,.FH8,.FH9,.FHD,.FIF,.FT10,.FT11,.FT7,.FT8,.FT9,.FXG,.GDRAW,.GKS,.GLOX,.GLS,.GRAFFLE,.GSTENCIL,.GTEMPLATE,.HGL,.HPG,.HPGL,.HPL,.IGT,.IGX,.LMK,.MGC,.MGCB,.MGMF,.MGMT,.MGMX,.MGS,.MGTX,.MMAT,.MVG,.NAP,.ODG,.OTG,.OVP,.OVR,.PD,.PEN,.PFD,.PFV,.PLT,.POBJ,.PS,.PSID,.RDL,.SCV,.SDA,.SK1,.SK2,.SKETCH,.SLDDRT,.SNAGITSTAMPS,.SNAGSTYLES,.SSK,.STN,.SVG,.SVGZ,.TLC,.TNE,.UFR,.VBR,.VML,.VSD,.VSDM,.VSDX,.VSTM,.VSTX,.WMF,.WPG,.WPI,.XMIND,.XMMAP,.YAL,.ZGM,"
            },
            {
                "camera_raw_image",
                ".3FR,.BAY,.CRW,.CS1,.CXI,.DNG,.EIP,.FFF,.IIQ,.J6I,.K25,.MEF,.MOS,.MRW,.NEF,.NRW,.ORF,.RAF,.RW2,.RWL,.SR2,.SRW,.X3F,"
            },
            {
                "page_layouts",
                ".4UI,.ANH,.ANTMPL,.AO,.ARTICLE,.AVERY,.BCF,.BIZ,.BOOK,.BOOKTEMPLATE,.BPF,.BTW,.CADOC,.CAJ,.CBF,.CD2,.CDML,.CEDPRJ,.CH3,.CL2ARC,.CL2DOC,.CL2LYT,.CL2TPL,.CLD,.CLKB,.CLKBD,.CLKC,.CLKD,.CLT,.CNDX,.COMIC,.COMICDOC,.COMICLIFE,.COMPOSITIONTEMPLATE,.CONSIS,.COV,.CPE,.CPH,.CRTR,.CVW,.CW,.DE,.DMTEMPLATE,.DOT,.DOTM,.DOTX,.DPD,.DRMX,.DRMZ,.DTL,.DTP,.DTX,.DWDOC,.EDDX,.EDRWX,.EL4,.ENV,.FADEIN,.FCDT,.FD2,.FGC,.FLB,.FLOWCHART,.FOLIO,.FORM,.FR3,.FRDOC,.FRF,.FSD,.GSLIDES,.GWB,.HCR,.HFD,.HFT,.HMK,.HPD,.HPT,.HWDT,.ICAP,.ICML,.ICMT,.IDAP,.IDML,.IDMS,.IDPK,.IFD,.ILDOC,.IMM,.IMTX,.IMX,.INCD,.INCT,.INCX,.IND,.INDB,.INDD,.INDL,.INDP,.INDS,.INDT,.INFOPATHXML,.ISALE,.ISALETEMPLATE,.ISALLIC,.ISD,.JTP,.LAB,.LBL,.LLD,.LMA,.LPDF,.LSC,.MAILSTATIONERY,.MARS,.MBBK,.MCSP,.MCSX,.MDI,.MFP,.MFT,.MGA,.MML,.MTC,.MVDX,.MVTX,.NPP,.NUD,.OLA,.OO3TEMPLATE,.OPD,.OXPS,.P65,.PA,.PCL,.PCT,.PDER,.PDF,.PDFXML,.PDG,.PDH,.PDW,.PDWR,.PDZ,.PFF,.PGS,.PM4,.PM5,.PM6,.PNH,.PPP,.PPX,.PRN,.PSG,.PSPROJ,.PSR,.PUBLICATION,.PZF,.PZFX,.Q3C,.QPT,.QXB,.QXD,.QXP,.QXT,.RELS,.RFD,.RLF,.RMR,.RPC,.RPTR,.RWT,.SCUT4,.SIMP,.SJD,.SMMX,.SNP,.SP,.SPL7,.STUDIO,.STUDIO3,.SUBLIME-SNIPPET,.T2D,.TOTALSLAYOUT,.TP3,.VFC,.WEBTEMPLATE,.WEBTHEME,.WLP,.WMGA,.WWF,.XDW,.XIF,.XMT,.XPS,.XSN,.XZFX,.ZDL,.ZDP,.ZFX,.ZNO,"
            },
            {
                "spreadsheet",
                ".CELL,.DFG,.DIS,.EDX,.EDXZ,.FODS,.GNM,.GNUMERIC,.GSHEET,.HCDT,.IMP,.NCSS,.NMBTEMPLATE,.NUMBERS,.NUMBERS-TEF,.QPW,.SXC,.TMVT,.UOS,.WKI,.WKS,.WKU,.WQ1,.WQ2,.XL,.XLR,.XLS,.XLSB,.XLSHTML,.XLSM,.XLSMHTML,.XLSX,.XLTHTML,.XLTM,.XLTX,"
            },
            {
                "database",
                ".$ER,.4DD,.4DL,.^^^,.ABCDDB,.ABX,.ACCDB,.ACCDC,.ACCDE,.ACCDR,.ACCDT,.ACCDW,.ACCFT,.ADE,.ADN,.ADP,.ALF,.BTR,.CDB,.CKP,.CRYPT12,.CRYPT5,.CRYPT6,.CRYPT7,.CRYPT8,.CRYPT9,.DACONNECTIONS,.DACPAC,.DAD,.DADIAGRAMS,.DASCHEMA,.DB-SHM,.DB-WAL,.DB.CRYPT12,.DB.CRYPT8,.DB3,.DBT,.DBV,.DCB,.DDL,.DLIS,.DP1,.DQY,.DTSX,.ECO,.ECX,.EDB,.EPIM,.FIC,.FLEXOLIBRARY,.FM5,.FMP12,.FMPSL,.FOL,.FP4,.FP5,.FP7,.GDB,.GRDB,.GWI,.HDB,.HIS,.IB,.IHX,.ITDB,.ITW,.JET,.KDB,.KEXI,.KEXIC,.KEXIS,.LGC,.LWX,.MAF,.MAQ,.MARSHAL,.MAV,.MAW,.MDB,.MDBHTML,.MDN,.MDT,.MFD,.MPD,.MWB,.MYD,.NDF,.NNT,.NRMLIB,.NS2,.NS3,.NS4,.NV,.NWDB,.NYF,.ODB,.OQY,.ORX,.OWC,.P96,.P97,.PAN,.PNZ,.QRY,.QVD,.RCTD,.RODX,.RPD,.RSD,.SAS7BDAT,.SPQ,.SQL,.SQLITE,.SQLITE3,.SQLITEDB,.TE,.TEACHER,.TRC,.TRM,.UDB,.UDL,.V12,.VIS,.WMDB,.XLD,.XMLFF,"
            },
            {
                "executables",
                ".0XE,.73K,.89K,.8CK,.A6P,.A7R,.ACTC,.ACTION,.ACTM,.AHK,.AIR,.APK,.APP,.APPLESCRIPT,.ARSCRIPT,.ASB,.AZW2,.BA_,.BAT,.BEAM,.CACTION,.CELX,.CGI,.CMD,.COF,.COFFEE,.COM,.COMMAND,.CYW,.DLD,.E_E,.EAR,.EBM,.EBS,.EBS2,.EHAM,.EPK,.ES,.ESH,.EX4,.EX5,.EX_,.EXE,.EXE1,.EXOPC,.EZS,.FAS,.FKY,.FRS,.GADGET,.GPE,.GPU,.HMS,.HTA,.IIM,.IPA,.ISU,.JAR,.JSE,.JSX,.KIX,.KSH,.KX,.LO,.LS,.M3G,.MAM,.MEL,.MIO,.MRC,.MRP,.MS,.MXE,.N,.NEXE,.ORE,.OSX,.OTM,.PAF,.PAF.EXE,.PHAR,.PIF,.PLSC,.PVD,.PWC,.PYC,.PYO,.QIT,.RBX,.RFU,.RGS,.RPJ,.RXE,.S2A,.SCAR,.SCPT,.SCPTD,.SCRIPT,.SEED,.SHB,.TMS,.U3P,.UPX,.VBE,.VBS,.VBSCRIPT,.VEXE,.VLX,.VXP,.WIZ,.WORKFLOW,.WPM,.WS,.WSF,.WSH,.X86,.XBAP,.XLM,.XQT,.XYS,.ZL9,"
            },
            {
                "game",
                ".3DSX,.68K,.AAO,.ACWW,.ACX,.AGE3REC,.AGE3SAV,.AGE3SCN,.AGE3XREC,.AGE3XSAV,.AGE3YREC,.AGE3YSAV,.AM1,.ARCH00,.ARP,.BA2,.BAR,.BEJEWELED2DELUXESAVEDGAME,.BFG,.BFS,.BIC,.BIG,.BIQ,.BLACKHAWKSTRIKER2,.BLASTERBALL3SAVEDGAME,.BLORB,.BLP,.BLS,.BMD,.BME,.BMS,.BNS,.BO2,.BO3,.BOOKWORMDELUXESAVEDGAME,.BRRES,.BSA,.BSB,.BSP,.BUS,.BZW,.CARC,.CBH,.CBV,.CDP,.CDP2,.CGF,.CHD,.COL,.COMPILED,.COURSE,.CPN,.CRP,.CTX,.CTY,.DAT_NEW,.DAZIP,.DL,.DM_82,.DM_83,.DM_84,.DMO,.DNF,.DNS,.DOL,.DUC,.DV2,.DXS,.E2GM,.EGM,.ENG,.ESCAPE,.ESG,.ESM,.ESP,.FC2MAP,.FCM,.FF,.FGD,.FL,.FML,.FOMOD,.FORGE,.FOS,.FPS,.FRZ,.FS2,.FSSAVE,.FUK,.G3X,.GALAXY,.GAM,.GAME,.GB,.GBA,.GBASKIN,.GBC,.GBCSKIN,.GCF,.GCI,.GCM,.GDG,.GDI,.GEN,.GFX,.GMA,.GMRES,.GR2,.GSC,.H3M,.H4R,.H5U,.HIT,.HOG,.HONMOD,.HOT,.HUM,.IBT,.IDX0,.IDX255,.INFORM,.IPL,.IPS,.ISR,.IWD,.J2I,.J2L,.JAP,.JG4,.JMF,.KODU,.KWREPLAY,.LDW,.LGP,.LITEMOD,.LL,.LMP,.LMU,.LOVE,.LSD,.LSW,.LUXB,.MAE,.MAHJONGTITANSSAVE-MS,.MAPLET,.MASSEFFECTPROFILE,.MASSEFFECTSAVE,.MCA,.MCSERVER,.MD3,.MENU,.MGL,.MGX,.MII,.MINESWEEPERSAVE-MS,.MIS,.MP2M,.MP2S,.MPM,.MPQ,.MRS,.MUL,.MWL,.N3PMESH,.N64,.NAR,.NARC,.NAV,.NCF,.NDS,.NES,.NGAGE,.NGP,.NL2SCRIPT,.NLTRACK,.NPA,.NS1,.NSBCA,.NSBMD,.NSBTX,.NTRK,.OMOD,.OSK,.OSR,.OSZ,.OVH,.OVL,.P3T,.PAPA,.PBN,.PBP,.PCC,.PCSAV,.PEG,.PGN,.PHN,.PIG,.PK3,.PK4,.PKX,.PLAYER,.PLAYMISSION,.PLR,.PQHERO,.PRK,.PSSG,.PWF,.PXP,.QWD,.RADQ,.RBXL,.RBXM,.RBXMX,.REP,.RFM,.RGD,.RGSS3A,.RGSSAD,.RPGPROJECT,.RPL,.RTTEX,.RVDATA,.RVDATA2,.RVPROJ,.RVPROJ2,.RXDATA,.S2Z,.SAD,.SAMI,.SC2ARCHIVE,.SC2ASSETS,.SC2BANK,.SC2DATA,.SC2MA,.SC2MAP,.SC2MOD,.SC2REPLAY,.SC2SAVE,.SC4,.SC4DESC,.SC4LOT,.SCHEMATIC,.SCS,.SCWORLD,.SD7,.SDZ,.SFAR,.SG0,.SGA,.SGB,.SGF,.SGPBPRJ,.SII,.SIMS2PACK,.SIMS3,.SIMS3PACK,.SLI,.SMC,.SMRAILROADSSAVEDGAME,.SMZIP,.SOEPSX,.SPB,.SPLANE,.SQF,.SRM,.STENCYL,.SV5,.SVS,.TBM,.TED,.TIGER,.TIM,.TOR,.TTARCH,.TWT,.UASSET,.UC,.UDK,.UKX,.UMD,.UMOD,.UMX,.UNF,.UNITY,.UNITY3D,.UNITYPROJ,.UNR,.UOP,.UPK,.UPS,.USA,.USX,.UT2,.UT2MOD,.UT3,.UT4MOD,.UTC,.UTX,.UVX,.UXX,.V64,.VCM,.VFS0,.VMV,.VPK,.W3G,.W3M,.W3N,.W3X,.W3Z,.WAD,.WAGAME,.WAM,.WBT,.WHIRLD,.WORLD,.WOTREPLAY,.WTD,.WTF,.WZ,.XBE,.XDS,.XEN,.XEX,.XMB,.XNB,.XOM,.XP3,.XPK,.XS,.YCM,.YDC,.YDK,.YDR,.Z2F,.Z3,.Z4,.Z5,.Z64,.ZBLORB,.ZMAP,.ZS0,.ZS1,.ZS2,.ZS3,.ZS4,.ZS5,.ZS6,.ZS7,.ZS8,.ZS9,.ZST,.ZTD,.ZTMP,"
            },
            {
                "cad",
                ".123C,.123D,.123DX,.2D,.3W,.A2L,.AFS,.ANY,.ARD,.BBCD,.BDC,.BDL,.BIMX,.BIT,.BPMC,.BPZ,.BXL,.CAD,.CATDRAWING,.CATPART,.CATPRODUCT,.CDDX,.CDW,.CF2,.CFF,.CGR,.CIB,.CIRCUIT,.CKD,.CNC,.CND,.CPA,.CRV,.CYP,.CZD,.DB1,.DBQ,.DC,.DC1,.DC3,.DFX,.DGB,.DGK,.DGN,.DLV,.DRU,.DRWDOT,.DST,.DVG,.DWFX,.DWG,.DWS,.DXE,.DXF,.DXX,.EASM,.EDF,.EDRW,.ELD,.EPF,.EQN,.EWB,.EWD,.EXB,.EZC,.EZP,.FCSTD,.FCW,.FMZ,.FPD,.FPP,.FZ,.FZM,.FZZ,.G,.G3D,.GDS,.GINSPECT_PRJ,.GXC,.GXD,.GXH,.GXM,.HCP,.HSC,.HSF,.HUS,.IAM,.IC3D,.IDE,.IDV,.IDW,.IF,.IFCXML,.IFCZIP,.IPJ,.IPN,.IPT,.ISOZ,.JBC,.JT,.JVSG,.L3B,.LCF,.LDR,.LDT,.LI3D,.LIN,.LIZD,.LOGICLY,.LTL,.LYC,.MC9,.MCX,.MHS,.MODEL,.MODFEM,.MP10,.MP11,.MP7,.MP9,.MS11,.MS7,.MS9,.MVS,.NC1,.NEU,.NGC,.NGD,.NWD,.NWF,.OPJ,.PC6,.PC7,.PHJ,.PHO,.PIPD,.PIPE,.PSU,.QPM,.RED,.RRA,.RSG,.SAB,.SAT,.SCAD,.SCDOC,.SDG,.SEW,.SKF,.SLDASM,.SLDDRW,.SLDPRT,.T3001,.TC2,.TC3,.TCD,.TCM,.TCT,.TCW,.TOP,.TOPPRJ,.TOPVIW,.TSC,.TSF,.ULD,.UNT,.UPF,.VET,.VND,.VWX,.X_B,.X_T,.XISE,.XV3,"
            },
            {
                "gis",
                ".3DD,.477,.APR,.AQM,.AT5,.AVL,.AXE,.BIL,.BT,.DIV,.DIX,.DLG,.DMT,.DT0,.DT1,.DVC,.E00,.EMBR,.ERS,.EST,.ETA,.FFS,.FIT,.FLS,.FME,.FMI,.FMW,.GEOJSON,.GFW,.GLB,.GMAP,.GML,.GPRX,.GRB,.GSB,.GSI,.GSR,.GSR2,.GST,.HGT,.IMI,.JGW,.JNX,.JPGW,.JPW,.KML,.KMZ,.LAN,.LPK,.MGM,.MMZ,.MNH,.MSD,.MWX,.MXD,.MXT,.NGT,.NM2,.NM3,.NMAP,.NMC,.NMF,.OCD,.OSB,.OSC,.OSM,.OV2,.PIN,.RDC,.REF,.RGN,.RRD,.SP3,.STT,.TFRD,.TFW,.TH,.TPX,.TTKGP,.VDC,.WOR,"
            },
            {
                "web",
                ".A4P,.A5W,.ADR,.AN,.APPCACHE,.ARO,.ASA,.ASAX,.ASCX,.ASHX,.ASMX,.ASPX,.ATOM,.AWM,.AXD,.BR,.BROWSER,.BTAPP,.BWP,.CCBJS,.CER,.CFM,.CFML,.CHAT,.CHM,.CMS,.CODASITE,.COMPRESSED,.CON,.CPHD,.CRL,.CRT,.CSHTML,.CSR,.CSS,.DER,.DHTML,.DISCO,.DISCOMAP,.DML,.DO,.DOCHTML,.DOCMHTML,.DOTHTML,.DOWNLOAD,.ECE,.EDGE,.EPIBRW,.ESPROJ,.EWP,.FCGI,.FREEWAY,.FWP,.FWTB,.FWTEMPLATE,.FWTEMPLATEB,.GNE,.HDM,.HDML,.HTACCESS,.HTC,.HTM,.HTML,.HTX,.HXS,.HYPE,.HYPERESOURCES,.HYPESYMBOL,.HYPETEMPLATE,.IDC,.IQY,.ITMS,.ITPC,.IWDGT,.JCZ,.JHTML,.JNLP,.JSF,.JSON,.JSP,.JSPA,.JSPX,.JVS,.LASSO,.LBC,.LESS,.MAFF,.MAPX,.MASTER,.MHT,.MHTML,.MOZ,.MSPX,.MUSE,.MVR,.NOD,.NXG,.NZB,.OAM,.OBML,.OBML15,.OBML16,.OGNC,.OLP,.OPML,.OTH,.P12,.P7,.P7B,.P7C,.PAGE,.PEM,.PHP,.PHP2,.PHP3,.PHP4,.PHP5,.PHTM,.PHTML,.PPTHTML,.PPTMHTML,.PTW,.QBO,.QRM,.RFLW,.RHTML,.RT,.RW3,.RWP,.RWSW,.RWTHEME,.SASS,.SAVEDDECK,.SCSS,.SEAM,.SHT,.SHTM,.SHTML,.SITE,.SITEMAP,.SITES,.SITES2,.SSP,.STML,.SUCK,.SVC,.SVR,.SWZ,.TVPI,.TVVI,.UCF,.UHTML,.URL,.VBD,.VBHTML,.VDW,.VLP,.VRML,.VRT,.VSDISCO,.WBS,.WBXML,.WEB,.WEBARCHIVE,.WEBARCHIVEXML,.WEBBOOKMARK,.WEBHISTORY,.WEBLOC,.WEBSITE,.WGP,.WHTT,.WML,.WOA,.WRF,.WSDL,.XBEL,.XBL,.XFDL,.XHT,.XHTM,.XHTML,.XSS,.XUL,.XWS,.ZFO,.ZHTML,.ZUL,.ZVZ,"
            },
            {
                "plugin",
                ".8BA,.8BC,.8BE,.8BF,.8BI,.8BI8,.8BL,.8BS,.8BX,.8BY,.8LI,.AAUI,.AAXPLUGIN,.ACCDA,.ACCDU,.ACROPLUGIN,.ADDON,.AFZPLUG,.AGMODULE,.ALP,.AMXX,.API,.APLG,.APLP,.ARPACK,.ARX,.ASSETPROJ,.AVX,.AX,.BAV,.BBLM,.BLU,.BMI,.BRI,.BRM,.BZPLUG,.CCIP,.CLEO,.CODAPLUGIN,.COLORPICKER,.COMPONENT,.COX,.CRX,.CVT,.DFP,.DLO,.DLR,.DLU,.DPM,.DVTPLUGIN,.EAZ,.EPK2,.EXT,.EXV,.FMPLUGIN,.FMX,.FWACTION,.FWACTIONB,.FZIP,.HVPL,.IADACTION,.IADCLASS,.IADCOMPONENT,.IADPAGE,.IADPLUG,.IADSTYLE,.IBPLUGIN,.IDEPLUGIN,.INDESIGNPLUGIN,.JSXBIN,.KMM,.LNG,.LRMODULE,.LRPLUGIN,.LRWEBENGINE,.MDA,.MDE,.MDIMPORTER,.MFX,.MILK,.MLL,.MMIP,.MODE,.MODULE,.MXADDON,.MXP,.NBM,.NY,.OEX,.OIV,.OSAX,.OXT,.P64,.PLG,.PLUGIN,.PLX64,.PPA,.PPAM,.PPMOD,.PSET,.Q1Q,.Q2Q,.Q4Q,.Q5R,.Q7Q,.Q8R,.Q9R,.Q9S,.QAR,.QLGENERATOR,.QTR,.QTX,.RBZ,.RHP,.ROCK,.RPI,.RPLIB,.RPLN,.RWPLUGIN,.SA9,.SAFARIEXTZ,.SEPLUGIN,.SKYPECHATSTYLE,.SO-ABI,.SPARC,.SUBLIME-PACKAGE,.SUGAR,.T3X,.TKO,.TMBUNDLE,.VBOX-EXTPACK,.VSIX,.VSL,.WIE,.WLL,.WOWSL,.X32,.XADD,.XBA,.XCODEPLUGIN,.XCPLUGIN,.XLA,.XLAM,.XLL,.XLV,.XNT,.XPI,.XSIADDON,.ZLB,.ZXP,"
            },
            {
                "font",
                ".ACFM,.AMFM,.COMPOSITEFONT,.DFONT,.EOT,.EUF,.F3F,.FFIL,.FNT,.FON,.FOT,.GDR,.GF,.LWFN,.NFTR,.ODTTF,.PCF,.PFA,.PFB,.PFM,.PMT,.SFP,.SUIT,.T65,.TFM,.TTC,.TTE,.TTF,.VFB,.VLW,.VNF,.WOFF,.WOFF2,.XFN,.YTF,"
            },
            {
                "system",
                ".208,.2FS,.386,.3FS,.73U,.8CU,.8XU,.ADML,.ADMX,.ADV,.ANI,.ANN,.AOS,.ASEC,.ATAHD,.AUTOMATICDESTINATIONS-MS,.BASH_HISTORY,.BASH_PROFILE,.BASHRC,.BK2,.BOM,.BUD,.C32,.CAB,.CANNEDSEARCH,.CDMP,.CHG,.CHS,.CI,.CLB,.CNT,.CONFIGPROFILE,.CPL,.CPQ,.CRASH,.CUR,.CUSTOMDESTINATIONS-MS,.DESKLINK,.DESKTHEMEPACK,.DEV,.DEVICEMETADATA-MS,.DFU,.DIAGCAB,.DIAGCFG,.DIAGPKG,.DIMAX,.DIT,.DMP,.DRPM,.DRV,.DTHUMB,.DYC,.EBD,.EDJ,.EFI,.EFIRES,.EMERALD,.ESCOPY,.ETL,.EVT,.EVTX,.FFA,.FFL,.FFO,.FID,.FL1,.FOTA,.FPBF,.FTF,.FTG,.FTS,.GMMP,.GRL,.GROUP,.GRP,.H1S,.HCD,.HDMP,.HELP,.HHC,.HHK,.HIV,.HLP,.HPJ,.HSH,.HTT,.ICL,.ICNS,.ICO,.ICONPACKAGE,.IDI,.IFW,.IM4P,.IME,.IMG3,.INF_LOC,.INTERNETCONNECT,.ION,.IOPLIST,.IPOD,.IPTHEME,.ITEMDATA-MS,.ITS,.IUS,.JPN,.KBD,.KEXT,.KO,.KOR,.LFS,.LIBRARY-MS,.LNK,.LOCKFILE,.LOG1,.LOG2,.LPD,.MAPIMAIL,.MBN,.MDMP,.METADATA_NEVER_INDEX,.MI4,.MOBILECONFIG,.MSC,.MSSTYLE,.MSSTYLES,.MUI_CCCD5AE0,.MUM,.MYDOCS,.NB0,.NBH,.NETWORKCONNECT,.NT,.NTFS,.ODEX,.PANIC,.PID,.PK2,.PNF,.POL,.PPD,.PREFPANE,.PRINTEREXPORT,.PROP,.PROVISIONPROFILE,.PS2,.PWL,.QKY,.QVM,.RC1,.RCO,.REGTRANS-MS,.RFW,.RMT,.RUF,.RVP,.SAVEDSEARCH,.SAVER,.SCAP,.SCHEMAS,.SEARCHCONNECTOR-MS,.SERVICE,.SFCACHE,.SHD,.SHSH,.SO.0,.SPX,.SYS,.TDZ,.THA,.THEME,.TRX_DLL,.UCE,.VGA,.VGD,.VX_,.VXD,.WEBPNP,.WER,.WGZ,.WPH,.XFB,.XRM-MS,.ZONE.IDENTIFIER,"
            },
            {
                "settings",
                ".3DZ,.A2THEME,.A7D,.A7L,.A7P,.ACO,.ACROBATSECURITYSETTINGS,.ACS2,.ACS3,.ACV,.ADO,.ADPP,.AGTEMPLATE,.AHL,.AHS,.AHU,.AIT,.AIU,.ALV,.AMP,.ANTISPAM5,.AOM,.APPLICATION,.APPREF-MS,.ARG,.ARS,.ASEF,.ASL,.ASW,.ATC,.ATH,.ATN,.ATZ,.AXP,.BAU,.BCMX,.BCS,.BGI,.BITPIM,.BLOB,.BLT,.BLW,.BOOT,.BRUSHVARIANT,.BS7,.BTSEARCH,.C2R,.CAMP,.CBOARD,.CENON,.CEX,.CHL,.CHX,.CLG,.CLKP,.CMATE,.CMMTHEME,.CNF,.COLOURSCHEME,.COMP,.CONF,.COPRESET,.COS,.COSTYLE,.CPDX,.CPTM,.CROP,.CSAPLAN,.CSKIN,.CTB,.CTBODYFITTING,.CUI,.CUIX,.CUS,.CVA,.CWY,.DBB,.DBG,.DCL,.DCST,.DDF,.DEFT,.DIRECTORY,.DOK,.DOLPHINVIEW,.DOWNLOADHOST,.DPV,.DR5,.DRM,.DS_STORE,.DSW,.DSX,.DTSCONFIG,.DUCK,.DVTCOLORTHEME,.EFTX,.EHI,.EMM,.EMMT,.ENS,.ENZ,.EPR,.EQF,.EQP,.EUM,.EWPRJ,.EXAMPLE,.EXE4J,.EXPORTEDUI,.EYETVP,.EYETVSCHED,.FAT,.FAVORITEMETADATA,.FBT,.FC,.FCC,.FD,.FDC,.FETCHMIRROR,.FLST,.FLW,.FMT,.FRAMES,.FRC,.FRR,.FT,.FTH,.FTPQUOTA,.FVP,.FWT,.GCSX,.GID,.GIN,.GMW,.GQSX,.GRD,.GROWLTICKET,.GTKRC,.GVIMRC,.GXT,.H2P,.HDT,.HME,.HOW2,.HPR,.HT,.ICC,.ICM,.ICST,.ICURSORFX,.IDPP,.IHW,.IIP,.IKF,.IKMP,.INF,.INI,.IPCC,.IPYNB,.IRS,.ISS,.ITT,.IX,.JDF,.JKM,.JOY,.KDS,.KUIP,.KYS,.L4D,.LCC,.LFO,.LH3D,.LIGHTINGLIBRARY,.LOOK,.LOP,.LRSMCOL,.LRTEMPLATE,.LVA,.LVF,.M2S,.MAILHOST,.MAL,.MASK,.MCL,.MGK,.MGTHEME,.MLK,.MMDC,.MNS,.MNU,.MOF,.MPDCONF,.MPW,.MSKN,.MSN,.MST,.MULIB,.MXCS,.MXFR,.MXSKIN,.MYCOLORS,.NCFG,.ND,.NDC,.NGRR,.NJI,.NL,.NPFX,.NSX,.NVP,.NWV,.OBI,.OBT,.ODC,.OEM,.OFFICEUI,.OMS,.ONETOC2,.OPS,.OSDX,.OSS,.OTZ,.OVPN,.P2M,.P3E,.PCTL,.PDADJ,.PDLCP,.PFS,.PHB,.PIE,.PIO,.PIP,.PLIST,.PMC,.PMJ,.PMP,.PMSETTINGS,.POLICY,.PQ,.PR,.PREF,.PRFPSET,.PRO5TEMPLATE,.PROFIMAIL,.PROPDESC,.PROPERTIES,.PROPS,.PS1XML,.PSC1,.PTP,.PVS,.PXB,.PXIP,.PXLS,.PXS,.Q2D,.QAT,.QRC,.QSS,.QTP,.RASKINPLACE,.RCF,.RCT,.RDO,.RDP,.RDR,.RDW,.RFQ,.RLL,.RMSKIN,.RNX,.RPK,.RPROJ,.RPS,.RPV,.RULESET,.RWSTYLE,.S2ML,.S2QH,.SCONF,.SECURITYSETTINGS,.SED,.SEESTYLE,.SET,.SETTINGCONTENT-MS,.SETTINGS,.SGT,.SIF,.SKI,.SKIN,.SKN,.SKZ,.SL,.SLT,.SMT,.SNX,.SOL,.SPFX,.SRS,.SSIS,.SSL,.SSL2,.SSS,.STB,.STFX,.STIP,.STSKIN,.SUBLIME-MENU,.SUBLIME-OPTIONS,.SUBLIME-SETTINGS,.SUBLIME-THEME,.SW2,.SYNW-PROJ,.TCCFGEXTENDER,.TCLS,.TERMINAL,.THE,.THEMEPACK,.THMX,.TSI,.TSK,.TSM,.TSZ,.TVC,.TVTEMPLATE,.TWC,.TYPEIT4ME,.UCT,.UDCX,.UGR,.UIS,.USERPROFILE,.UTZ,.VBOX,.VCOMPS,.VCPREF,.VEGASWINDOWLAYOUT,.VIM,.VIMRC,.VMC,.VMCX,.VMPL,.VMTM,.VMX,.VMXF,.VNC,.VPS,.VQC,.VSPROPS,.VSSETTINGS,.VSTPRESET,.WC,.WCX,.WCZ,.WFC,.WFW,.WIF,.WME,.WMS,.WORK,.XCCOLORTHEME,.XCSCHEME,.XCU,.XDR,.XLB,.XMS,.XPADDERCONTROLLER,.XPL,.XTODVD,.XTREME,.XUI,.XUR,.XVM,.ZON,.ZPF,.ZVT,"
            },
            {
                "encoded",
                ".ACID,.AES,.AXX,.AZF,.AZS,.B2A,.BC5B,.BFA,.BHX,.BPK,.BTOA,.BVD,.CCF,.CEF,.CERBER,.CERBER2,.CGP,.CHML,.CLX,.CNG,.CPIO,.CRYPT,.CRYPTED,.CRYPTRA,.DC4,.DCO,.DDOC,.DIME,.DLC,.E4A,.EFR,.EFU,.EMC,.ENX,.ESF,.ESLOCK,.EXC,.FILM,.FPENC,.GFE,.GXK,.HBX,.HID2,.HQX,.HTPASSWD,.IWA,.JAC,.JCEKS,.JCRYPT,.JKS,.JMC,.JMCE,.JMCK,.JMCP,.JMCR,.JMCX,.KDE,.KEYSTORE,.KLQ,.LASTLOGIN,.LCN,.LOCKED,.LOCKY,.LVIVT,.MCRP,.MEO,.MFS,.MIM,.MIME,.MJD,.MME,.NXL,.PACK,.PDC,.PFILE,.PFO,.PKEY,.PLP,.PPDF,.PSW6,.PWV,.PXX,.RDI,.RSDF,.RZX,.SAFE,.SDO,.SDTID,.SEB,.SEF,.SFI,.SGZ,.SHY,.SNK,.SPDF,.SUF,.SWITCH,.TAR.MD5,.UEA,.UU,.UUD,.UUE,.VDATA,.VIIVO,.WALLET,.WLS,.WNCRY,.WRYPT,.XMDX,.XTBL,.XXE,.YENC,.YNC,.ZEPTO,.ZPS,.ZZZZZ,"
            },
            {
                "compressed",
                ".7Z,.A00,.A01,.A02,.ACE,.AGG,.ALZ,.APZ,.AR,.ARCHIVER,.ARDUBOY,.ARH,.ARJ,.ARK,.B1,.B64,.BA,.BDOC,.BH,.BNDL,.BOO,.BZ,.BZ2,.BZA,.BZIP,.BZIP2,.C00,.C01,.C02,.C10,.CAR,.CB7,.CBA,.CBR,.CBZ,.CDZ,.COMPPKG.HAUPTWERK.RAR,.COMPPKG_HAUPTWERK_RAR,.CP9,.CPGZ,.CXARCHIVE,.CZIP,.DD,.DEB,.DGC,.DIST,.DL_,.DZ,.ECS,.EDZ,.EFW,.EPI,.FP8,.FZBZ,.FZPZ,.GCA,.GMZ,.GZ,.GZ2,.GZA,.GZI,.GZIP,.HA,.HBC,.HBC2,.HKI,.HKI1,.HKI2,.HKI3,.HPK,.IADPROJ,.ICE,.IPG,.IPK,.ISH,.ISX,.IZE,.JAR.PACK,.JGZ,.JSONLZ4,.KGB,.KZ,.LAYOUT,.LBR,.LEMON,.LHA,.LHZD,.LIBZIP,.LQR,.LZ,.LZH,.LZM,.LZMA,.LZO,.LZX,.MINT,.MOU,.MPKG,.MZP,.NEX,.NZ,.OAR,.OZ,.P19,.PACK.GZ,.PAE,.PAQ6,.PAQ7,.PAQ8,.PAQ8F,.PAQ8L,.PAQ8P,.PAR2,.PAX,.PBI,.PCV,.PEA,.PET,.PF,.PIZ,.PKG.TAR.XZ,.PSZ,.PUP,.PWA,.QDA,.R0,.R00,.R01,.R02,.R03,.R04,.R1,.R2,.R21,.R30,.RAR,.RK,.RP9,.RZ,.S00,.S01,.S02,.S7Z,.SDN,.SEA,.SEN,.SFG,.SFS,.SFX,.SHAR,.SHK,.SHR,.SIFZ,.SIT,.SITX,.SMPF,.SNAPPY,.SQX,.SREP,.STPROJ,.SY_,.TAR.BZ2,.TAR.GZ,.TAR.GZ2,.TAR.LZ,.TAR.LZMA,.TAR.XZ,.TAR.Z,.TAZ,.TBZ,.TBZ2,.TGZ,.TLZ,.TLZMA,.TX_,.TXZ,.TZ,.UC2,.UFS.UZIP,.UHA,.UZIP,.VOCA,.VSI,.WA,.WAFF,.WAR,.WLB,.XAPK,.XEF,.XEZ,.XMCDZ,.XX,.XZ,.XZM,.YZ,.YZ1,.Z,.Z01,.Z02,.Z03,.Z04,.ZFSENDTOTARGET,.ZI,.ZIPX,.ZIX,.ZL,.ZOO,.ZPI,.ZSPLIT,.ZZ,"
            },
            {
                "disk",
                ".2MG,.ADZ,.AFF,.ASHDISC,.ATR,.AVHD,.B5I,.B5T,.B6I,.B6T,.BWA,.BWI,.BWS,.BWT,.BWZ,.C2D,.CCD,.CDI,.CDM,.CIF,.CISO,.CL5,.CUE,.D00,.D01,.D64,.D88,.DAA,.DAO,.DAX,.DBR,.DISC,.DISK,.DMG,.DMGPART,.DVDR,.E01,.ECM,.EDA,.EDE,.EDK,.EDQ,.EDS,.EDV,.EUI,.EX01,.FDI,.G41,.GBI,.GDRIVE,.GI,.GKH,.HDD,.HDI,.HDS,.HFS,.HFV,.I00,.I01,.I02,.IBB,.IBP,.IBQ,.IMAGE,.IMZ,.ISZ,.IXA,.K3B,.L01,.LX01,.MBI,.MD0,.MD1,.MINISO,.MIR,.MRIMG,.NDIF,.NFI,.NN,.NRG,.NRI,.P2G,.P2I,.PARTIMG,.PDI,.PGD,.PGX,.PQI,.PXI,.QCOW,.QCOW2,.RATDVD,.SCO,.SDI,.SDSK,.SIMG,.SOPT,.SPARSEBUNDLE,.SPARSEIMAGE,.SQFS,.ST,.SWM,.T64,.TAO,.TAP,.TC,.TIB,.TOAST,.TZX,.UFS,.UIBAK,.UIF,.VAPORCD,.VC4,.VC6,.VC8,.VCO,.VCX,.VDI,.VFD,.VHDX,.VMDK,.VMWAREVM,.VOLARCHIVE,.WBI,.WII,.WIL,.WIM,.WINCLONE,.WMT,.X64,.XDI,.XVA,.XVD,"
            },
            {
                "developer",
                ".4DB,.4TH,.A,.ADDIN,.ADS,.AGI,.AIDL,.ALB,.AM5,.AM7,.ANE,.AP_,.APA,.APPX,.APPXUPLOAD,.ARSC,.ARTPROJ,.AS,.AS2PROJ,.AS3PROJ,.ASVF,.AU3,.AUTOPLAY,.AWK,.BAS,.BB,.BBC,.BBPROJECT,.BBPROJECTD,.BDSPROJ,.BET,.BLUEJ,.BS2,.BSC,.BUILDSETTING,.C,.CAPROJ,.CAPX,.CBL,.CBP,.CC,.CCGAME,.CCN,.CCS,.CFC,.CLASS,.CLIPS,.CLW,.COB,.CONFIG,.CP,.CPP,.CS,.CSI,.CSN,.CSPROJ,.CSX,.CTL,.CTP,.CTXT,.CU,.CVSRC,.CXX,.D,.DART,.DBML,.DBO,.DBPRO,.DBPROJ,.DCPROJ,.DCU,.DCUIL,.DEC,.DEVICEIDS,.DF1,.DGML,.DGSL,.DIAGSESSION,.DIFF,.DM1,.DMD,.DOB,.DPK,.DPKW,.DPL,.DPROJ,.DSGM,.DSP,.DTD,.EDML,.EDMX,.ENTITLEMENTS,.EX,.EXW,.F90,.FBP,.FBZ7,.FGL,.FLA,.FOR,.FORTH,.FPM,.FRAMEWORK,.FRX,.FSI,.FSPROJ,.FSX,.FTL,.FXC,.FXCPROJ,.FXML,.FXPL,.GAMEPROJ,.GCH,.GEMSPEC,.GFAR,.GITATTRIBUTES,.GITIGNORE,.GITKEEP,.GM6,.GM81,.GMK,.GMX,.GORM,.GREENFOOT,.GROOVY,.GROUPPROJ,.GS3,.GSPROJ,.GSZIP,.GWD,.H,.HAL,.HAML,.HAS,.HH,.HPP,.HXX,.I,.ICONSET,.IDL,.IDT,.ILK,.IML,.INC,.INL,.INO,.IPCH,.IPR,.IST,.IWB,.IWS,.JAVA,.JCP,.KDEVELOP,.KDEVPRJ,.KV,.LBI,.LBS,.LDS,.LGO,.LHS,.LISP,.LIVECODE,.LPROJ,.LSPROJ,.LTB,.LUA,.LUC,.LUCIDSNIPPET,.LXSPROJ,.M4,.MAK,.MARKDOWN,.MCP,.MDZIP,.MER,.MK,.ML,.MOM,.MPR,.MPWS,.MQ5,.MRT,.MSHA,.MSHC,.MSHI,.MSS,.MXML,.MYAPP,.NBC,.NCB,.NED,.NEKO,.NFM,.NIB,.NK,.NQC,.NSH,.NSI,.NUPKG,.NUSPEC,.NVV,.NW,.NXC,.O,.OAT,.OCA,.OCTEST,.OCX,.ODL,.OMO,.OWL,.PAS,.PATCH,.PAW,.PB,.PBG,.PBK,.PBXBTREE,.PBXPROJ,.PBXUSER,.PCH,.PCP,.PH,.PIKA,.PJX,.PKGDEF,.PKGUNDEF,.PLAYGROUND,.PLC,.PLE,.PLI,.PO,.PPC,.PRI,.PROTO,.PSC,.PSM1,.PTL,.PWN,.PY,.PYD,.PYW,.PYX,.QPR,.R,.RAV,.RB,.RBP,.RBW,.RC,.RDLC,.REFRESH,.RESJSON,.RESOURCES,.RESW,.RESX,.REXX,.RISE,.RKT,.RODL,.RPY,.RSRC,.RUL,.S19,.SAS,.SB2,.SBPROJ,.SCALA,.SCRIPTSUITE,.SCRIPTTERMINOLOGY,.SDEF,.SLN,.SLOGO,.SLTNG,.SMALI,.SNIPPET,.SO,.SPEC,.SQLPROJ,.SRC,.SRC.RPM,.SS,.SSI,.STORYBOARD,.SUO,.SVN-BASE,.SWD,.SWIFT,.T,.TARGETS,.TCL,.TDS,.TESTRUNCONFIG,.TESTSETTINGS,.TEXTFACTORY,.TK,.TLD,.TLH,.TLI,.TMLANGUAGE,.TMPROJ,.TNS,.TPK,.TPU,.TT,.TU,.TUR,.TWIG,.UI,.UML,.V11.SUO,.V12.SUO,.VBG,.VBP,.VBPROJ,.VBX,.VBZ,.VC,.VCP,.VCPROJ,.VCXPROJ,.VDM,.VDP,.VDPROJ,.VGC,.VM,.VSHOST.EXE,.VSMACROS,.VSMDI,.VSMPROJ,.VSPS,.VSPSCC,.VSPX,.VSSSCC,.VSZ,.VTM,.VTML,.VTV,.WDGTPROJ,.WDL,.WDW,.WIQ,.WIXLIB,.WIXMSP,.WIXMST,.WIXOBJ,.WIXOUT,.WIXPDB,.WIXPROJ,.WORKSPACE,.WSC,.WSP,.WXI,.WXL,.WXS,.XAML,.XAMLX,.XCAPPDATA,.XCARCHIVE,.XCCONFIG,.XCDATAMODELD,.XCODEPROJ,.XCSNAPSHOTS,.XCWORKSPACE,.XIB,.XOJO_BINARY_PROJECT,.XOJO_MENU,.XOJO_PROJECT,.XOJO_XML_PROJECT,.XOML,.XPP,.XQ,.XQL,.XQM,.XQUERY,.XSD,.XT,.YAML,.YML,.YMP,.YPR,"
            },
            {
                "backup",
                ".$$$,.$DB,.002,.003,.113,.73B,.__A,.__B,.AB,.ABBU,.ABU,.ACP,.AEA,.AFI,.AS4,.ASHBAK,.ASVX,.ATE,.ATI,.BAC,.BACKUP,.BACKUPDB,.BAK,.BAK2,.BAK3,.BAKX,.BAK~,.BBB,.BBZ,.BCK,.BCKP,.BDB,.BFF,.BIFX,.BKC,.BKF,.BKP,.BKUP,.BLEND1,.BLEND2,.BM3,.BOOKEXPORT,.BPA,.BPB,.BPN,.CAA,.CBK,.CBS,.CBU,.CENON~,.CK9,.CRDS,.DA0,.DBK,.DIY,.DNA,.DOV,.DPB,.FBC,.FBF,.FBK,.FBU,.FBW,.FH,.FHF,.FLKA,.FLKB,.FPSX,.FTMB,.FUL,.FWBACKUP,.FZA,.GB1,.GB2,.GBP,.GHO,.GHS,.IBK,.ICBU,.ICF,.INPROGRESS,.IPD,.IV2I,.J01,.JBK,.JDC,.JPA,.KB2,.LBF,.LCB,.LLX,.MBF,.MBK,.MBW,.MDBACKUP,.MDDATA,.MDINFO,.MIG,.MPB,.MSIM,.MV_,.NB7,.NBA,.NBAK,.NBD,.NBF,.NBI,.NBK,.NBU,.NCO,.NDA,.NFB,.NFC,.NPF,.NRBAK,.NRS,.NWBAK,.OBK,.OLD,.ONEPKG,.ORI,.ORIG,.OYX,.PAQ,.PBB,.PBD,.PBF,.PBX5SCRIPT,.PBXSCRIPT,.PQB,.PQB-BACKUP,.PVHD,.QBA.TLG,.QBB,.QBK,.QBM,.QBMB,.QBMD,.QIC,.QSF,.QUALSOFTCODE,.QUICKEN2015BACKUP,.QUICKEN2016BACKUP,.QUICKEN2017BACKUP,.QUICKENBACKUP,.QV~,.RBK,.RGMB,.RMBAK,.RRR,.SBB,.SBU,.SKB,.SN1,.SN2,.SNA,.SPG,.SPI,.SQB,.SRR,.STG,.SV$,.SV2I,.TIBKP,.TIG,.TIS,.TLG,.TMP,.TMR,.TRN,.TTBK,.UCI,.V2I,.VBM,.VBOX-PREV,.VPCBACKUP,.VRB,.WALLETX,.WBB,.WBCAT,.WIN,.WJF,.WSPAK,.XBK,.XLK,.YRCBCK,.~CW,"
            },
            {
                "misc",
                ".!BT,.!SYNC,.!UT,.1,.83P,.8XP,._EML,._SYS.LFO,.AAWDEF,.ABR,.AC$,.ACL,.ACS,.AD,.ADADOWNLOAD,.ADD,.AEPKEY,.AFPLOC,.AHD,.AHI,.ALT,.AOD,.APF,.APPDOWNLOAD,.APPUP,.ARIA2,.ASS,.AUZ,.AVASTLIC,.AVGDX,.AZ!,.BBL,.BC,.BC!,.BFC,.BLI,.BOOTSKIN,.BP2,.BP3,.BPDX,.BQY,.BRUSHCATEGORY,.BRUSHLIBRARY,.BST,.BT!,.CACHE,.CALIBRE,.CBDS,.CCH,.CDF-MS,.CERBER3,.CFL,.CHKSPLIT,.CHUNK001,.CHW,.CLKK,.CLKT,.CLKW,.CLKX,.CML,.CONTOUR,.COS2,.CP3,.CRASHED,.CRC,.CRD,.CRDOWNLOAD,.CTG,.CUL,.CVF,.CVR,.DA2,.DCOVER,.DCTMP,.DECRYPT,.DESKTOP,.DISABLED,.DISKDEFINES,.DLM,.DMX-INFO,.DOC#,.DONE,.DOWNLOADING,.DR,.DRC,.DSTUDIO,.DTAPART,.DWC,.DWL2,.DWLIBRARY,.DWN,.EBN,.EDC,.EF2,.EGT,.ENF,.ENML,.ESD,.EVENT,.EXD,.EYB,.EZW,.FB!,.FEEDBACK,.FFU,.FILE,.FLF,.FLK,.FLOWMAPLIBRARY,.FMELIC,.FND,.FNLF,.FPFV,.FTPLOC,.FW,.G3A,.GAU,.GG,.GLINK,.GLY,.GOD,.GPG,.GRADIENTLIBRARY,.GROWLREGDICT,.GTA,.HLX,.HMX,.HXA,.HXC,.HXE,.HXK,.HXT,.ICAL,.ICALENDAR,.ICMA,.ICONTAINER,.ID,.IDLK,.IFL,.IMAGEPORTFOLIOLIBRARY,.IMAPMBOX,.IMY,.INCA,.INDK,.INETLOC,.ING,.INLK,.IPSW,.ISN,.ITC,.JAD,.JC,.JC!,.JCL,.JCW,.JMS,.JMT,.JMX,.JQZ,.JRS,.KHD,.KHI,.KMR,.KWM,.KYR,.LCK,.LETTER,.LIC,.LICENSEKEY,.LID,.LINK,.LINX,.LOCK,.LOGONVISTA,.LOGONXP,.LOOKLIBRARY,.LOOV,.LRC,.LSN,.LWTP,.LXA,.MAB,.MAG,.MAILTOLOC,.MBS,.MC2,.MCO,.MD5,.MDW,.MFIL,.MGDATABASE,.MGO,.MGT,.MJDOC,.MLPKGINSTALL,.MMO,.MNL,.MNX,.MOBILEPROVISION,.MONTAGE,.MPCPL,.MRK,.MSF,.MSI,.MSO,.MSRCINCIDENT,.MSU,.MTA,.MTD,.MTHD,.MVI,.MWLIC,.MZZ,.NA2,.NAV2,.NDL,.NFS,.NICK,.NJB,.NK2,.NOMEDIA,.NOZZLELIBRARY,.NSS,.NTH,.NUP,.NVI,.OB!,.ODF,.OPDOWNLOAD,.OST,.OTC,.OWG,.OWM,.P10,.P2P,.P7M,.P7R,.PAD,.PAMP,.PANDO,.PAPERLIBRARY,.PART,.PARTIAL,.PATTERNLIBRARY,.PDPCOMP,.PEKEY,.PES,.PKPASS,.PLF,.PLSK,.PN,.PPK,.PSAR,.PSI,.PTH,.PTR,.PVK,.QDS,.QWQ,.QXL,.RADIUMKEY2,.RASKINLICENSE,.RAT,.RELOC,.REM,.REQ,.RFB,.RFC,.RFN,.RFP,.RMF,.RND,.ROV,.RPMSG,.RSA,.RTC,.RTM,.RWLIBRARY,.RXC,.SBC,.SCRIPTLIBRARY,.SDX,.SEARCH-MS,.SELECTIONPORTFOLIOLIBRARY,.SF,.SFT,.SFV,.SHA1,.SHA512,.SHS,.SHV,.SIDB,.SIDD,.SIDN,.SIS.DM,.SISX,.SISX.DM,.SK,.SKBA,.SKINDEX,.SKR,.SLB,.SLF,.SLUPKG-MS,.SMRD,.SMWT,.SNF,.SNM,.SNT,.SPK,.SPLIT,.SR0,.SSD,.SSLF,.SSW,.STH,.STMB,.STORYMILL,.SUM,.SVN-WORK,.SWJ,.SXM,.T$M,.TBS,.TD,.TDL,.TEC,.TEMP,.TFIL,.TIP,.TLS,.TMB,.TNEF,.TNSP,.TORRENT,.TPKEY,.TPM,.TRACE,.TSTREAM,.TTX,.ULS,.UNKNOWN,.UNL,.UPG,.VBT,.VFS,.VIR,.VMDK-CONVERTTMP,.VMF_AUTOSAVE,.VMG,.VMHF,.VMHR,.VNCLOC,.VOR,.VPA,.VPC6,.VPC7,.WBA,.WDSEML,.WEAVELIBRARY,.WJE,.WORDLIST,.WRTS,.WSZ,.WTC,.WWD,.WZMUL,.XENSEARCH,.XLNK,.XLW,.XMP,.XNK,.XSLIC,.XWF,.XXX,.YBD,.YPS,.Z1,.Z80,.ZML,.ZTF,.ZTR,.ZVPL,.ZZZ,"
            }
        };
    }
}
