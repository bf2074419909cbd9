/*
 * Describes a routed transfer envelope that protobuf serializes as four required fields, while its
 * JSON form shows only need_cache and the sender and receiver as GUID strings. From and To convert
 * between GUID text and the byte arrays in from and to through the FromJavaGUIDByteArray and
 * ToJavaGUIDFormat extensions. On bad input, the getters return empty text and the setters leave
 * the bytes unchanged.
 */
using System;
using System.Linq;
using GarroTra.Utilities;
using ProtoBuf;
using Newtonsoft.Json;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class TransmitInfo
    {
        [JsonIgnore] // disable Json Serialize
        [ProtoMember(1, IsRequired = true)]
        public byte[] from { get; set; }

        [JsonIgnore] // disable Json Serialize
        [ProtoMember(2, IsRequired = true)]
        public byte[] to { get; set; }

        [JsonIgnore] // disable Json Serialize
        [ProtoMember(3, IsRequired = true)]
        public byte[] data { get; set; }

        [ProtoMember(4, IsRequired = true)]
        public bool need_cache { get; set; }

        /// <summary>
        /// This property is not a proto member, so it never reaches the protobuf wire. The getter
        /// turns a null array, or one that fails conversion, into an empty string.
        /// </summary>
        public string From
        {
            get
            {
                try
                {
                    if (from == null)
                        return string.Empty;
                    return from.FromJavaGUIDByteArray().ToString();
                }
                catch
                { }

                return string.Empty;
            }
            set
            {
                try
                {
                    if (value == null)
                        return;
                    // A null or unparsable string is ignored, and the previous bytes stay as they
                    // were.
                    from = System.Guid.Parse(value).ToJavaGUIDFormat();
                }
                catch
                { }
            }
        }

        public string To
        {
            get
            {
                try
                {
                    if (to == null)
                        return string.Empty;
                    return to.FromJavaGUIDByteArray().ToString();
                }
                catch
                { }
                return string.Empty;
            }
            set
            {
                try
                {
                    if (value == null)
                        return;
                    to = System.Guid.Parse(value).ToJavaGUIDFormat();
                }
                catch
                { }
            }
        }

        /// <summary>
        /// The JSON shows need_cache, From and To; JsonIgnore omits the three byte arrays.
        /// </summary>
        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }
}
