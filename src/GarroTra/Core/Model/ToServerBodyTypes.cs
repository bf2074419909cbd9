namespace GarroTra.Core.Model
{
    /// <summary>
    /// Server request kinds numbered from zero in order; do not reorder them.
    /// </summary>
    public enum ToServerBodyTypes
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 检查App版本
        /// </summary>
        VersionCheck,
        /// <summary>
        /// 验证
        /// </summary>
        Verify,
        /// <summary>
        /// 中转数据
        /// </summary>
        Transfer,
        /// <summary>
        /// QR码，给手机端使用的
        /// </summary>
        QRCodeForPhone,
        /// <summary>
        /// QR码，给PC端使用的
        /// </summary>
        QRCodeForPC,
        /// <summary>
        /// 反馈
        /// </summary>
        FeedbackToServer,
        /// <summary>
        /// 设备信息
        /// </summary>
        DeviceUpdate,
        /// <summary>
        /// 心跳信息
        /// </summary>
        Heartbeat,
        /// <summary>
        /// 获取用户
        /// </summary>
        GetAccountInfo
    }
}
