using System.Collections;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
    /// <summary>
    /// Pick-from-list screen. Items must be set before the fragment is shown; a tap on a row hands
    /// its item to the handler, which closes the screen itself.
    /// </summary>
    public class ListViewSelectFragment : V4AppFragmentBase
    {
        public delegate void ReturnHandlerWithItem(object selectedItem);

        private readonly string title;
        private readonly ReturnHandlerWithItem returnHandler;

        public IList Items { get; set; }

        /// <summary>
        /// Draws the rows; without it the rows show each item's ToString().
        /// </summary>
        public IListAdapter Adapter { get; set; }

        /// <summary>
        /// The list has no search field; every caller passes false for showSearch.
        /// </summary>
        public ListViewSelectFragment(string title, ReturnHandlerWithItem returnHandler, bool showSearch = false)
        {
            this.title = title;
            this.returnHandler = returnHandler;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.list_view_select, container, false);

            view.FindViewById<TextView>(Resource.Id.list_select_title).Text = title;

            var listView = view.FindViewById<ListView>(Resource.Id.list_select_items);
            listView.Adapter = Adapter ?? new ArrayAdapter(Activity, Android.Resource.Layout.SimpleListItem1, Items);
            // The position indexes Items, which the given adapter is built over as well.
            listView.ItemClick += (sender, e) => returnHandler?.Invoke(Items[e.Position]);

            return view;
        }
    }
}
