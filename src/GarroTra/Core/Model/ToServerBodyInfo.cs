/*
 * Envelope for messages to a server, serialized by protobuf with all five fields marked required:
 * id bytes, token, token type, body type and content bytes. JSON hides id and content, writes the
 * type by its name, and shows the id instead through the ID Guid, which is empty when id is null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtoBuf;
using GarroTra.Utilities;
using System;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class ToServerBodyInfo
    {
        [Newtonsoft.Json.JsonIgnore]
        [ProtoMember(1, IsRequired = true)]
        public byte[] id { get; set; }

        [ProtoMember(2, IsRequired = true)]
        public string token { get; set; }

        [ProtoMember(3, IsRequired = true)]
        public string token_type { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [ProtoMember(4, IsRequired = true)]
        public ToServerBodyTypes type { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        [ProtoMember(5, IsRequired = true)]
        public byte[] content { get; set; }
        public Guid ID
        {
            get
            {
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
