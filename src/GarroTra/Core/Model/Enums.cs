/*
 * Shared value sets for the connection layer, with no state or behaviour. Each member's integer
 * comes from its position or from an explicit assignment, so changing the order or a number
 * changes that member's value.
 */
namespace GarroTra.Core.Model
{
    /// <summary>
    /// 消息发送状态
    /// </summary>
    public enum MessageStatus
    {
        /// <summary>
        /// None is the implicit zero, so a default or unset MessageStatus reads as None rather than
        /// as any send outcome.
        /// </summary>
        None,
        /// <summary>
        /// 发送中
        /// </summary>
        Sending,
        /// <summary>
        /// 发送成功
        /// </summary>
        Success,
        /// <summary>
        /// 发送失败
        /// </summary>
        Fail
    }
    /// <summary>
    /// 同屏数据包类型
    /// </summary>
    public enum MirrorDataType
    {
        /// <summary>
        /// 普通的数据帧
        /// </summary>
        NormalFrame,
        /// <summary>
        /// 关键帧
        /// </summary>
        KeyFrame,
        /// <summary>
        /// 配置
        /// </summary>
        Config
    }
    /// <summary>
    /// 弹出框中可用按钮 
    /// </summary>
    public enum PopupButtonTypes
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps their numbers; None = 0 is also the
        /// default value.
        /// </summary>
        None = 0,
        Reply = 1,
        Dismiss = 2,
        DeclineWithSMS = 3,
        Decline = 4,
        Block = 5
    }
    /// <summary>
    /// UWP返回的错误代码
    /// </summary>
    public enum ResultTypes
    {
        /// <summary>
        /// OK is 0 and the errors run 1001 to 1010, but Error_DataPlanExceeded is 627, outside that
        /// block, so a range test such as value &gt;= 1001 misses it.
        /// </summary>
        OK = 0,
        Error_ParamIsNull = 1001,
        Error_InvalidUploadParam = 1002,
        Error_MissingParam = 1003,
        Error_ParseJsonFail = 1004,
        Error_Unknown = 1005,
        Error_UnPairedClient = 1006,
        Error_NoPairedClient = 1007,
        Error_DecryptError = 1008,
        Error_NotEnoughSpace = 1009,
        Error_AlreadyExist = 1010,
        /// <summary>
        /// 流量额度用完了
        /// </summary>
        Error_DataPlanExceeded = 627
    }
    /// <summary>
    /// Each kind has a fixed number from 0 to 9, and an unset field holds None = 0.
    /// </summary>
    public enum ToServerBodyTypes
    { 
        None = 0,
        /// <summary>
        /// 版本号检测
        /// </summary>
        VersionCheck = 1,
        /// <summary>
        /// 账户验证
        /// </summary>
        Verify = 2,
        /// <summary>
        /// 转发数据
        /// </summary>
        Transfer = 3,
        /// <summary>
        /// 在PC端显示的二维码
        /// </summary>
        QRCodeForPhone = 4,
        /// <summary>
        /// 在手机端扫描的二维码
        /// </summary>
        QRCodeForPC = 5,
        /// <summary>
        /// 用户反馈
        /// </summary>
        FeedbackToServer = 6,
        /// <summary>
        /// 设备更新（列表刷新）
        /// </summary>
        DeviceUpdate = 7,
        /// <summary>
        /// 心跳，用于保持长连接
        /// </summary>
        Heartbeat = 8,
        /// <summary>
        /// 获取账户信息
        /// </summary>
        GetAccountInfo  =9
    }
    /// <summary>
    /// Numbering starts at 1, so default(UploadFileTypes) is 0, which names no member.
    /// </summary>
    public enum UploadFileTypes
    {
        Chat = 1,
        Avatar = 2,
        Feedback = 3,
        FAQ = 4,
        Notification = 5,
        /// <summary>
        /// Unlike its siblings this name is lowercase, and ToString returns it exactly as written.
        /// </summary>
        contact = 6
    }
}
