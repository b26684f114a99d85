using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
    /// <summary>
    /// List of Bluetooth scales to choose from; a tap on a row connects that scale, which makes it
    /// the current scale.
    /// </summary>
    class ScaleListAdapter : RecyclerView.Adapter
    {
        private readonly List<LoadMasterBluetoothScale> scales = new List<LoadMasterBluetoothScale>();

        public override int ItemCount => scales.Count;

        public LoadMasterBluetoothScale GetItem(int position) => scales[position];

        /// <summary>
        /// A scale already listed with the same address is not added again, since discovery can
        /// report a device more than once.
        /// </summary>
        public void AddDevice(LoadMasterBluetoothScale scale)
        {
            if (scales.Any(s => s.Address == scale.Address))
                return;

            scales.Add(scale);
            NotifyItemInserted(scales.Count - 1);
        }

        public void ShowOnly(LoadMasterBluetoothScale scale)
        {
            scales.Clear();
            scales.Add(scale);
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            scales.Clear();
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var scale = scales[position];
            var scaleHolder = (ScaleViewHolder)holder;
            scaleHolder.Name.Text = scale.Name;
            scaleHolder.Address.Text = scale.Address;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.scale_list_item, parent, false);
            return new ScaleViewHolder(view, OnSelect);
        }

        private async void OnSelect(int position)
        {
            try
            {
                // ConnectAsync selects the scale first, and the choosing screen then shows it as
                // the current one.
                await scales[position].ConnectAsync();
            }
            catch (System.Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        private class ScaleViewHolder : RecyclerView.ViewHolder
        {
            public TextView Name { get; private set; }
            public TextView Address { get; private set; }

            public ScaleViewHolder(View view, System.Action<int> selectListener) : base(view)
            {
                Name = view.FindViewById<TextView>(Resource.Id.scale_item_name);
                Address = view.FindViewById<TextView>(Resource.Id.scale_item_address);
                view.Click += (sender, e) => selectListener(LayoutPosition);
            }
        }
    }
}
