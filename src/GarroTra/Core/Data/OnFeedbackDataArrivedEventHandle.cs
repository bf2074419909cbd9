/*
 * Callback that receives FeedbackInfo, plus an optional originalContent object that defaults to
 * null.
 */
using GarroTra.Core.Model;

namespace GarroTra.Core.Data
{
    public delegate void OnFeedbackDataArrivedEventHandle(FeedbackInfo data, object originalContent = null);
}
