/*
 * Shows the package codes of either one visit or one task and lets the user confirm them by
 * scanning a barcode or typing the code in. The two Show overloads put the target in static fields
 * before showing a new instance, setting one field and clearing the other, and OnCreate and
 * OnSaveInstanceState carry that target across a process restart. OnViewCreated builds a
 * PackageCodesAdapter over the target. Every code, whether from the camera, the typing dialog or
 * OnBarcodeReceived, goes through BarCodeScanned, which hands it to the adapter with the selected
 * package type and then refreshes the status text. GetAllTasks turns either target into a sequence
 * of tasks, so the status checks work the same way for a visit as for a single task.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using VallaNix;
using VallaNix.Utilities;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZXing.Mobile;

namespace VallaNix
{
    class PackageFragment: BarcodeReaderFragmentBase
    {
        private TextView packageReadStatus;
        private TextView noPlannedPackagesIndicator;
        private RecyclerView packageList;
        private FloatingActionButton inputCodeButton;
        private FloatingActionButton readCodeButton;
        private TextView packageTypeTitle;
        private Spinner packageTypeSelector;
        private PackageCodesAdapter adapter;

        /// <summary>
        /// Static because the instance is created in Show with no arguments, so the target has to
        /// be parked here until OnViewCreated reads it; later code tells the mode apart by which of
        /// the two is non-null.
        /// </summary>
        private static RealmVisit visit;
        private static RealmTask task;

        public static void Show(RealmVisit visit)
        {
            PackageFragment.visit = visit;
            PackageFragment.task = null;
            R2MSApp.MainActivity.ShowFragment(new PackageFragment(), animate: true);
        }

        public static void Show(RealmTask task)
        {
            visit = null;
            PackageFragment.task = task;
            R2MSApp.MainActivity.ShowFragment(new PackageFragment(), animate: true);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // After the process has restarted, the static fields are empty, so the visit or the
            // task is read back by the ids that were saved.
            if (savedInstanceState != null && visit == null && task == null)
            {
                visit = Utils.LoadVisitInstanceState(savedInstanceState);
                task = Utils.LoadTaskInstanceState(savedInstanceState);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            Utils.SaveInstanceState(outState, visit, true);
            Utils.SaveInstanceState(outState, task);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                // If inflation throws, null is returned and the fragment has no view, so
                // OnViewCreated and its field lookups do not run.
                return inflater.Inflate(Resource.Layout.fragment_packages, container, attachToRoot: false);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var activity = Activity as MainActivity;
            activity.SetDrawerEnabled(false);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            activity.Title = "Kuljetusyksiköt";

            packageReadStatus = view.FindViewById<TextView>(Resource.Id.packageReadStatus);
            noPlannedPackagesIndicator = view.FindViewById<TextView>(Resource.Id.noPlannedPackagesIndicator);
            packageList = view.FindViewById<RecyclerView>(Resource.Id.packageCodesList);
            inputCodeButton = view.FindViewById<FloatingActionButton>(Resource.Id.inputCodeButton);
            readCodeButton = view.FindViewById<FloatingActionButton>(Resource.Id.readCodeButton);
            packageTypeTitle = view.FindViewById<TextView>(Resource.Id.packageTypeTitle);
            packageTypeSelector = view.FindViewById<Spinner>(Resource.Id.packageTypeSelector);

            inputCodeButton.Click += InputCodeButton_Click;
            readCodeButton.Click += ReadCodeButton_Click;

            adapter = new PackageCodesAdapter();
            // A task takes precedence, so a fragment opened for one task lists only that task's
            // codes and not the rest of its visit.
            if (task != null)
            {
                adapter.Load(task);
            }
            else
            {
                adapter.Load(visit);
            }

            packageList.SetAdapter(adapter);
            packageList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));

            UpdateReadStatus();

            // When opened for a task, visit is null and editability is taken from the task's own
            // visit; the entry buttons and the type selector appear only when that visit is
            // editable.
            if (visit?.IsEditable ?? task.Visit.IsEditable)
            {
                inputCodeButton.Visibility = ViewStates.Visible;
                readCodeButton.Visibility = ViewStates.Visible;
                packageTypeTitle.Visibility = ViewStates.Visible;
                packageTypeSelector.Visibility = ViewStates.Visible;
                // Not awaited, so the spinner can be empty for a moment until the data source
                // returns the types.
                FillPackageTypes();
            }
            else
            {
                inputCodeButton.Visibility = ViewStates.Gone;
                readCodeButton.Visibility = ViewStates.Gone;
                packageTypeTitle.Visibility = ViewStates.Gone;
                packageTypeSelector.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnBarcodeReceived(string code)
        {
            BarCodeScanned(code);
        }

        private async Task FillPackageTypes()
        {
            // A new, unfilled RealmPackageType is placed first, so it is the item the spinner
            // selects at the start; the ArrayAdapter shows each item through its ToString.
            var types = (await DataSource.GetAllPackageTypesAsync()).Prepend(new RealmPackageType()).ToList();

            var adapter = new ArrayAdapter(packageTypeSelector.Context, Android.Resource.Layout.SimpleSpinnerItem, types);

            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            packageTypeSelector.Adapter = adapter;
        }

        private bool AllCodesRead()
        {
            // True when no task still needs scanning; a visit with zero tasks counts as fully read
            // straight away.
            return GetAllTasks().Any(t => t.PackageCodesNeedScanning()) == false;
        }

        private void UpdateReadStatus()
        {
            if (AllCodesRead())
            {
                packageReadStatus.Text = "Kuljetusyksiköt kuitattu.";
                packageReadStatus.SetTextColor(ColorUtils.ColorFromResource(Context, Resource.Color.app));
            }
            else
            {
                // ALL is checked before COMBINED, so when tasks mix both modes the prompt to
                // confirm every unit wins; if neither value occurs, only the colour changes and
                // the text keeps whatever it held before.
                if (GetAllTasks().Any(t => t.MandatoryPackageRead == "ALL"))
                {
                    packageReadStatus.Text = "Kuittaa kaikki kuljetusyksiköt";
                }
                else if (GetAllTasks().Any(t => t.MandatoryPackageRead == "COMBINED"))
                {
                    packageReadStatus.Text = "Kuittaa yksi rahtikirjalle kuuluva kuljetusyksikkö";
                }

                packageReadStatus.SetTextColor(ColorUtils.TextColorHint(Context));
            }

            // The indicator is shown only when no task at all has a planned package.
            if (GetAllTasks().SelectMany(t => t.GetPlannedPackages()).Any())
            {
                noPlannedPackagesIndicator.Visibility = ViewStates.Gone;
            }
            else
            {
                noPlannedPackagesIndicator.Visibility = ViewStates.Visible;
            }
        }

        private async void ReadCodeButton_Click(object sender, System.EventArgs e)
        {
            var text = await ReadBarcode();

            // A null text means the scan gave no result, and nothing is recorded.
            if (text == null) return;

            BarCodeScanned(text);
        }

        private async void InputCodeButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Input is limited to digits and at most 30 characters; a cancelled dialog records
                // nothing.
                var result = await MessageDialog.AskTextAsync(Context, Resource.String.add_package_code, null, positiveButtonId: Resource.String.button_ok, negativeButtonId: Resource.String.button_cancel, inputTypes: InputTypes.ClassNumber, maxLength: 30);
                if (!result.Cancelled)
                {
                    BarCodeScanned(result.Text);
                }
            }
            catch (System.Exception ex)
            {
                // Dialog errors are only logged, and the screen stays as it was.
                Utils.AutoLog(ex);
            }
        }

        private void BarCodeScanned(string code)
        {
            try
            {
                // The selected spinner item is cast back to a RealmPackageType, and its Ident
                // travels with the code; a null type gives a null ident through the ?. operator.
                var packageType = packageTypeSelector.SelectedItem.Cast<RealmPackageType>();

                adapter.ReadCode(code, packageType?.Ident);
                // The status is recomputed after the adapter records the code, so both the text
                // and the toast below reflect this read.
                UpdateReadStatus();
                // The toast appears after every scan made while all codes are read, including
                // repeated scans of a code already read.
                if (AllCodesRead())
                {
                    Toast.MakeText(Context, "Kaikki koodit luettu", ToastLength.Long).Show();
                }

            }
            catch (System.Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        private async Task<string> ReadBarcode()
        {
            var scanner = new MobileBarcodeScanner();
            // TryHarder makes ZXing spend more effort on each frame, trading speed for a better
            // chance of decoding.
            var options = new MobileBarcodeScanningOptions
            {
                TryHarder = true
            };
            var result = await scanner.Scan(options);
            // A null scan result becomes a null text, which the callers treat as no code.
            return result?.Text;
        }

        /// <summary>
        /// A lazy iterator, so each call in UpdateReadStatus enumerates again and sees the tasks'
        /// current state. With a task set, only that task is yielded; otherwise every task of the
        /// visit is.
        /// </summary>
        private IEnumerable<RealmTask> GetAllTasks()
        {
            if (task != null)
            {
                yield return task;
                yield break;
            }

            foreach (var t in visit.Tasks)
            {
                yield return t;
            }
        }
    }
}
