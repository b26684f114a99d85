/*
 * Shows the user's state in the driving rotation kept by DrivingRotationsManager.Instance, with
 * one button to join or leave. When the manager is disabled, the whole view is hidden, the widgets
 * are never looked up, and RefreshView returns early. State-change events are handled only between
 * OnStart and OnStop, and each one is posted to the UI thread before the view is redrawn.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
    internal class DrivingRotationFragment : V4AppFragmentBase
    {
        private TextView status;
        private Button changeStatusBt;

        public override void OnStart()
        {
            base.OnStart();
            // The handler can fire before the widgets are looked up; RefreshView's null check
            // covers that case.
            DrivingRotationsManager.Instance.StateChanged += Instance_StateChanged;
            
        }

        public override void OnStop()
        {
            base.OnStop();
            DrivingRotationsManager.Instance.StateChanged -= Instance_StateChanged;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_driving_rotation, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (!DrivingRotationsManager.Instance.IsEnabled)
            {
                // Returning here leaves status and changeStatusBt null, which RefreshView checks
                // for.
                this.View.Visibility = ViewStates.Gone;
                return;
            }
            this.View.Visibility = ViewStates.Visible;
            status = View.FindViewById<TextView>(Resource.Id.drvRotationStatus);
            changeStatusBt = View.FindViewById<Button>(Resource.Id.changeStatusBt);
            changeStatusBt.Click += ChangeStatusBt_Click;
            
            RefreshView();
        }

        private void Instance_StateChanged(object sender, EventArgs e)
        {
            // The refresh is posted to the UI thread; when the fragment has no Activity, nothing
            // happens.
            Activity?.RunOnUiThread(() => RefreshView());
        }

        private void ChangeStatusBt_Click(object sender, EventArgs e)
        {
            var state = DrivingRotationsManager.Instance.State;
            // Joining counts as being on the list and Leaving as being off it, so a click during
            // Joining calls Leave and a click during Leaving calls Join.
            if (state == DrivingRotationState.OnList || state == DrivingRotationState.Joining)
            {
                DrivingRotationsManager.Instance.Leave();
            }
            else if (state == DrivingRotationState.NotOnList || state == DrivingRotationState.Leaving)
            {
                DrivingRotationsManager.Instance.Join();
            }
        }
        private void RefreshView()
        {
            if(status == null || changeStatusBt == null)
            {
                return;
            }
            // A state not listed below leaves the previous texts in place.
            switch(DrivingRotationsManager.Instance.State)
            {
                case DrivingRotationState.NotOnList:
                    status.SetText(Resource.String.notOnDiverList);
                    changeStatusBt.SetText(Resource.String.joinDrivingRotation);
                    break;
                case DrivingRotationState.Leaving:
                    status.SetText(Resource.String.leavingDriverList);
                    changeStatusBt.SetText(Resource.String.joinDrivingRotation);
                    break;
                case DrivingRotationState.OnList:
                    status.SetText(Resource.String.onDivingRotation);
                    if(DrivingRotationsManager.Instance.ListOrder.HasValue)
                    {
                        // Appends the queue position when known, e.g. ListOrder 3 adds " (3)"
                        // after the status text.
                        status.Text += string.Format(" ({0})", DrivingRotationsManager.Instance.ListOrder);
                    }
                    changeStatusBt.SetText(Resource.String.leaveDrivingRotation);
                    break;
                case DrivingRotationState.Joining:
                    status.SetText(Resource.String.joiningDrivingRotation);
                    changeStatusBt.SetText(Resource.String.leaveDrivingRotation);
                    break;
            }
        }
    }
}
