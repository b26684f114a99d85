namespace VallaNix
{
    /// <summary>
    /// How the scale is connected; None means no scale.
    /// </summary>
    internal enum ScaleInterfaceType
    {
        None,
        Serial,
        Bluetooth,
        /// <summary>
        /// Weights typed by hand, i.e. no scale; the default when no interface is saved.
        /// </summary>
        Manual = None
    }
}
