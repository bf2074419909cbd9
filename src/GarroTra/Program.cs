/*
 * The start: AppData folders and logging, the LAN server and its SSDP publishers, the mirror
 * receiver, the cloud relay and telemetry, then one typed command per line from standard input.
 * Where the desktop UI would ask the user (pairing), the question is asked on the console.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Remote;
using GarroTra.Core;
using GarroTra.Core.Communication;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Core.RemoteControl;
using GarroTra.Utilities;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace GarroTra
{
    public static class Program
    {
        private static Log _log;
        /// <summary>
        /// Devices from the current search in arrival order; the mirror command picks from it by
        /// the 1-based number OnDeviceFound printed. Writes happen under its own lock.
        /// </summary>
        private static readonly List<TargetInfo> _found = new List<TargetInfo>();
        /// <summary>
        /// Open mirror windows by client id; only code posted through OnUi or fired by the forms
        /// touches it, so it stays on the UI thread.
        /// </summary>
        private static readonly Dictionary<string, Form> _windows = new Dictionary<string, Form>();
        /// <summary>
        /// Non-null while AskOnConsole waits; Main then hands the next input line to it instead of
        /// running that line as a command.
        /// </summary>
        private static TaskCompletionSource<string> _answer;
        /// <summary>
        /// Hidden control created on the UI thread; BeginInvoke on it moves work onto that thread.
        /// </summary>
        private static Control _ui;
        /// <summary>
        /// Keeps the mirror status listener to a single registration, made on the first mirror
        /// command.
        /// </summary>
        private static bool _mirrorListening;
        /// <summary>
        /// Session from the last adb command; the next adb command calls UnInit on it before
        /// replacing it.
        /// </summary>
        private static RemoteControlManager _remote;

        /// <summary>
        /// Asks the user a question and returns the answer; the console by default.
        /// </summary>
        public static Func<string, string> Ask = AskOnConsole;

        [STAThread]
        public static int Main(string[] args)
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Exchange takes and clears a pending question in one step, so each line answers
                // at most one question and is not also run as a command.
                var answer = Interlocked.Exchange(ref _answer, null);
                if (answer != null)
                {
                    answer.SetResult(line);
                    continue;
                }
                // Execute returns false only for quit; end of input also leaves the loop.
                if (!Execute(line))
                {
                    break;
                }
            }
            Quit();
            return 0;
        }

        public static void Start()
        {
            Global.Init();
            LogConfigure.Init(ConstantValues.AppDataLog, LogOutputTypes.FileAndDebugView, LogLevels.I);
            _log = new Log("Program");
            _log.I("start {0}", ConstantValues.AppVersion);
            // Unhandled exceptions are written to disk and reported by OnCrash.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => OnCrash(e.ExceptionObject as Exception);

            UserDataCollection.Instance.CheckLocalUserData();
            UserDataCollection.Instance.SendUserData(UserDataType.AppSatrtup);

            // A pairing popup from this route is asked on the console; the assignment stores the
            // yes/no in the handler's PairDeviceSuccess.
            _fenneRelPairRouteHandler.PairDevicePopup = id => _fenneRelPairRouteHandler.PairDeviceSuccess = AskPair(_fenneRelPairRouteHandler.PairDevice);
            FileTransferControlRouteHandler.PairDevicePopup = id => FileTransferControlRouteHandler.PairDeviceSuccess = AskPair(FileTransferControlRouteHandler.PairDevice);
            // This popup takes no id and passes AskPair's result straight back.
            QRCodeScanControlRouteHandler.PairDevicePopup = () => AskPair(QRCodeScanControlRouteHandler.PairDevice);
            LaunchRouteHandler.LaunchRequested += (s, e) => Console.WriteLine("launch requested");
            ServerManager.Start();
            Console.WriteLine("LAN server on port {0}", ServerManager.RunningPort);

            SSDPHelper.Instance.Start();
            _fenneRelUPNPServer.Instance.Start();
            FileTransferHelper.Instance.Start();

            DataListener.Instance.Init();
            ScreenMirrorManager.Instance.OnAction += OnMirrorAction;

            // The event prints later status changes; Init's own result is printed once here.
            SocketManager.SocketStatusChanged += ok => Console.WriteLine("relay socket {0}", ok ? "connected" : "disconnected");
            Console.WriteLine("relay socket {0}", SocketManager.Instance.Init() ? "connected" : "not connected");

            AnalyticsHelper.StartAnalyticsTrack(ConstantValues.TrackID, ConfigManager.Instance.SelfClientInfo.unique_id, CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// Runs one typed command and prints what comes back; false ends the program.
        /// </summary>
        public static bool Execute(string line)
        {
            // Splits the line into words, where a quoted run counts as one word without its
            // quotes: send abc "C:\My File.txt" gives send, abc and C:\My File.txt.
            var words = Regex.Matches(line ?? "", "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            if (words.Count == 0)
            {
                return true;
            }
            // rest is the text after the first word, trimmed, and adb-exec passes it whole so its
            // spaces and quotes survive: "  adb-exec ls -l " gives "ls -l".
            var rest = line.Trim().Substring(words[0].Length).Trim();
            // A missing argument (index out of range), a bad number or enum name, or adb-exec
            // before adb fails here. The failure is printed by the catch below, so a bad command
            // does not end the loop.
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "search":
                        Search();
                        break;
                    case "mirror":
                        // Numbers start at 1 as printed: "mirror 2" takes _found[1].
                        Mirror(_found[int.Parse(words[1]) - 1]);
                        break;
                    case "quality":
                        // The quality name is matched against MirrorQuality without regard to
                        // case.
                        MirrorManager.Instance.Service.SetMirrorQuality((MirrorQuality)Enum.Parse(typeof(MirrorQuality), words[1], true));
                        break;
                    case "sound":
                        // Any word other than exactly "on" turns sound off.
                        MirrorManager.Instance.AudioService.IsPlaySound = words[1] == "on";
                        break;
                    case "stop":
                        // The phone is told to end before the local mirror is stopped.
                        MirrorManager.Instance.Service.SendEndRequest();
                        MirrorManager.Instance.Service.StopMirror(MirrorError.Ok, true);
                        break;
                    case "send":
                        Console.WriteLine("queued {0}", Send(words[1], words[2]).path);
                        break;
                    case "feedback":
                        // Attaches the .log file written most recently, or null when the folder
                        // has none.
                        var log = Directory.GetFiles(ConstantValues.AppDataLog, "*.log").OrderBy(File.GetLastWriteTime).LastOrDefault();
                        // .Result blocks the command loop until the server answers; a null answer
                        // prints "failed".
                        var result = ServerAPI.Instance.SendUserFeedbackAsync(words[1], new string[0], words.Count > 2 ? words[2] : "", log).Result;
                        Console.WriteLine("feedback: {0}", result ?? "failed");
                        break;
                    case "update":
                        Update();
                        break;
                    case "adb":
                        // The previous session is torn down before a new one is built from the
                        // given arguments.
                        _remote?.UnInit();
                        _remote = new RemoteControlManager(words[1], words.Count > 2 ? words[2] : null);
                        _remote.ADBDead += (s, e) => Console.WriteLine("adb shell is dead");
                        _remote.Init();
                        Console.WriteLine("adb setup: {0}", _remote.Setup());
                        break;
                    case "adb-exec":
                        _remote.Exec(rest);
                        break;
                    default:
                        Console.WriteLine("unknown command: {0}", words[0]);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} failed: {1}", words[0], ex.Message);
            }
            return true;
        }

        public static void Quit()
        {
            // Shuts services down; the LAN server, started before the publishers and relay, is
            // stopped last.
            _remote?.UnInit();
            SSDPHelper.Instance.Stop();
            _fenneRelUPNPServer.Instance.Stop();
            FileTransferHelper.Instance.Stop();
            SocketManager.Instance.Shutdown();
            ServerManager.StopAll();
            _log.I("quit");
        }

        private static string AskOnConsole(string question)
        {
            // The pending answer is published before the question is printed, so a reply typed at
            // once finds it. Only Main's loop completes it, so this must run off that thread;
            // there it would sit out the minute and answer "n".
            var answer = new TaskCompletionSource<string>();
            _answer = answer;
            Console.WriteLine(question);
            // With no reply within a minute the answer is "n", which AskPair takes as a refusal.
            return answer.Task.Wait(TimeSpan.FromMinutes(1)) ? answer.Task.Result : "n";
        }

        /// <summary>
        /// An accepted device is kept in the paired history, which uploads are checked against.
        /// </summary>
        public static bool AskPair(HistoryDeviceInfo device)
        {
            // Any answer starting with y or Y counts as yes ("yes", "Y"); null, empty or anything
            // else is a refusal.
            var yes = (Ask(string.Format("pair with {0} ({1})? y/n", device?.Name, device?.Type)) ?? "").Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
            if (yes && device != null)
            {
                var history = SettingManager.Instance.Data.HistoryDeviceList;
                // An id already in the history is not added again, so the settings are saved only
                // for a new device.
                if (!history.Any(o => o.Id == device.Id))
                {
                    history.Add(new HistoryDeviceInfo { Id = device.Id, Name = device.Name, Type = device.Type });
                    SettingManager.Instance.Save();
                }
            }
            Console.WriteLine("pairing {0}", yes ? "accepted" : "refused");
            return yes;
        }

        public static FileStructure Send(string deviceId, string path)
        {
            // FileInfo.Length throws for a missing file, so a bad path fails here before any list
            // is touched.
            var info = new FileInfo(path);
            var file = new FileStructure
            {
                name = info.Name,
                path = info.FullName,
                length = info.Length.ToString(),
                last_modified = info.LastWriteTime.ToString("s"),
                mime_type = MimeTypeHelper.GetMimeType(info.FullName),
            };
            // The first file queued for a device creates its list.
            if (!SettingManager.Instance.DeviceSendFileList.TryGetValue(deviceId, out var files))
            {
                files = SettingManager.Instance.DeviceSendFileList[deviceId] = new ObservableCollection<FileStructure>();
            }
            files.Add(file);
            return file;
        }

        private static void Search()
        {
            var helper = UPNPSearchHelper.Instance;
            // Removing before adding leaves exactly one subscription however often search is
            // typed.
            helper.OnDeviceFoundEvent -= OnDeviceFound;
            helper.OnDeviceFoundEvent += OnDeviceFound;
            helper.OnSearchCompletedEvent -= OnSearchCompleted;
            helper.OnSearchCompletedEvent += OnSearchCompleted;
            // Takes the same lock as OnDeviceFound, so a device reported during the clear is
            // either cleared or kept whole.
            lock (_found)
            {
                _found.Clear();
                helper.FoundDevices.Clear();
            }
            Console.WriteLine("searching");
            helper.BeginSearch();
        }

        private static void OnDeviceFound(string host, TargetInfo target)
        {
            lock (_found)
            {
                // A device seen again at the same host and port is ignored, which keeps the
                // printed numbers stable for the mirror command.
                if (_found.Any(t => t.Host == target.Host && t.Port == target.Port))
                {
                    return;
                }
                _found.Add(target);
                // The printed number is the list position plus one, the value mirror expects.
                Console.WriteLine("{0}. {1}:{2} {3} {4}", _found.Count, target.Host, target.Port, target.DeviceName, target.DeviceType);
            }
        }

        private static void OnSearchCompleted()
        {
            Console.WriteLine(_found.Count == 0 ? "search completed: no device found" : "search completed");
        }

        private static void Mirror(TargetInfo target)
        {
            var service = MirrorManager.Instance.Service;
            if (!_mirrorListening)
            {
                _mirrorListening = true;
                service.RegisterMirrorListener(
                    (status, error) => Console.WriteLine("mirror {0} {1}", status, error),
                    quality => Console.WriteLine("quality {0}", quality));
            }
            // Video and audio get the same target before either starts; audio starts before the
            // mirror.
            service.SetTargetInfo(target);
            MirrorManager.Instance.AudioService.SetTargetInfo(target);
            MirrorManager.Instance.AudioService.StartAudio();
            service.StartMirror();
        }

        private static void Update()
        {
            var info = ServerAPI.Instance.GetNewVersionAsync().Result?.result;
            if (info == null)
            {
                Console.WriteLine("update check failed");
                return;
            }
            // Versions compare field by field, so 1.10.0 is newer than 1.9.3. new Version throws
            // if AppVersion is not in that form, and Execute prints that as a failed update.
            if (info.version <= new Version(ConstantValues.AppVersion))
            {
                Console.WriteLine("no update: {0} is the newest", ConstantValues.AppVersion);
                return;
            }
            // Saves under the last segment of the URL's path: a URL ending in /files/setup.exe is
            // saved as setup.exe in the update folder.
            var path = Path.Combine(ConstantValues.AppDataUpdate, Path.GetFileName(new Uri(info.download_url).LocalPath));
            // Stays Failed unless the downloader reports a status; the last reported status is
            // printed.
            TransferStatusTypes status = TransferStatusTypes.Failed;
            new Downloader().Start(info.download_url, path, null, s => status = s).Wait();
            Console.WriteLine("update {0} {1}: {2}", info.version, status, path);
        }

        private static void OnCrash(Exception ex)
        {
            // Any failure while recording the crash is swallowed, so the unhandled-exception
            // handler does not throw.
            try
            {
                FileFolderHelper.CreateFolder(ConstantValues.AppDataUnhandledException);
                // Named by local time to the second; a second crash in the same second overwrites
                // the file.
                File.WriteAllText(Path.Combine(ConstantValues.AppDataUnhandledException, DateTime.Now.ToString("yyyyMMddHHmmss") + ".log"), ex?.ToString());
                UserDataCollection.Instance.SendUserData(UserDataType.AppCrash, ex);
            }
            catch
            {
            }
        }

        private static void OnMirrorAction(string clientId, ActionTypes action, ScreenMirrrorBeginDataInfo begin, AudioInfoEntity audio)
        {
            Console.WriteLine("phone mirror {0} {1}", action, clientId);
            // Begin and End touch windows, so they go to the UI thread. Audio goes to a pool
            // thread because PlayAudio loops until the stream ends. Other actions are only
            // printed.
            switch (action)
            {
                case ActionTypes.Begin:
                    OnUi(() => OpenWindow(clientId, begin));
                    break;
                case ActionTypes.End:
                    OnUi(() => CloseWindow(clientId));
                    break;
                case ActionTypes.AudioPlay:
                    Task.Run(() => PlayAudio(clientId, audio));
                    break;
            }
        }

        /// <summary>
        /// The windows live on one UI thread, started with the first mirror.
        /// </summary>
        private static void OnUi(Action action)
        {
            // The first call starts the UI thread and waits until its control has a handle,
            // because BeginInvoke needs one.
            if (_ui == null)
            {
                var ready = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    _ui = new Control();
                    _ui.CreateControl();
                    // Reading Handle forces the handle to exist on this thread, so invoked work
                    // runs here.
                    var handle = _ui.Handle;
                    ready.Set();
                    // Pumps messages with no main form; as a background thread it does not keep
                    // the process alive.
                    Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
            }
            _ui.BeginInvoke(action);
        }

        private static void OpenWindow(string clientId, ScreenMirrrorBeginDataInfo begin)
        {
            // A second Begin for the same client keeps the existing window.
            if (_windows.ContainsKey(clientId))
            {
                return;
            }
            var picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            // Sized to the phone screen, with a minimum of 160 x 120: a missing or 0 size gives
            // 160 x 120, and 1080 x 2340 stays as it is.
            var form = new Form { Text = clientId, ClientSize = new Size(Math.Max(begin?.screen_width ?? 0, 160), Math.Max(begin?.screen_height ?? 0, 120)) };
            form.Controls.Add(picture);
            form.FormClosed += (s, e) =>
            {
                // Remove succeeds only when the user closed the window; CloseWindow removes the
                // entry first, so a close caused by End sends no second Stop.
                if (_windows.Remove(clientId))
                {
                    ScreenMirrorManager.Instance.Stop(clientId, true);
                }
            };
            _windows[clientId] = form;
            form.Show();
            var process = ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(clientId);
            // The reader polls every 20 ms while no frame is waiting, decodes each frame and hands
            // it to the UI thread; it ends once the form is disposed.
            new Thread(() =>
            {
                while (!form.IsDisposed)
                {
                    var frame = process?.Get();
                    if (frame == null)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    // new Bitmap copies the decoded image, so the picture does not depend on the
                    // memory stream.
                    var image = new Bitmap(Image.FromStream(new MemoryStream(frame)));
                    OnUi(() => picture.Image = image);
                }
            }) { IsBackground = true }.Start();
        }

        private static void CloseWindow(string clientId)
        {
            if (_windows.TryGetValue(clientId, out var form))
            {
                // Removed before Close, so FormClosed does not stop the mirror again.
                _windows.Remove(clientId);
                form.Close();
            }
        }

        private static void PlayAudio(string clientId, AudioInfoEntity audio)
        {
            try
            {
                // 32-bit audio is taken as IEEE float and other widths as PCM: 44100 Hz, 16 bits,
                // 2 channels gives 16-bit stereo PCM.
                var format = audio.bitsPerChannel == 32 ? WaveFormat.CreateIeeeFloatWaveFormat(audio.sampleRate, audio.channels) : new WaveFormat(audio.sampleRate, audio.bitsPerChannel, audio.channels);
                // Once the buffer is full, newly added samples are dropped instead of throwing.
                var buffer = new BufferedWaveProvider(format) { DiscardOnBufferOverflow = true };
                // Shared-mode WASAPI on the default output device with 100 ms latency.
                using (var player = new WasapiOut(AudioClientShareMode.Shared, 100))
                {
                    player.Init(buffer);
                    player.Play();
                    var process = AudioDataManager.Instance.GetAudioDataProcess(clientId);
                    byte[] data;
                    // Loops until the data process returns null, or there is no process; that ends
                    // playback and disposes the player.
                    while ((data = process?.GetAudio()) != null)
                    {
                        buffer.AddSamples(data, 0, data.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("audio cannot play: {0}", ex.Message);
            }
        }
    }
}
