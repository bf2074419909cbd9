/*
 * Plain data shapes exchanged with remote services: JSON-bound classes for uploads, tokens,
 * feedback and profiles, and protobuf-net contracts for encryption keys, version checks and video
 * capabilities. Besides carrying values, UploadFileInfo rewrites its name through SafePath,
 * UserFeedback's constructors derive the contact email, and the two version-check types return
 * their JSON text from ToString.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTra.Utilities;

namespace GarroTra.Core.Model
{
    public class UploadResultInfo
    {
        /// <summary>
        /// 上传文件ID
        /// </summary>
        public string upload_id { get; set; }

        /// <summary>
        /// 接收方存储的文件路径
        /// </summary>
        public string save_path { get; set; }

        /// <summary>
        /// 传输完成后，接收方分配的下载方式标识key
        /// 大文件传输时，可由发送方使用该key生成download_url变量
        /// </summary>
        public string key { get; set; }

        /// <summary>
        /// 下载文件的url字符串，
        /// 若发送方未指定该字段的url， 上传文件时接收方分配该变量并返回；
        /// 若发送方指定了该字段的url， 则下载该文件时直接使用
        /// </summary>
        public string download_url { get; set; }
    }

    public class FiletansferResultInfo
    {
        public string upload_id { get; set; }
    }


    /// <summary>
    /// Has no members, so any JSON object deserializes into it with every field dropped.
    /// </summary>
    public class EmptyResultInfo
    {
    }

    public class TokenInfo
    {
        public string token_type { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string account_id { get; set; }
        public long timestamp { get; set; }
        public string account_key { get; set; }
        /// <summary>
        /// Keeps 3600 when a JSON payload omits expires_in, because Newtonsoft only assigns
        /// properties that appear in the input.
        /// </summary>
        public long expires_in { get; set; } = 3600;
        /// <summary>
        /// The per-account cache folder name is account_id itself, so it is null whenever
        /// account_id is null.
        /// </summary>
        public string CacheFolderName
        {
            get
            {
                return account_id;
            }
        }


    }

    public class UploadFileInfo
    {
        public string mime_type { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        public long last_modify { get; set; }
        public long last_access { get; set; }
        public string hash { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of the JSON, so it is neither sent nor filled in with the
        /// other fields.
        /// </summary>
        [JsonIgnore]
        public string UploadID { get; set; }

        /// <summary>
        /// Only name is rewritten, through SafePath.GetSafeFileName; size, hash and the timestamps
        /// stay as received.
        /// </summary>
        public void Normalize()
        {
            name = SafePath.GetSafeFileName(name);
        }
    }

    [ProtoBuf.ProtoContract]
    public class EncryptionInfo
    {
        /// <summary>
        /// IsRequired makes protobuf-net write the key even when it holds its default value.
        /// </summary>
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public byte[] account_key { get; set; }
    }

    /// <summary>
    /// Every property starts with a fixed default; both constructors overwrite only description and
    /// email, so all other fields keep their initializer values.
    /// </summary>
    public class UserFeedback
    {
        public int status { get; set; } = 2;
        public int priority { get; set; } = 1;
        public string email { get; set; } = "default@default.com";
        public string type { get; set; } = "Other";
        public string subject { get; set; } = "1001 TVs-PC";
        public string description { get; set; } = "Default description";
        public long group_id { get; set; } = 2043001283548;
        public string[] tags { get; set; } = new string[] { "PC", "fenneRel" };
        public Custom_Fields custom_fields { get; set; } = new Custom_Fields();

        /// <summary>
        /// contact must be non-null because Contains is called on it. A contact without '@' gets a
        /// fixed domain suffix appended; for example "12345" becomes "12345@" followed by that
        /// domain. Every CR and LF is then stripped so the address stays on one line.
        /// </summary>
        public UserFeedback(string content, IEnumerable<string> images, string contact, string log) // 用户反馈
        {
            description = content;
            email = contact.Contains("@") ? contact : contact + "@qq.com";
            email = email.Replace("\n", "").Replace("\r", "");
        }

        /// <summary>
        /// Derives the email exactly as the other constructor does, for callers that only have text
        /// and a contact.
        /// </summary>
        public UserFeedback(string content, string contact) // 用户反馈
        {
            description = content;
            email = contact.Contains("@") ? contact : contact + "@qq.com";
            email = email.Replace("\n", "").Replace("\r", "");
        }
    }

    public class Custom_Fields
    {
        public string cf_categroy { get; set; } = "fenneRel";
        public bool cf_data_processing_agreement { get; set; } = true;
    }

    public class UserProfile
    {
        /// <summary>
        /// NullValueHandling.Ignore leaves the property out of the serialized JSON while it is
        /// null, so a profile with only nickname set writes only nickname.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string nickname { get; set; }

        // base64 encoded png bytes
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string avatar { get; set; }

    }

    /// <summary>
    /// All four members are marked required, so protobuf-net writes them even when they hold
    /// default values.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class VersionCheckInfo
    {
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public string version { get; set; }

        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public ClientType device_type { get; set; }

        [ProtoBuf.ProtoMember(3, IsRequired = true)]
        public string language { get; set; }

        [ProtoBuf.ProtoMember(4, IsRequired = true)]
        public string region { get; set; }
        /// <summary>
        /// Overriding ToString makes string formatting and log calls show the object's JSON instead
        /// of the type name.
        /// </summary>
        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }

    /// <summary>
    /// Every member is required, so protobuf-net emits mandatory, size and the others even when
    /// they are false or zero.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class VersionCheckResult
    {
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public string version { get; set; }

        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public string release_notes { get; set; }

        [ProtoBuf.ProtoMember(3, IsRequired = true)]
        public string download_url { get; set; }

        [ProtoBuf.ProtoMember(4, IsRequired = true)]
        public bool mandatory { get; set; }

        [ProtoBuf.ProtoMember(5, IsRequired = true)]
        public int size { get; set; }

        [ProtoBuf.ProtoMember(6, IsRequired = true)]
        public string hash { get; set; }
        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }

    /// <summary>
    /// No member here is marked required, so protobuf-net skips any left at its default, and a
    /// reader sees zero or null for every capability that was not sent.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class VideoCapabilities
    {
        [ProtoBuf.ProtoMember(1)]
        public string format { get; set; }

        [ProtoBuf.ProtoMember(2)]
        public int min_frame_rate { get; set; }

        [ProtoBuf.ProtoMember(3)]
        public int max_frame_rate { get; set; }

        [ProtoBuf.ProtoMember(4)]
        public float min_mirror_size { get; set; }

        [ProtoBuf.ProtoMember(5)]
        public float max_mirror_size { get; set; }

        [ProtoBuf.ProtoMember(6)]
        public float[] except_mirror_size { get; set; }

        [ProtoBuf.ProtoMember(7)]
        public int max_width { get; set; }

        [ProtoBuf.ProtoMember(8)]
        public int min_width { get; set; }

        [ProtoBuf.ProtoMember(9)]
        public int max_height { get; set; }

        [ProtoBuf.ProtoMember(10)]
        public int min_height { get; set; }

        [ProtoBuf.ProtoMember(11)]
        public int height_alignment { get; set; }

        [ProtoBuf.ProtoMember(12)]
        public int width_alignment { get; set; }
    }
}
