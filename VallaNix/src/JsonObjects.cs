/*
 * Plain data shapes that Newtonsoft.Json maps to and from JSON: an exception report with code,
 * info, task, cargo and package fields, and a timed event with a date-time string and a WGS84
 * position whose latitude and longitude may each be absent.
 */
using Android.Provider;
using Newtonsoft.Json;
using Realms;

namespace VallaNix
{
    public class JsonException
    {
        /// <summary>
        /// Never written to or read from JSON.
        /// </summary>
        [JsonIgnore]
        public string DBGuidId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("info")]
        public string Info { get; set; }

        [JsonProperty("task")]
        public string Task { get; set; }

        [JsonProperty("cargoName")]
        public string CargoName { get; set; }

        [JsonProperty("packageIdent")]
        public string PackageIdent { get; set; }
    }

    /// <summary>
    /// In opt-in mode only members marked JsonProperty are serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonTimedEvent
    {
        [JsonProperty("dt")]
        public string DT { get; set; }

        [JsonProperty("wgs84")]
        public JsonWgs84 Wgs84 { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class JsonWgs84
    {
        [JsonProperty("lat")]
        public double? Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }

        [JsonProperty("lon")]
        public double? Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }

        private double? latitude;
        private double? longitude;
    }
}
