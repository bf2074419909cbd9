/*
 * Describes video codec settings as a protobuf contract: format, bit rate, frame rate and
 * key-frame interval as fields one to four.
 */
using ProtoBuf;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class CodecInfoEntity
    {
        [ProtoMember(1)]
        public string format;

        [ProtoMember(2)]
        public long bit_rate = 4;

        [ProtoMember(3)]
        public int frame_rate = 5;//per second


        [ProtoMember(4)]
        public int i_frame_interval = 6;//second

    }
}
