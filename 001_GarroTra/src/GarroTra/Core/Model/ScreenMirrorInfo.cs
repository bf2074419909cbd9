using System;
using ProtoBuf;
using GarroTra.Utilities;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class MissingFrameInfo
    {
        public MissingFrameInfo(int frameIndex, int packageIndex)
        {
            this.frame_index = frameIndex;
            this.package_index = packageIndex;
        }

        [ProtoMember(1)]
        public int frame_index { get; set; }

        [ProtoMember(2)]
        public int package_index { get; set; }
    }

    public class NewVersionInfo
    {

        public string download_url { get; set; }

        public string release_notes { get; set; }


        public Version version { get; set; }

        public string hash { get; set; }

        public int size { get; set; }
    }
    public class NewJsonInfo
    {

        public string download_url { get; set; }

        public string release_notes { get; set; }


        public string version { get; set; }

        public string hash { get; set; }

        public int size { get; set; }
    }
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

        public Guid ID { get; set; }

        [ProtoMember(7)]
        public int capture_width { get; set; }
        [ProtoMember(8)]
        public int capture_height { get; set; }

        public override string ToString()
        {
            return this.Serialize();
        }
    }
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
    [ProtoContract]
    public class ScreenMirrrorDataInfo
    {
        [ProtoMember(1)]
        public byte[] data { get; set; }

        [ProtoMember(2)]

        public MirrorDataType data_type { get; set; }

        public bool IsKeyFrame => data_type == MirrorDataType.KeyFrame;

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

        public override string ToString()
        {
            return frame_index.ToString() + "-" + package_index.ToString() + "/" + package_total.ToString() + ":" + IsKeyFrame.ToString();
        }
    }
    public class ClientUpdateInfo
    {
        public string device_name { get; set; }
        public string remark { get; set; }
        public ClientType device_type { get; set; }
        public string client_ip { get; set; }
        public string client_port { get; set; }
    }
    public class QRCodeInfo
    {
        public string unique_id { get; set; }

        public Int64 timestamp { get; set; }
    }

    public class OAuthClientInfo : ClientInfo
    {
        public string consumer { get; set; }
	}
}
