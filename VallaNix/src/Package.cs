namespace VallaNix.DataModels
{
    /// <summary>
    /// A scanned package as sent with a parcel status.
    /// </summary>
    public class Package
    {
        public string PackageIdentity { get; set; }

        public string DateTimeScanned { get; set; }
    }
}
