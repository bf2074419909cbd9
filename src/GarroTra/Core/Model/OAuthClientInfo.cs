/*
 * Models a known peer device, plus an OAuth variant that adds a consumer name. ClientInfo derives
 * a transfer id from unique_id, a cache folder name and a QR code payload. Compare sorts another
 * instance into a different device, the same device with changed properties, or an identical one.
 */
using ProtoBuf;
using System;
using GarroTra.Utilities;

namespace GarroTra.Core.Model
{
    public class OAuthClientInfo : ClientInfo
    {
        public string consumer { get; set; }
    }

    public class ClientInfo
    {

        public string device_name { get; set; }
        public string unique_id { get; set; }

        public string transfer_id => ReplaceFirstChar(unique_id);


        public ClientType device_type { get; set; }
        public string client_ip { get; set; }
        public string client_port { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string DebugInformation => device_name;

        public bool online { get; set; }
        /// <summary>
        /// Joins name and id with a dash, e.g. name "Desk" and id "x1" give "Desk-x1".
        /// </summary>
        public string CacheFolderName => device_name + "-" + unique_id;

        /// <summary>
        /// Only unique_id is filled in, so the payload's timestamp stays 0.
        /// </summary>
        public QRCodeInfo GetQRCodeInfo()
        {
            return new QRCodeInfo()
            {
                unique_id = this.unique_id
            };
        }

        /// <summary>
        /// Replaces every '/' with '0', then swaps the first character: a leading 'A' becomes 'B'
        /// and anything else becomes 'A'. For example, "A/x" gives "B0x" and "q1" gives "A1"; null
        /// or empty input returns an empty string.
        /// </summary>
        public string ReplaceFirstChar(string str)
        {
            if (str.IsNullOrEmpty())
                return String.Empty;
            var result = str.Replace('/', '0');
            if (result.StartsWith("A"))
            {
                return "B" + result.Substring(1, result.Length - 1);
            }
            return "A" + result.Substring(1, result.Length - 1);
        }

        /// <summary>
        /// A null other or a different unique_id gives IDIsDifferent. Otherwise the first mismatch
        /// among name, type, IP, port and online state gives PropertyDifferent.
        /// </summary>
        public CompareResultTypes Compare(ClientInfo other)
        {
            if (other == null)
                return CompareResultTypes.IDIsDifferent;
            if (other.unique_id != this.unique_id)
                return CompareResultTypes.IDIsDifferent;
            if (other.device_name != this.device_name)
                return CompareResultTypes.PropertyDifferent;
            if (other.device_type != this.device_type)
                return CompareResultTypes.PropertyDifferent;
            if (other.client_ip != this.client_ip)
                return CompareResultTypes.PropertyDifferent;
            if (other.client_port != this.client_port)
                return CompareResultTypes.PropertyDifferent;
            if (other.online != this.online)
                return CompareResultTypes.PropertyDifferent;
            return CompareResultTypes.AllSame;

        }
    }
}
