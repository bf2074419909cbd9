/*
 * Records usage events as signed messages, queues them in a local JSON file, and later uploads the
 * queued batch. SendUserData turns positional arguments into an event-specific Content, wraps it
 * in a Message with device ID, session ID and a millisecond timestamp, and signs it with an MD5 of
 * selected fields. It then appends the message to the queue file instead of sending it.
 * CheckLocalUserData reads and deletes that file and posts the whole batch on a background task.
 * Feedback skips the queue: it is signed the same way and posted at once as multipart form data
 * with a log file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using GarroTra;
using GarroTra.Core;
using GarroTra.Utilities;
using System.Net.Http;
using System.Net.Http.Headers;
using Win32Registry = Microsoft.Win32.Registry;

namespace CalraRio.Core.Remote
{
    /// <summary>
    /// The Instance property hands out one shared object, so the cached session ID and device ID
    /// stay the same for every event it records.
    /// </summary>
    public class UserDataCollection
    {
        /// <summary>
        /// Created lazily by CurrentSessionId and never reset, so every event and feedback message
        /// sent through one object carries the same uppercase GUID.
        /// </summary>
        private string _currentSessionId;
        /// <summary>
        /// Used only inside the signature string hashed into Message.MD5; it is never placed in a
        /// message field itself.
        /// </summary>
        private const string Key = "YOUR-TELEMETRY-SIGNING-KEY";
        /// <summary>
        /// Cache for MachineGUID; it is filled on first read from the registry or, failing that,
        /// from a random GUID.
        /// </summary>
        private string _machineGUID;
        private static UserDataCollection instance = null;
        /// <summary>
        /// The Unix epoch; ClientDateMS is the millisecond count from it to UtcNow, so one second
        /// after the epoch gives 1000.
        /// </summary>
        private static DateTime mDateTimeStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        public string CurrentSessionId
        {
            get
            {
                if (string.IsNullOrEmpty(_currentSessionId))
                {
                    _currentSessionId = Guid.NewGuid().ToString().ToUpper();
                }
                return _currentSessionId;
            }
        }

        public static UserDataCollection Instance
        {
            get
            {
                // Created on first access; later calls return the same object.
                if (instance == null)
                {
                    instance = new UserDataCollection();
                }
                return instance;
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input and writes each of the 16 hash bytes as two
        /// uppercase hex digits, giving a 32-character string. Characters outside ASCII are encoded
        /// as '?' before hashing.
        /// </summary>
        private string CreateMD5(string input)
        {
            MD5 md5 = MD5.Create();
            byte[] bytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(bytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null properties are left out, so each event carries only the fields its case set, and an
        /// empty Content serializes to "{}". A serialization failure yields an empty string rather
        /// than an exception.
        /// </summary>
        private string SerializeForTelemetry(Content jsonObject)
        {
            try
            {
                return JsonConvert.SerializeObject(jsonObject, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Prefers the Windows MachineGuid from the registry. When that value is missing or
        /// malformed, a random GUID is cached instead, and that GUID only lasts for this object.
        /// The setter overrides both sources.
        /// </summary>
        public string MachineGUID
        {
            get
            {
                if (string.IsNullOrEmpty(_machineGUID))
                {
                    _machineGUID = GetMachineGuid();
                    if (string.IsNullOrEmpty(_machineGUID))
                    {
                        _machineGUID = Guid.NewGuid().ToString();
                    }
                }
                return _machineGUID;
            }
            set
            {
                _machineGUID = value;
            }
        }

        private bool IsGuid(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // Accepts only the bare 8-4-4-4-12 hex form, so a value wrapped in braces fails the
            // match.
            string pattern = @"^[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}$";
            return System.Text.RegularExpressions.Regex.Match(str, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
        }

        private string GetMachineGuid()
        {
            string machineGuid = string.Empty;
            try
            {
                // On a 64-bit OS the 64-bit view is opened explicitly, so a 32-bit process reads
                // the real key rather than its redirected WOW64 copy.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    if (key != null)
                    {
                        // A missing value gives null here, which IsGuid then rejects.
                        machineGuid = key.GetValue("MachineGuid")?.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("GetMachineGuid exception: " + ex.Message);
            }
            // Anything that is not a well-formed GUID, including null or an empty string, becomes
            // empty so that MachineGUID falls back to a random GUID.
            if (!IsGuid(machineGuid))
            {
                return string.Empty;
            }
            return machineGuid;
        }

        /// <summary>
        /// Builds the payload for one event from positional arguments whose meaning depends on the
        /// case. An unknown type, or arguments that fail a case's check, leave the all-null Content
        /// created first. A cast on a wrong argument type throws, and SendUserData catches it.
        /// </summary>
        private Content CreateContent(UserDataType type, params object[] args)
        {
            Content content = new Content();
            switch (type)
            {
                case UserDataType.AppSatrtup:
                    // Each timestamp below uses the invariant culture with an explicit pattern, so
                    // '/' and ':' appear literally whatever the user's locale.
                    var sysinfo = GetOSInfo();
                    content = new Content()
                    {
                        app_version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                        os_name = "Windows",
                        machine_name = Environment.MachineName,
                        user_name = Environment.UserName,
                        manufacturer = sysinfo.Manufacturer,
                        model = sysinfo.Model,
                        os_version = Environment.OSVersion.VersionString,
                        os_country = RegionInfo.CurrentRegion.ToString(),
                        os_language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                        activity_ts = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
                        session_id = CurrentSessionId,
                        more = string.Empty
                    };
                    break;
                case UserDataType.AppCrash:
                    // args[0] is expected to be the exception; its ToString includes the stack
                    // trace when it is an Exception.
                    if (args != null && args.Count() > 0)
                    {
                        content = new Content()
                        {
                            exception = args[0]?.ToString()
                        };
                    }
                    break;
                case UserDataType.FailToConnectTV:
                    // Argument order: self IP, target IP, source SSID, target SSID, target name, a
                    // bool that is true for a manually entered IP, target version, network
                    // response.
                    if (args != null && args.Count() > 5)
                    {
                        content = new Content()
                        {
                            self_ip = args[0]?.ToString(),
                            target_ip = args[1]?.ToString(),
                            from_ssid = args[2]?.ToString(),
                            to_ssid = args[3]?.ToString(),
                            from = "PC",
                            to = args[4]?.ToString(),
                            by = (bool)args[5] ? "InputIP" : "AutoSearch",
                            target_version = args[6]?.ToString(),
                            netResponse = args[7]?.ToString()
                        };
                    }
                    break;
                case UserDataType.MirrorDuration:
                    // args[0] names the kind and args[1] must be the start DateTime. Duration is
                    // whole seconds truncated by the ulong cast, so 90.7 s is recorded as 90.
                    if (args != null && args.Count() > 0)
                    {
                        // Read once so that end_time and datetimeTicks agree; duration reads the
                        // clock again.
                        DateTime dateTime = DateTime.Now;
                        string functionType = args[0]?.ToString();
                        // Here a remote device mirrors to this PC: [2] source name, [3] source
                        // device ID, [4] bool true when stopped by a click, [5] source app
                        // version, [6] source IP. Any other kind string leaves content empty.
                        if (functionType.Equals("ScreenMirror", StringComparison.OrdinalIgnoreCase))
                        {
                            content = new Content()
                            {
                                self_ip = ConfigManager.Instance.SelfClientInfo.client_ip,
                                from_ip = args[6]?.ToString(),
                                to_ssid = NetworkUtils.GetWiFiName(),
                                from_app_version = args[5]?.ToString(),
                                capture_mode = "image",
                                session_id = CurrentSessionId,
                                start_time = ((DateTime)args[1]).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
                                end_time = dateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
                                datetimeTicks = dateTime.Ticks.ToString(),
                                from = args[2]?.ToString(),
                                to = "PC",
                                duration = (ulong)(DateTime.Now - (DateTime)args[1]).TotalSeconds,
                                sound = "NotSupport",
                                from_device_id = args[3]?.ToString(),
                                to_device_id = MachineGUID.ToUpper(),
                                stop = (bool)args[4] ? "click" : "lost_connection",
                            };
                        }
                        else if (functionType.Equals("CaptureScreen", StringComparison.OrdinalIgnoreCase))
                        {
                            // Here this PC sends to a target: [2] target name, [3] bool for manual
                            // IP, [4] target device ID, [5] bool for a click stop, [6] target IP,
                            // [7] target app version.
                            content = new Content()
                            {
                                self_ip = ConfigManager.Instance.SelfClientInfo.client_ip,
                                from_ssid = NetworkUtils.GetWiFiName(),
                                target_ip = args[6]?.ToString(),
                                to_app_version = args[7]?.ToString(),
                                capture_mode = "image",
                                session_id = CurrentSessionId,
                                start_time = ((DateTime)args[1]).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
                                end_time = dateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
                                datetimeTicks = dateTime.Ticks.ToString(),
                                from = "PC",
                                to = args[2]?.ToString(),
                                duration = (ulong)(DateTime.Now - (DateTime)args[1]).TotalSeconds,
                                by = (bool)args[3] ? "InputIP" : "AutoSearch",
                                sound = "NotSupport",
                                from_device_id = MachineGUID.ToUpper(),
                                to_device_id = args[4]?.ToString(),
                                stop = (bool)args[5] ? "click" : "lost_connection",
                            };
                        }
                    }
                    break;
                case UserDataType.SendFile:
                    if (args != null && args.Count() > 0)
                    {
                        string operationType = args[0]?.ToString();
                        // Receive expects [1] sender, [2] file type, [3] size, and records this
                        // machine as the receiving device. Send expects [1] target, [2] target
                        // device ID, [3] type, [4] size.
                        if (operationType.Equals("Receive", StringComparison.OrdinalIgnoreCase))
                        {
                            content = new Content()
                            {
                                session_id = CurrentSessionId,
                                from = args[1]?.ToString(),
                                to = "PC",
                                to_device_id = MachineGUID.ToUpper(),
                                file_type = args[2]?.ToString(),
                                file_size = args[3]?.ToString(),
                            };
                        }
                        else if (operationType.Equals("Send", StringComparison.OrdinalIgnoreCase))
                        {
                            content = new Content()
                            {
                                session_id = CurrentSessionId,
                                from = "PC",
                                to = args[1]?.ToString(),
                                to_device_id = args[2]?.ToString(),
                                file_type = args[3]?.ToString(),
                                file_size = args[4]?.ToString(),
                            };
                        }
                    }
                    break;
                case UserDataType.ButtonClickEvent:
                    if (args != null && args.Count() > 0)
                    {
                        content = new Content()
                        {
                            event_page = "main_page",
                            button_name = "main_menu",
                            event_value = args[0]?.ToString(),
                        };
                    }
                    break;
                case UserDataType.AppSatrt:
                    // A true first argument maps to "1" and anything else to "2", matching the
                    // On/Off codes documented on Content.firewall.
                    if (args != null && args.Count() > 0)
                    {
                        content = new Content()
                        {
                            firewall = args[0].ToBool() ? "1" : "2",
                        };
                    }
                    break;
                case UserDataType.PairResult:
                    // Reads args[0] as the pairing target and args[1] as its result.
                    if (args != null && args.Count() > 0)
                    {
                        content = new Content()
                        {
                            target = args[0]?.ToString(),
                            result = args[1]?.ToString(),
                        };
                    }
                    break;
                case UserDataType.Toolbox:
                    if (args != null && args.Count() > 0)
                    {
                        content = new Content()
                        {
                            operation = args[0]?.ToString(),
                        };
                    }
                    break;
                default:
                    break;
            }
            return content;
        }

        /// <summary>
        /// Path of the queue file. The same string instance is also the lock object that
        /// LoadUserData and SaveUserData take.
        /// </summary>
        public string UserDataFileName = Path.Combine(GarroTra.ConstantValues.AppDataTemp, "UserDataCollection.json");

        public UserDataCollection()
        {
        }

        /// <summary>
        /// Check local UserData file.
        /// </summary>
        public void CheckLocalUserData()
        {
            // LoadUserData deletes the file once it has read it, so the batch leaves local storage
            // before the upload starts, and a failed upload does not put it back.
            List<Message> messages = LoadUserData();
            if (messages != null && messages.Count > 0)
            {
                SendMessage(messages);
            }
        }

        public void SendUserData(UserDataType type, params object[] args)
        {
            try
            {
                // Any failure while building, serializing or saving is only written to debug
                // output, and the event is dropped.
                Content content = CreateContent(type, args);

                Message message = new Message
                {
                    Content = SerializeForTelemetry(content),
                    Type = (int)type,
                    DeviceId = MachineGUID.ToUpper(),
                    ClientDateMS = (long)(DateTime.UtcNow - mDateTimeStart).TotalMilliseconds,
                    SessionId = CurrentSessionId,
                    AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString()
                };
                // The signature joins device ID, key, type, platform and client milliseconds with
                // "==". Platform is not set here, so its int default 0 is used; for example, type
                // 3 at 1000 ms gives "ID==key==3==0==1000". Content is not part of the signed
                // string.
                string signatureString = $"{message.DeviceId}=={Key}=={message.Type}=={message.Platform}=={message.ClientDateMS}";
                message.MD5 = CreateMD5(signatureString);
                // The message is only queued here; it reaches the service on a later
                // CheckLocalUserData call.
                SaveUserData(message);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the server's response body, or null if anything throws, including a failure to
        /// open the log file.
        /// </summary>
        public async Task<string> SendUserFeedbackAsync(object userFeedback, string logPath)
        {
            try
            {
                // Unlike event payloads, the feedback object is serialized indented and with its
                // null properties kept.
                Message message = new Message
                {
                    Content = JsonConvert.SerializeObject(userFeedback, Formatting.Indented),
                    Type = (int)UserDataType.Feedback,
                    DeviceId = MachineGUID.ToUpper(),
                    ClientDateMS = (long)(DateTime.UtcNow - mDateTimeStart).TotalMilliseconds,
                    SessionId = CurrentSessionId,
                    AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString()
                };
                string signatureString = $"{message.DeviceId}=={Key}=={message.Type}=={message.Platform}=={message.ClientDateMS}";
                message.MD5 = CreateMD5(signatureString);

                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri("https://udc.example");
                // OpenOrCreate creates an empty log file when none exists, so the request still
                // has a file part.
                FileStream stream = new FileStream(logPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/v2/Message/AddMessageFile");
                string messageData = JsonConvert.SerializeObject(message, Formatting.Indented);
                // The multipart body has two parts: the log under the name "FileToUpload" with its
                // file name, and the signed message as JSON under "MessageData".
                MultipartFormDataContent formData = new MultipartFormDataContent
                {
                    { new StreamContent(stream), "FileToUpload", Path.GetFileName(logPath) },
                    { new StringContent(messageData, Encoding.UTF8, "application/json"), "MessageData" }
                };
                request.Content = formData;
                var response = await client.SendAsync(request);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Appends one message to the queue file by rewriting the whole list.
        /// </summary>
        public void SaveUserData(Message message)
        {
            // Loading also deletes the file, so writing back the full list with the new message at
            // the end is what keeps earlier entries.
            List<Message> messages = LoadUserData();
            messages.Add(message);
            lock (UserDataFileName)
            {
                try
                {
                    // A write failure is swallowed. Because the file was already deleted during
                    // loading, every queued message is then lost.
                    messages.WriteToFile(UserDataFileName);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the queued messages and removes the file; a missing or unreadable file gives an
        /// empty list.
        /// </summary>
        public List<Message> LoadUserData()
        {
            lock (UserDataFileName)
            {
                List<Message> messages = new List<Message>();
                if (File.Exists(UserDataFileName))
                {
                    try
                    {
                        messages = UserDataFileName.ReadFromFile<List<Message>>();
                        // The file is deleted only after a successful read, so a file that fails
                        // to parse stays on disk.
                        File.Delete(UserDataFileName);
                    }
                    catch (Exception)
                    {
                    }
                }
                return messages;
            }
        }

        public void SendMessage(List<Message> messages)
        {
            // Runs the upload on a background task and returns at once; the caller never learns
            // whether it succeeded.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string url = $"https://udc.example/api/Message";
                    string jsonMessages = JsonConvert.SerializeObject(messages, Formatting.Indented);

                    var webRequest = (HttpWebRequest)WebRequest.Create(url);
                    webRequest.Method = "Post";
                    webRequest.ContentType = "application/json";
                    webRequest.Referer = url;

                    var postBody = Encoding.UTF8.GetBytes(jsonMessages.TrimEnd('&'));

                    // The length counts UTF-8 bytes rather than characters and must be set before
                    // the request stream is opened.
                    webRequest.ContentLength = postBody.Length;
                    using (Stream postStream = webRequest.GetRequestStream())
                    {
                        postStream.Write(postBody, 0, postBody.Length);
                    }
                    // The response body is read and ignored. A non-success status makes
                    // GetResponse throw a WebException, which the catch below sends to debug
                    // output.
                    using (var response = (HttpWebResponse)webRequest.GetResponse())
                    using (Stream responseStream = response.GetResponseStream())
                    using (var responseReader = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        string dataResponse = responseReader.ReadToEnd();
                        response.Close();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }
            });
        }

        /// <summary>
        /// Queries WMI's Win32_ComputerSystem and returns the trimmed manufacturer and model; if
        /// several rows are returned, the last one wins. Any failure, including a null property,
        /// leaves the values read so far, empty strings at worst. The values are also printed to
        /// the console.
        /// </summary>
        public static (string Manufacturer, string Model) GetOSInfo()
        {
            string Manufacturer = string.Empty;
            string Model = string.Empty;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_ComputerSystem")))
                {
                    foreach (ManagementObject computerSystem in searcher.Get())
                    {
                        computerSystem.Get();
                        Console.WriteLine("/*********Operating System Information ***************/");

                        Console.WriteLine("{0}{1}", "System Manufacturer:", computerSystem["Manufacturer"]);
                        Console.WriteLine("{0}{1}", " System Model:", computerSystem["Model"]);
                        Manufacturer = computerSystem["Manufacturer"].ToString();
                        Model = computerSystem["Model"].ToString();
                        Manufacturer = Manufacturer.Trim();
                        Model = Model.Trim();
                    }
                }
            }
            catch (Exception)
            {
            }
            return (Manufacturer, Model);
        }
    }

    /// <summary>
    /// Envelope for one event or feedback item; its property names become the JSON keys of the
    /// upload. Status and Platform are not set in this class. SubTitle defaults to a fixed tag and
    /// Comment to an empty string, so both are serialized even when left unset.
    /// </summary>
    public class Message
    {
        public string Content { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public int Platform { get; set; }
        public string DeviceId { get; set; }
        public string SessionId { get; set; }
        public long ClientDateMS { get; set; }
        public string MD5 { get; set; }
        public string AppVersion { get; set; }
        public string SubTitle { get; set; } = "fenneRel";
        public string Comment { get; set; } = string.Empty;
    }
}
