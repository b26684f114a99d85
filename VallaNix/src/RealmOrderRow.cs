/*
 * Stores one order row in Realm. Each persisted property reads and writes the Realm object once
 * the row is managed (IsManaged), and uses a private backing field while it is not. The nested
 * RealmHelper creates instances and, in CopyToRealm, moves the values held in those backing fields
 * into Realm storage through the same property setters. Properties marked [Ignored] live only on
 * the instance. The integer ids (CargoId, OrderId, LocationId, UnitId) are the stored counterparts
 * of some of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// Points Realm at the nested RealmHelper, which creates RealmOrderRow instances, copies their
    /// unmanaged state into Realm and reports the primary key.
    /// </summary>
    [Woven(typeof(RealmOrderRow.RealmHelper))]
    [Preserve(true, false)]
    public class RealmOrderRow : RealmObject, IReflectableType
    {
        /// <summary>
        /// Caches the query built by Orders. CopyToRealm resets it to null, so an empty query
        /// cached while the row was unmanaged is not kept after the row is added.
        /// </summary>
        private IQueryable<RealmOrder> _orders;

        /// <summary>
        /// While unmanaged, this returns an empty queryable. Once managed, it queries backlinks by
        /// the string name passed to GetBacklinks. The first result is cached in _orders and reused
        /// on later reads.
        /// </summary>
        [Backlink(nameof(RealmOrder.OrderRows))]
        [WovenProperty]
        [Preserve]
        public IQueryable<RealmOrder> Orders => _orders ?? (_orders = IsManaged
            ? GetBacklinks<RealmOrder>("Orders") : Enumerable.Empty<RealmOrder>().AsQueryable());

        /// <summary>
        /// Not stored in Realm, so it holds only what code assigns on this instance; OrderId is the
        /// persisted value.
        /// </summary>
        [Ignored]
        public RealmOrder Order { get; set; }

        /// <summary>
        /// Read-only alias of Order, with the same in-memory-only behaviour.
        /// </summary>
        [Ignored]
        public RealmOrder Parent => this.Order;

        /// <summary>
        /// Not stored; CargoId is the persisted value.
        /// </summary>
        [Ignored]
        public RealmCargo Cargo { get; set; }

        /// <summary>
        /// Not stored. LocationId is the persisted link to the route's location.
        /// </summary>
        [Ignored]
        public RealmLocation Location { get; set; }



        private long? _id;
        /// <summary>
        /// Primary key. CopyToRealm does not copy it; Realm reads it through TryGetPrimaryKeyValue.
        /// </summary>
        [PrimaryKey]
        [WovenProperty]
        [Preserve]
        public long? Id
        {
            // Same pattern as every woven property below: the stored value when managed, the
            // backing field otherwise.
            get { return IsManaged ? (long?)GetNullableRealmIntegerValue<long>("Id") : _id; }
            // The managed branch uses the Unique setter variant because this is the primary key;
            // the other integer properties use the plain setter. Only the unmanaged branch calls
            // RaisePropertyChanged here.
            set { if (!IsManaged) { _id = value; RaisePropertyChanged("Id"); } else { SetNullableRealmIntegerValueUnique<long>("Id", value); } }
        }

        /// <summary>
        /// A plain nullable integer, not a Realm link; CopyToRealm writes it even when null.
        /// </summary>
        private long? _cargoId;
        [WovenProperty]
        [Preserve]
        public long? CargoId
        {
            get { return IsManaged ? (long?)GetNullableRealmIntegerValue<long>("CargoId") : _cargoId; }
            set { if (!IsManaged) { _cargoId = value; RaisePropertyChanged("CargoId"); } else { SetNullableRealmIntegerValue<long>("CargoId", value); } }
        }

        private long? _orderId;
        [WovenProperty]
        [Preserve]
        public long? OrderId
        {
            get { return IsManaged ? (long?)GetNullableRealmIntegerValue<long>("OrderId") : _orderId; }
            set { if (!IsManaged) { _orderId = value; RaisePropertyChanged("OrderId"); } else { SetNullableRealmIntegerValue<long>("OrderId", value); } }
        }

        private long? _locationId;
        [WovenProperty]
        [Preserve]
        public long? LocationId
        {
            get { return IsManaged ? (long?)GetNullableRealmIntegerValue<long>("LocationId") : _locationId; }
            set { if (!IsManaged) { _locationId = value; RaisePropertyChanged("LocationId"); } else { SetNullableRealmIntegerValue<long>("LocationId", value); } }
        }

        private long? _unitId;
        [WovenProperty]
        [Preserve]
        public long? UnitId
        {
            get { return IsManaged ? (long?)GetNullableRealmIntegerValue<long>("UnitId") : _unitId; }
            set { if (!IsManaged) { _unitId = value; RaisePropertyChanged("UnitId"); } else { SetNullableRealmIntegerValue<long>("UnitId", value); } }
        }

        /// <summary>
        /// 1 for a row made on the device that the server is to store.
        /// </summary>
        private int _syncOnServer;
        /// <summary>
        /// A non-nullable int, so CopyToRealm always writes it, including 0. The skipDefaults check
        /// used for strings and bools does not apply here.
        /// </summary>
        [WovenProperty]
        [Preserve]
        public int SyncOnServer
        {
            get { return IsManaged ? (int)GetRealmIntegerValue<int>("SyncOnServer") : _syncOnServer; }
            set { if (!IsManaged) { _syncOnServer = value; RaisePropertyChanged("SyncOnServer"); } else { SetRealmIntegerValue<int>("SyncOnServer", value); } }
        }

        /// <summary>
        /// For this and the following string properties, CopyToRealm skips the write when
        /// skipDefaults is true and the field is null.
        /// </summary>
        private string _billingName;
        [Preserve()]
        [WovenProperty]
        public string BillingName
        {
            get { return IsManaged ? GetStringValue("BillingName") : _billingName; }
            set { if (!IsManaged) { _billingName = value; RaisePropertyChanged("BillingName"); } else { SetStringValue("BillingName", value); } }
        }

        private string _regNumber;
        [Preserve()]
        [WovenProperty]
        public string RegNumber
        {
            get { return IsManaged ? GetStringValue("RegNumber") : _regNumber; }
            set { if (!IsManaged) { _regNumber = value; RaisePropertyChanged("RegNumber"); } else { SetStringValue("RegNumber", value); } }
        }

        private string _platformNumber;
        [Preserve()]
        [WovenProperty]
        public string PlatformNumber
        {
            get { return IsManaged ? GetStringValue("PlatformNumber") : _platformNumber; }
            set { if (!IsManaged) { _platformNumber = value; RaisePropertyChanged("PlatformNumber"); } else { SetStringValue("PlatformNumber", value); } }
        }

        private string _modelAndType;
        [WovenProperty]
        [Preserve]
        public string ModelAndType
        {
            get { return IsManaged ? GetStringValue("ModelAndType") : _modelAndType; }
            set { if (!IsManaged) { _modelAndType = value; RaisePropertyChanged("ModelAndType"); } else { SetStringValue("ModelAndType", value); } }
        }

        private string _color;
        [WovenProperty]
        [Preserve]
        public string Color
        {
            get { return IsManaged ? GetStringValue("Color") : _color; }
            set { if (!IsManaged) { _color = value; RaisePropertyChanged("Color"); } else { SetStringValue("Color", value); } }
        }

        private string _brand;
        [Preserve()]
        [WovenProperty]
        public string Brand
        {
            get { return IsManaged ? GetStringValue("Brand") : _brand; }
            set { if (!IsManaged) { _brand = value; RaisePropertyChanged("Brand"); } else { SetStringValue("Brand", value); } }
        }

        private string _custProduct;
        [WovenProperty]
        [Preserve]
        public string CustProduct
        {
            get { return IsManaged ? GetStringValue("CustProduct") : _custProduct; }
            set { if (!IsManaged) { _custProduct = value; RaisePropertyChanged("CustProduct"); } else { SetStringValue("CustProduct", value); } }
        }

        /// <summary>
        /// The nullable dimensions are written unconditionally by CopyToRealm, so a null here
        /// clears any stored value even with skipDefaults.
        /// </summary>
        private double? _length;
        [WovenProperty]
        [Preserve]
        public double? Length
        {
            get { return IsManaged ? GetNullableDoubleValue("Length") : _length; }
            set { if (!IsManaged) { _length = value; RaisePropertyChanged("Length"); } else { SetNullableDoubleValue("Length", value); } }
        }

        private double? _width;
        [WovenProperty]
        [Preserve]
        public double? Width
        {
            get { return IsManaged ? GetNullableDoubleValue("Width") : _width; }
            set { if (!IsManaged) { _width = value; RaisePropertyChanged("Width"); } else { SetNullableDoubleValue("Width", value); } }
        }

        private double? _height;
        [WovenProperty]
        [Preserve]
        public double? Height
        {
            get { return IsManaged ? GetNullableDoubleValue("Height") : _height; }
            set { if (!IsManaged) { _height = value; RaisePropertyChanged("Height"); } else { SetNullableDoubleValue("Height", value); } }
        }

        /// <summary>
        /// Link to another Realm object. CopyToRealm adds the referenced object to the Realm before
        /// it assigns the link.
        /// </summary>
        private RealmDeliveryPlace _deliveryPlace;
        [WovenProperty]
        [Preserve]
        public RealmDeliveryPlace DeliveryPlace
        {
            get { return IsManaged ? GetObjectValue<RealmDeliveryPlace>("DeliveryPlace") : _deliveryPlace; }
            set
            {
                if (!IsManaged)
                {
                    _deliveryPlace = value;
                    RaisePropertyChanged("DeliveryPlace");
                }
                else
                {
                    // The managed branch stores only the link. The referenced object has to be in
                    // the Realm already, which CopyToRealm ensures by adding it first.
                    SetObjectValue("DeliveryPlace", value);
                }
            }
        }

        private RealmPickupPlace _pickupPlace;
        [WovenProperty]
        [Preserve]
        public RealmPickupPlace PickupPlace
        {
            get { return IsManaged ? GetObjectValue<RealmPickupPlace>("PickupPlace") : _pickupPlace; }
            set { if (!IsManaged) { _pickupPlace = value; RaisePropertyChanged("PickupPlace"); } else { SetObjectValue("PickupPlace", value); } }
        }

        /// <summary>
        /// This property has no setter. Callers change the returned list. While unmanaged it is a
        /// plain List created on first read; once managed it is the Realm list. Both are cached in
        /// _additionalInfos.
        /// </summary>
        private IList<RealmAdditionalInfo> _additionalInfos;
        [WovenProperty]
        [Preserve]
        public IList<RealmAdditionalInfo> AdditionalInfos
        {
            get { return _additionalInfos ?? (_additionalInfos = IsManaged
                ? GetListValue<RealmAdditionalInfo>("AdditionalInfos")
                : new List<RealmAdditionalInfo>()); }
        }

        private RealmHazardousMaterial _hazardousMaterial;
        [WovenProperty]
        [Preserve]
        public RealmHazardousMaterial HazardousMaterial
        {
            get { return IsManaged ? GetObjectValue<RealmHazardousMaterial>("HazardousMaterial") : _hazardousMaterial; }
            set { if (!IsManaged) { _hazardousMaterial = value; RaisePropertyChanged("HazardousMaterial"); } else { SetObjectValue("HazardousMaterial", value); } }
        }

        private RealmPeriodicInfo _periodicInfo;
        [WovenProperty]
        [Preserve]
        public RealmPeriodicInfo PeriodicInfo
        {
            get { return IsManaged ? GetObjectValue<RealmPeriodicInfo>("PeriodicInfo") : _periodicInfo; }
            set { if (!IsManaged) { _periodicInfo = value; RaisePropertyChanged("PeriodicInfo"); } else { SetObjectValue("PeriodicInfo", value); } }
        }

        /// <summary>
        /// Same caching as AdditionalInfos. CopyToRealm clears the cache so later reads return the
        /// Realm list.
        /// </summary>
        private IList<RealmCustomerAcknowledgement> _acknowledgements;
        [WovenProperty]
        [Preserve]
        public IList<RealmCustomerAcknowledgement> Acknowledgements
        {
            get { return _acknowledgements ?? (_acknowledgements = IsManaged
                ? GetListValue<RealmCustomerAcknowledgement>("Acknowledgements")
                : new List<RealmCustomerAcknowledgement>()); }
        }

        /// <summary>
        /// With skipDefaults true, CopyToRealm writes this only when it is true; a false value
        /// leaves the stored value untouched.
        /// </summary>
        private bool _synchronizedWithBackend;
        [WovenProperty]
        [Preserve]
        public bool SynchronizedWithBackend
        {
            get { return IsManaged ? GetBooleanValue("SynchronizedWithBackend") : _synchronizedWithBackend; }
            set { if (!IsManaged) { _synchronizedWithBackend = value; RaisePropertyChanged("SynchronizedWithBackend"); } else { SetBooleanValue("SynchronizedWithBackend", value); } }
        }

        private bool _syncCancelledBecauseOfError;
        [Preserve()]
        [WovenProperty]
        public bool SyncCancelledBecauseOfError
        {
            get { return IsManaged ? GetBooleanValue("SyncCancelledBecauseOfError") : _syncCancelledBecauseOfError; }
            set { if (!IsManaged) { _syncCancelledBecauseOfError = value; RaisePropertyChanged("SyncCancelledBecauseOfError"); } else { SetBooleanValue("SyncCancelledBecauseOfError", value); } }
        }

        /// <summary>
        /// Parameterless constructor used by RealmHelper.CreateInstance.
        /// </summary>
        [Preserve]
        public RealmOrderRow()
        {
        }

        /// <summary>
        /// Implements IReflectableType by returning the TypeInfo that Realm's TypeInfoHelper builds
        /// for this class.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return Realms.TypeInfoHelper.GetInfo<RealmOrderRow>();
        }

        /// <summary>
		/// <c>OrderRow</c>'s dummy class used by <c>Realm</c> to accelerate the creation of <c>OrderRow</c>'s instances.
		/// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            /// <summary>
            /// Returns a new row whose properties use the backing fields until the row is managed.
            /// </summary>
            public RealmObject CreateInstance()
            {
                return new RealmOrderRow();
            }

            /// <summary>
            /// Relies on the instance already being attached: obj.Realm is used, and each setter
            /// must take its managed branch, writing the value still held in the matching backing
            /// field. Id is not written here. Fields are copied in declaration order.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var obj = (RealmOrderRow)instance;
                // Drops any empty backlink query cached before the row was managed, so Orders
                // rebuilds it from the Realm.
                obj._orders = null;
                obj.CargoId = obj._cargoId;
                obj.OrderId = obj._orderId;
                obj.LocationId = obj._locationId;
                obj.UnitId = obj._unitId;
                obj.SyncOnServer = obj._syncOnServer;

                // Example: with skipDefaults true and _billingName null, the stored value is left
                // as is. With skipDefaults false, null is written.
                if (!skipDefaults || obj._billingName != null)
                {
                    obj.BillingName = obj._billingName;
                }

                if (!skipDefaults || obj._regNumber != null)
                {
                    obj.RegNumber = obj._regNumber;
                }

                if (!skipDefaults || obj._platformNumber != null)
                {
                    obj.PlatformNumber = obj._platformNumber;
                }

                if (!skipDefaults || obj._modelAndType != null)
                {
                    obj.ModelAndType = obj._modelAndType;
                }

                if (!skipDefaults || obj._color != null)
                {
                    obj.Color = obj._color;
                }

                if (!skipDefaults || obj._brand != null)
                {
                    obj.Brand = obj._brand;
                }

                if (!skipDefaults || obj._custProduct != null)
                {
                    obj.CustProduct = obj._custProduct;
                }

                obj.Length = obj._length;
                obj.Width = obj._width;
                obj.Height = obj._height;

                // A related object is added with the same update flag as the row. When the field
                // is null, nothing is added and the link is set to null.
                if (obj._deliveryPlace != null)
                    obj.Realm.Add(obj._deliveryPlace, update);
                obj.DeliveryPlace = obj._deliveryPlace;

                if (obj._pickupPlace != null)
                    obj.Realm.Add(obj._pickupPlace, update);
                obj.PickupPlace = obj._pickupPlace;

                // Runs unless skipDefaults is true and there is no in-memory list.
                if (!skipDefaults || obj._additionalInfos != null)
                {
                    // The in-memory list is taken aside and the cache nulled, so the
                    // AdditionalInfos reads below return the Realm list rather than the same plain
                    // List.
                    var _tmp_list = obj._additionalInfos;
                    obj._additionalInfos = null;
                    // Example: with skipDefaults true and two in-memory items, existing stored
                    // items stay and the two are appended. With skipDefaults false and a null
                    // list, the stored list is emptied and nothing is added.
                    if (!skipDefaults)
                        obj.AdditionalInfos.Clear();
                    if (_tmp_list != null)
                        for (int i = 0; i < _tmp_list.Count; i++)
                        {
                            // Each item is added to the Realm with the update flag before it is
                            // appended to the managed list.
                            obj.Realm.Add(_tmp_list[i], update);
                            obj.AdditionalInfos.Add(_tmp_list[i]);
                        }
                }

                // Same add-then-link steps as DeliveryPlace.
                if (obj._hazardousMaterial != null)
                    obj.Realm.Add(obj._hazardousMaterial, update);
                obj.HazardousMaterial = obj._hazardousMaterial;

                if (obj._periodicInfo != null)
                    obj.Realm.Add(obj._periodicInfo, update);
                obj.PeriodicInfo = obj._periodicInfo;

                // Same steps as AdditionalInfos: take the list aside, clear the cache, clear the
                // stored list unless skipDefaults, then add and append each item.
                if (!skipDefaults || obj._acknowledgements != null)
                {
                    var _tmp_list = obj._acknowledgements;
                    obj._acknowledgements = null;
                    if (!skipDefaults)
                        obj.Acknowledgements.Clear();
                    if (_tmp_list != null)
                        for (int i = 0; i < _tmp_list.Count; i++)
                        {
                            obj.Realm.Add(_tmp_list[i], update);
                            obj.Acknowledgements.Add(_tmp_list[i]);
                        }
                }

                // The bool check treats false as the default. Under skipDefaults, only true is
                // copied.
                if (!skipDefaults || obj._synchronizedWithBackend)
                {
                    obj.SynchronizedWithBackend = obj._synchronizedWithBackend;
                }

                if (!skipDefaults || obj._syncCancelledBecauseOfError)
                {
                    obj.SyncCancelledBecauseOfError = obj._syncCancelledBecauseOfError;
                }
            }

            /// <summary>
            /// Always returns true and reports Id, even when Id is null; in that case value is
            /// null.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var obj = (RealmOrderRow)instance;
                value = obj.Id;
                return true;
            }
        }
    }
}
