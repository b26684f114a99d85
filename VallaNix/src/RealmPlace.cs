using System.Collections.Generic;
using System.Linq;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// A place (loading or unloading site) from the backend's place list.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmPlace : RealmObject
    {
        [PrimaryKey, Preserve]
        public long? Id { get; set; }

        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public string Address { get; set; }

        [Preserve]
        public string PostalCode { get; set; }

        [Preserve]
        public string Town { get; set; }

        [Preserve]
        public double? Latitude { get; set; }

        [Preserve]
        public double? Longitude { get; set; }

        [Preserve]
        public IList<string> CodeNumbers { get; }

        [Preserve]
        public IList<RealmPlaceCargoId> AllowedCargoIds { get; }

        [Preserve]
        public bool RequireLoader { get; set; }

        [Preserve]
        public bool AllowLoadingRequest { get; set; }

        /// <summary>
        /// The ids of the cargos that may be loaded at this place, as plain numbers.
        /// </summary>
        public IList<long> GetPlainAllowedCargoIds()
        {
            return AllowedCargoIds.Select(c => c.PlaceCargoId).ToList();
        }

        public override string ToString()
        {
            // The name is the text shown in place pickers.
            return Name;
        }
    }
}
