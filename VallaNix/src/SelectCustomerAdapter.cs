/*
 * Feeds a two-page ViewPager: page 0 picks an existing customer and page 1 takes a new provisional
 * customer. Both fragments are built once in the constructor, optionally from a route. GetItem
 * returns those same instances, and the properties expose them so the host can read their input
 * directly. Saving and restoring state is forwarded to both fragments through one shared bundle.
 */
using Android.Support.V4.App;
using Java.Lang;
using VallaNix.Utilities;

namespace VallaNix
{
    class SelectCustomerAdapter : FragmentStatePagerAdapter
    {
        public override int Count => 2;

        internal SearchCustomerFragment SearchCustomerFragment { get; private set; }
        internal ProvisionalCustomerFragment ProvisionalCustomerFragment { get; private set; }

        public SelectCustomerAdapter(FragmentManager fm) : base(fm)
        {
            SearchCustomerFragment = new SearchCustomerFragment();
            ProvisionalCustomerFragment = new ProvisionalCustomerFragment();
        }

        public SelectCustomerAdapter(FragmentManager fm, RealmRoute route) : base(fm)
        {
            SearchCustomerFragment = new SearchCustomerFragment(route);
            ProvisionalCustomerFragment = new ProvisionalCustomerFragment(route);
        }

        /// <summary>
        /// Positions other than 0 and 1 yield null; Count keeps the pager to these two.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0: return SearchCustomerFragment;
                case 1: return ProvisionalCustomerFragment;
                default: return null;
            }
        }

        /// <summary>
        /// Tab titles, in the same order as GetItem.
        /// </summary>
        public override ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0: return new String("Valitse asiakasrekisteristä");
                case 1: return new String("Uusi asiakas");
                default: return null;
            }
        }

        /// <summary>
        /// Both pages read from the same bundle, so each needs keys of its own.
        /// </summary>
        public void RestoreInstanceState(Android.OS.Bundle instanceState)
        {
            ProvisionalCustomerFragment.RestoreInstanceState(instanceState);
            SearchCustomerFragment.RestoreInstanceState(instanceState);
        }

        public void SaveInstanceState(Android.OS.Bundle outState)
        {
            ProvisionalCustomerFragment.SaveInstanceState(outState);
            SearchCustomerFragment.SaveInstanceState(outState);
        }
    }
}
