/*
 * Feedback error codes. Ok is the zero value, so an unset FeedbackError reads as Ok, and the
 * failure kinds follow it.
 */
namespace GarroTra.Core.Model
{
    public enum FeedbackError
    {
        Ok,
        Unknown,
        ParseProtoFailed,
        InvalidParam,
        InvalidOperation,
        NoPermission,
        InvalidVersion,
        TokenExpired,
        QRCodeExpired,
        InvalidToken,
        NoSimCard
    }
}
