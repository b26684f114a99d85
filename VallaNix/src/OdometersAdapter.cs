using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace VallaNix
{
    /// <summary>
    /// Adapter for odometers
    /// </summary>
    internal class OdometersAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Get the item count in the data set
        /// </summary>
        public override int ItemCount
        {
            // The count and the bound items both read live from the manager, so the list must only
            // change on the UI thread and be followed by OdometersChanged.
            get { return OdometerManager.Instance.Odometers.Count; }
        }

        /// <summary>
        /// Initialize a new instance of the adapter
        /// </summary>
        public OdometersAdapter()
        {
            // The subscription is never removed, so the singleton manager keeps the adapter alive
            // for as long as the manager lives.
            OdometerManager.Instance.OdometersChanged += Instance_OdometersChanged;
        }

        /// <summary>
        /// Bind holder in position
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            OdometerViewHolder itemView = holder as OdometerViewHolder;
            Odometer odometer = OdometerManager.Instance.Odometers[position];
            itemView.Bind(odometer);
        }

        /// <summary>
        /// Create a view holder using the layout inflator in parent
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context)
                                          .Inflate(Resource.Layout.wte_odometer_row, parent, false);
            return new OdometerViewHolder(itemView);
        }

        /// <summary>
        /// Notify the data set change when the odometer list changes
        /// </summary>
        private void Instance_OdometersChanged(object sender, System.EventArgs e)
        {
            // Raised from the manager's event, which must therefore fire on the UI thread.
            NotifyDataSetChanged();
        }
    }
}
