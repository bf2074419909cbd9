/*
 * Describes a mirroring client as a protobuf message: its type, name, version, language, screen
 * size and video capabilities. It also carries its stated preferences for encoding, UDP and codec
 * support, plus an id and a payment value. The type is a public field rather than a property but
 * still carries protobuf member 1, and ToString renders the whole object as JSON through
 * JsonHelper.
 */
using ProtoBuf;
using GarroTra.Core.Capture;
using GarroTra.Utilities;
using GarroTra.Core.ExtensionMethods;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class MirrorClientInfo
    {
        [ProtoMember(1)]
        public ClientType type;

        [ProtoMember(2)]
        public string name { get; set; }

        [ProtoMember(3)]
        public string version { get; set; }

        [ProtoMember(4)]
        public string language { get; set; }

        [ProtoMember(5)]
        public int screen_width { get; set; }

        [ProtoMember(6)]
        public int screen_height { get; set; }

        [ProtoMember(7)]
        public VideoCapabilities video_capabilities { get; set; }

        [ProtoMember(8)]
        public bool expect_encode { get; set; }


        [ProtoMember(9)]
        public bool expect_udp { get; set; }

        [ProtoMember(10)]
        public bool not_support_codec { get; set; }

        [ProtoMember(11)]
        public string id { get; set; }

        [ProtoMember(12)]
        public int payment_info { get; set; }

        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }
}
