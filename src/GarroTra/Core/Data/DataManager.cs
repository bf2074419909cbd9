/*
 * Callback types for data arriving from peers: feedback with its optional original content, raw
 * screen-mirror bytes per client, and mirror actions. A mirror action may carry begin info or
 * audio format info; both are null when not supplied.
 */
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace GarroTra.Core.Data
{
    //反馈数据集
    public delegate void OnFeedbackDataArrivedEventHandle(FeedbackInfo data, object originalContent = null);

    //屏幕镜像数据集
    public delegate void OnScreenMirrorDataArrivedEventHandle(string clientId, byte[] data);

    public enum ActionTypes
    {
        None,
        Begin,
        End,
        NeedPermission,
        BlackList,
        AudioPlay

    }
    public delegate void OnScreenMirrorActionEventHandle(string clientId, ActionTypes actionType, ScreenMirrrorBeginDataInfo screenMirrrorBeginDataInfo = null, AudioInfoEntity audio = null);
}
