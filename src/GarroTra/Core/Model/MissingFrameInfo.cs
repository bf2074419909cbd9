/*
 * Names one missing packet as a protobuf message, by frame index and packet index, both set by the
 * constructor.
 */
using ProtoBuf;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class MissingFrameInfo
    {
        public MissingFrameInfo(int frameIndex , int packageIndex)
        {
            frame_index = frameIndex;
            package_index = packageIndex;
        }

        [ProtoMember(1)]
        public int frame_index { get; set; }

        [ProtoMember(2)]
        public int package_index { get; set; }
    }
}
