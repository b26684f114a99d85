namespace VallaNix
{
    /// <summary>
    /// Connection state of the scale.
    /// </summary>
    internal enum ScaleStatus
    {
        NotConnected,
        Connecting,
        Connected,
        Error,
        /// <summary>
        /// NotConnected under the name the scale manager uses.
        /// </summary>
        Disconnected = NotConnected
    }
}
