/*
 * Carries a feedback reply as a protobuf message: a type, message text, an error and raw result
 * bytes tied to a request. JSON output from ToString hides the byte-array identifiers and shows
 * them through the ID and RequestID Guid properties instead. Neither id nor IsFromWiFi has a
 * protobuf member, so both are only set locally.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System;
using GarroTra.Utilities;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class FeedbackInfo
    {
        [ProtoMember(1)]
        public FeedbackTypes type { get; set; }

        [ProtoMember(2)]
        public string message { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        [ProtoMember(3)]
        public byte[] result { get; set; }

        [ProtoMember(4)]
        public FeedbackError error { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        [ProtoMember(5)]
        public byte[] request_id { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public byte[] id { get; set; }

        public Guid ID
        {
            get
            {
                if (id == null)
                    return Guid.Empty;
                return id.FromJavaGUIDByteArray();
            }
        }

        public Guid RequestID
        {
            get
            {
                // A request_id that is not exactly 16 bytes long yields Guid.Empty and is never
                // passed to FromJavaGUIDByteArray.
                if (request_id == null || request_id.Length != 16)
                    return Guid.Empty;
                if (request_id == null)
                    return Guid.Empty;
                return request_id.FromJavaGUIDByteArray();
            }
        }

        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }

        public bool IsFromWiFi { get; set; }//wifi快链
    }
}
