/*
 * Screen-mirror action kinds, passed to OnScreenMirrorActionEventHandle. None is the zero value.
 */
namespace GarroTra.Core.Data
{
    public enum ActionTypes
    {
        None,
        Begin,
        End,
        NeedPermission,
        BlackList,
    }
}
