/*
 * Builds and sends HTTP requests to the app's web server and update endpoints, and returns parsed
 * JSON results. The singleton chooses ServerHost once: the test-server address when a test config
 * is present, otherwise the built-in web server. The BuildParameter overloads add a Unique-Id
 * header and the selected language to every request. The public methods start file uploads and
 * send chunks, check for a new version with a fallback endpoint, and send user feedback. Network
 * and parse errors are logged and turned into a null result, while argument checks throw to the
 * caller.
 */
using GarroTra.Core.Model;
using GarroTra.Core.Communication;
using GarroTra.Core.Data;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarroTra.Core.Remote
{
    /// <summary>
    /// ServerAPI service
    /// </summary>
    public class ServerAPI
    {
        private static Log _log = new Log("ServerAPI");

        private static ServerAPI _instance;
        /// <summary>
        /// Instance
        /// </summary>
        public static ServerAPI Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ServerAPI();
                }

                return _instance;
            }
        }

        public ServerAPI()
        {
            // The test-server config is read once in the constructor, so a change to it takes
            // effect only in a new instance.
            var testServer = new TestServerConfig().Read();
            if (testServer != null)
            {
                ServerHost = testServer.WebAddress;
            }
            else
            {
                ServerHost = ConstantValues.WebServer;
            }
        }

        /// <summary>
        /// ServerHost
        /// </summary>
        public string ServerHost { get; set; }

        private const string mediaType = "application/json";
          
        /// <summary>
        /// Adds Unique-Id to the dictionary it is given, so that dictionary is changed. Because
        /// Dictionary.Add throws on a duplicate key, a dictionary that already contains Unique-Id,
        /// or one reused for a second build, causes an ArgumentException.
        /// </summary>
        private RequestParameter BuildParameter(string url, string body, string mediaType = "application/json", bool isSensitive = false, Dictionary<string, string> contentHeaders = null)
        {
            if (contentHeaders == null)
            {
                contentHeaders = new Dictionary<string, string>();
            }

            contentHeaders.Add("Unique-Id", ConfigManager.Instance.SelfClientInfo.unique_id);

            // A null body leaves Content null, which is how the GET requests below are sent with
            // no content.
            var httpcontent = (body == null) ? null : new StringContent(body, Encoding.UTF8, mediaType);
            return new RequestParameter()
            {
                Url = url,
                Content = httpcontent,
                DisableLogging = isSensitive,
                AcceptLanguage = SettingManager.Instance.Data.SelectedLanguageLCID,
                ContentHeaders = contentHeaders
            };
        }

        /// <summary>
        /// Raw byte overload used for chunk uploads. The bytes are sent without a media type, and
        /// unlike the string overload it sets no Accept-Language and no logging flag.
        /// </summary>
        private RequestParameter BuildParameter(string url, byte[] data, Dictionary<string, string> contentHeaders)
        {
            if (contentHeaders == null)
            {
                contentHeaders = new Dictionary<string, string>();
            }

            contentHeaders.Add("Unique-Id", ConfigManager.Instance.SelfClientInfo.unique_id);

            return new RequestParameter()
            {
                Url = url,
                Content = new ByteArrayContent(data),
                Authentication = null,
                ContentHeaders = contentHeaders
            };
        }

        /// <summary>
        /// Both short overloads use the class's JSON media type and never mark the request as
        /// sensitive.
        /// </summary>
        private RequestParameter BuildParameter(string url)
        {
            return BuildParameter(url, null, mediaType);
        }

        private RequestParameter BuildParameter(string url, string body)
        {
            return BuildParameter(url, body, mediaType);
        }

        #region UploadFiles

        /// <summary>
        /// InitUpload
        /// </summary>
        public async Task<ResultInfo<UploadResultInfo>> InitUploadAsync(string fileName, string hash, string mimeType, long size, CancellationToken token, UploadFileTypes uploadFileType = UploadFileTypes.Chat)
        {
            // These checks run before the try block, so an invalid argument throws to the caller
            // instead of being turned into a null result.
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName");

            if (string.IsNullOrEmpty(hash))
                throw new ArgumentException("hash");

            if (string.IsNullOrEmpty(mimeType))
                throw new ArgumentException("mimeType");

            try
            {
                string url = ServerHost + @"/api/v2/files/upload/init";

                var body = JsonHelper.Serialize(new UploadFileInfo { name = fileName, mime_type = mimeType, hash = hash, size = size });
                // Any failure in the request or in deserializing the reply is logged, and the
                // method returns null, so callers must handle null.
                var response = await HttpHelperAsync.PostAsync(BuildParameter(url, body), token);
                return JsonHelper.Deserialize<ResultInfo<UploadResultInfo>>(response);
            }
            catch (Exception ex)
            {
                _log.E(string.Format("InitUpload|{0}", ex));
                return null;
            }
        }

        /// <summary>
        /// ChunkUpload
        /// </summary>
        public async Task<ResultInfo<UploadResultInfo>> ChunkUpload(string uploadID, byte[] data, long start, long end, long length, CancellationToken token)
        {
            if (string.IsNullOrEmpty(uploadID))
                throw new ArgumentException("uploadID");
            if (data == null || data.Length == 0)
                throw new ArgumentException("data");
            // start and end are not checked. For example, start 0, end 1023 and length 4096
            // produce the header "bytes 0-1023/4096".
            if (length == 0)
                throw new ArgumentException("length");

            var contentHeaders = new Dictionary<string, string>
            {
                {"Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, length)}
            };

            var url = ServerHost + @"/api/v2/files/upload/chunk?upload_id={0}";
            url = string.Format(url, uploadID);
            // The request is built outside the try block, so an exception here reaches the caller
            // instead of returning null.
            var parameter = BuildParameter(url, data, contentHeaders);
            try
            {
                var response = await HttpHelperAsync.PostAsync(parameter, token);
                return JsonHelper.Deserialize<ResultInfo<UploadResultInfo>>(response);
            }
            catch (Exception ex)
            {
                _log.E(string.Format("ChunkUpload|{0}", ex));
                return null;
            }
        }

        #endregion

        #region NewVersion

        /// <summary>
        /// 获取最新版本
        /// </summary>
        public async Task<ResultInfo<NewVersionInfo>> GetNewVersionAsync()
        {
            // When the request throws, result keeps this initial instance, and the msg check below
            // decides whether the second endpoint is tried.
            ResultInfo<NewVersionInfo> result = new ResultInfo<NewVersionInfo>();
            try
            {
                string url = "https://update.example/api/release/windows_update_package/config";
                // A test UpdateUrl replaces the primary endpoint, and GetNewVersionAsync2 uses the
                // same URL too, so with a test config the same URL may be requested twice.
                var testServer = new TestServerConfig().Read();
                if (testServer != null && StringHelper.IsNotNull(testServer.UpdateUrl))
                {
                    url = testServer.UpdateUrl;
                }

                var response = await HttpHelperAsync.GetAsync(BuildParameter(url)).ConfigureAwait(false);
                result = JsonHelper.Deserialize<ResultInfo<NewVersionInfo>>(response);
            }
            catch (Exception ex)
            {
                _log.E(string.Format("GetNewVersionAsync|{0}", ex));
            }

            // The fallback runs when the reply could not be parsed or has an empty msg. Its
            // result, which may be null, is returned as it is.
            if (result == null || string.IsNullOrEmpty(result.msg))
            {
                result = await GetNewVersionAsync2().ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Asks the secondary update endpoint. Errors are logged under the same tag as the primary
        /// check, and the method returns null.
        /// </summary>
        public async Task<ResultInfo<NewVersionInfo>> GetNewVersionAsync2()
        {
            try
            {
                string url = "https://update-cn.example/api/release/windows_update_package/config";
                var testServer = new TestServerConfig().Read();
                if (testServer != null && StringHelper.IsNotNull(testServer.UpdateUrl))
                {
                    url = testServer.UpdateUrl;
                }

                var response = await HttpHelperAsync.GetAsync(BuildParameter(url)).ConfigureAwait(false);
                return JsonHelper.Deserialize<ResultInfo<NewVersionInfo>>(response);
            }
            catch (Exception ex)
            {
                _log.E(string.Format("GetNewVersionAsync|{0}", ex));
                return null;
            }
        }

        #endregion

        #region User Feedback

        /// <summary>
        /// 发送用户反馈
        /// </summary>
        public async Task<ResultInfo> SendUserFeedbackAsync(string content, int type, IEnumerable<string> imagePath, string contact, string logPath)
        {
            try
            {
                string logKey = string.Empty;

                string url = ServerHost + @"/api/v2/support/feedback";
                // All images are uploaded at the same time. The keys come back in the same order
                // as imagePath. If any upload throws, or imagePath is null, the whole call is
                // logged and returns null.
                var keys = await Task.WhenAll(imagePath.Select(i => new Uploader().Start(i, UploadFileTypes.Feedback)));

                if (!string.IsNullOrWhiteSpace(logPath))
                {
                    // Without a log path, logKey stays empty and the feedback is sent with no log
                    // attachment.
                    logKey = await new Uploader().Start(logPath, UploadFileTypes.Feedback);
                }

                var uploadInfo = new UserFeedback(content, keys, contact, logKey);
                var response = await HttpHelperAsync.PostAsync(BuildParameter(url, JsonHelper.Serialize(uploadInfo)));
                return JsonHelper.Deserialize<ResultInfo>(response);
            }
            catch (Exception ex)
            {
                _log.E(string.Format("SendUserFeedbackAsync|{0}", ex));
                return null;
            }
        }

        /// <summary>
        /// 使用http分段，直接
        /// </summary>
        /// <param name="content"></param>
        /// <param name="imagePath"></param>
        /// <param name="contact"></param>
        /// <param name="logPath"></param>
        /// <returns></returns>
        public async Task<string> SendUserFeedbackAsync(string content, IEnumerable<string> imagePath, string contact, string logPath)
        {
            try
            {
                // FormdataWriter.Start runs on a thread-pool thread, so the caller's thread is not
                // blocked. A non-empty result string is logged and returned, and an exception
                // gives null.
                var result = await Task.Run(() => FormdataWriter.Instance.Start(new UserFeedback(content, contact), imagePath, logPath));
                if (!string.IsNullOrEmpty(result))
                {
                    _log.I(result);
                }

                return result;
            }
            catch (Exception ex)
            {
                _log.E(string.Format("SendUserFeedbackAsync|{0}", ex));
                return null;
            }
        }

        #endregion
    }
}
