/*
 * Defines the audio-format message that MirrorClientInfo nests under tag 14. It carries sample
 * rate, channels, bits per channel, frames per packet, bit rate and format codes as plain integers
 * under protobuf tags 1 to 9.
 */
using System;
using ProtoBuf;
using GarroTra.Utilities;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class AudioInfoEntity
    {
        [ProtoMember(1)]
        public ClientType type { get; set; }

        [ProtoMember(2)]
        public int sampleRate { get; set; }

        [ProtoMember(3)]
        public int formatID { get; set; }

        [ProtoMember(4)]
        public int formatFlags { get; set; }

        [ProtoMember(5)]
        public int channels { get; set; }

        [ProtoMember(6)]
        public int bitsPerChannel { get; set; }

        [ProtoMember(7)]
        public int framesPerPacket { get; set; }

        [ProtoMember(8)]
        public int formatName { get; set; }

        [ProtoMember(9)]
        public int bitRate { get; set; }

    }
}
