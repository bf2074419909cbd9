/*
 * Describes a device for QR-code login as a protobuf-net contract. All eight numbered fields are
 * marked required, so each one is written even when it holds its default value. ID converts
 * unique_id to a Guid on every read, and ToString returns the output of the Serialize extension.
 */
using Newtonsoft.Json;
using ProtoBuf;
using GarroTra.Utilities;
using System;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class BasicInfoForQRCodeLogin
    {
        [ProtoMember(1, IsRequired = true)]
        public string device_name { get; set; }

        /// <summary>
        /// This field is left out of JSON output but still goes into protobuf, and ID exposes it as
        /// a Guid.
        /// </summary>
        [JsonIgnore(), ProtoMember(2, IsRequired = true)]
        public byte[] unique_id { get; set; }

        [ProtoMember(3, IsRequired = true)]
        public DeviceTypes device_type { get; set; }

        [ProtoMember(4, IsRequired = true)]
        public string client_ip { get; set; }

        [ProtoMember(5, IsRequired = true)]
        public int client_port { get; set; }

        [ProtoMember(6, IsRequired = true)]
        public NetworkTypes network { get; set; }

        [ProtoMember(7, IsRequired = true)]
        public long timestamp { get; set; }

        [ProtoMember(8, IsRequired = true)]
        public byte[] exchange_key { get; set; }

        public Guid ID
        {
            get
            {
                return unique_id.FromJavaGUIDByteArray();
            }
        }

        public override string ToString()
        {
            return this.Serialize();
        }
    }
}
