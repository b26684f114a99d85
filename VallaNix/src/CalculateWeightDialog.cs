/*
 * Derives a cargo weight as total weight minus the vehicle's own weight, with both typed in the
 * unit passed to Show. The own weight is kept in shared preferences, scaled by a conversion
 * factor, so it is prefilled the next time. Each edit recalculates the cargo weight and shows the
 * OK button only for a result of zero or more. OK sends the value back to the target fragment
 * through OnActivityResult and closes the dialog.
 */
using System;
using System.Globalization;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using VallaNix;

namespace VallaNix
{
    class CalculateWeightDialog : DialogFragment
    {
        /// <summary>
        /// Used both as the request code for SetTargetFragment and as the result code passed to
        /// OnActivityResult; the caller reads the weight from the WeightResultKey extra.
        /// </summary>
        public const int OkRequestCode = 3;
        public const string WeightResultKey = "Weight";
        const string vehicleWeightPrefKey = "vehicleWeight";

        TextView ownWeight;
        TextView ownWeightUnit;
        TextView totalWeight;
        TextView totalWeightUnit;
        TextView cargoWeight;
        Button okButton, cancelButton;

        string unit;
        /// <summary>
        /// Multiplier from the display unit to the stored value; it stays one if the lookup in
        /// LoadOwnWeight throws.
        /// </summary>
        decimal conversionFactor = Decimal.One;

        public static void Show(Fragment target, string unit)
        {
            var dialog = new CalculateWeightDialog();
            // unit is set only on this new instance; OnSaveInstanceState and OnViewCreated carry
            // it across recreation.
            dialog.unit = unit;
            dialog.SetTargetFragment(target, OkRequestCode);
            var ft = target.FragmentManager.BeginTransaction();
            dialog.Show(ft, "calculateWeightDialog");
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.calculate_weight, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (savedInstanceState != null && savedInstanceState.ContainsKey("unit"))
            {
                unit = savedInstanceState.GetString("unit");
            }

            ownWeight = view.FindViewById<TextView>(Resource.Id.ownWeight);
            ownWeightUnit = view.FindViewById<TextView>(Resource.Id.ownWeightUnit);
            totalWeight = view.FindViewById<TextView>(Resource.Id.totalWeight);
            totalWeightUnit = view.FindViewById<TextView>(Resource.Id.totalWeightUnit);
            cargoWeight = view.FindViewById<TextView>(Resource.Id.cargoWeight);
            okButton = view.FindViewById<Button>(Resource.Id.okButton);
            cancelButton = view.FindViewById<Button>(Resource.Id.cancelButton);

            ownWeightUnit.Text = unit;
            totalWeightUnit.Text = unit;
            ownWeight.TextChanged += Weight_TextChanged;
            totalWeight.TextChanged += Weight_TextChanged;

            okButton.Click += OkButton_Click;
            cancelButton.Click += CancelButton_Click;

            // Prefills the own weight before the first recalculation, so the OK button and cargo
            // text match the restored value from the start.
            LoadOwnWeight();
            Weight_TextChanged(this, null);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutString("unit", unit);
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Dialog?.Dismiss();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            var intent = new Intent();

            var weight = GetCargoWeight();
            if (!weight.HasValue)
            {
                ErrorDialog.Show("Kuorman paino puuttuu", Resource.String.error_title);
            }

            // A negative cargo weight, meaning the own weight is above the total, is rejected and
            // the dialog stays open.
            if ((weight ?? 0) < 0)
            {
                ErrorDialog.Show("Kuorman paino ei voi olla negatiivinen", Resource.String.error_title);
                return;
            }

            // The own weight is stored only on OK, so a cancelled dialog does not change the
            // remembered value.
            SaveOwnWeight();

            // Sent as a double because Intent extras have no decimal overload.
            intent.PutExtra(WeightResultKey, (double)weight.Value);
            this.TargetFragment.OnActivityResult(OkRequestCode, 3, intent);
            this.Dialog?.Dismiss();
        }

        public override void OnStart()
        {
            base.OnStart();

            // Width is the screen width minus 16 dp on each side, capped at 450 dp, then converted
            // to pixels; for example a 360 dp screen gives 328 dp. A height of -2 is WRAP_CONTENT.
            var max_width = this.Context.Resources.Configuration.ScreenWidthDp - 32; // 16 dp padding from each side.
            var width = Utils.DpToPx(this.Context, Math.Min(max_width, 450));

            this.Dialog.Window.SetLayout(width, -2);
            this.Dialog.Window.SetSoftInputMode(SoftInput.AdjustResize); // scroll up so that the whole UI is visible on small screens
        }

        void Weight_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            var show = ViewStates.Gone;
            var weight = GetCargoWeight();
            if (weight != null)
            {
                // Example: own 15 and total 40.5 give "25.5 {unit}". The text is also updated for
                // negative results, but only zero or more shows OK. If either field does not
                // parse, the old text stays and OK is hidden.
                cargoWeight.Text = $"{weight:0.####} {unit}";
                if (weight >= 0)
                {
                    show = ViewStates.Visible;
                }
            }
            okButton.Visibility = show;
        }

        void LoadOwnWeight()
        {
            try
            {
                // The stored value is divided by the factor for display: with a factor of 1000, a
                // stored "15000" shows as 15, written in the current culture.
                conversionFactor = (decimal)Constants.WeightUnitConversionFactors[unit];

                var ownWeightKgStr = R2MSApp.ReadFromSharedPreferences(vehicleWeightPrefKey);
                if (ownWeightKgStr != null && Utils.TryParseDecimal(ownWeightKgStr, out var ownWeightKg))
                {
                    ownWeightKg /= conversionFactor;
                    ownWeight.Text = ownWeightKg.ToString(CultureInfo.CurrentCulture);
                }
            } catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        void SaveOwnWeight()
        {
            try
            {
                var weight = GetWeight(ownWeight);
                if (weight != null)
                {
                    // The reverse of LoadOwnWeight: 15 entered with a factor of 1000 is stored as
                    // "15000", written in the invariant culture.
                    weight *= conversionFactor;
                    R2MSApp.WriteToSharedPreferences(vehicleWeightPrefKey, weight.Value.ToString(CultureInfo.InvariantCulture));
                }
            } catch (Exception ex)
            {
                ex.AutoLog();
            }
        }

        decimal? GetCargoWeight()
        {
            var own = GetWeight(ownWeight);
            var total = GetWeight(totalWeight);
            if (own != null && total != null)
            {
                // Example: total 40 and own 15 give 25. Both fields must parse, otherwise the
                // result is null.
                return total - own;
            }
            return null;
        }

        decimal? GetWeight(TextView view)
        {
            if (Utils.TryParseDecimal(view.Text, out var weight))
            {
                return weight;
            }
            return null;
        }
    }
}
