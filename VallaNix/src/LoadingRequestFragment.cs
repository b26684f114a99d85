/*
 * Shows one loading request, fills the amount field from the current weighing scale, and saves the
 * entered amount and weighing number through LoadingRequestManager. The request comes from the
 * constructor or, when the fragment is recreated, from the Guid saved in OnSaveInstanceState and
 * read back in OnCreate. Scale wiring follows the lifecycle: SetScale runs in OnCreate, in OnStart
 * and on every CurrentScaleChanged. OnStop detaches and disconnects the scale, and OnDestroy drops
 * the CurrentScaleChanged subscription. Scale events reach the views only through RunOnUiThread.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using NLog;

namespace VallaNix
{
	class LoadingRequestFragment : V4AppFragmentBase
	{
		DateTime startDt;
		LoadmasterScale scale;
		
		TextView product;
		TextView plannedAmount;
		TextView plannedUnit;
		TextView vehicle;
		TextView contractor;
		TextView phone;
		TextView workSite;
		TextView amount;
		TextView unit;
		TextView weighingNumber;
		Button okButton;
		FrameLayout scaleStatus;
		
		RealmLoadingRequest loadingRequest;

		/// <summary>
		/// Used when the framework recreates the fragment; loadingRequest is then restored in
		/// OnCreate.
		/// </summary>
		public LoadingRequestFragment() { }

		public LoadingRequestFragment(RealmLoadingRequest request)
		{
			startDt = DateTime.Now;
			loadingRequest = request;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Assumes the host is MainActivity; the drawer is disabled and the Up arrow shown for
			// this screen.
			MainActivity activity = Activity as MainActivity;
			activity.SetDrawerEnabled(false);
			activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
			activity.Title = "Lastauspyyntö";
			HasOptionsMenu = true;
			View view = inflater.Inflate(Resource.Layout.request_find, container, false);


			return view;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			if (savedInstanceState != null)
			{
				// The key must match the one written in OnSaveInstanceState; GetRequest looks the
				// request up by that Guid.
				var guid = savedInstanceState.GetString("Guid");
				loadingRequest = LoadingRequestManager.Instance.GetRequest(guid);
			}
			// Subscribed on every OnCreate and removed in OnDestroy.
			ScaleManager.Current.CurrentScaleChanged += CurrentScaleChanged;
			SetScale();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			// Only the Guid is saved; the request itself is fetched again on recreation.
			outState.PutString("Guid", loadingRequest.Guid);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			inflater.Inflate(Resource.Menu.menu_ok, menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Resource.Id.menu_ok)
			{
				Ok();
			}
			// The OK item is not marked handled here; the base result is returned after Ok has
			// started.
			return base.OnOptionsItemSelected(item);
		}

		private async void Ok()
		{
			try
			{
				// The end time is taken before the save is awaited, so it records the moment OK
				// was pressed.
				DateTime endDt = DateTime.Now;
				// An unparsable amount stops here with a dialog, and nothing is saved.
				if (!Utils.TryParseDecimal(amount.Text, out decimal parsedAmount))
				{
					ErrorDialog.Show("Syötä määrä", Resource.String.error);
					return;
				}

				// The decimal amount is converted to double for the manager.
				await LoadingRequestManager.Instance.RequestLoaded(loadingRequest.Guid, (double)parsedAmount, weighingNumber.Text, endDt);
				// Returns to the previous screen only after a successful save, unless the user has
				// already left it while the save ran.
				Activity?.OnBackPressed();
			}
			catch (Exception ex)
			{
				Utils.AutoLog(ex);
				ErrorDialog.Show(ex.Message, Resource.String.error);
			}
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			product = view.FindViewById<TextView>(Resource.Id.product);
			plannedAmount = view.FindViewById<TextView>(Resource.Id.plannedAmount);
			plannedUnit = view.FindViewById<TextView>(Resource.Id.plannedUnit);
			vehicle = view.FindViewById<TextView>(Resource.Id.vehicle);
			contractor = view.FindViewById<TextView>(Resource.Id.contractor);
			phone = view.FindViewById<TextView>(Resource.Id.phone);
			workSite = view.FindViewById<TextView>(Resource.Id.worksite);
			amount = view.FindViewById<TextView>(Resource.Id.amount);
			unit = view.FindViewById<TextView>(Resource.Id.unit);
			weighingNumber = view.FindViewById<TextView>(Resource.Id.weighingNumber);
			okButton = view.FindViewById<Button>(Resource.Id.okButton);
			scaleStatus = view.FindViewById<FrameLayout>(Resource.Id.scaleStatus);

			// The planned amount is blank when Amount1 is null; the entered amount uses the same
			// unit name as the plan.
			plannedUnit.Text = loadingRequest.Unit1Name;
			plannedAmount.Text = loadingRequest.Amount1?.ToString();

			product.Text = DataSource.GetCargo(loadingRequest.CargoId)?.Name;
			vehicle.Text = loadingRequest.VehicleRegNo;
			contractor.Text = loadingRequest.VehicleContractor;
			phone.Text = loadingRequest.VehiclePhone;
			workSite.Text = loadingRequest.WorkSite;

			unit.Text = loadingRequest.Unit1Name;

			phone.Click += Phone_Click;

			okButton.Click += (s, e) =>
			{
				Ok();
			};
		}

		public override void OnStart()
		{
			base.OnStart();
			SetScale();
		}

		public override void OnDestroy()
		{
			ScaleManager.Current.CurrentScaleChanged -= CurrentScaleChanged;
			base.OnDestroy();
		}

		public override void OnStop()
		{
			base.OnStop();

			if (scale != null)
			{
				scale.WeightScale -= Scale_WeightScale;
				scale.Error -= Scale_Error;
				scale.Disconnect();
			}
		}

		private void Phone_Click(object sender, EventArgs e)
		{
			try
			{
				var uri = Android.Net.Uri.Parse("tel:" + loadingRequest.VehiclePhone);
				// ActionDial opens the dialer with the number filled in; placing the call is left
				// to the user.
				var intent = new Intent(Intent.ActionDial);
				intent.SetData(uri);

				if (intent.ResolveActivity(Activity.PackageManager) != null)
					StartActivity(intent);
				else
					ErrorDialog.Show("Puhelinsovellusta ei voi käynnistää.", Resource.String.error);
			}
			catch (Exception ex)
			{
				Utils.AutoLog(ex, "Failed to dial number: " + loadingRequest.VehiclePhone);
			}
		}

		private void CurrentScaleChanged(object sender, EventArgs e)
		{
			SetScale();
		}

		private void SetScale()
		{
			// Detaching from the old scale first keeps handlers from being attached twice, e.g.
			// when OnCreate and then OnStart both run this with the same scale.
			if (scale != null)
			{
				scale.WeightScale -= Scale_WeightScale;
				scale.Error -= Scale_Error;
			}

			scale = ScaleManager.Current.CurrentScale;

			if (scale != null)
			{
				scale.WeightScale += Scale_WeightScale;
				scale.Error += Scale_Error;

				// A connection is started only when the scale reports NotConnected, so repeated
				// calls don't reconnect a connected scale.
				if (scale.Status == ScaleStatus.NotConnected)
				{
					scale.ConnectAsync();
				}
			}
		}

		private void Scale_Error(object sender, WeighingErrorEventArgs e)
		{
			// Views are changed only inside RunOnUiThread, which Android requires whenever the
			// event is raised off the UI thread.
			Activity.RunOnUiThread(() =>
			{
				var toast = Toast.MakeText(Context, e.Exception.Message, ToastLength.Long);
				// The toast sits at the top, pushed down by the height of the scale status area so
				// it does not cover it.
				toast.SetGravity(GravityFlags.Top, 0, scaleStatus.Height);
				toast.Show();
			});
		}

		private void Scale_WeightScale(object sender, WeightScaleEventArgs e)
		{
			Activity.RunOnUiThread(() =>
			{
				// Each reading overwrites the amount field, including anything typed in by hand.
				amount.Text = e.Weight.ToString();
			});
		}
	}
}
