/*
 * Inflates the navigation header. When the static LoggedInUser is set, it fills the username label
 * from R2MSApp.User's identification rather than from LoggedInUser itself.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
	public class NavHeaderFragment : Fragment
	{
        /// <summary>
        /// Static and shared by every instance; only whether it is null is checked here.
        /// </summary>
        public static string LoggedInUser { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
               
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.HomeNavHeader, container, false);

            if(LoggedInUser != null)
            {
                TextView usernameTextView = (TextView)view.FindViewById(Resource.Id.LoggedInUser);
                // The ?. operator yields null when R2MSApp.User is not set.
                usernameTextView.SetText(R2MSApp.User?.UserIdentification, TextView.BufferType.Normal);
            }

            return view;
        }
    }
}
