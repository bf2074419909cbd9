/*
 * Actions on a PopupInfo: reply, dismiss, dismiss and reply, or block. Each returns a bool.
 */
using GarroTra.Core.Model;

namespace GarroTra.Core.Communication
{
    public interface IPopupOperater
    {
        bool Reply(PopupInfo popInfo, string text);

        bool Dismiss(PopupInfo popInfo);

        bool DismissAndReply(PopupInfo popInfo, string text);

        bool Block(PopupInfo popInfo);
    }
}
