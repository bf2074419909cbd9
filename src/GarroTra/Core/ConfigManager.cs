/*
 * Keeps the client's login token and its own identity record, loaded from and saved to
 * Base64-encoded JSON files in the Config data folder. One shared instance is reached through
 * Instance. Init loads both files up front, and the property getters load them on first use if
 * Init was skipped. Setters write to disk, and SaveSelfClientInfo rewrites both files. Read and
 * write failures are logged and swallowed, leaving the in-memory value unchanged.
 */
using System;
using CalraRio.Core.Model;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System.IO;

namespace GarroTra.Core
{
    public class ConfigManager
    { 
        private Log _log = new Log("ConfigManager");
        private TokenInfo serverToken;
        private ClientInfo selfClientInfo;

        public byte[] EncryptionKey { get; set; } = new byte[0];

        /// <summary>
        /// Reads the token file on first access. The value stays null when there is no file or it
        /// cannot be decoded, so later accesses retry the read.
        /// </summary>
        public TokenInfo ServerToken
        {
            get
            {
                if (serverToken == null)
                    readToken();

                return serverToken;
            }
            set
            {
                // Reference comparison: assigning the same object again does not rewrite the file,
                // so edits to its fields need SaveSelfClientInfo.
                if (serverToken != value)
                {
                    serverToken = value;
                    save(serverToken, getTokenPath());
                }
            }
        }

        public ClientInfo SelfClientInfo
        {
            get
            {
                if (selfClientInfo == null)
                    readClientInfo();

                // With no stored record, a new one is built from the Windows user name cut to 50
                // characters, the PC type and the machine's unique id. It is written at once so
                // the same record is loaded next time.
                if (selfClientInfo == null)
                {
                    selfClientInfo = new ClientInfo();
                    String deviceName = System.Environment.UserName;
                    if (deviceName.Length > 50)
                    {
                        selfClientInfo.device_name = deviceName.Substring(0, 50);
                    }
                    else
                    {
                        selfClientInfo.device_name = deviceName;
                    }
                    selfClientInfo.device_type = ClientType.PC;
                    selfClientInfo.unique_id = IdentifierHelper.GetUniqueID();

                    save(selfClientInfo, getClientInfoPath());
                }
                  
                // Address and port are refreshed on every read but not saved here; they reach the
                // file only through a later save.
                selfClientInfo.client_ip = IPHelper.GetLocalIPStr();
                selfClientInfo.client_port = LocalServer.ServerManager.RunningPort.ToString();
                return selfClientInfo;
            }
            set
            {
                if (selfClientInfo != value)
                {
                    selfClientInfo = value;
                    save(selfClientInfo, getClientInfoPath());
                }
            }
        }

        public MirrorClientInfo TargetClient { get; set; }
        public LicenseInfo License { get; set; }

        public bool IsTargetClientPaid
        {
            get
            {
                if (TargetClient == null)
                    return false;

                // Only the lowest bit of payment_info counts: a value of 3 gives true, and 2 gives
                // false.
                if ((TargetClient.payment_info & 1) == 1)
                    return true;

                return false;
            }
        }

        public byte[] RandomExchangeKey { get; set; } 

        public void Init()
        {
            readClientInfo();
            readToken();
        }

        public void SaveSelfClientInfo()
        {
            save(selfClientInfo, getClientInfoPath());
            save(serverToken, getTokenPath());
        }

        /// <summary>
        /// Checks the field, not ServerToken, so it stays false until Init or a ServerToken read
        /// has loaded the token file.
        /// </summary>
        public bool isLoggedIn => serverToken != null;

        private static ConfigManager _instance = null;

        public static ConfigManager Instance
        {
            // Created on first access, without locking.
            get { return _instance = _instance ?? new ConfigManager(); }
        }

        private void save(object obj, string path)
        {
            try
            {
                // A null object is written as a serialized empty string, so the file still exists
                // when there is no value.
                byte[] buffer = JsonHelper.SerializeToByteAndBase64Encode(obj ?? string.Empty);
                File.WriteAllBytes(path, buffer);
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }

        private void readToken()
        {
            try
            {
                String path = getTokenPath();
                if (!File.Exists(path))
                    return;

                byte[] buffer = File.ReadAllBytes(path);
                serverToken = JsonHelper.DeserializeAndBase64Decode<TokenInfo>(buffer);
            }
            catch (Exception e)
            {
                _log.E(e);
            } 
        }

        private void readClientInfo()
        { 
            try
            {
                String path = getClientInfoPath();

                if (!File.Exists(path))
                    return;

                byte[] buffer = File.ReadAllBytes(path);
                selfClientInfo = JsonHelper.DeserializeAndBase64Decode<ClientInfo>(buffer);

                // The stored id is overwritten with the one IdentifierHelper computes, so an
                // edited file cannot change it.
                selfClientInfo.unique_id = IdentifierHelper.GetUniqueID(); // make sure the unique id is not altered
            }
            catch (Exception e)
            {
                _log.E(e);
            } 
        }

        private void readTargetClients()
        {
            return;
        }

        private string getTokenPath()
        {
            return Path.Combine(ConstantValues.AppDataConfig, ConstantValues.TokenFileName);
        }

        private string getClientInfoPath()
        {
            return Path.Combine(ConstantValues.AppDataConfig, ConstantValues.ClientFileName);
        }

        private string getTargetClientsPath()
        {
            return Path.Combine(ConstantValues.AppDataConfig, ConstantValues.TargetClientsFileName);
        }
    }
}
