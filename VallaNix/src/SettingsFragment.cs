/*
 * Shows controls backed by app-wide settings: keep-screen-on for every user and, for loader users,
 * the scale interface type and scale logging from ScaleManager.Current. RefreshUi copies the
 * current settings into the controls. Each change handler writes the new value to its setting and
 * calls RefreshUi again, so the controls and the Bluetooth chooser mirror the stored values.
 */
using Android.Content.PM;
using Android.OS;
using Android.Support.Constraints;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;

namespace VallaNix
{
    class SettingsFragment : V4AppFragmentBase
    {
        private Switch keepScreenOnSwitch;

        private Group scaleGroup;
        private RadioGroup scaleInterfaceTypeGroup;
        private RadioButton scaleInterfaceDisabled;
        private RadioButton scaleInterfaceSerial;
        private RadioButton scaleInterfaceBluetooth;
        private FrameLayout btScaleChooser;
        private Switch scaleLoggingSwitch;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Expects a MainActivity host; the navigation drawer is disabled while settings are
            // open.
            var a = Activity as MainActivity;
            a.SetTitle(Resource.String.settings);
            a.SetDrawerEnabled(false);

            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without a parent, so layout parameters from the layout's root are not
            // resolved against the container.
            return inflater.Inflate(Resource.Layout.fragment_settings, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            keepScreenOnSwitch = view.FindViewById<Switch>(Resource.Id.keep_screen_on_switch);

            scaleGroup = view.FindViewById<Group>(Resource.Id.scale_group);
            scaleInterfaceTypeGroup = view.FindViewById<RadioGroup>(Resource.Id.scale_group_connection);
            scaleInterfaceDisabled = view.FindViewById<RadioButton>(Resource.Id.scale_interface_disabled);
            scaleInterfaceSerial = view.FindViewById<RadioButton>(Resource.Id.scale_interface_serial);
            scaleInterfaceBluetooth = view.FindViewById<RadioButton>(Resource.Id.scale_interface_bluetooth);
            btScaleChooser = view.FindViewById<FrameLayout>(Resource.Id.scale_bluetooth_selector_fragment);
            scaleLoggingSwitch = view.FindViewById<Switch>(Resource.Id.scale_log_switch);

            // Scale controls are shown only to loader users, and the serial option is hidden when
            // ZebraSerialScale.SerialAvailable is false.
            if (R2MSApp.User?.Mode == UserMode.Loader)
            {
                scaleGroup.Visibility = ViewStates.Visible;

                if (ZebraSerialScale.SerialAvailable)
                    scaleInterfaceSerial.Visibility = ViewStates.Visible;
                else
                    scaleInterfaceSerial.Visibility = ViewStates.Gone; //No comm port available.
            }
            else
            {
                scaleGroup.Visibility = ViewStates.Gone;
            }

            // Initial values are set before the handlers are attached, so filling the controls
            // does not write the settings back.
            RefreshUi();

            keepScreenOnSwitch.CheckedChange += KeepScreenOnSwitch_CheckedChange;
            scaleInterfaceTypeGroup.CheckedChange += ScaleInterfaceTypeGroup_CheckedChange;
            scaleLoggingSwitch.CheckedChange += ScaleLoggingSwitch_CheckedChange;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            //Hide settings button from the menu, because Settings is opened.
            menu.FindItem(Resource.Id.settings)?.SetVisible(false);
        }

        private void RefreshUi()
        {

            SetSwitch(keepScreenOnSwitch, R2MSApp.KeepScreenOn);

            // Non-loader users skip the scale controls, which stay hidden.
            if (R2MSApp.User?.Mode == UserMode.Loader)
            {
                var scaleMgr = ScaleManager.Current;
                // Maps the current interface type to its radio button; None or any unmapped type
                // checks the disabled button, and only Bluetooth also shows the device chooser.
                scaleInterfaceTypeGroup.Check(GetReourceId(scaleMgr.InterfaceType));
                if (scaleMgr.InterfaceType == ScaleInterfaceType.Bluetooth)
                    btScaleChooser.Visibility = ViewStates.Visible;
                else
                    btScaleChooser.Visibility = ViewStates.Gone;

                SetSwitch(scaleLoggingSwitch, scaleMgr.LoggingEnabled);
            }
        }

        private void SetSwitch(Switch s, bool value)
        {
            // The label switches between two fixed texts for the on and off states.
            s.Checked = value;
            if (value) s.Text = "käytössä";
            else s.Text = "ei käytössä";
        }

        private void KeepScreenOnSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            R2MSApp.KeepScreenOn = e.IsChecked;
            // RefreshUi sets Checked to the value the switch already has, so the change event does
            // not fire again.
            RefreshUi();
        }

        private void ScaleLoggingSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Only a real change is written to the manager and followed by a refresh.
            if (ScaleManager.Current.LoggingEnabled != e.IsChecked)
            {
                ScaleManager.Current.LoggingEnabled = e.IsChecked;
                RefreshUi();
            }
        }

        private void ScaleInterfaceTypeGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // Unknown ids, including the disabled button, map to None. For example, checking
            // scale_interface_bluetooth sets Bluetooth, and RefreshUi then shows the Bluetooth
            // chooser.
            var selectedType = GetScaleInterfaceType(e.CheckedId);
            if (ScaleManager.Current.InterfaceType != selectedType)
            {
                ScaleManager.Current.InterfaceType = selectedType;
                RefreshUi();
            }
        }

        private ScaleInterfaceType GetScaleInterfaceType(int resourceId)
        {
            switch (resourceId)
            {
                case Resource.Id.scale_interface_serial: return ScaleInterfaceType.Serial;
                case Resource.Id.scale_interface_bluetooth: return ScaleInterfaceType.Bluetooth;
                default: return ScaleInterfaceType.None;
            }
        }

        /// <summary>
        /// Mirrors GetScaleInterfaceType: Serial and Bluetooth round-trip through their buttons,
        /// and None maps to scale_interface_disabled, which maps back to None.
        /// </summary>
        private int GetReourceId(ScaleInterfaceType scaleInterfaceType)
        {
            switch (scaleInterfaceType)
            {
                case ScaleInterfaceType.Serial: return Resource.Id.scale_interface_serial;
                case ScaleInterfaceType.Bluetooth: return Resource.Id.scale_interface_bluetooth;
                default: return Resource.Id.scale_interface_disabled;
            }
        }
    }
}
