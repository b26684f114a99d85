/*
 * Lets the user pick a loading request place from a filterable list fetched from Backend and
 * registers it for the user's vehicle. The list preselects a place restored from a bundle or,
 * failing that, the last place stored in shared preferences. Confirming through the menu item or
 * the button sends the place to Backend. Only after that succeeds does Ok store it as the previous
 * place, set it on R2MSApp.User, initialise LoadingRequestManager and start MainActivity.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VallaNix.Utilities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VallaNix
{
    internal class SelectLoadingRequestPlaceFragment : V4AppFragmentBase
    {
        const string PlaceIdKey = "loaderPlaceID";
        private ProgressBar progressBar;
        private ListView itemContainer;
        private EditText searchTextEdit;
        private Button okButton;
        private IListAdapter itemContainerAdapter;
        /// <summary>
        /// Id to check once the list loads; RestoreInstanceState sets it first, otherwise
        /// LoadPreviousPlace fills it from preferences.
        /// </summary>
        long? selectedPlace;

        /// <summary>
        /// Replaces the login container's content with a new instance and puts the transaction on
        /// the back stack, so back returns to the previous screen.
        /// </summary>
        public static void Show(FragmentManager manager)
        {
            var t = manager.BeginTransaction();
            t.Replace(Resource.Id.loginFragmentContainer, new SelectLoadingRequestPlaceFragment());
            t.AddToBackStack(null);
            t.Commit();
        }

        public SelectLoadingRequestPlaceFragment() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            // Expects to be hosted in LoginActivity.
            var a = Activity as LoginActivity;
            a.SetTitle(Resource.String.select_loading_request_place);
            a.ShowBackButton(true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_select_loading_request_place, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The OK item is matched by the menu_select_customer_ok id and Home runs the
            // activity's back handling; both cases still return the base result.
            if (item.ItemId == Resource.Id.menu_select_customer_ok)
            {
                Ok();
            }
            else if (item.ItemId == Android.Resource.Id.Home)
            {
                Activity.OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        async Task Ok()
        {
            try
            {
                // Hides the soft keyboard opened by the search box before any dialog or
                // navigation.
                var inputMethodManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                inputMethodManager.HideSoftInputFromWindow(View.WindowToken, HideSoftInputFlags.None);

                var selectedPlace = GetSelectedPlace();
                if (selectedPlace == null)
                {
                    ErrorDialog.Show(Resource.String.select_loading_request_place, Resource.String.cannot_perform_action);
                    return;
                }
                // If this call throws, the catches below show the error and nothing after it runs,
                // so the preference, the user's place and the manager stay as they were.
                await Backend.PutLoadingRequestPlaceAsync(R2MSApp.User.VehicleIdentification, selectedPlace.Id.Value);
                SavePreviousPlace(selectedPlace.Id.Value);
                R2MSApp.User.LoaderPlace = selectedPlace;
                LoadingRequestManager.Instance.Init();

                // The login back stack entry is popped before MainActivity is started with the
                // checkUpdate extra.
                Intent intent = new Intent(Activity, typeof(MainActivity));
                intent.PutExtra("checkUpdate", true);
                FragmentManager.PopBackStack();
                Context.StartActivity(intent);
            }
            catch (BackendDictionaryException ex)
            {
                Utils.AutoLog(ex);
                ErrorDialog.Show(ex.ProblemTitle, Resource.String.cannot_perform_action);
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
                ErrorDialog.Show(ex.Message, Resource.String.cannot_perform_action);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_select_loading_request_place, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            searchTextEdit = View.FindViewById<EditText>(Resource.Id.customer_search_edit);
            itemContainer = View.FindViewById<ListView>(Resource.Id.item_container);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
            okButton = view.FindViewById<Button>(Resource.Id.ok_button);

            if (itemContainerAdapter != null)
                itemContainer.Adapter = itemContainerAdapter;

            searchTextEdit.TextChanged += SearchTextEdit_TextChanged;
            // The on-screen button and the menu item both run Ok.
            okButton.Click += (s, e) => { Ok(); };

            base.OnViewCreated(view, savedInstanceState);
            LoadAsync();
        }

        private async Task LoadAsync()
        {
            try
            {
                // The progress bar stays visible during the fetch and is hidden after the
                // try/catch, on success and on error alike.
                progressBar.Visibility = ViewStates.Visible;
                var items = await Backend.GetLoadingRequestPlacesAsync();

                itemContainerAdapter = new Android.Widget.ArrayAdapter(Activity, Resource.Layout.list_item, items);
                itemContainer.Adapter = itemContainerAdapter;
                // Runs after the adapter is set, so the preselection below can use the stored id
                // when no state was restored.
                LoadPreviousPlace();
                if (selectedPlace != null)
                {
                    // FindIndex gives -1 for an id no longer in the list, and then nothing is
                    // checked.
                    var index = items.FindIndex(c => c.Id == selectedPlace);
                    if (index >= 0)
                    {
                        itemContainer.SetItemChecked(index, true);
                        itemContainer.SetSelection(index);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
                ErrorDialog.Show(ex.Message, Resource.String.cannot_perform_action);
            }

            progressBar.Visibility = ViewStates.Gone;
        }

        private void LoadPreviousPlace()
        {
            if (selectedPlace == null)  //Make sure we didn't restore the place from a State.
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
                // -1 is the default when no place was stored, so only ids of 0 and up are taken.
                var id = prefs.GetLong(PlaceIdKey, -1);
                if (id >= 0)
                    selectedPlace = id;
            }
        }

        private void SavePreviousPlace(long id)
        {
            try
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
                // Commit writes synchronously; any exception is only logged, so Ok goes on even
                // when storing fails.
                using (var editor = prefs.Edit())
                {
                    editor.PutLong(PlaceIdKey, id);
                    editor.Commit();
                }
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        private RealmPlace GetSelectedPlace()
        {
            // The list reports -1 when nothing is checked, giving null.
            int position = itemContainer.CheckedItemPosition;
            if (position >= 0)
            {
                return (itemContainerAdapter?.GetItem(position))?.Cast<RealmPlace>();
            }

            return null;
        }

        /// <summary>
        /// Uses the same key as the preference entry; RestoreInstanceState reads this bundle value,
        /// and it then takes priority over the stored preference in LoadPreviousPlace.
        /// </summary>
        public void SaveInstanceState(Bundle savedInstanceState)
        {
            var id = GetSelectedPlace()?.Id;
            if (id != null)
            {
                savedInstanceState.PutLong(PlaceIdKey, id.Value);
            }
        }

        public void RestoreInstanceState(Bundle savedInstanceState)
        {
            if (savedInstanceState.ContainsKey(PlaceIdKey))
            {
                selectedPlace = savedInstanceState.GetLong(PlaceIdKey);
            }
        }

        /// <summary>
        /// Filters the ArrayAdapter set in LoadAsync with the full current text on each change.
        /// </summary>
        void SearchTextEdit_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            var filter = ((EditText)sender).Text;
            ((ArrayAdapter)itemContainer.Adapter)?.Filter.InvokeFilter(filter);
        }
    }
}
