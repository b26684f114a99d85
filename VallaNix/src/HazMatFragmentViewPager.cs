/*
 * A page fragment and its hosting view pager fragment refer to each other. The page gets ViewPager
 * set and saves or restores its state through Bundles. The pager exposes the hazardous material
 * page, page switching and a title setter.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Fragment = Android.Support.V4.App.Fragment;

namespace VallaNix
{
    public interface IHazMatPageFragment
    {
        IHazMatViewPagerFragment ViewPager { get; set; }
        void LoadInstanceState(Bundle savedInstanceState);
        void SaveInstanceState(Bundle outState);
    }

    public interface IHazMatViewPagerFragment
    {
        HazardousMaterialFragment HazMatPage { get; }

        void SwitchPage();

        void SetTitle(string title);
    }
}
