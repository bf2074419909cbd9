/*
 * Error codes a feedback can carry, with Ok as 0. Values are explicit, and NoPermission is 5, the
 * same number as MirrorError.NoPermission.
 */
namespace GarroTra.Core.Model
{
    public enum FeedbackError
    {
        Ok = 0,
        Unknown = 1,
        ParseProtoFailed = 2,
        InvalidParam = 3,
        InvalidOperation = 4,
        NoPermission = 5,
        InvalidVersion = 6,
        TokenExpired = 7,
        QRCodeExpired = 8,
        InvalidToken = 9,
        NoSimCard = 10
    }
}
