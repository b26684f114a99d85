using Realms;
#pragma warning disable 169

namespace VallaNix
{
    /// <summary>
    /// Preserve keeps the properties Realm reads by reflection from being removed by the linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmOdometer : RealmObject
    {
        /// <summary>
        ///  Odometer for a vehicle
        /// </summary>
        [Preserve]
        public string Vehicle { get; set; }

        [Preserve]
        public string Name { get; set; }

        /// <summary>
        /// Distance in meters; as a float, large totals lose precision in the last digits.
        /// </summary>
        [Preserve]
        public float Meters { get; set; }

        /// <summary>
        /// is Odometer active (set to false, if it isn't in use any more)   
        /// </summary>
        [Preserve]
        public bool Active { get; set; }
    }
}
