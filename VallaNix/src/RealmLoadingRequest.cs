using System;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// A request to a loader to load the vehicle, and its progress (see LoadingRequestState).
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmLoadingRequest : RealmObject
    {
        /// <summary>
        /// Local key; each new object gets a fresh GUID. Guid is the key shared with the backend.
        /// </summary>
        [PrimaryKey, Preserve]
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        /// <summary>
        /// A request made on the device has its own new GUID (sent as ?guid=); a request read
        /// from the backend takes the backend's.
        /// </summary>
        [Preserve]
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();

        /// <summary>
        /// REQUEST, STARTED, FINISHED or CANCELED.
        /// </summary>
        [Preserve]
        public string State { get; set; }

        [Preserve]
        public long PlaceId { get; set; }

        [Preserve]
        public long CargoId { get; set; }

        [Preserve]
        public long TaskId { get; set; }

        [Preserve]
        public RealmTask Task { get; set; }

        [Preserve]
        public double? Amount1 { get; set; }

        [Preserve]
        public long? Unit1Id { get; set; }

        [Preserve]
        public string Unit1Name { get; set; }

        [Preserve]
        public double? Amount2 { get; set; }

        [Preserve]
        public long? Unit2Id { get; set; }

        [Preserve]
        public string Unit2Name { get; set; }

        [Preserve]
        public double? LoadedAmount1 { get; set; }

        [Preserve]
        public long? LoadedUnit1Id { get; set; }

        [Preserve]
        public string LoadedUnit1Name { get; set; }

        [Preserve]
        public double? LoadedAmount2 { get; set; }

        [Preserve]
        public long? LoadedUnit2Id { get; set; }

        [Preserve]
        public string LoadedUnit2Name { get; set; }

        [Preserve]
        public string WorkSite { get; set; }

        [Preserve]
        public string DeliveryAddress { get; set; }

        [Preserve]
        public string CustomerName { get; set; }

        [Preserve]
        public string WeighingIdentifier { get; set; }

        /// <summary>
        /// Start and end of the loading as text (Utils.DateTimeToString).
        /// </summary>
        [Preserve]
        public string StartDt { get; set; }

        [Preserve]
        public string EndDt { get; set; }

        [Preserve]
        public string LoaderIdent { get; set; }

        [Preserve]
        public string VehicleIdent { get; set; }

        [Preserve]
        public string VehicleRegNo { get; set; }

        [Preserve]
        public string VehiclePhone { get; set; }

        [Preserve]
        public string VehicleContractor { get; set; }

        [Preserve]
        public bool SynchronizedWithBackend { get; set; }

        /// <summary>
        /// StartDt parsed; null when it is empty.
        /// </summary>
        [Ignored]
        public DateTime? Started => !string.IsNullOrWhiteSpace(StartDt) ? DateTime.Parse(StartDt) : new DateTime?();

        /// <summary>
        /// EndDt parsed; null when it is empty.
        /// </summary>
        [Ignored]
        public DateTime? Ended => !string.IsNullOrWhiteSpace(EndDt) ? DateTime.Parse(EndDt) : new DateTime?();
    }
}
