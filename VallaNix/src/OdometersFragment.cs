using System;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Support.V7.Widget;

namespace VallaNix
{
    /// <summary>
    /// Fragment class to show odometer list
    /// </summary>
    internal class OdometersFragment : V4AppFragmentBase
    {
        private OdometersAdapter adapter;
        private RecyclerView odometerList;
        private Button addOdometerButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.wte_odometers, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // Hide the view
            view.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Handle odometer list changed event
        /// </summary>
        /// <param name="sender">Event raiser</param>
        /// <param name="e">Event arguments</param>
        private void OdometerManager_OdometersChanged(object sender, EventArgs e)
        {
            SetAddButtonVisibility();
        }
        private void SetAddButtonVisibility()
        {
            // The button is shown only while the manager reports that another odometer can be
            // added.
            if (OdometerManager.Instance.CanAdd)
            {
                addOdometerButton.Visibility = ViewStates.Visible;
            }
            else
            {
                addOdometerButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Add button click event handler
        /// </summary>
        /// <param name="sender">Event raiser</param>
        /// <param name="e">Events arguments</param>
        private void AddOdometerButton_Click(object sender, EventArgs e)
        {
            OdometerManager.Instance.AddOdometer();
        }
    }
}
