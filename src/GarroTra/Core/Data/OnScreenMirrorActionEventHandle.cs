/*
 * Callback for a screen-mirror action. The begin info is optional and defaults to null.
 */
using GarroTra.Core.Model;

namespace GarroTra.Core.Data
{
    public delegate void OnScreenMirrorActionEventHandle(ActionTypes actionType, ScreenMirrrorBeginDataInfo screenMirrrorBeginDataInfo = null);
}
