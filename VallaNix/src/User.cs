/*
 * Plain data holder for a user's mode, identifications and loader place, with no logic.
 */
namespace VallaNix
{
    public class User
    {
        public UserMode Mode { get; set; }
        public string UserIdentification { get; set; }
        public string VehicleIdentification { get; set; }
        public RealmPlace LoaderPlace { get; set; }
    }
}
