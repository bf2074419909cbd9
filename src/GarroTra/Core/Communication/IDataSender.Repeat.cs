/*
 * Contract for sending a picture, file or text. Each send reports success as a Task<bool>, and
 * flags tell whether sending is possible or limited to pictures.
 */
using System.Threading.Tasks;

namespace GarroTra.Core.Communication
{
    public interface IDataSender
    {
        bool IsOnlyAllowSelectPicture { get; }

        bool IsCanSend { get; }

        Task<bool> SendPicture(string file);


        /// <param name="file"> file: 本地文件</param>
        Task<bool> SendFile(string file);

        Task<bool> SendText(string text);
    }
}
