namespace VallaNix
{
    /// <summary>
    /// How the scale is connected; None means no scale.
    /// </summary>
    internal enum ScaleInterfaceType
    {
        None,
        Serial,
        Bluetooth
    }
}
