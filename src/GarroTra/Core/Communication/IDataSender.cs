/*
 * IDataSender is the contract for sending a picture, a file or text asynchronously, each reporting
 * success as a bool. It also tells whether sending is possible and whether only pictures may be
 * chosen.
 */
using GarroTra.Core.MessageDispatch;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System.Threading.Tasks;
using System.Windows;

namespace GarroTra.Core.Communication
{
    /// <summary>
    /// 发送器接口
    /// </summary>
    public interface IDataSender
    {
        Task<bool> SendPicture(string file);

        Task<bool> SendFile(string file);

        Task<bool> SendText(string text);

        bool IsOnlyAllowSelectPicture { get; }

        bool IsCanSend { get; }

    }
}
