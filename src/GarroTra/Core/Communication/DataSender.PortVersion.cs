/*
 * Frames outgoing messages and sends them either to the relay server through SocketManager or to a
 * peer through the socket servers of the HTTP server registered for a port. Each send serialises a
 * protobuf body and passes it through getPackage, which optionally encrypts it and prepends a
 * binary header, before it is written to a socket. When the port's main socket is not ready,
 * SendToTarget wraps the framed peer packet in a TransmitInfo inside a Transfer request, frames it
 * again and sends it to the relay. Successful sends can register their message id with
 * FeedbackManager so that replies can be awaited or tracked.
 */
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SimpleHttpServer;
namespace GarroTra.Core.Communication
{
	public static class DataSender
	{
		/// <summary>
		/// This initializer reads SocketManager.Instance, so the first use of DataSender also
		/// reaches that singleton.
		/// </summary>
		private static Log _log = new Log("DataSender", true, SocketManager.Instance.Log4netWrapper);

		public static bool IsLocalSocketReady => SocketServer.Instance.IsSocketReady == true;

		public static (bool, FeedbackInfo) SendToServer(byte[] content, ToServerBodyTypes type, bool isWaitResult = false, EncryptTypes encryptType = EncryptTypes.AESByAccountKey, byte[] id = null, bool isNeedFeedback = true)
		{
			var token = ConfigManager.Instance.ServerToken?.access_token;
			var token_type = ConfigManager.Instance.ServerToken?.token_type;
			var bodyInfo = new ToServerBodyInfo()
			{
				token = token,
				token_type = token_type,
				type = type,
				content = content,
			};
			// Without a caller id, a new GUID converted by ToJavaGUIDFormat becomes the message
			// id.
			if (id==null)
			{
				id = Guid.NewGuid().ToJavaGUIDFormat();
			}
			bodyInfo.id = id ;
			_log.I("SendToServer:{0}", bodyInfo.ToString());
			try
			{
				var finalData = getPackage(GoogleProtoBufHelper.SerializeToByte(bodyInfo), null, encryptType);
				// An empty array is how getPackage reports failure, for example when no account
				// key is set.
				if (finalData.Length == 0)
				{
					return (false, (FeedbackInfo)null);
				}

				var isOk = send(finalData);
				if (!isOk)
				{
					return (false, (FeedbackInfo)null); ;
				}

				// The checks run in this order: with isNeedFeedback false the send result is
				// final; with isWaitResult true the call blocks in WaitResult (called with 10) and
				// returns its FeedbackInfo; otherwise the id is only registered.
				if (!isNeedFeedback)
				{
					return (true, null);
				}


				if (isWaitResult)
				{
					var feedback = FeedbackManager.Instance.WaitResult(bodyInfo.ID, 10);
					return (true, feedback);
				}
				else
				{
					FeedbackManager.Instance.Add(bodyInfo.ID);
				}
				return (true, null);
			}
			catch (Exception ex)
			{
				_log.E(ex);
			}
			// Reached only after an exception is logged, so every failure yields (false, null).
			return (false, null);
		}
		
		public static  bool SendToTarget(byte[] content,
			byte[] id,
			BodyTypes bodyType,
			 byte[] extension = null,
		   ToServerBodyTypes type = ToServerBodyTypes.Transfer,
		   bool isCache = false,
		   bool isOnlyLAN=false,
		   bool isAddWatchList = true, int port = -1)
		{
			var content_ = new ToTargetBodyInfo();
			content_.content = content;
			content_.type = bodyType;
			content_.id = id;
			_log.I("SendToTarget:{0}", content_.ToString());
			// Serialisation runs before the try, so an exception from it reaches the caller.
			var bodyArray = GoogleProtoBufHelper.SerializeToByte(content_);
			try
			{
				var finalData = getPackage(bodyArray, extension);
				if (finalData.Length == 0)
				{

					return false;
				}
				var isOk = false;
				// There are no null checks here, so a missing server or processor throws inside
				// the try, is logged, and the method returns false.
				var processor = ServerManager.GetHttpServerByPort(port).Processor;
				// A LAN-only message goes only to the mirror socket; if that socket is not ready,
				// isOk stays false and nothing falls back to the relay.
				if (isOnlyLAN)
				{
					_log.I("isOnlyLAN:{0}", isOnlyLAN);
					if (processor.ProcessorMirrorSocketServer.IsSocketReady == true)
					{
						isOk = processor.ProcessorMirrorSocketServer.Send(finalData, null);
						_log.I("send by socket in LAN:{0}", isOk);
					}
				}
				else
				{
					if(processor.ProcessorSocketServer.IsSocketReady == true)
					{
						isOk = processor.ProcessorSocketServer.Send(finalData, null);
						_log.I("send by socket in LAN:{0}", isOk);
					}
					else
					{
						// The relay envelope carries this client's unique_id as From and an empty
						// To. Its data field holds the already framed peer packet, and need_cache
						// passes isCache on to the server.
						string to = string.Empty;
						var access_token = ConfigManager.Instance.ServerToken?.access_token;
						var token_type = ConfigManager.Instance.ServerToken?.token_type;
						var from = ConfigManager.Instance.SelfClientInfo.unique_id;
						var bodyInfo = new TransmitInfo
						{
							From = from,
							To = to,
							data = finalData,
							need_cache = isCache
						};
						_log.I("  transmit:{0}", bodyInfo.ToString());
						var bodyInfo2 = new ToServerBodyInfo
						{
							content = GoogleProtoBufHelper.SerializeToByte(bodyInfo),
							id = id,
							token = access_token,
							token_type = token_type,
							type = ToServerBodyTypes.Transfer
						};
						_log.I("To server:{0}", bodyInfo2.ToString());
						// The outer request is framed a second time, using the default account-key
						// encryption.
						var finalData2 = getPackage(GoogleProtoBufHelper.SerializeToByte(bodyInfo2), null);
						if (finalData2.Length == 0)
						{
							return false;
						}
						isOk = send(finalData2);
						_log.I("send via internet:{0}", isOk);
					}
				
				}
				// The non-short-circuit & evaluates both bools but gives the same result as &&.
				// Only successful sends are tracked, under the id converted back by
				// FromJavaGUIDByteArray.
				if (isOk & isAddWatchList)
				{
					FeedbackManager.Instance.Add(id.FromJavaGUIDByteArray());
				}
				return isOk;
			}
			catch (Exception ex)
			{
				_log.E(ex);
			}
			return false;
		}

		public static bool SendToTargetViaMirrorChannel(byte[] content,
			byte[] id,
			BodyTypes bodyType,
			int port,
			 bool isAddWatchList = true)
		{
			var content_ = new ToTargetBodyInfo();
			content_.content = content;
			content_.type = bodyType;
			content_.id = id;
			var bodyArray = GoogleProtoBufHelper.SerializeToByte(content_);
			var finalData = getPackage(bodyArray, null, EncryptTypes.None);
			if (finalData == null)
			{
				return false;
			}
			var isOk = false;
		

			// The null-conditional chain makes a missing server, processor or socket count as not
			// ready, so the method returns false. This method has no try, so exceptions reach the
			// caller.
			var serverProcessor = ServerManager.GetHttpServerByPort(port)?.Processor?.ProcessorMirrorSocketServer;
			if (serverProcessor?.IsSocketReady != true)
			{
				return isOk;
			}
			isOk = serverProcessor.Send(finalData, null);
			if (isOk & isAddWatchList)
			{
				FeedbackManager.Instance.Add(id.FromJavaGUIDByteArray());
			}
			return isOk;
		}



		private static bool send(byte[] finalData)
		{
			return SocketManager.Instance.Send(finalData);
		}

		private const byte SocketCommunicationVersion = 0;

		private const byte SocketExtensionVersion = 0;
		/// <summary>
		/// Returns an empty array, never null, for a null body, for an account-key request while no
		/// key is set, and for any encrypt type the switch does not handle.
		/// </summary>
		public static byte[] getPackage(byte[] bodyArray, byte[] extension,EncryptTypes encryptType = EncryptTypes.AESByAccountKey)
		{
			if (bodyArray == null)
			{
				return new byte[] { };
			}
			byte[] encyptArray = null;
			if (ConstantValues.IsEncrypt)
			{
				_log.I("encypt type:{0}", encryptType);
				switch (encryptType)
				{
					case EncryptTypes.AESByAccountKey:
						if (ConfigManager.Instance.EncryptionKey.Length==0)
						{
							_log.W("no account key now, ignore this package");
							return new byte[] { };
						}
						encyptArray = EncryptHelper.Encrypt(bodyArray, ConfigManager.Instance.EncryptionKey);
						break;
					case EncryptTypes.None:
						encyptArray = bodyArray;
						break;					
				}
			}
			else
			{
				// With encryption turned off globally, the body goes out unchanged, but the header
				// byte still records the requested encryptType.
				encyptArray = bodyArray;
			}


			if (encyptArray == null)
			{
				return new byte[] { };
			}
			var versionArray = new byte[] { SocketCommunicationVersion };
			// The header always carries this empty extension, so its length field is 0.
			var extensionArray = new byte[0];

			var extensionCheckArray = new byte[] { SocketExtensionVersion };
			var extensionLengthArray = GetShortByteArray((short)extensionArray.Length);

			var allLengthArray = new byte[] { };

			// The length covers the whole frame: 4 length bytes, 1 version byte, 1
			// extension-version byte, 2 extension-length bytes and 1 encrypt byte make 9. A
			// 100-byte payload gives 109, written as 00 00 00 6D.
			allLengthArray = GetIntByteArray(9 + extensionArray.Length + encyptArray.Length);

			var encryptTypeArray = GetByteArray((byte)encryptType);

			var finalData = allLengthArray
				.Concat(versionArray)
				.Concat(extensionCheckArray)
				.Concat(extensionLengthArray)
				.Concat(extensionArray)
				.Concat(encryptTypeArray)
				.Concat(encyptArray).ToArray();
			return finalData;
		}

		private static byte[] GetIntByteArray(int value)
		{
			// HostToNetworkOrder swaps the value to big-endian and GetBytes writes it in host
			// order, so the bytes come out big-endian on any machine.
			return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
		}

		private static byte[] GetShortByteArray(short value)
		{
			return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
		}

		private static byte[] GetByteArray(byte value)
		{
			return new byte[] { BitConverter.GetBytes((short)value)[0] };
		}

		/// <summary>
		/// Runs a background loop while SocketManager reports working, checking once per second
		/// whether idle time has reached the interval in minutes. When it has, the loop sends a
		/// heartbeat that asks for no feedback.
		/// </summary>
		private static void startWatch()
		{
			_ = System.Threading.Tasks.Task.Factory.StartNew(() =>
				 {
					 var waitTimeInMinutes = (double)10;
					 while (SocketManager.Instance.IsWorking)
					 {
						 if ((System.DateTimeOffset.Now - SocketManager.Instance.LastAccessTime).TotalMinutes >= waitTimeInMinutes)
						 {
							 var isOk = SendToServer(null, ToServerBodyTypes.Heartbeat,
								 false, EncryptTypes.AESByAccountKey, null, false);
							 if (isOk.Item1)
							 {
								 // Success doubles the interval up to 10, and failure halves it
								 // down to 3. Starting from 10, two failures give 5 and then 3,
								 // and two later successes give 6 and then 10.
								 waitTimeInMinutes = Math.Min(2 * waitTimeInMinutes, 10);
							 }
							 else
							 {
								 waitTimeInMinutes = Math.Max(waitTimeInMinutes / 2, 3);
							 }
						 }
						 System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
					 }
				 });
		}
	}
}
