using Realms;

namespace VallaNix
{
    /// <summary>
    /// A loader (the person who loads the vehicle at a place).
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmLoader : RealmObject
    {
        [Preserve]
        public string Ident { get; set; }

        [Preserve]
        public string Title { get; set; }

        /// <summary>
        /// The text lists, spinners and pickers show for it.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
