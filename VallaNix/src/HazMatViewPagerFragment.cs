/*
 * Hosts two swipeable pages: a TMainPage at index 0 and a HazardousMaterialFragment at index 1.
 * The nested PagerAdapter reuses page fragments already held by the child FragmentManager or else
 * creates them. It gives each page a back reference to this fragment and the saved bundle. On
 * save, both pages write into the same bundle as the current index. The selected index is tracked
 * from PageSelected, restored from the bundle or from selectedPage, and toggled by SwitchPage.
 * While shown, the fragment disables MainActivity's drawer and shows the up button.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;
using Java.Lang;

namespace VallaNix
{
	internal class HazMatViewPagerFragment<TMainPage> : V4AppFragmentBase, IHazMatViewPagerFragment
		where TMainPage : Fragment, IHazMatPageFragment, new()
	{
		private const string INDEX_KEY = "CurrentItem";

		private ViewPager viewPager;
		private PagerAdapter adapter;

		private int? selectedPage;
		private System.Func<TMainPage> mainPageFactory;

		public TMainPage MainPage => adapter.MainPage;

		public HazardousMaterialFragment HazMatPage => adapter.HazardousMaterialFragment;

		public HazMatViewPagerFragment()
		{
			// Parameterless constructor, used when Android recreates the fragment; the main page
			// is then built with new TMainPage().
			this.mainPageFactory = () => new TMainPage();
		}

		public HazMatViewPagerFragment(System.Func<TMainPage> mainPageFactory)
		{
			this.mainPageFactory = mainPageFactory;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var View = inflater.Inflate(Resource.Layout.fragment_hazmat_viewpager, container, false);

			return View;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// Hard cast: the host must be a MainActivity, or this throws InvalidCastException.
			MainActivity mainActivity = (MainActivity)Activity;
			mainActivity.SetDrawerEnabled(false);
			mainActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			mainActivity.SupportActionBar.SetDisplayShowHomeEnabled(true);
			viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
			// The pager's own state saving is off; the index is saved under INDEX_KEY instead and
			// restored in OnViewStateRestored.
			viewPager.SaveEnabled = false;
			viewPager.SaveFromParentEnabled = false;
			adapter = new PagerAdapter(ChildFragmentManager, this, savedInstanceState);
			this.viewPager.Adapter = adapter;
			viewPager.PageSelected += ViewPager_PageSelected;
			// selectedPage is a field, so it outlives a rebuilt view while the fragment instance
			// lives, and the page is reselected.
			if (selectedPage.HasValue)
			{
				viewPager.SetCurrentItem(selectedPage.Value, true);
			}
		}

		private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
		{
			selectedPage = e.Position;
		}

		public override void OnPause()
		{
			base.OnPause();
		}
		public override void OnStop()
		{
			base.OnStop();
		}
		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			// Falls back from the live pager to the last selected page and then to 0, so an index
			// is stored even after the view is gone.
			outState.PutInt(INDEX_KEY, viewPager?.CurrentItem ?? selectedPage ?? 0);
			// Without an adapter, the pages have not been created, so there is nothing more to
			// save.
			if (adapter == null)
			{
				return;
			}
			(MainPage as IHazMatPageFragment)?.SaveInstanceState(outState);
			HazMatPage?.OnSaveInstanceState(outState);
		}

		public override void OnViewStateRestored(Bundle savedInstanceState)
		{
			base.OnViewStateRestored(savedInstanceState);
			if (savedInstanceState != null)
			{
				// A saved bundle wins over selectedPage and is applied without animation.
				viewPager.SetCurrentItem(savedInstanceState.GetInt(INDEX_KEY, 0), false);
			}
			else if (this.selectedPage.HasValue)
			{
				viewPager.SetCurrentItem(this.selectedPage.Value, true);
			}
		}

		public void SwitchPage()
		{
			// Toggles between the two pages: null or 0 gives (0+1)%2 = 1, and 1 gives (1+1)%2 = 0.
			selectedPage = ((selectedPage ?? 0) + 1) % 2;
			this.viewPager.SetCurrentItem(this.selectedPage.Value, true);
		}
		public void SetTitle(string title)
		{
			this.Activity.Title = title;
		}
		private class PagerAdapter : FragmentPagerAdapter
		{
			private HazMatViewPagerFragment<TMainPage> parentFragment;

			/// <summary>
			/// Matches the two positions GetItem handles; any other position yields null.
			/// </summary>
			public override int Count => 2;

			internal TMainPage MainPage { get; private set; }
			internal HazardousMaterialFragment HazardousMaterialFragment { get; private set; }

			public PagerAdapter(FragmentManager fm, HazMatViewPagerFragment<TMainPage> viewPagerFragment,
				Bundle savedInstanceState) : base(fm)
			{
				this.parentFragment = viewPagerFragment;
				// After recreation the child FragmentManager already holds the restored page, so
				// it is reused instead of adding a second one; the factory runs only when none is
				// found.
				MainPage = fm.Fragments.OfType<TMainPage>().FirstOrDefault() ?? parentFragment.mainPageFactory();
				MainPage.ViewPager = this.parentFragment;
				MainPage.LoadInstanceState(savedInstanceState);

				HazardousMaterialFragment = fm.Fragments.OfType<HazardousMaterialFragment>()
					.FirstOrDefault() ?? new HazardousMaterialFragment();
				HazardousMaterialFragment.LoadInstanceState(savedInstanceState);
				HazardousMaterialFragment.ViewPager = this.parentFragment;
			}

			public override Fragment GetItem(int position)
			{
				switch (position)
				{
					case 0:
						return MainPage;
					case 1:
						return HazardousMaterialFragment;
					default:
						return null;
				}
			}

			public override ICharSequence GetPageTitleFormatted(int position)
			{
				switch (position)
				{
					case 0:
						return new Java.Lang.String("Perustiedot");
					case 1:
						return new Java.Lang.String("Jätetiedot");
					default:
						return null;
				}
			}
		}
	}
}
