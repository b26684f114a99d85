using Android.App;

namespace VallaNix
{
    /// <summary>
    /// Debug page of the log screen. LogsActivity creates it but does not show it yet.
    /// </summary>
    public class DebugFragment : Fragment
    {
    }
}
