/*
 * Envelope for messages to a target device, with a required protobuf id, body type and content
 * bytes. JSON omits both byte arrays, writes the type by name, and exposes the id through ID.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtoBuf;
using GarroTra.Utilities;
using System;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class ToTargetBodyInfo
    {
        [Newtonsoft.Json.JsonIgnore]
        [ProtoMember(1, IsRequired = true)]
        public byte[] id { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [ProtoMember(2, IsRequired = true)]
        public BodyTypes type { get; set; }


        [Newtonsoft.Json.JsonIgnore]
        [ProtoMember(3, IsRequired = true)]
        public byte[] content { get; set; }

        public Guid ID
        {
            get
            {
                // Only a 16-byte id is converted; null or any other length gives Guid.Empty.
                if (id == null || id.Length != 16)
                    return Guid.Empty;
                if (id == null)
                    return Guid.Empty;
                return id.FromJavaGUIDByteArray();
            }
        }

        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }

    }
}
