/*
 * Lets the user pick a Bluetooth scale through the shared ScaleManager.Current. The change button
 * cancels discovery while choosing, starts discovery when Bluetooth is enabled, or otherwise asks
 * to enable Bluetooth. Scales the manager reports are added to the list only while isChoosing is
 * set. Manager events are attached in OnStart and detached in OnStop. Clicks and events all end in
 * RefreshUI, which sets the button text, progress bar, info text and list from isChoosing and the
 * manager's discovery, current-scale and Bluetooth state.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
	internal class ChooseScaleFragment : Fragment
	{
		private ScaleListAdapter scaleAdapter;

		private RecyclerView scaleList;
		private TextView infoText;
		private TextView bluetoothStatus;
		private ProgressBar progressBar;
		private Button changeButton;

		/// <summary>
		/// True from the start of discovery until it is cancelled or a current scale is chosen; it
		/// decides whether the list shows found scales or only the current one.
		/// </summary>
		private bool isChoosing;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_choose_scale, container, false);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			scaleAdapter = new ScaleListAdapter();

			scaleList = view.FindViewById<RecyclerView>(Resource.Id.scaleList);
			infoText = view.FindViewById<TextView>(Resource.Id.infoText);
			bluetoothStatus = view.FindViewById<TextView>(Resource.Id.bluetoothStatus);
			progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
			changeButton = view.FindViewById<Button>(Resource.Id.changeButton);
			changeButton.Click += ChangeButton_Click;

			scaleList.SetAdapter(scaleAdapter);
			scaleList.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
		}

		private void ChangeButton_Click(object sender, EventArgs e)
		{
			try
			{
				var scaleManager = ScaleManager.Current;
				// When Bluetooth is off, the click only requests enabling it and leaves isChoosing
				// false, so a second click is needed to start discovery.
				if (isChoosing)
				{
					this.isChoosing = false;
					scaleManager.CancelDiscovery();
				}
				else if (scaleManager.BluetoothStatus == BluetoothStatus.Enabled)
				{
					this.isChoosing = true;
					scaleManager.StartDiscovery(this.Activity);
				}
				else
				{
					scaleManager.EnableBluetooth(this.Activity);
				}
				// Runs after every branch so the button text matches the new mode at once, without
				// waiting for a manager event.
				this.RefreshUI();
			}
			catch (Exception ex)
			{
				// An exception from any manager call is shown in a dialog, and RefreshUI is then
				// skipped.
				ErrorDialog.Show(this.Context, ex, Resource.String.scaleDiscoveryError);
			}
		}

		public override void OnStart()
		{
			var manager = ScaleManager.Current;
			// These four handlers must be removed in OnStop, so the fragment reacts to the shared
			// manager only between start and stop.
			manager.BluetoothStatusChanged += Manager_BluetoothStatusChanged;
			manager.DiscoveryStatusChanged += Manager_DiscoveryStatusChanged;
			manager.CurrentScaleChanged += Manager_CurrentScaleChanged;
			manager.ScaleFound += Manager_ScaleFound;

			this.RefreshUI();

			base.OnStart();
		}

		public override void OnStop()
		{
			var manager = ScaleManager.Current;
			manager.BluetoothStatusChanged -= Manager_BluetoothStatusChanged;
			manager.DiscoveryStatusChanged -= Manager_DiscoveryStatusChanged;
			manager.CurrentScaleChanged -= Manager_CurrentScaleChanged;
			manager.ScaleFound -= Manager_ScaleFound;

			base.OnStop();
		}

		private void Manager_ScaleFound(object sender, ScaleEventArgs e)
		{
			// Scales reported after choosing has ended are ignored.
			if (isChoosing)
			{
				scaleAdapter.AddDevice(e.Scale);
			}
		}

		private void Manager_CurrentScaleChanged(object sender, EventArgs e)
		{
			// Picking a scale ends choosing mode, so RefreshUI then lists only the new current
			// scale.
			this.isChoosing = false;
			this.RefreshUI();
		}

		private void Manager_DiscoveryStatusChanged(object sender, EventArgs e)
		{
			if (ScaleManager.Current.IsDiscovering)
			{
				this.isChoosing = true;
			}
			else if (this.scaleAdapter.ItemCount == 1 && this.scaleAdapter.GetItem(0).IsCurrentScale)
			{
				this.isChoosing = false;
			}
			this.RefreshUI();
		}

		private void Manager_BluetoothStatusChanged(object sender, EventArgs e)
		{
			this.RefreshUI();
		}

		private void RefreshUI()
		{
			if (this.isChoosing)
			{
				this.infoText.Visibility = ViewStates.Visible;
				if (ScaleManager.Current.IsDiscovering)
				{
					this.changeButton.SetText(Resource.String.cancelChangingScale);
					this.progressBar.Visibility = ViewStates.Visible;
					this.infoText.SetText(Resource.String.searchingForScales);
				}
				else
				{
					this.progressBar.Visibility = ViewStates.Invisible;
					this.infoText.SetText(Resource.String.choosingScale);
				}
			}
			else
			{
				this.progressBar.Visibility = ViewStates.Invisible;
				// Outside choosing mode, the list shows the current scale only if it is a
				// LoadMasterBluetoothScale; any other scale or none clears the list and shows the
				// not-selected text.
				if(ScaleManager.Current.CurrentScale is LoadMasterBluetoothScale scale)
				{
					this.scaleAdapter.ShowOnly(scale);
					this.infoText.Text = null;
					this.infoText.Visibility = ViewStates.Gone;
					this.changeButton.SetText(Resource.String.changeScale);
				}
				else
				{
					this.scaleAdapter.Clear();
					this.infoText.SetText(Resource.String.notSelectedScale);
					this.infoText.Visibility = ViewStates.Visible;
					this.changeButton.SetText(Resource.String.choosingScale);
				}
			}

			this.RefreshBluetoothStatus();
		}

		private void RefreshBluetoothStatus()
		{
			switch(ScaleManager.Current.BluetoothStatus)
			{
				// Without an adapter the change button is hidden. The Disabled case leaves the
				// button alone, so a click can still reach EnableBluetooth.
				case BluetoothStatus.NoAdapter:
					this.bluetoothStatus.SetText(Resource.String.noBluetoothAdapter);
					this.bluetoothStatus.Visibility = ViewStates.Visible;
					this.changeButton.Visibility = ViewStates.Gone;
					break;
				case BluetoothStatus.Disabled:
					this.bluetoothStatus.SetText(Resource.String.bluetoothIsTurnedOff);
					this.bluetoothStatus.Visibility = ViewStates.Visible;
					break;
				default:
					this.bluetoothStatus.Visibility = ViewStates.Gone;
					break;
			}
		}
	}
}
