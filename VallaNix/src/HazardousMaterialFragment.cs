using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using VallaNix.Utilities;

namespace VallaNix
{
	/// <summary>
	/// Fragment class to show hazardous material data.
	/// </summary>
	public class HazardousMaterialFragment : V4AppFragmentBase, IHazMatPageFragment
	{
		/// <summary>
		/// Get; set the pager containing this fragment instance
		/// </summary>
		public IHazMatViewPagerFragment ViewPager { get; set; }

		/// <summary>
		/// If true, user can edit the data, if false, the data is just read
		/// </summary>
		public bool Editable { get { return editable; } }

		private WasteIdentifierSearchEditView wasteIdentifierSelector = null;
		private TextView amount = null;
		private Spinner unitSelector = null;
		private TextView description = null;
		private TextView structure = null;
		private WasteMatterStateSearchEditView wasteMatterStateSelector = null;
		private TextView wasteMatterStateDescription = null;
		private HazMatPackingTypeSearchEditView packingTypeSelector = null;
		private TextView packingTypeDescription = null;
		private HazMatTransportTypeSearchEditView transportTypeSelector = null;
		private TextView transportTypeDescription = null;
		private ImageButton addWasteQualityButton = null;
		private LinearLayout wasteQualityContainer = null;
		private TextView wasteQualitiesEmptyIndicator = null;
		private Button switchPageButton = null;

		/// <summary>
		/// Held in static fields so every instance of this fragment, including ones a pager
		/// recreates, edits and shows the same hazardous material and editability.
		/// </summary>
		private static RealmHazardousMaterial hazardousMaterial = null;
		private static bool editable = false;

		/// <summary>
		/// Get; set the selected waste identifier of the hazardous material
		/// </summary>
		private RealmWasteIdentifier SelectedWasteIdentifier
		{
			get { return DataSource.GetWasteIdentifier(hazardousMaterial?.WasteIdentifier); }
			// Setting any selection first creates the material if none exists, so picking a value
			// on an empty form starts a new record; setting null stores a null Ident.
			set { GetOrCreateHazardousMaterial().WasteIdentifier = value?.Ident; }
		}

		/// <summary>
		/// Get; set the selected waste matter state of the hazardous material
		/// </summary>
		private RealmWasteMatterState SelectedWasteMatterState
		{
			get { return DataSource.GetWasteMatterState(hazardousMaterial?.MatterState); }
			set { GetOrCreateHazardousMaterial().MatterState = value?.Ident; }
		}

		/// <summary>
		/// Get; set the selected packing type of the hazardous material
		/// </summary>
		private RealmHazMatPackingType SelectedPackingType
		{
			get { return DataSource.GetHazMatPackingType(hazardousMaterial?.PackingType); }
			set { GetOrCreateHazardousMaterial().PackingType = value?.Ident; }
		}

		/// <summary>
		/// Get; set the seleted transport type of the hazardous material
		/// </summary>
		private RealmHazMatTransportType SelectedTransportType
		{
			get { return DataSource.GetHazMatTransportType(hazardousMaterial?.TransportType); }
			set { GetOrCreateHazardousMaterial().TransportType = value?.Ident; }
		}

		/// <summary>
		/// Get; set the list of waste qualities for the hazardous material
		/// </summary>
		private IEnumerable<RealmWasteQuality> WasteQualities
		{
			get
			{
				// Each stored quality ident is resolved through DataSource; an ident the data
				// source cannot resolve yields whatever GetWasteQuality returns for it. With no
				// material or no list the result is empty.
				return (hazardousMaterial?.WasteQualities?.Select(DataSource.GetWasteQuality) ?? new RealmWasteQuality[] { });
			}
		}

		/// <summary>
		/// Initialize the fragment with a new hazardous material object to edit
		/// </summary>
		/// <param name="hazardousMaterial">Hazardous material object to initialize the fragment with</param>
		/// <param name="editable">Flag to allow editing or not</param>
		public static void Init(RealmHazardousMaterial hazardousMaterial = null, bool editable = true)
		{
			// Here the parameter shadows the static field, so this null check and mapping act on
			// the argument, which is non-null inside the branch; the mapped copy is what gets stored
			// below.
			if (hazardousMaterial != null)
			{
				hazardousMaterial = R2MSApp.AutoObjectMapper.Map<RealmHazardousMaterial>(hazardousMaterial);
			}
			// Init must run before a new fragment is created, because OnViewCreated and
			// RefreshViews read these static values.
			HazardousMaterialFragment.hazardousMaterial = hazardousMaterial;
			HazardousMaterialFragment.editable = editable;
		}

		/// <summary>
		/// Show the fragment with a previously created hazardous material data
		/// </summary>
		/// <param name="hazardousMaterial">Hazardous material object to show</param>
		internal static void Show(RealmHazardousMaterial hazardousMaterial)
		{
			// Showing an existing material always opens it read-only.
			Init(hazardousMaterial, false);
			HazardousMaterialFragment hazardousMaterialFragment = new HazardousMaterialFragment();
			R2MSApp.MainActivity.ShowFragment(hazardousMaterialFragment, true);
		}

		/// <summary>
		/// Load the fragment state from saved instance
		/// </summary>
		/// <param name="savedInstanceState">The bundle stored by SaveInstanceState</param>
		public void LoadInstanceState(Bundle savedInstanceState)
		{
		}

		/// <summary>
		/// Save the fragment state to a bundle
		/// </summary>
		/// <param name="outState">The bundle to save the state to</param>
		public void SaveInstanceState(Bundle outState)
		{
		}

		/// <summary>
		/// Set a new hazardous material instance to edit
		/// </summary>
		/// <param name="hazMat">Hazardous amterial object to edit</param>
		public void SetHazardousMaterial(RealmHazardousMaterial hazMat)
		{
			// Replaces the shared static material, so every live instance sees the new object;
			// RefreshViews needs the views from OnViewCreated to exist.
			hazardousMaterial = hazMat;
			RefreshViews();
		}

		/// <summary>
		/// Set editability flag
		/// </summary>
		/// <param name="editable">Flag to set editability on or off</param>
		public void SetEditable(bool editable)
		{
			HazardousMaterialFragment.editable = editable;
			RefreshViews();
		}

		/// <summary>
		/// Get a clone of the hazardous material object
		/// </summary>
		/// <returns>Hazardous material object</returns>
		public RealmHazardousMaterial GetHazardousMaterialClone()
		{
			// An empty material is reported as null so callers can tell "nothing entered" from
			// real data. The clone is a mapped copy, so later edits in the form do not change it.
			if (hazardousMaterial == null || hazardousMaterial.IsEmpty())
			{
				return null;
			}
			else
			{
				return R2MSApp.AutoObjectMapper.Map<RealmHazardousMaterial>(hazardousMaterial);
			}
		}

		/// <summary>
		/// Set the amount of waste in the hazardous material if it has the same unit
		/// </summary>
		/// <param name="amount">Amount of waste</param>
		/// <param name="unit">Unit of waste amount in decimal tons or kg</param>
		public void MaybeSetAmount(decimal amount, string unit)
		{
			try
			{
				// The amount is taken only when the incoming unit matches the material's unit, so
				// a value in another unit is never written without conversion. A material with no
				// unit is left to AreUnitsEquivalent.
				if (hazardousMaterial != null
					&& HazardousMaterialUnit.AreUnitsEquivalent(hazardousMaterial.NetMassUnit, unit))
				{

					// The decimal is narrowed to double, which can lose precision beyond about 15
					// significant digits.
					hazardousMaterial.NetMass = (double)amount;
					RefreshViews();
				}
			}
			catch (Exception error)
			{
				// Failures are logged and swallowed, so the caller gets no sign that the amount
				// was not set.
				Utils.AutoLog(error);
			}
		}

		/// <summary>
		/// Attempt to parse the numeric amount from amount text field
		/// </summary>
		/// <returns>Parsed value or null on failure</returns>
		private double? ParseAmount()
		{
			// Text that does not parse gives null, so clearing the field or typing a partial
			// number stores no amount rather than zero.
			if (amount?.Text == null) { return null; }
			if (Utils.TryParseDecimal(amount.Text, out decimal parsed))
			{
				return (double)parsed;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Get or create the hazardous material object to edit its values.
		/// </summary>
		/// <returns>Edited hazardous material object</returns>
		private RealmHazardousMaterial GetOrCreateHazardousMaterial()
		{
			if (hazardousMaterial == null)
			{
				hazardousMaterial = new RealmHazardousMaterial();
			}
			return hazardousMaterial;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.wte_hazmat_info_form, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			if (ViewPager == null)
			{
				this.Activity.Title = "Jätetiedot";
			}

			// Find controls
			wasteIdentifierSelector = view.FindViewById<WasteIdentifierSearchEditView>(Resource.Id.hazmat_waste_identifier);
			amount = view.FindViewById<TextView>(Resource.Id.hazmat_amount);
			// With state saving off, Android does not restore stale field text over the values
			// RefreshViews writes from the shared material after recreation.
			amount.SaveEnabled = false; // Disable state saving so edit text value doesn't mess with topmost value
			unitSelector = view.FindViewById<Spinner>(Resource.Id.hazmat_unit);
			unitSelector.SaveEnabled = false; // Disable state saving so that selected index doesn't mess with topmost value
			description = view.FindViewById<TextView>(Resource.Id.hazmat_description);
			description.SaveEnabled = false; // Disable state saving so that description doesn't mess with topmost value
			structure = view.FindViewById<TextView>(Resource.Id.hazmat_structure);
			structure.SaveEnabled = false; // Disable state saving so that structure doesn't mess with topmost value
			wasteMatterStateSelector = view.FindViewById<WasteMatterStateSearchEditView>(Resource.Id.hazmat_waste_matter_state_type);
			wasteMatterStateDescription = view.FindViewById<TextView>(Resource.Id.hazmat_waste_matter_state_type_description);
			wasteMatterStateDescription.SaveEnabled = false; // Disable state saving so that description doesn't mess with topmost fragment value
			packingTypeSelector = view.FindViewById<HazMatPackingTypeSearchEditView>(Resource.Id.hazmat_packing_type);
			packingTypeDescription = view.FindViewById<TextView>(Resource.Id.hazmat_packing_type_description);
			packingTypeDescription.SaveEnabled = false; // Disable state saving so that description doesn't mess with topmost fragment value
			transportTypeSelector = view.FindViewById<HazMatTransportTypeSearchEditView>(Resource.Id.hazmat_transport_type);
			transportTypeDescription = view.FindViewById<TextView>(Resource.Id.hazmat_transport_type_description);
			transportTypeDescription.SaveEnabled = false; // Disable state saving so that description doesn't mess with topmost fragment value
			addWasteQualityButton = view.FindViewById<ImageButton>(Resource.Id.hazmat_waste_quality_add);
			wasteQualityContainer = view.FindViewById<LinearLayout>(Resource.Id.hazmat_waste_quality);
			wasteQualitiesEmptyIndicator = view.FindViewById<TextView>(Resource.Id.hazmat_waste_quality_empty_indicator);
			switchPageButton = view.FindViewById<Button>(Resource.Id.hazmat_next);

			// Set unit spinner
			ArrayAdapter<string> unitSelectorAdapter = new ArrayAdapter<string>(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, HazardousMaterialUnit.UiUnits);
			unitSelectorAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleDropDownItem1Line);
			this.unitSelector.Adapter = unitSelectorAdapter;

			// Views are filled before the change handlers are attached below, so this initial fill
			// does not write back into the material.
			RefreshViews();

			switchPageButton.Click += SwitchPageButton_Click;
			// Handlers are attached only in edit mode. A fragment created read-only stays
			// read-only even if SetEditable(true) is called later, because the fields get enabled
			// but have no handlers.
			if (editable)
			{
				wasteIdentifierSelector.SelectedItemChanged += WasteIdentifierSelector_SelectedItemChanged;
				wasteMatterStateSelector.SelectedItemChanged += WasteMatterStateSelector_SelectedItemChanged;
				packingTypeSelector.SelectedItemChanged += PackingTypeSelector_SelectedItemChanged;
				transportTypeSelector.SelectedItemChanged += TransportTypeSelector_SelectedItemChanged;
				addWasteQualityButton.Click += AddWasteQualityButton_Click;
				amount.TextChanged += Amount_TextChanged;
				unitSelector.ItemSelected += UnitSelector_ItemSelected;
				description.TextChanged += Description_TextChanged;
				structure.TextChanged += Structure_TextChanged;
				wasteMatterStateDescription.TextChanged += WasteMatterStateDescription_TextChanged;
				packingTypeDescription.TextChanged += PackingTypeDescription_TextChanged;
				transportTypeDescription.TextChanged += TransportTypeDescription_TextChanged;
				addWasteQualityButton.Visibility = ViewStates.Visible;
			}
			else
			{
				addWasteQualityButton.Visibility = ViewStates.Gone;
			}

			if (ViewPager == null)
			{
				switchPageButton.Visibility = ViewStates.Gone;
			}
			else
			{
				switchPageButton.Visibility = ViewStates.Visible;
			}
		}

		static HazardousMaterialFragment()
		{
		}

		private void RefreshViews()
		{
			// Writing these fields raises TextChanged once handlers are attached, which writes the
			// same values back into the material. NetMass goes through a ToString and parse round
			// trip on that path.
			amount.Text = hazardousMaterial?.NetMass?.ToString();
			description.Text = hazardousMaterial?.Description;
			structure.Text = hazardousMaterial?.Structure;
			wasteMatterStateDescription.Text = hazardousMaterial?.MatterStateDescription;
			packingTypeDescription.Text = hazardousMaterial?.PackingTypeDescription;
			transportTypeDescription.Text = hazardousMaterial?.TransportTypeDescription;
			wasteIdentifierSelector.SelectedItem = SelectedWasteIdentifier;
			wasteMatterStateSelector.SelectedItem = SelectedWasteMatterState;
			packingTypeSelector.SelectedItem = SelectedPackingType;
			transportTypeSelector.SelectedItem = SelectedTransportType;

			// An unknown or unmapped unit leaves the spinner where it is, and the shown unit can
			// then differ from the stored one.
			if (hazardousMaterial?.NetMassUnit != null)
			{
				string selection = HazardousMaterialUnit.GetUiUnit(hazardousMaterial.NetMassUnit) ?? string.Empty;
				int selectionIndex = HazardousMaterialUnit.UiUnits.IndexOf(selection);
				if (selectionIndex >= 0)
				{
					this.unitSelector.SetSelection(selectionIndex);
				}
			}
			UpdateWasteQualities();
			amount.Enabled = editable;
			description.Enabled = editable;
			structure.Enabled = editable;
			wasteMatterStateDescription.Enabled = editable;
			packingTypeDescription.Enabled = editable;
			transportTypeDescription.Enabled = editable;
			unitSelector.Enabled = editable;
			wasteIdentifierSelector.Enabled = editable;
			wasteMatterStateSelector.Enabled = editable;
			packingTypeSelector.Enabled = editable;
			transportTypeSelector.Enabled = editable;
		}

		private void TransportTypeDescription_TextChanged(object sender, TextChangedEventArgs e)
		{
			GetOrCreateHazardousMaterial().TransportTypeDescription = e.Text.ToString();
		}

		private void PackingTypeDescription_TextChanged(object sender, TextChangedEventArgs e)
		{
			GetOrCreateHazardousMaterial().PackingTypeDescription = e.Text.ToString();
		}

		private void WasteMatterStateDescription_TextChanged(object sender, TextChangedEventArgs e)
		{
			GetOrCreateHazardousMaterial().MatterStateDescription = e.Text.ToString();
		}

		private void Structure_TextChanged(object sender, TextChangedEventArgs e)
		{
			GetOrCreateHazardousMaterial().Structure = e.Text.ToString();
		}

		private void Description_TextChanged(object sender, TextChangedEventArgs e)
		{
			GetOrCreateHazardousMaterial().Description = e.Text.ToString();
		}

		private void UnitSelector_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// The spinner's UI unit text is stored as it is shown, and GetUiUnit above maps the
			// stored unit back to a UI unit for display.
			GetOrCreateHazardousMaterial().NetMassUnit = unitSelector.GetItemAtPosition(e.Position).ToString();
		}

		private void Amount_TextChanged(object sender, TextChangedEventArgs e)
		{
			GetOrCreateHazardousMaterial().NetMass = ParseAmount();
		}

		private void SwitchPageButton_Click(object sender, System.EventArgs e)
		{
			ViewPager?.SwitchPage();
		}

		private async void AddWasteQualityButton_Click(object sender, EventArgs e)
		{
			try
			{
				List<RealmWasteQuality> list = await DataSource.GetItemsAsync<RealmWasteQuality>();
				// Uses WasteQualities.Contains, so this filtering relies on how RealmWasteQuality
				// compares for equality.
				List<RealmWasteQuality> nonAddedWasteQualities = list
					.Where((wq) => !WasteQualities.Contains(wq))
					.ToList();

				// An empty list, including when every quality is already added, is reported with
				// the no-connectivity message.
				if (nonAddedWasteQualities == null || nonAddedWasteQualities.Count == 0)
				{
					ErrorDialog.Show(this.Context, Resource.String.title_device_no_connectivity, Resource.String.message_device_no_connectivity);
				}
				else
				{
					ListViewSelectFragment listViewSelectFragment = new ListViewSelectFragment("Haku: ", WasteQualitySelected, false);
					listViewSelectFragment.Adapter = new WasteQualityAdapter(Context, nonAddedWasteQualities);
					GetListSelection(listViewSelectFragment, nonAddedWasteQualities);
				}
			}
			catch (Exception ex)
			{
				ErrorDialog.ShowDataRegisterFetchError(ex, Resource.String.message_tools_fetch_error);
			}
		}

		private void GetListSelection(ListViewSelectFragment pListFragment, System.Collections.IList pItems)
		{
			MainActivity tActivity = R2MSApp.CurrentActivity as MainActivity;
			pListFragment.Items = pItems;
			tActivity.ShowFragment(pListFragment, true);
		}

		private void WasteQualitySelected(object selectedItem)
		{
			RealmWasteQuality wasteQuality = selectedItem as RealmWasteQuality;
			// The duplicate check compares idents, so a quality can only be added once.
			IList<string> wasteQualityStrings = hazardousMaterial?.WasteQualities ?? new string[] { };
			if (wasteQuality != null && !wasteQualityStrings.Contains(wasteQuality.Ident))
			{
				// This relies on a newly created material having a non-null WasteQualities list.
				GetOrCreateHazardousMaterial().WasteQualities.Add(wasteQuality.Ident);
				UpdateWasteQualities();
			}
			// Closes the list selection fragment on every pick, including a duplicate or
			// non-quality item.
			R2MSApp.CurrentActivity.OnBackPressed();
		}

		private void UpdateWasteQualities()
		{
			// The list is rebuilt from scratch on each change. Read-only mode with no qualities
			// uses Invisible rather than Gone, so the row keeps its space.
			wasteQualityContainer.RemoveAllViews();
			if (WasteQualities.Any())
			{
				wasteQualitiesEmptyIndicator.Visibility = ViewStates.Gone;
				foreach (RealmWasteQuality wasteQuality in WasteQualities)
				{
					WasteQualityViewHolder wasteQualityView = new WasteQualityViewHolder(LayoutInflater, WasteQualityRemoved);
					wasteQualityView.Bind(wasteQuality, editable);
					wasteQualityContainer.AddView(wasteQualityView.ItemView);
				}
			}
			else if (editable)
			{
				wasteQualitiesEmptyIndicator.Visibility = ViewStates.Visible;
			}
			else
			{
				wasteQualitiesEmptyIndicator.Visibility = ViewStates.Invisible;
			}
		}

		private void WasteQualityRemoved(RealmWasteQuality wasteQuality)
		{
			// Removal is by ident, so one call removes only the first matching entry.
			GetOrCreateHazardousMaterial().WasteQualities.Remove(wasteQuality.Ident);
			UpdateWasteQualities();
		}

		/// <summary>
		/// Transport type search view selected item changed event
		/// </summary>
		/// <param name="sender">Event raiser</param>
		/// <param name="e">Event arguments</param>
		private void TransportTypeSelector_SelectedItemChanged(object sender, EventArgs e)
		{
			SelectedTransportType = transportTypeSelector.SelectedItem;
		}

		/// <summary>
		/// Packing type search view selected item changed event
		/// </summary>
		/// <param name="sender">Event raiser</param>
		/// <param name="e">Event arguments</param>
		private void PackingTypeSelector_SelectedItemChanged(object sender, EventArgs e)
		{
			SelectedPackingType = packingTypeSelector.SelectedItem;
		}

		/// <summary>
		/// Waste matter state search view selected item changed event
		/// </summary>
		/// <param name="sender">Event raiser</param>
		/// <param name="e">Event arguments</param>
		private void WasteMatterStateSelector_SelectedItemChanged(object sender, EventArgs e)
		{
			SelectedWasteMatterState = wasteMatterStateSelector.SelectedItem;
		}

		/// <summary>
		/// Waste identifier selector selected item changed event
		/// </summary>
		/// <param name="sender">Event raiser</param>
		/// <param name="e">Event arguments</param>
		private void WasteIdentifierSelector_SelectedItemChanged(object sender, EventArgs e)
		{
			SelectedWasteIdentifier = wasteIdentifierSelector.SelectedItem;
		}

		/// <summary>
		/// Adapter class for displaying waste qualities in a list
		/// </summary>
		private class WasteQualityAdapter : ArrayAdapter
		{
			/// <summary>
			/// Initialize a new instance of the adapter
			/// </summary>
			/// <param name="context">Application context for the adapter</param>
			/// <param name="items">List of items to display</param>
			public WasteQualityAdapter(Context context, System.Collections.IList items) : base(context, 0, items)
			{
			}

			/// <summary>
			/// Get the view (WasteQualityViewHolder) of item in position
			/// </summary>
			/// <param name="position">Position of the item in the adapter</param>
			/// <param name="convertView">View to use for the item or null to create new view</param>
			/// <param name="parent">Parent view</param>
			/// <returns>View of the item</returns>
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// GetItem returns a Java object, which Cast turns back into the managed
				// RealmWasteQuality.
				RealmWasteQuality wasteQuality = GetItem(position).Cast<RealmWasteQuality>();
				if (wasteQuality == null) { return null; }
				WasteQualityViewHolder viewHolder;
				if (convertView == null)
				{
					viewHolder = new WasteQualityViewHolder(LayoutInflater.FromContext(Context));
				}
				else
				{
					// A recycled view is wrapped in a new holder that has no remove handler, so
					// its remove button is hidden.
					viewHolder = new WasteQualityViewHolder(convertView);
				}
				viewHolder.Bind(wasteQuality, false);
				return viewHolder.ItemView;
			}
		}

		/// <summary>
		/// View holder class for displaying waste quality items
		/// </summary>
		private class WasteQualityViewHolder
		{
			/// <summary>
			/// Get set the waste quality item object
			/// </summary>
			public RealmWasteQuality WasteQuality { get; set; }
			/// <summary>
			/// Get set the view of the object
			/// </summary>
			public View ItemView { get; set; }
			/// <summary>
			/// Get set the text field for waste quality item identifier
			/// </summary>
			public TextView Ident { get; set; }
			/// <summary>
			/// Get set the text field for displaying name of waste quality item
			/// </summary>
			public TextView Name { get; set; }
			/// <summary>
			/// Get set the remove button for removing the waste item from the harzadous material
			/// </summary>
			public ImageButton RemoveButton { get; set; }

			/// <summary>
			/// Initialize a new instance of the waste quality view holder
			/// </summary>
			/// <param name="itemView">View to use for display</param>
			public WasteQualityViewHolder(View itemView)
			{
				SetItemView(itemView);
			}

			/// <summary>
			/// Initialize a new instance of the waste quality view holder
			/// </summary>
			/// <param name="layoutInflater">Layout inflater to inflate item view</param>
			/// <param name="removeHandler">Remove handler method to call when remove button is pressed</param>
			public WasteQualityViewHolder(LayoutInflater layoutInflater, Action<RealmWasteQuality> removeHandler = null)
			{
				this.removeHandler = removeHandler;
				SetItemView(layoutInflater.Inflate(Resource.Layout.wte_hazmat_info_waste_quality_item, null));
			}

			/// <summary>
			/// Set the item view of the holder and find control objects in the view
			/// </summary>
			/// <param name="itemView">View to search controls in</param>
			private void SetItemView(View itemView)
			{
				ItemView = itemView;
				Name = itemView.FindViewById<TextView>(Resource.Id.hazmat_waste_quality_item_name);
				Ident = itemView.FindViewById<TextView>(Resource.Id.hazmat_waste_quality_item_id);
				RemoveButton = itemView.FindViewById<ImageButton>(Resource.Id.hazmat_waste_quality_item_remove);
				// The click handler is wired only once, when the view is set, so a later Bind
				// cannot attach a remove action; Bind only shows or hides the button.
				if (removeHandler != null)
				{
					RemoveButton.Visibility = ViewStates.Visible;
					RemoveButton.Click += RemoveButton_Click;
				}
				else
				{
					RemoveButton.Visibility = ViewStates.Gone;
				}
			}

			/// <summary>
			/// Remove button click event handler
			/// </summary>
			/// <param name="sender">Event raiser</param>
			/// <param name="e">Event arguments</param>
			private void RemoveButton_Click(object sender, EventArgs e)
			{
				// Passes whichever quality was bound most recently.
				removeHandler?.Invoke(WasteQuality);
			}

			/// <summary>
			/// Bind a waste quality item to the view holder
			/// </summary>
			/// <param name="wasteQuality">Waste quality item to display</param>
			/// <param name="deletable">If set to true, view is removable, if false, the view is for display only</param>
			public void Bind(RealmWasteQuality wasteQuality, bool deletable)
			{
				this.WasteQuality = wasteQuality;
				Name.Text = wasteQuality.Name;
				Ident.Text = wasteQuality.Ident;
				if (deletable)
				{
					RemoveButton.Visibility = ViewStates.Visible;
				}
				else
				{
					RemoveButton.Visibility = ViewStates.Gone;
				}
			}

			/// <summary>
			/// Handler to call when removing waste quality
			/// </summary>
			private Action<RealmWasteQuality> removeHandler = null;
		}
	}
}
