namespace GarroTra.Core.Model
{
    /// <summary>
    /// Buttons a popup may show; each maps to an IPopupOperater action.
    /// </summary>
    public enum PopupButtonTypes
    {
        None,
        Reply,
        Dismiss,
        DeclineWithSMS,
        Decline,
        Block
    }
}
