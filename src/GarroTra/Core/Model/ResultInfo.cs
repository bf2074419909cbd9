/*
 * Defines result envelopes serialized to JSON: a numeric code with a message, optionally with a
 * typed result, plus small payload types for file sending and device pairing. Property names are
 * written in their wire casing because the serializer uses them as they stand.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GarroTra.Utilities;

namespace GarroTra.Core.Model
{
    public sealed class ResultInfo
    {
        /// <summary>
        /// This is the only form of the result type that gets serialized; ResultType below is a
        /// typed view over it.
        /// </summary>
        public int code { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonIgnore]
        public ResultTypes ResultType
        {
            get
            {
                // Casting any int succeeds, so a code with no matching ResultTypes member still
                // yields a value rather than an error.
                return (ResultTypes)code;
            }
            set
            {
                code = (int)value;
            }
        }
        public string msg { get; set; }
        public override string ToString()
        {
            return JsonHelper.Serialize(this);
        }
    }

    public sealed class FileTransferResultInfo<T>
    {
        public int code { get; set; }
        [JsonIgnore]
        public ResultTypes ResultType
        {
            get
            {
                return (ResultTypes)code;
            }
            set
            {
                code = (int)value;
            }
        }
        /// <summary>
        /// Holds the transfer payload; code is serialized beside it, and this type has no message
        /// field.
        /// </summary>
        public T result { get; set; }

        /// <summary>
        /// Public parameterless constructors let JSON deserialization create the object and then
        /// set its properties.
        /// </summary>
        public FileTransferResultInfo()
        {

        }
        public FileTransferResultInfo(int Code, T Result)
        {
            code = Code;
            result = Result;
        }
    }

    public sealed class FileSendResultInfo<T>
    {
        public int code { get; set; }
        public string msg { get; set; }
        public T result { get; set; }

        public FileSendResultInfo()
        {

        }
        public FileSendResultInfo(int Code, string Message, T Result)
        {
            code = Code;
            msg = Message;
            result = Result;
        }
    }

    public sealed class SendFilePath<T>
    {
        public T paths { get; set; }

        public SendFilePath()
        {
        }
        public SendFilePath(T Result)
        {
            paths = Result;
        }
    }

    public sealed class QRCodePairResult
    {
        public string Device_Name { get; set; }
        public string Device_Id { get; set; }

        public QRCodePairResult()
        {
        }
        public QRCodePairResult(string deviceName, string deviceId)
        {
            Device_Name = deviceName;
            Device_Id = deviceId;
        }
    }

    public sealed class _fenneRelPairResult
    {
        public int pair_result { get; set; }
        public string Device_Name { get; set; }
        public string Device_Id { get; set; }

        public _fenneRelPairResult()
        {
        }

        /// <summary>
        /// pair_result holds the raw int it is given, and this type keeps no enum view of it.
        /// </summary>
        public _fenneRelPairResult(string deviceName, string deviceId, int Result)
        {
            Device_Name = deviceName;
            Device_Id = deviceId;
            pair_result = Result;
        }
    }

    public sealed class ResultInfo<T>
    {
        public int code { get; set; }
        [JsonIgnore]
        public ResultTypes ResultType
        {
            get
            {
                return (ResultTypes)code;
            }
            set
            {
                code = (int)value;
            }
        }
        public string msg { get; set; }
        public T result { get; set; }

        public ResultInfo() { }
        public ResultInfo(int Code, string Message, T Result)
        {
            code = Code;
            msg = Message;
            result = Result;
        }
        public ResultInfo(ResultTypes ResultType, string Message, T Result)
        {
            code = (int)ResultType;
            msg = Message;
            result = Result;
        }

        /// <summary>
        /// Copies code and msg into a non-generic ResultInfo, dropping the result payload, for
        /// callers that need only the status.
        /// </summary>
        public ResultInfo ToPlainResult()
        {
            return new ResultInfo()
            {
                code = this.code,
                msg = this.msg
            };
        }

        /// <summary>
        /// Leaves result at default(T); for example, ResultInfo&lt;string&gt;(type, "err")
        /// serializes with result null.
        /// </summary>
        public ResultInfo(ResultTypes ResultType, string ErrorMessage)
        {
            code = (int)ResultType;
            msg = ErrorMessage;
        }

        /// <summary>
        /// Serializes the whole envelope, result included, through JsonHelper; JsonIgnore leaves
        /// ResultType out.
        /// </summary>
        public override string ToString() => JsonHelper.Serialize(this);
    }
}
