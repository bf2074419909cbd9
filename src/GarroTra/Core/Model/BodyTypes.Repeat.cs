namespace GarroTra.Core.Model
{
    /// <summary>
    /// Values travel on the wire as numbers, so existing ones must not be renumbered.
    /// </summary>
    public enum BodyTypes
    {
        /// <summary>
        /// Groups run 1-3 for routing, 100s notifications, 200s calls and messages, 300s feedback,
        /// 400s account and link, 500s mirroring.
        /// </summary>
        None = 0, //无
        SendToDevice = 1, //to手机
        SendToApp = 2, //to pc
        SendToClipboard = 3, //to pc 剪切板

        //Notification
        Notification = 100, //通知
        NotificationReply = 101,
        NotificationDismiss = 102,
        NotificationBlock = 103,

        //Call
        NotifyIncomingCall = 200, //来电
        NotifyMissedCall = 201,//未接电话
        NotifyReceivedCall = 202, //已接电话
        MakeCall = 203, //打电话
        HangUpCall = 204,
        DismissCall = 205,

        //SMS、MMS
        NotifySMS = 210, //收到短信
        SendSMS = 211, //发短信
        DismissSMS = 212,

        NotifyMMS = 220, //收到彩信
        SendMMS = 221,
        DismissMMS = 222,

        GetContacts = 230,
        ListApplication = 240,
        FindPhone = 241,
        //Feedback
        Feedback = 300, //反馈信息
        /// <summary>
        /// Heartbeat keeps the link alive; TestSocket checks it.
        /// </summary>
        Heartbeat = 301,
        TestSocket = 302,
        DeviceChanged = 400,
        LoginByQRCode = 401,
        ForceLogoff = 402,
        TryToCreateSocketInLAN = 403,
        LocalSocketDisconnected = 404,
        AccountKeyChanged = 405,
        AccountInfoChanged = 406,

        //屏幕镜像
        ScreenMirrorBegin = 500, //开始屏幕镜像
        ScreenMirrorEnd = 501, //停止屏幕镜像
        ScreenMirrorData = 502, //屏幕镜像数据流
        StartScreenMirror = 503, //请求平板开始投屏
        StopScreenMirror = 504, //请求平板结束投屏
        ResizeScreenMirror = 505, //统一调整投屏大小
        ResendMirrorData = 506, //请求重发投屏数据
        /// <summary>
        /// Used to exchange details such as version and device name between clients.
        /// </summary>
        ExchangeClientInfo = 507,//客户端之间交互信息，比如版本号，设备名称等
    }
}
