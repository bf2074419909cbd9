/*
 * Shared response builders and request readers for the local server's handlers. Readers return
 * null on success and pass values out; any non-null HttpResponse they return is an error reply
 * ready to send. ResultTypes errors are sent as JSON in a 200 response, while HttpStatusCode
 * errors set the status line. CheckAuthorization ties requests to paired devices by Device-Id.
 * IsInReceiveFolder tests whether a path resolves inside the receive folder.
 */
using System.Linq;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using SimpleHttpServer.Models;
using GarroTra.Utilities;
using Newtonsoft.Json;

namespace GarroTra.Core.LocalServer
{
	public static class ServerUtils
	{
		private static Log _log = new Log("ServerUtils", ServerManager.Log4netWrapper);

		/// <summary>
		/// The result type and message travel as JSON in the body, while the status is always 200
		/// OK.
		/// </summary>
		public static HttpResponse CreateResponse(ResultTypes resultType, string msg)
		{
			ResultInfo resultInfo = new ResultInfo();
			resultInfo.ResultType = resultType;
			resultInfo.msg = msg;
			string json = JsonConvert.SerializeObject(resultInfo);
			HttpResponse httpResponse = new HttpResponse(json);
			httpResponse.ReasonPhrase = "OK";
			httpResponse.StatusCode = "200";
			return httpResponse;
		}
		 
		/// <summary>
		/// The message becomes the body as is, without the ResultInfo wrapper.
		/// </summary>
		public static HttpResponse CreateResponse(string msg)
		{
			HttpResponse httpResponse = new HttpResponse(msg);
			httpResponse.ReasonPhrase = "OK";
			httpResponse.StatusCode = "200";
			return httpResponse;
		}

		public static HttpResponse CreateResponseByRootKey(string msg)
		{
			HttpResponse httpResponse = new HttpResponse(msg);

			httpResponse.ReasonPhrase = "OK";
			httpResponse.StatusCode = "200";
			return httpResponse;
		}

		/// <summary>
		/// An OK result with an empty msg, serialized the same way as the error replies.
		/// </summary>
		public static HttpResponse CreateNullResponse()
		{
			return CreateResponse(ResultTypes.OK, string.Empty);
		}

		/// <summary>
		/// The enum member's name becomes the reason phrase and its integer value the status code.
		/// </summary>
		public static HttpResponse CreateResponse(HttpStatusCode statusCode, string extraMessage)
		{
			HttpResponse httpResponse = new HttpResponse(extraMessage);
			httpResponse.ReasonPhrase = statusCode.ToString();
			httpResponse.StatusCode = ((int)statusCode).ToString();
			return httpResponse;
		}

		public static HttpResponse CheckAuthorization(SimpleHttpServer.Models.HttpRequest request)
		{
			string authorization = string.Empty;
			return CheckAuthorization(request, out authorization);
		}
		// Files are served by path only from the folder where received files are saved.
		public static bool IsInReceiveFolder(string path)
		{
			// Both sides are made absolute and the folder gets a trailing separator before the
			// case-insensitive prefix test. With the folder at C:\App\Receive,
			// C:\App\Receive\a.txt passes. C:\App\ReceiveOld\a.txt fails, and so does
			// C:\App\Receive\..\x once resolved. The folder path itself also fails.
			return System.IO.Path.GetFullPath(path).StartsWith(System.IO.Path.GetFullPath(ConstantValues.AppDataReceive) + System.IO.Path.DirectorySeparatorChar, System.StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// authorization holds the raw header value whatever the outcome; an empty value or an id
		/// not found in HistoryDeviceList gives Error_UnPairedClient inside a 200 reply.
		/// </summary>
		public static HttpResponse CheckAuthorization(SimpleHttpServer.Models.HttpRequest request, out string authorization)
		{
			HttpResponse httpResponse = GetHeaderValue(request, "Device-Id", out authorization);
			if (httpResponse != null)
			{
				return httpResponse;
			}
			string deviceId = authorization;
			if (string.IsNullOrEmpty(deviceId) || SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => o.Id == deviceId) == null)
			{
				return CreateResponse(ResultTypes.Error_UnPairedClient, "Unpaired Device");
			}
			return null;
		}

		/// <summary>
		/// content is always filled from the body; an empty or null body fails with
		/// Error_MissingParam unless isAllowNull is set.
		/// </summary>
		public static HttpResponse GetContent(SimpleHttpServer.Models.HttpRequest request, out string content, bool isAllowNull = false)
		{
			content = request.Content;

			if (string.IsNullOrEmpty(content))
			{
				if (isAllowNull)
				{
					return null;
				}
				return CreateResponse(ResultTypes.Error_MissingParam, "body is null");
			}
			if (string.IsNullOrEmpty(content))
			{
				return CreateResponse(ResultTypes.Error_DecryptError, "Decrypt content fail!");
			}
			return null;
		}

		/// <summary>
		/// Returns null in every case, so a missing header is not reported here and callers must
		/// test value themselves.
		/// </summary>
		public static HttpResponse GetHeaderValue(SimpleHttpServer.Models.HttpRequest request, string key, out string value)
		{
			value = string.Empty;
			request.Headers.TryGetValue(key, out value);
			if (!string.IsNullOrEmpty(value))
			{
				if (string.IsNullOrEmpty(value))
				{
					return CreateResponse(ResultTypes.Error_DecryptError, "Decrypt " + key + " fail");
				}
			}
			return null;
		}

		/// <summary>
		/// A missing or unparsable header gives 0 with no error, e.g. "abc" yields 0.
		/// </summary>
		public static HttpResponse GetHeaderLongValue(SimpleHttpServer.Models.HttpRequest request, string key, out long value)
		{
			string strValue = string.Empty;
			value = 0;
			HttpResponse httpResponse = GetHeaderValue(request, key, out strValue);

			if (httpResponse != null)
			{
				return httpResponse;
			}
			long.TryParse(strValue, out value);
			return null;
		}

		/// <summary>
		/// As with the long variant, a missing or non-numeric value gives 0 with no error.
		/// </summary>
		public static HttpResponse GetHeaderDoubleValue(SimpleHttpServer.Models.HttpRequest request, string key, out double value)
		{
			string strValue = string.Empty;
			value = 0;
			HttpResponse httpResponse = GetHeaderValue(request, key, out strValue);

			if (httpResponse != null)
			{
				return httpResponse;
			}
			double.TryParse(strValue, out value);
			return null;

		}

	}
}
