/*
 * Describes a connecting mirror client for protobuf-net: its identity, screen size, video and
 * audio capabilities, and flags for encoding, UDP and codec support. Each member carries a fixed
 * tag from 1 to 14, and the audio member nests an AudioInfoEntity message.
 */
using ProtoBuf;
using GarroTra.Utilities;

namespace GarroTra.Core.Model
{
    [ProtoContract]
    public class MirrorClientInfo
    {
        /// <summary>
        /// Tag numbers are each member's identity on the wire, so renumbering or reusing one breaks
        /// exchange with peers built against the current numbering.
        /// </summary>
        [ProtoMember(1)]
        public ClientType type;

        [ProtoMember(2)]
        public string name{ get; set; }

        [ProtoMember(3)]
        public string version{ get; set; }

        /// <summary>
        /// 对方支持的语言
        /// </summary>
        [ProtoMember(4)]
        public string language{ get; set; }

        /// <summary>
        /// 对方屏幕宽度
        /// </summary>
        [ProtoMember(5)]
        public int screen_width{ get; set; }

        /// <summary>
        /// 对方设备高度
        /// </summary>
        [ProtoMember(6)]
        public int screen_height{ get; set; }

        [ProtoMember(7)] public VideoCapabilities video_capabilities { get; set; }

        [ProtoMember(8)]
        public bool expect_encode
        {
            get; set;
        }

        [ProtoMember(9)]
        public bool expect_udp { get; set; }

        [ProtoMember(10)]
        public bool not_support_codec
        {
            get; set;
        }

        /// <summary>
        /// eg. Android种类的id
        /// eg. pc设备的unique id
        /// </summary>
        [ProtoMember(11)]
        public string id { get; set; }

        /// <summary>
        /// 购买信息
        /// </summary>
        [ProtoMember(12)]
        public int payment_info { get; set; }

        [ProtoMember(13)]
        public bool supportAudio { get; set; }

        [ProtoMember(14)]
        public AudioInfoEntity audio_capabilities { get; set; }


		/// <summary>
		/// Returns whatever the Serialize extension from GarroTra.Utilities produces for this
		/// instance.
		/// </summary>
		public override string ToString()
		{
			return this.Serialize();
		}
    }
}
