using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Support.V7.Widget;

namespace VallaNix
{
    /// <summary>
    /// Adapter for loading requests
    /// </summary>
    internal class LoadingRequestsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Get the item count in the data set
        /// </summary>
        public override int ItemCount
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Bind holder in position
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((LoadingRequestViewHolder)holder).Bind(items[position]);
        }

        /// <summary>
        /// Create a view holder using the layout inflator in parent
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context)
                                          .Inflate(Resource.Layout.wte_loading_requests_row, parent, false);
            return new LoadingRequestViewHolder(itemView);
        }

        /// <summary>
        /// Reload the data set from loading request manager
        /// </summary>
        public void Reload()
        {
            // Keeps only requests at the user's current loading site that are not in the FINISHED
            // or CANCELED state; string states are compared exactly, with case counting. This
            // needs R2MSApp.User.LoaderPlace to be non-null.
            items = LoadingRequestManager.Instance.Requests
                .Where(r => r.PlaceId == R2MSApp.User.LoaderPlace.Id && r.State != "FINISHED" && r.State != "CANCELED")
                .ToList();
            // The whole list is replaced, so all rows are rebound.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Get or set the list records displayed by this adapter
        /// </summary>
        private IList<RealmLoadingRequest> items = new List<RealmLoadingRequest>();
    }
}
