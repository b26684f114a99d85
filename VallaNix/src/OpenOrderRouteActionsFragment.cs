/*
 * Shows a confirmation screen whose label and button texts depend on a Mode value. Tapping the
 * button raises OnStartAction with that mode and then leaves the screen through the activity's
 * back handling. The mode is written to the bundle in OnSaveInstanceState and read back in
 * OnCreate, so a fragment rebuilt with the parameterless constructor shows the same texts.
 * OnCreateView expects a MainActivity host: it disables the drawer and shows the up arrow while
 * the screen is open.
 */
using System;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using VallaNix;
using VallaNix.Utilities;
using System.IO;
using Java.IO;
using Android.Net;
using Android.Support.V7.App;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Android.Support.V4.Content;
using Path = System.IO.Path;
using Paths = System.IO.Path;

namespace VallaNix
{
    /// <summary>
    /// Confirmation screen for starting a pause, a wait or the end of work; the chosen mode is
    /// fixed at construction, kept in the saved state, and passed back unchanged in OnStartAction.
    /// </summary>
    public class OpenOrderRouteActionsFragment : V4AppFragmentBase
    {
        private Mode mode;

        public event EventHandler<StartActionEventArgs> OnStartAction;

        /// <summary>
        /// Used when Android recreates the fragment; the mode then comes from the saved state.
        /// </summary>
        public OpenOrderRouteActionsFragment()
        {
        }

        public OpenOrderRouteActionsFragment(Mode mode)
        {
            this.mode = mode;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null)
            {
                LoadInstanceState(savedInstanceState);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The host is expected to be a MainActivity, because its drawer and support action bar
            // are used straight away.
            MainActivity act = Activity as MainActivity;
            act.SetDrawerEnabled(false);
            act.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            act.SupportActionBar.SetDisplayShowHomeEnabled(true);

            View view = inflater.Inflate(Resource.Layout.OpenGroupStart, container, false);
            // The letters in "klo." are not date specifiers, so they are copied as literal text.
            // For example, 9:05 on 3 March gives "3.3. klo. 9:05". The same local timestamp is
            // used in both labels below.
            string nowText = string.Format("{0:d.M. klo. H:mm}", DateTime.Now);

            // A mode outside these three leaves the layout's own texts on the report label and the
            // button.
            if (mode == Mode.Pause)
            {
                view.FindViewById<TextView>(Resource.Id.textReport).Text = "Tauko alkaa " + nowText;
                view.FindViewById<Button>(Resource.Id.button).Text = "Aloita tauko";
            }
            else if (mode == Mode.Wait)
            {
                view.FindViewById<TextView>(Resource.Id.textReport).Text = "Odotus alkaa " + nowText;
                view.FindViewById<Button>(Resource.Id.button).Text = "Aloita odotus";
            }
            else if (mode == Mode.Stop)
            {
                view.FindViewById<TextView>(Resource.Id.textReport).Text = "Työ loppuu " + nowText;
                view.FindViewById<Button>(Resource.Id.button).Text = "Lopeta työ";
            }
            view.FindViewById<TextView>(Resource.Id.deliveryReported).Text = "Ilmoitus tehty " + nowText;

            // The handler is attached to the button that was just inflated, so a recreated view
            // does not collect duplicate handlers.
            view.FindViewById<Button>(Resource.Id.button).Click += Ok_Click;

            return view;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // The sender is the button, not the fragment. The event is raised before
            // OnBackPressed, so subscribers run while the fragment is still attached.
            OnStartAction?.Invoke(sender, new StartActionEventArgs(mode));
            Activity.OnBackPressed();
        }


        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The enum is stored as its integer value, and LoadInstanceState casts it back.
            outState.PutInt("mode", (int)mode);
        }

        private void LoadInstanceState(Bundle savedInstanceState)
        {
            // A bundle without the "mode" key reads as 0, which gives the enum member whose value
            // is 0.
            mode = (Mode)savedInstanceState.GetInt("mode");
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
