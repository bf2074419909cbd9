/*
 * Kinds of message body, grouped by hundreds: sending to a device (1 to 3), notifications (100s),
 * calls, SMS, MMS, contacts and apps (200s), feedback and heartbeat (300s), device and account
 * changes (400s), and screen and audio mirroring (500s). Every value is explicit.
 */
namespace GarroTra.Core.Model
{
    public enum BodyTypes
    {
        None = 0,
        SendToDevice = 1,
        SendToApp = 2,
        SendToClipboard = 3,

        Notification = 100,
        NotificationReply = 101,
        NotificationDismiss = 102,
        NotificationBlock = 103,

        NotifyIncomingCall = 200,
        NotifyMissedCall = 201,
        NotifyReceivedCall = 202,
        MakeCall = 203,
        HangUpCall = 204,
        DismissCall = 205,
        NotifySMS = 210,
        SendSMS = 211,
        DismissSMS = 212,
        NotifyMMS = 220,
        SendMMS = 221,
        DismissMMS = 222,
        GetContacts = 230,
        ListApplication = 240,
        FindPhone = 241,

        Feedback = 300,
        Heartbeat = 301,
        TestSocket = 302,

        DeviceChanged = 400,
        LoginByQRCode = 401,
        ForceLogoff = 402,
        TryToCreateSocketInLAN = 403,
        LocalSocketDisconnected = 404,
        AccountKeyChanged = 405,
        AccountInfoChanged = 406,

        /// <summary>
        /// The capture code here sends ScreenMirrorData 502 for frames, EntityType_AppAudioData 508
        /// for audio packets and EntityType_AudioFormatData 510 for the audio format.
        /// </summary>
        ScreenMirrorBegin = 500,
        ScreenMirrorEnd = 501,
        ScreenMirrorData = 502,
        StartScreenMirror = 503,
        StopScreenMirror = 504,
        ResizeScreenMirror = 505,
        ResendMirrorData = 506,
        ExchangeClientInfo = 507,
        EntityType_AppAudioData = 508,
        EntityType_MicAudioData = 509,
        EntityType_AudioFormatData = 510,
        EntityType_MacAppAudioData = 511
    }
}
