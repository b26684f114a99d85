/*
 * A RecyclerView adapter that shows one row per cargo item, each backed by a RealmTask, with an
 * amount field and an additional-info button. Load replaces the list; OnCreateViewHolder inflates
 * a row, and OnBindViewHolder hands the cargo at that position to CargoViewHolderNorretec.Bind.
 * Bind fills the texts, enables editing only for editable visits and attaches the focus handler.
 * When the amount field loses focus, that handler parses the text, writes it into the task's
 * ordered and planned amounts and saves the visit. Cargo wraps the task; its Amount property reads
 * and writes those amounts and stores the visit when the ordered real amount changes.
 */
using System;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Widget;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content;
using Android.Graphics;
using VallaNix.RealmExtensions;
using VallaNix.CommonManagers;

namespace VallaNix.UI.Fragments
{
	public class CargoViewHolderNorretec : RecyclerView.ViewHolder
	{
		/// <summary>
		/// Replaced on every Bind as rows are recycled, so the handlers always act on the cargo
		/// currently shown.
		/// </summary>
		private CargoAdapterNorretec.Cargo cargo;
		public TextView PlaceSpecifier { get; set; }
		public EditText Amount { get; set; }
		public TextView Unit { get; set; }
		public TextView AdditionalInfoButton { get; set; }
        CargoAdapterNorretec.Cargo Cargo { get => cargo; set => cargo = value; }

        public TextView TransportNameTxt { get; set; }

        public TextView ProductCode { get; set; }

        public CargoViewHolderNorretec(View view) : base(view)
		{
			PlaceSpecifier = view.FindViewById<TextView>(Resource.Id.place_specifier);
			Amount = view.FindViewById<EditText>(Resource.Id.amount_edit);
			Unit = view.FindViewById<TextView>(Resource.Id.unit_name);
            TransportNameTxt = view.FindViewById<TextView>(Resource.Id.transport_name_txt);
            ProductCode = view.FindViewById<TextView>(Resource.Id.product_code);
            AdditionalInfoButton = view.FindViewById<TextView>(Resource.Id.additionalInfo_btn);
			AdditionalInfoButton.Click += AdditionalInfoButton_Click;
			// Starts disabled; Bind enables it only for editable cargo.
			Amount.Enabled = false; 
		}

		void AdditionalInfoButton_Click(object sender, EventArgs e)
		{
			var task = Cargo.Task;
			// For a loading task, the additional-info screen opens on its paired task instead.
			if(task.TaskType == TaskType.Loading)
			{
				task = task.Pair;
			}

			((MainActivity)MainActivity.Current).ShowFragment(new AdditionalInfoFragment(task, true),
											  true,
											  false,
											  "AdditionalInfoFragment");
		}

		internal void Bind(CargoAdapterNorretec.Cargo cargo)
		{
            Cargo = cargo;
			// Unloading rows show the cargo name and its transport name; other rows show the
			// delivery place name.
			var Unloading = Cargo.Task.Visit.IsUnloading();
			PlaceSpecifier.Text = Unloading ? cargo.Name : cargo.Task.DeliveryPlace?.PlaceName;
			if(PlaceSpecifier.LineCount > 1)
			{
					PlaceSpecifier.Gravity = GravityFlags.Fill;
			}
			Amount.Text = cargo.Amount;
			Unit.Text = cargo.Unit;
            Amount.Enabled = cargo.IsEditable;
            AdditionalInfoButton.Visibility = cargo.IsEditable ? ViewStates.Visible : ViewStates.Gone;
			AdditionalInfoButton.SetTypeface(Typeface.DefaultBold, Android.Graphics.TypefaceStyle.Bold);
			// Removing the handler before adding it keeps exactly one subscription across rebinds;
			// otherwise each rebind would add another handler, and the visit would be saved once
			// per handler.
			Amount.FocusChange -= ActualAmount_FocusChange;
			Amount.FocusChange += ActualAmount_FocusChange;
			TransportNameTxt.Visibility = Unloading ? ViewStates.Visible : ViewStates.Gone;
			TransportNameTxt.Text = cargo.CustProduct;
            // The Tag carries the task id as a Java object, or null when the task has none.
            Amount.Tag = cargo.Task.Id.HasValue ? (Java.Lang.Object)cargo.Task.Id.Value : null;
            if (cargo.Kdi != null)
            {
                ProductCode.Text = cargo.Kdi;
            }
            else
            {
                // The product code row is hidden when Kdi is null.
                ProductCode.Visibility = ViewStates.Gone;
            }
        }

		void Amount_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (!e.HasFocus)
			{               
				var text = Amount.Text;
				Cargo.Amount = Amount.Text;
				var task = Cargo.Task;
				bool storeVisit = false;

				if (string.IsNullOrWhiteSpace(text))
				{
					task.AmountsOrdered.RealAmount = null;
					storeVisit = true;
				}
				else if (double.TryParse(text, out double res))
				{
					task.AmountsPlanned.RealAmount = res;
					storeVisit = true;
				}

				if (storeVisit)
				{
					var IDMngr = IDUpdateMngr.GetIDUpdateMngr();
					var success = IDMngr.SaveVisit(task.Visit);

					if (!success)
					{
						ErrorDialog.Show(MainActivity.Current, Resource.String.visit_save_fail, Resource.String.general_error_title);
					}
				}
			}
		}
       
		/// <summary>
		/// Runs when the field loses focus. Blank text clears the ordered real amount and saves. A
		/// negative number shows an error and saves nothing. A valid number is written to all four
		/// amount fields, and the task is marked unsynchronized and saved.
		/// </summary>
		void ActualAmount_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (!e.HasFocus)
			{
				var text = Amount.Text;
				var task = Cargo.Task;

				if (string.IsNullOrWhiteSpace(Amount.Text))
				{
					Cargo.Amount = text;
					task.AmountsOrdered.RealAmount = null;
					var IDMngr = IDUpdateMngr.GetIDUpdateMngr();
					var success = IDMngr.SaveVisit(task.Visit);
					if(! success)
					{
						ErrorDialog.Show(MainActivity.Current,  Resource.String.visit_save_fail, Resource.String.general_error_title);
					}
				}
				
				else if (Utils.TryParseDecimal(Amount.Text, out decimal res))
				{
					// Zero is accepted; "-1" is rejected here, and the field value is left as it
					// is.
					if (res < 0)
					{
						ShowError(Amount, Resource.String.amount_belownull);
						return;
					}

					// Assigning Cargo.Amount runs its setter first, which can already store the
					// visit; the lines below then overwrite all four amounts with the parsed value
					// exactly as typed.
					Cargo.Amount = text;
					task.AmountsOrdered.RealAmount = (double)res;
					task.AmountsOrdered.PlannedAmount = (double)res;
					task.AmountsPlanned.RealAmount = (double)res;
					task.AmountsPlanned.PlannedAmount = (double)res;
					task.NotSynchronizedWithBackend = true;

					var IDMngr = IDUpdateMngr.GetIDUpdateMngr();
					var success = IDMngr.SaveVisit(task.Visit);

					if(! success)
					{
						ErrorDialog.Show(MainActivity.Current,  Resource.String.visit_save_fail, Resource.String.general_error_title);
					}
				}

				else
				{
					// Reached for text such as "abc" that does not parse as a decimal.
					ShowError(Amount, Resource.String.amount_notnumber);
				}
			}
		}

		/// <summary>
		/// Formats the resource string with args. When the dialog is dismissed, focus goes back to
		/// the field and the keyboard opens so the value can be corrected.
		/// </summary>
		void ShowError(View sourceView, int errorFmtId, params object[] args)
		{
			var msg = string.Format(sourceView.Context.GetString(errorFmtId), args);
			AlertDialog alert = ErrorDialog.Show(sourceView.Context, msg, Resource.String.general_error_title);
			alert.DismissEvent += (source, eventArgs) =>
			{
				Utilities.Extensions.RequestFocusAndShowSoftInput(sourceView);
			};
		}
	
		
	}

	public class CargoAdapterNorretec : RecyclerView.Adapter
	{
		public Activity Activity { get; set; }
		/// <summary>
		/// Starts as an empty array, so ItemCount is 0 before Load is called.
		/// </summary>
		IList<Cargo> cargos = new Cargo[0];
		RecyclerView recyclerView;

		public CargoAdapterNorretec(Activity act)
		{
			Activity = act;
		}

		public void Load(IList<Cargo> cargos)
		{
			// The given list is kept by reference, and the whole list is redrawn.
			this.cargos = cargos;
			NotifyDataSetChanged();
		}

		public override int ItemCount
		{
			get { return cargos.Count; }
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// Relies on OnCreateViewHolder always creating CargoViewHolderNorretec.
			var cargoholder = holder as CargoViewHolderNorretec;
			var cargo = cargos[position];
			cargoholder.Bind(cargo);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CargoRowViewNorretec, parent, false);

			return new CargoViewHolderNorretec(v);
		}

		public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
		{
			base.OnAttachedToRecyclerView(recyclerView);
			this.recyclerView = recyclerView;
		}


        public class Cargo
        {
            public int Count { get; set; }    
            public string Name { get; set; }

            public string CustProduct { get; set; }
            public string Kdi { get; set; }

            //Transport containers
            public RealmTask ParentRealmTask { get; set; }

            public RealmTask Task { get; set; }

            public string MyProperty { get; set; }


            /// <summary>
            /// Returns the ordered planned amount and the unit name, e.g. 12 and "kg" give "12 kg";
            /// with no task it returns an empty string.
            /// </summary>
            public string AmountString()
            {
                if (Task == null)
                {
                    return "";
                }
                var amount = Task.AmountsOrdered.PlannedAmount.ToString();
                var unit = Task.AmountsOrdered.Unit.Name;
                return amount + " " + unit;
            }
            /// <summary>
            /// True when any task of the visit is an unloading task.
            /// </summary>
            public bool Unloading => Task.Visit.Tasks.Any(t => t.TaskType == TaskType.Unloading);

			public string Amount
			{
				get
				{
					bool isUnloading = Unloading;

					// Prefers the ordered real amount and falls back to the planned planned
					// amount. When both are null, the nullable's ToString gives an empty string.
					var amount = Task.AmountsOrdered?.RealAmount
					   ?? Task.AmountsPlanned?.PlannedAmount;

					return amount.ToString();
				}

				set
				{
					bool isUnloading = Unloading;
					// The old value is captured so that a store happens only when the ordered real
					// amount actually changes.
					var currentRealAmount = Task.AmountsOrdered.RealAmount;

					if (value != null)
					{
						// A missing planned record is created with the ordered unit, so both
						// records can take the real amount.
						if (Task.AmountsPlanned == null && Task.AmountsOrdered != null)
						{
							Task.AmountsPlanned = new RealmAmounts();
							Task.AmountsPlanned.UnitId = Task.AmountsOrdered.UnitId;
							Task.AmountsPlanned.Unit = Task.AmountsOrdered.Unit;
						}

						if (string.IsNullOrWhiteSpace(value))
						{
							Task.AmountsOrdered.RealAmount = null;
							Task.AmountsPlanned.RealAmount = null;
						}
						else if (double.TryParse(value, out double res))
						{
							// Unloading visits store the value negated: "5" becomes -5 in both
							// records. Unparseable text leaves both unchanged.
							Task.AmountsOrdered.RealAmount = isUnloading ? -res : res;
							Task.AmountsPlanned.RealAmount = isUnloading ? -res : res;
						}
					}

					if (currentRealAmount != Task.AmountsOrdered.RealAmount)
					{
						var db = R2MSApp.Db;
						var success = db.StoreVisit(Task.Visit);

						if (!success)
						{
							ErrorDialog.Show(MainActivity.Current, Resource.String.visit_save_fail, Resource.String.general_error_title);
						}

					}
				}
			}

			private void CheckNullTaskAmounts(RealmTask task)
			{

				if (task.AmountsOrdered == null)
				{
					task.AmountsOrdered = new RealmAmounts();
				}

				if (task.AmountsPlanned == null)
				{
					task.AmountsPlanned = new RealmAmounts();
				}


			}

            public string Unit
            {
                // The unit comes from the ordered amounts record.
                get { return Task.AmountsOrdered.Unit.Name; }
            }

            public bool IsEditable => Task.Visit.IsEditable;
        }
	}
}
