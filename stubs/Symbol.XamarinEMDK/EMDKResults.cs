// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.EMDKResults: the outcome of an EMDK request.
namespace Symbol.XamarinEMDK
{
    public class EMDKResults : Java.Lang.Object
    {
        /// <summary>
        /// The outcome codes (Java enum).
        /// </summary>
        public sealed class STATUS_CODE : Java.Lang.Object
        {
            private readonly string _name;

            private STATUS_CODE(string name)
            {
                _name = name;
            }

            public static STATUS_CODE Success { get; } = new STATUS_CODE("SUCCESS");

            public override string ToString()
            {
                return _name;
            }
        }

        internal EMDKResults(STATUS_CODE statusCode)
        {
            StatusCode = statusCode;
        }

        public STATUS_CODE StatusCode { get; }

        public string StatusString
        {
            get { return StatusCode.ToString(); }
        }

        public string ExtendedStatusMessage
        {
            get { return string.Empty; }
        }
    }
}
