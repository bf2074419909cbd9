namespace CalraRio.Core.Capture.Sockets
{
    /// <summary>
    ///  SocketStatus: Socket的连接状态
    /// </summary>
    public enum SocketStatus
    {
        /// <summary>
        /// Connecting comes first, so it is the default value of a new field.
        /// </summary>
        Connecting,
        Connected,
        Disconnected

    };
}
