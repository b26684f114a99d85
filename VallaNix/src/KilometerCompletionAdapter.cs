/*
 * Loads the distance strings that Utils.FindPreviousDistances returns for a route and a
 * departure/destination pair, given as places or as visits, into an ArrayAdapter and draws each
 * entry as a one-line drop-down row. Both constructors pass 0 as the base layout resource, and the
 * row is inflated in GetView instead.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;

namespace VallaNix
{
    // ArrayAdapter for filling an AutoCompleteTextView or Spinner
    // with previously recorded distances between two places.
    internal class KilometerCompletionAdapter : ArrayAdapter<object>
    {
        public KilometerCompletionAdapter(Context context, RealmRoute route, RealmPlace departure, RealmPlace destination)
            : base(context, 0)
        {
            SetItems(Utils.FindPreviousDistances(route, departure, destination));
        }

        public KilometerCompletionAdapter(Context context, RealmRoute route, RealmVisit departure, RealmVisit destination)
            : base(context, 0)
        {
            SetItems(Utils.FindPreviousDistances(route, departure, destination));
        }

        // Add all distances to the adapter.
        private void SetItems(IList<string> distances)
        {
            foreach (string distance in distances)
            {
                Add(distance);
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = GetItem(position);
            // Reuses a recycled row when one is given; otherwise inflates one with attachToRoot
            // false, leaving the parent to attach it.
            var view = convertView ??
                         LayoutInflater.FromContext(Context)
                                       .Inflate(Android.Resource.Layout.SimpleDropDownItem1Line,
                                                parent, false);
            var tvName = view.FindViewById<TextView>(Android.Resource.Id.Text1);
            if (item is Odometer odo)
            {
                // The 0.# format keeps at most one decimal, so 3.46 shows as "3.5 km" and 12.0 as
                // "12 km".
                tvName.Text = $"{odo.Name}\t{odo.Kilometers:0.#} km";
            }
            else
            {
                tvName.Text = item.ToString();
            }
            return view;
        }
    }
}
