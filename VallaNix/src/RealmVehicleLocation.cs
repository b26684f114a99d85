using Realms;

namespace VallaNix
{
    /// <summary>
    /// One recorded location of the vehicle, waiting to be sent to the backend.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmVehicleLocation : RealmObject
    {
        [Preserve]
        public string VehicleIdent { get; set; }

        [Preserve]
        public string Dto { get; set; }

        [Preserve]
        public double Lat { get; set; }

        [Preserve]
        public double Lon { get; set; }
    }
}
