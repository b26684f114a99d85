using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
    /// <summary>
    /// View holder for loading requests
    /// </summary>
    internal class LoadingRequestViewHolder : RecyclerView.ViewHolder
    {
        private TextView productName;
        private TextView amount;
        private TextView unit;
        private TextView vehicle;
        private TextView contractor;
        private TextView workSite;
        private Button loadButton;
        private RealmLoadingRequest loadingRequest;

        /// <summary>
        /// Initialize a new instance of the view holder
        /// </summary>
        /// <param name="itemView">Object's view</param>
        public LoadingRequestViewHolder(View itemView) : base(itemView)
        {
            productName = itemView.FindViewById<TextView>(Resource.Id.item_label_text);
            amount = itemView.FindViewById<TextView>(Resource.Id.record_info_value_text);
            unit = itemView.FindViewById<TextView>(Resource.Id.record_info_value_text_unit);
            vehicle = itemView.FindViewById<TextView>(Resource.Id.wte_vehicle_info_truck_id);
            contractor = itemView.FindViewById<TextView>(Resource.Id.wte_vehicle_info_contractor);
            workSite = itemView.FindViewById<TextView>(Resource.Id.wte_vehicle_info_work_site);
            loadButton = itemView.FindViewById<Button>(Resource.Id.wte_vehicle_loaded);
            loadButton.Click += LoadButton_Click;
        }

        /// <summary>
        /// Inform LoadingRequestManager of loading start with current time
        /// </summary>
        /// <param name="sender">Event raiser</param>
        /// <param name="e">Event arguments</param>
        private void LoadButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Loading starts before the detail screen opens, stamped with local device time.
                // If StartLoading throws, the screen is not shown and the error is only logged.
                LoadingRequestManager.Instance.StartLoading(loadingRequest.Guid, DateTime.Now);
                R2MSApp.MainActivity.ShowFragment(new LoadingRequestFragment(loadingRequest), true);
            }
            catch (Exception error)
            {
                Utils.AutoLog(error);
            }
        }

        /// <summary>
        /// Bind data in a loading request object to the view
        /// </summary>
        /// <param name="loadingRequest">Loading request containing data to display</param>
        public void Bind(RealmLoadingRequest loadingRequest)
        {
            this.loadingRequest = loadingRequest;
            // The product name is blank when the cargo id does not resolve.
            this.productName.Text = DataSource.GetCargo(loadingRequest.CargoId)?.Name;
            this.amount.Text = loadingRequest.Amount1?.ToString();
            this.unit.Text = loadingRequest.Unit1Name;
            this.vehicle.Text = loadingRequest.VehicleRegNo;
            this.contractor.Text = loadingRequest.VehicleContractor;
            this.workSite.Text = loadingRequest.WorkSite;
        }
    }
}
