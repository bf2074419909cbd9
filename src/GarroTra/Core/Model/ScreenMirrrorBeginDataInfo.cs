/*
 * Protobuf message with a mirror session's starting parameters: screen and capture sizes, scale
 * percent, orientation, whether UDP is used, and nested codec settings. ID has no protobuf member,
 * so it never goes on the wire and must be set locally; ToString gives JSON.
 */
using ProtoBuf;
using GarroTra.Utilities;
using System;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class ScreenMirrrorBeginDataInfo
    {
        [ProtoMember(1)]
        public int screen_width { get; set; }

        [ProtoMember(2)]
        public int screen_height { get; set; }

        [ProtoMember(3)]
        public float mirror_size_percent { get; set; }

        [ProtoMember(4)]
        public bool is_portrait { get; set; }
        [ProtoMember(5)]
        public bool through_udp { get; set; }

        [ProtoMember(6)]
        public CodecInfoEntity codec_info { get; set; }

        [ProtoMember(7)]
        public int capture_width { get; set; }

        [ProtoMember(8)]
        public int capture_height { get; set; }

        public Guid ID { get; set; }

        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }
}
