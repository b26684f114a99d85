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
        Error
    }
}
