using GarroTra.Core.Model;

namespace GarroTra.Core.Communication
{
    /// <summary>
    /// Acts on a popup shown for a phone notification or call.
    /// </summary>
    public interface IPopupOperater
    {
        /// <param name="popInfo"> popInfo:弹出消息</param>
        bool Reply(PopupInfo popInfo, string text);


        /// <param name="popInfo"> popInfo:弹出消息</param>
        bool Dismiss(PopupInfo popInfo);

        /// <param name="popInfo"> popInfo:弹出消息</param>
        bool DismissAndReply(PopupInfo popInfo, string text);

        /// <param name="popInfo"> popInfo:弹出消息</param>
        bool Block(PopupInfo popInfo);
    }
}
