/*
 * Shows one odometer as a list row with its name, its kilometre reading, a start/pause button and
 * a reset button, and passes the row's actions on to that odometer. Bind attaches the holder to an
 * odometer and draws it. The button handlers and the long-press popup act on whichever odometer is
 * attached at click time, and its Change event redraws the row on the UI thread through Refresh.
 * Bind must run before any click reaches the holder, because every handler reads the odometer
 * field.
 */
using System;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
    class OdometerViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// The counter currently shown. It is null until the first Bind and is replaced on each
        /// later Bind when the row is recycled.
        /// </summary>
        Odometer odometer;

        TextView odometerName;
        TextView odometerTv;
        ImageButton startPauseButton;
        ImageButton resetButton;

        public OdometerViewHolder(View view)
            : base(view)
        {
            odometerName = view.FindViewById<TextView>(Resource.Id.OdometerName);
            odometerTv = view.FindViewById<TextView>(Resource.Id.OdometerTV);
            startPauseButton = view.FindViewById<ImageButton>(Resource.Id.StartPauseButton);
            resetButton = view.FindViewById<ImageButton>(Resource.Id.ResetButton);
            // Handlers are wired once here rather than in Bind, so recycling the holder never
            // stacks duplicate handlers.
            startPauseButton.Click += StartPauseButton_Click;
            resetButton.Click += ResetButton_Click;
            view.LongClick += View_LongClick;
        }

        public void Bind(Odometer odometer)
        {
            // On the first Bind there is no earlier counter to unsubscribe from.
            if (this.odometer != null)
            {
                this.odometer.Change -= Odometer_Change;
            }
            this.odometer = odometer;
            // Bind subscribes to Change on each call after unsubscribing from the counter shown
            // before, so a recycled holder only receives events from its current counter.
            odometer.Change += Odometer_Change;

            odometerName.Text = odometer.Name;

            Refresh();
        }

        private void View_LongClick(object sender, View.LongClickEventArgs e)
        {
            // The popup is anchored to the row itself, so it opens next to the pressed item.
            var popup = new Android.Support.V7.Widget.PopupMenu(ItemView.Context, ItemView);
            popup.Inflate(Resource.Menu.popup_menu_odometer);
            popup.MenuItemClick += PopUp_MenuItemClick;
            popup.Show();
        }

        private void PopUp_MenuItemClick(object sender, Android.Support.V7.Widget.PopupMenu.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.popup_odometer_rename:
                    odometer.Rename();
                    break;
                case Resource.Id.popup_odometer_delete:
                    DeleteOdometer();
                    break;
            }
        }

        private void DeleteOdometer()
        {
            OdometerManager.Instance.DeleteOdometer(odometer);
        }

        private void ResetButton_Click(object sender, EventArgs e)
        {
            odometer.RequestReset(ItemView.Context);
        }

        private void StartPauseButton_Click(object sender, EventArgs e)
        {
            // Redraws immediately after toggling instead of waiting for a Change event, so the
            // play/pause icon reflects the new state at once.
            odometer.ToggleActive();
            Refresh();
        }

        private void Odometer_Change(object sender, EventArgs e)
        {
            // Views may only be touched on the UI thread, so the redraw is posted through the main
            // activity. When MainActivity is null, the update is skipped and the row keeps its old
            // values until the next Refresh.
            R2MSApp.MainActivity?.RunOnUiThread(Refresh);
        }

        private void Refresh()
        {
            // The "0.0" format keeps one decimal, e.g. 12.345 is shown as "12.3", using the
            // current culture's decimal separator.
            odometerTv.Text = odometer.Kilometers.ToString("0.0");
            if (odometer.Active)
            {
                startPauseButton.SetImageResource(Resource.Mipmap.ic_pause_black_24dp);
            }
            else
            {
                startPauseButton.SetImageResource(Resource.Mipmap.ic_play_arrow_black_24dp);
            }
            // Reset is offered only once Meters is above zero. Invisible rather than Gone keeps
            // the button's space, so the row layout does not shift.
            if (odometer.Meters > 0)
            {
                resetButton.Visibility = ViewStates.Visible;
            }
            else
            {
                resetButton.Visibility = ViewStates.Invisible;
            }
        }
    }
}
