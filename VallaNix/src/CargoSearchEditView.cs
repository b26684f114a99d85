/*
 * Provides a pick list of cargo items that cannot be typed into. The items come from DataSource,
 * filtered by the open-order and order-row flags. When a departure place is set, the list is
 * narrowed to the cargo ids that place allows. A static flag lets other code ask that the next
 * state restore drops the current selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Android.OS;
namespace VallaNix
{
	internal class CargoSearchEditView : SearchEditView<RealmCargo, RealmCargo>
	{
		/// <summary>
		/// Static, so one flag serves all instances: the first instance to restore after
		/// ClearOnRestore clears its selection and resets the flag, and later restores keep theirs.
		/// </summary>
		private static bool _clearOnRestore;

		protected override int EmptyRegisterErrorResource { get { return Resource.String.emptyCargoRegister; } }

		public bool ForOrderRow { get; set; }
		public bool ForOpenOrder { get; set; } = true;

		public RealmPlace DeparturePlace { get; set; }

		public CargoSearchEditView(Context context) : base(context)
		{ }
		public CargoSearchEditView(Context context, IAttributeSet attrs) : base(context, attrs)
		{ }
		public CargoSearchEditView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{ }

		protected override void Init()
		{
			base.Init();
			this.Editable = false;
			this.Hint = "Valitse tuote";
		}

		protected override async Task<List<RealmCargo>> GetItemsAsync()
		{
			var cargos = await DataSource.GetCargosAsync(this.ForOpenOrder, true, this.ForOrderRow);
			if (DeparturePlace != null)
			{
				var allPlaces = await DataSource.GetPlacesAsync(false);
				var deputurePlace = allPlaces.FirstOrDefault(pl => pl.Id == DeparturePlace.Id);
				var alloweds = deputurePlace?.GetPlainAllowedCargoIds();
				// If the place is not found or lists no allowed ids, alloweds is null or empty and
				// the whole unfiltered list is returned; cargos without an Id are dropped only
				// when filtering applies.
				if (alloweds?.Count > 0)
				{
					return cargos.Where(c => c.Id.HasValue).Where(c => alloweds.Contains(c.Id.Value)).ToList();
				}
			}

			return cargos;
		}
		public static void ClearOnRestore()
		{
			_clearOnRestore = true;
		}

		protected override void OnRestoreInstanceState(IParcelable state)
		{
			base.OnRestoreInstanceState(state);
			if (_clearOnRestore)
			{
				this.SelectedItem = null;
				_clearOnRestore = false;
			}
		}
	}
}
