/*
 * Carries one packet of mirrored video: a chunk of a frame's data, with its frame index, its
 * position out of package_total, the total length and the presentation time.
 */
using ProtoBuf;
using GarroTra.Utilities;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class ScreenMirrrorDataInfo
    {
        [ProtoMember(1)]
        public byte[] data { get; set; }
        [ProtoMember(2)]
        public MirrorDataType data_type { get; set; }

        [ProtoMember(3)]
        public int frame_index { get; set; }

        [ProtoMember(4)]
        public int package_total { get; set; }

        [ProtoMember(5)]
        public int package_index { get; set; }


        [ProtoMember(6)]
        public int total_length { get; set; }

        [ProtoMember(7)]
        public long presentation_time { get; set; }

        public bool IsKeyFrame => data_type == MirrorDataType.KeyFrame;

        public override string ToString()
        {
            // Prints as frame-packet/total:keyflag; for example, frame 7, packet 2 of 5, key frame
            // gives "7-2/5:True".
            return $"{frame_index}-{package_index}/{package_total}:{IsKeyFrame}";
        }
    }
}
