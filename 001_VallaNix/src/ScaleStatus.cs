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
        /// Names for NotConnected used by the scale manager and the loading request screen.
        /// </summary>
        Disconnected = NotConnected,
        Inactive = NotConnected
    }
}
