using Realms;

namespace VallaNix
{
    /// <summary>
    /// A unit of amount (tonnes, cubic metres, loads...).
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmUnit : RealmObject
    {
        [PrimaryKey, Preserve]
        public long? Id { get; set; }

        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public bool? ForOpenOrderPlanned { get; set; }

        [Preserve]
        public bool? ForOpenOrderOrdered { get; set; }

        /// <summary>
        /// The text lists, spinners and pickers show for it.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
