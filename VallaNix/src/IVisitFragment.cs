/*
 * Mirrors Android fragment lifecycle, state-saving and options-menu callbacks for a fragment bound
 * to one RealmVisit. Callers can drive different visit fragments through this one type, with Visit
 * holding the bound visit.
 */
using Android.OS;
using Android.Views;

namespace VallaNix
{
    public interface IVisitFragment
    {
        void OnViewStateRestored(Bundle savedInstanceState);
        void OnCreate(Bundle savedInstanceState);
        View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState);
        void OnDetach();
        void OnPause();
        void OnSaveInstanceState(Bundle outState);
        void OnStart();
        void OnStop();
        void OnResume();
        RealmVisit Visit { get; set; }
        void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater);
        bool OnOptionsItemSelected(IMenuItem item);
    }
}
