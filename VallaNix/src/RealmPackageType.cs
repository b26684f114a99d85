using Realms;

namespace VallaNix
{
    /// <summary>
    /// A package type from the backend; some are counted in reverse logistics.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmPackageType : RealmObject
    {
        [Preserve]
        public string Ident { get; set; }

        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public bool VisibleAtReverseLogistics { get; set; }

        /// <summary>
        /// The text lists, spinners and pickers show for it.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
