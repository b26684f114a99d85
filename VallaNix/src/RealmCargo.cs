/*
 * Defines a persisted cargo record that keeps its values in private fields until the object
 * becomes managed by a Realm, after which every property reads and writes the database instead.
 * Each scalar property checks IsManaged on every access. The list properties and the Routes query
 * build their value once and cache it in the field. The nested helper's CopyToRealm moves the
 * field values into the database, so IsManaged must already be true when it runs, or the setters
 * would only write the fields back to themselves.
 */
using System.Collections.Generic;
using System.Linq;
using Realms;
using Realms.Schema;
using Realms.Weaving;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace VallaNix{
	[Preserve(true, false)]
	[Woven(typeof(RealmCargo.RealmHelper))]
	public class RealmCargo : RealmObject, IReflectableType
	{
		/// <summary>
		/// These fields are read only while the object is unmanaged. After that, the scalar fields
		/// go stale, and the three collection fields act as a cache.
		/// </summary>
		private long? _Id;
		private string _Name;
		private string _BillingName;
		private string _TransportName;
		private string _Kdi;
		private bool? _Loadable;
		private bool? _ForOpenOrder;
		private bool? _ForOrderRow;
		private long? _DefaultUnitId;
		private RealmHazardousMaterial _HazardousMaterial;
		private IList<long> _UsualUnitIds;
		private IList<RealmCargo> _Subtypes;
		private IQueryable<RealmRoute> _Routes;

		[Preserve]
		[WovenProperty]
		[PrimaryKey]
		public long? Id{
			get{
				if(this.IsManaged)
					return GetNullableRealmIntegerValue<long>("Id");
				return _Id;
			}
			set{
				if(!this.IsManaged) {
					_Id = value;
					RaisePropertyChanged("Id");
					return;
				}
				// Id is the [PrimaryKey] property, so its managed setter uses the unique variant
				// rather than SetNullableRealmIntegerValue.
				SetNullableRealmIntegerValueUnique<long>("Id", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public string Name{
			get{
				if(this.IsManaged)
					return GetStringValue("Name");
				return _Name;
			}
			set{
				if(!this.IsManaged) {
					_Name = value;
					RaisePropertyChanged("Name");
					return;
				}
				SetStringValue("Name", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public long? DefaultUnitId{
			get{
				if(this.IsManaged)
					return GetNullableRealmIntegerValue<long>("DefaultUnitId");
				return _DefaultUnitId;
			}
			set{
				if(!this.IsManaged) {
					_DefaultUnitId = value;
					RaisePropertyChanged("DefaultUnitId");
					return;
				}
				SetNullableRealmIntegerValue<long>("DefaultUnitId", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public RealmHazardousMaterial HazardousMaterial{
			get{
				if(this.IsManaged)
					return GetObjectValue<RealmHazardousMaterial>("HazardousMaterial");
				return _HazardousMaterial;
			}
			set{
				if(!this.IsManaged) {
					_HazardousMaterial = value;
					RaisePropertyChanged("HazardousMaterial");
					return;
				}
				SetObjectValue<RealmHazardousMaterial>("HazardousMaterial", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public IList<long> UsualUnitIds{
			get{
				// The list is created on first access and then reused. Unmanaged objects get a
				// plain List, and managed ones get the Realm-backed list. CopyToRealm nulls this
				// field so the next access swaps in the Realm list.
				if(_UsualUnitIds == null) {
					if(this.IsManaged)
						_UsualUnitIds = GetListValue<long>("UsualUnitIds");
					else
						_UsualUnitIds = new List<long>();
				}
				return _UsualUnitIds;
			}
		}

		[Preserve]
		[WovenProperty]
		public string BillingName{
			get{
				if(this.IsManaged)
					return GetStringValue("BillingName");
				return _BillingName;
			}
			set{
				if(!this.IsManaged) {
					_BillingName = value;
					RaisePropertyChanged("BillingName");
					return;
				}
				SetStringValue("BillingName", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public string TransportName{
			get{
				if(this.IsManaged)
					return GetStringValue("TransportName");
				return _TransportName;
			}
			set{
				if(!this.IsManaged) {
					_TransportName = value;
					RaisePropertyChanged("TransportName");
					return;
				}
				SetStringValue("TransportName", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public string Kdi{
			get{
				if(this.IsManaged)
					return GetStringValue("Kdi");
				return _Kdi;
			}
			set{
				if(!this.IsManaged) {
					_Kdi = value;
					RaisePropertyChanged("Kdi");
					return;
				}
				SetStringValue("Kdi", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public bool? Loadable{
			get{
				if(this.IsManaged)
					return GetNullableBooleanValue("Loadable");
				return _Loadable;
			}
			set{
				if(!this.IsManaged) {
					_Loadable = value;
					RaisePropertyChanged("Loadable");
					return;
				}
				SetNullableBooleanValue("Loadable", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public bool? ForOpenOrder{
			get{
				if(this.IsManaged)
					return GetNullableBooleanValue("ForOpenOrder");
				return _ForOpenOrder;
			}
			set{
				if(!this.IsManaged) {
					_ForOpenOrder = value;
					RaisePropertyChanged("ForOpenOrder");
					return;
				}
				SetNullableBooleanValue("ForOpenOrder", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public bool? ForOrderRow{
			get{
				if(this.IsManaged)
					return GetNullableBooleanValue("ForOrderRow");
				return _ForOrderRow;
			}
			set{
				if(!this.IsManaged) {
					_ForOrderRow = value;
					RaisePropertyChanged("ForOrderRow");
					return;
				}
				SetNullableBooleanValue("ForOrderRow", value);
			}
		}

		[Preserve]
		[WovenProperty]
		public IList<RealmCargo> Subtypes{
			get{
				if(_Subtypes == null) {
					if(this.IsManaged)
						_Subtypes = GetListValue<RealmCargo>("Subtypes");
					else
						_Subtypes = new List<RealmCargo>();
				}
				return _Subtypes;
			}
		}

		[Preserve]
		[WovenProperty]
		[Backlink(nameof(RealmRoute.Cargos))]
		public IQueryable<RealmRoute> Routes{
			get{
				// An unmanaged object has no backlinks, so this returns an empty query. Routes
				// come from RealmRoute.Cargos entries that point at this cargo.
				if(_Routes == null) {
					if(this.IsManaged)
						_Routes = GetBacklinks<RealmRoute>("Routes");
					else
						_Routes = Enumerable.Empty<RealmRoute>().AsQueryable();
				}
				return _Routes;
			}
		}

		/// <summary>
		/// The result is null when Name is unset.
		/// </summary>
		public override string ToString(){
			return Name;
		}

		private class RealmHelper : IRealmObjectHelper{
			[Preserve]
			public void CopyToRealm(RealmObject instance,bool update,bool skipDefaults){
				var typedInstance = (RealmCargo)instance;
				// With skipDefaults, a null string is not written, and the stored value is kept.
				// For example, skipDefaults true and _Kdi null leave Kdi untouched. With
				// skipDefaults false, null is written.
				if(!(skipDefaults && typedInstance._Name == null))
					typedInstance.Name = typedInstance._Name;
				if(!(skipDefaults && typedInstance._BillingName == null))
					typedInstance.BillingName=typedInstance._BillingName;
				if(!(skipDefaults && typedInstance._TransportName == null))
					typedInstance.TransportName=typedInstance._TransportName;
				if(!(skipDefaults && typedInstance._Kdi == null))
					typedInstance.Kdi=typedInstance._Kdi;

				// The nullable flags and DefaultUnitId are written every time, even when null,
				// whatever skipDefaults is.
				typedInstance.Loadable=typedInstance._Loadable;
				typedInstance.ForOpenOrder=typedInstance._ForOpenOrder;
				typedInstance.ForOrderRow=typedInstance._ForOrderRow;
				typedInstance.DefaultUnitId=typedInstance._DefaultUnitId;

				// The related material is added to the Realm with the same update flag before the
				// link is set at 278. A null field leaves the link null.
				if(typedInstance._HazardousMaterial!=null){
					typedInstance.Realm.Add(typedInstance._HazardousMaterial,update);
				}
				typedInstance.HazardousMaterial = typedInstance._HazardousMaterial;
				if(!(skipDefaults && typedInstance._UsualUnitIds == null)){
					// The unmanaged list is kept aside, and the cached field is cleared so the
					// getter returns the Realm list. For example, an unmanaged list [3, 5] becomes
					// oldValue, the Realm list is cleared, and then 3 and 5 are appended.
					var oldValue = typedInstance._UsualUnitIds;
					typedInstance._UsualUnitIds = null;
					// When skipDefaults is true, items already in the Realm list are not cleared,
					// and the copied ids are appended after them.
					if(!skipDefaults)
						typedInstance.UsualUnitIds.Clear();
					if(oldValue != null)
						for(int i = 0; i < oldValue.Count; i++)
							typedInstance.UsualUnitIds.Add(oldValue[i]);
				} 
				if(!(skipDefaults && typedInstance._Subtypes == null)){
					var oldValue = typedInstance._Subtypes;
					typedInstance._Subtypes = null;
					if(!skipDefaults)
						typedInstance.Subtypes.Clear();
					if(oldValue != null){
						for(int i = 0; i < oldValue.Count; i++){
							// Each subtype is added to the Realm with the same update flag before
							// it is linked into this object's list.
							typedInstance.Realm.Add(oldValue[i], update);
							typedInstance.Subtypes.Add(oldValue[i]);
						}
					}
				}   
				// This drops the cached empty query from unmanaged use, so Routes next fetches
				// real backlinks.
				typedInstance._Routes = null;
			}
			public RealmObject CreateInstance(){
				return new RealmCargo();
			}
			[Preserve]
			public bool TryGetPrimaryKeyValue(RealmObject instance, out object value){
				RealmCargo typedInstance = (RealmCargo)instance;
				value = typedInstance.Id;
				return true;
			}
			[Preserve]
			public RealmHelper() { }
		}
		[Preserve]
		public RealmCargo() { }


		/// <summary>
		/// This supplies type information through IReflectableType from TypeInfoHelper.
		/// </summary>
		public TypeInfo GetTypeInfo(){
			return TypeInfoHelper.GetInfo<RealmCargo>();
		}
	}
} 
