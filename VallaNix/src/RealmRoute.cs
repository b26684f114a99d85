/*
 * Stores one route as a Realm object whose properties work in two modes. While the object is
 * unmanaged, each property reads and writes a private backing field and raises a change
 * notification. Once it is managed, the same property reads and writes the realm by its string
 * name. The nested RealmHelper bridges the two modes: CopyToRealm pushes the backing-field values
 * and child lists through the setters into the realm, and TryGetPrimaryKeyValue hands over Id.
 * Properties marked Ignored are not stored; they derive route status from StartedDT, FinishedDT,
 * CheckedForRemovingDT, the Visits' arrival and departure times, and the Orders.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Realms;
using Realms.Weaving;
using Newtonsoft.Json;
namespace VallaNix
{
    /// <summary>
    /// The Woven attribute ties the class to the nested RealmHelper, which supplies instance
    /// creation, copying into a realm and primary-key lookup through the IRealmObjectHelper methods
    /// below.
    /// </summary>
    [Woven(typeof(RealmRoute.RealmHelper))]
    [Preserve(true, false)]
    public class RealmRoute : RealmObject, IReflectableType
    {
        /// <summary>
        /// Backing fields carry the values while the object is unmanaged. Once it is managed, the
        /// properties bypass them (apart from the list caches), and CopyToRealm reads them to move
        /// the unmanaged values across.
        /// </summary>
        private long? _Id;
        private string _RouteIdentity;
        private string _DriverIdentification;
        private bool? _Cancel;
        private bool? _BadRequestEncountered;
        private string _RouteName;
        private string _TransportMode;
        private string _PlannedStartDT;
        private string _StartedDT;
        private double? _StartedWgs84Latitude;
        private double? _StartedWgs84Longitude;
        private string _FinishedDT;
        private double? _FinishedWgs84Latitude;
        private double? _FinishedWgs84Longitude;
        /// <summary>
        /// The list fields are caches rather than plain storage: the getter fills one on first
        /// read, with a new List for an unmanaged object or the realm's list for a managed one, and
        /// CopyToRealm nulls them to force a refetch.
        /// </summary>
        private IList<RealmVisit> _Visits;
        private IList<RealmTaskPair> _TaskPairs;
        private IList<RealmOrder> _Orders;
        private IList<RealmCargo> _Cargos;
        private IList<RealmUnit> _Units;
        private IList<RealmCustomer> _Customers;
        private IList<RealmLoader> _Loaders;
        private IList<RealmDrop> _Drops;
        /// <summary>
        /// These flags are non-nullable, so an unset flag is false, and CopyToRealm with
        /// skipDefaults treats false as a default that need not be written.
        /// </summary>
        private bool _NeedToSendRouteStarted;
        private bool _NeedToSendRouteEnd;
        private bool _NeedToRouteForget;
        private bool _RouteCanBeDeleted;
        private bool _NeedToSendRouteCancel;
        private string _CheckedForRemovingDT;
        private string _StartedBy_VehicleToken;
        private string _StartedBy_Vehicle;
        private IList<RealmLocation> _Locations;
        /// <summary>
        /// DownloadedTimestamp and SyncTimestamp are plain value types with no null state, so
        /// CopyToRealm writes them unconditionally.
        /// </summary>
        private DateTimeOffset _DownloadedTimestamp;
        private long _SyncTimestamp;

        /// <summary>
        /// Parameterless constructor used by RealmHelper.CreateInstance; it leaves every field at
        /// its default, so an unmanaged instance starts with null strings, false flags and no lists
        /// allocated.
        /// </summary>
        [Preserve]
        public RealmRoute()
        {
        }

        /// <summary>
        /// Primary key of the route; it is nullable, so a route can carry no key, and
        /// TryGetPrimaryKeyValue passes that null on as the key value.
        /// </summary>
        [Preserve]
        [WovenProperty]
        [PrimaryKey]
        public long? Id
        {
            get
            {
                if (IsManaged)
                {
                    // The realm returns a nullable RealmInteger, which is checked for null before
                    // being cast back to long?.
                    var retVal = GetNullableRealmIntegerValue<long>("Id");
                    if (retVal == null)
                        return null;
                    return (long?)retVal;
                }
                else
                {
                    return _Id;
                }
            }

            set
            {
                if (IsManaged)
                {
                    // Writes through the unique-value setter that goes with the PrimaryKey
                    // attribute; a null value is passed as null rather than wrapped in a
                    // RealmInteger.
                    SetNullableRealmIntegerValueUnique<long>("Id", value == null ? null : (RealmInteger<long>?)value);
                }
                else
                {
                    // Unmanaged path: only the field changes, and the change event is raised here
                    // by hand because the realm is not involved.
                    _Id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// Same managed/unmanaged split as the other scalar properties; Indexed asks Realm to keep
        /// an index on this column for queries.
        /// </summary>
        [Preserve]
        [WovenProperty]
        [Indexed]
        public string RouteIdentity
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("RouteIdentity");
                return _RouteIdentity;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("RouteIdentity", value);
                }
                else
                {
                    _RouteIdentity = value;
                    RaisePropertyChanged("RouteIdentity");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public string DriverIdentification
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("DriverIdentification");
                return _DriverIdentification;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("DriverIdentification", value);
                }
                else
                {
                    _DriverIdentification = value;
                    RaisePropertyChanged("DriverIdentification");
                }
            }
        }
        /// <summary>
        /// Nullable flag with three states (null, false, true); unlike the non-nullable flags
        /// further down, CopyToRealm copies it even when skipDefaults is set.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public bool? Cancel
        {
            get
            {
                if (IsManaged)
                    return GetNullableBooleanValue("Cancel");
                return _Cancel;
            }

            set
            {
                if (IsManaged)
                {
                    SetNullableBooleanValue("Cancel", value);
                }
                else
                {
                    _Cancel = value;
                    RaisePropertyChanged("Cancel");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public bool? BadRequestEncountered
        {
            get
            {
                if (IsManaged)
                    return GetNullableBooleanValue("BadRequestEncountered");
                return _BadRequestEncountered;
            }

            set
            {
                if (IsManaged)
                {
                    SetNullableBooleanValue("BadRequestEncountered", value);
                }
                else
                {
                    _BadRequestEncountered = value;
                    RaisePropertyChanged("BadRequestEncountered");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public string RouteName
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("RouteName");
                return _RouteName;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("RouteName", value);
                }
                else
                {
                    _RouteName = value;
                    RaisePropertyChanged("RouteName");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public string TransportMode
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("TransportMode");
                return _TransportMode;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("TransportMode", value);
                }
                else
                {
                    _TransportMode = value;
                    RaisePropertyChanged("TransportMode");
                }
            }
        }
        /// <summary>
        /// Stored as text; unlike StartedDT and FinishedDT, no parsed DateTime counterpart is
        /// derived from it in this class.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string PlannedStartDT
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("PlannedStartDT");
                return _PlannedStartDT;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("PlannedStartDT", value);
                }
                else
                {
                    _PlannedStartDT = value;
                    RaisePropertyChanged("PlannedStartDT");
                }
            }
        }
        /// <summary>
        /// Raw text behind Started, Active and IsStarted; any non-blank value must be something
        /// DateTime.Parse accepts, or reading those properties throws.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string StartedDT
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("StartedDT");
                return _StartedDT;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("StartedDT", value);
                }
                else
                {
                    _StartedDT = value;
                    RaisePropertyChanged("StartedDT");
                }
            }
        }
        /// <summary>
        /// Coordinates are nullable doubles, so a missing position is null rather than 0, which
        /// would itself be a valid coordinate; CopyToRealm copies them unconditionally.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public double? StartedWgs84Latitude
        {
            get
            {
                if (IsManaged)
                    return GetNullableDoubleValue("StartedWgs84Latitude");
                return _StartedWgs84Latitude;
            }

            set
            {
                if (IsManaged)
                {
                    SetNullableDoubleValue("StartedWgs84Latitude", value);
                }
                else
                {
                    _StartedWgs84Latitude = value;
                    RaisePropertyChanged("StartedWgs84Latitude");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public double? StartedWgs84Longitude
        {
            get
            {
                if (IsManaged)
                    return GetNullableDoubleValue("StartedWgs84Longitude");
                return _StartedWgs84Longitude;
            }

            set
            {
                if (IsManaged)
                {
                    SetNullableDoubleValue("StartedWgs84Longitude", value);
                }
                else
                {
                    _StartedWgs84Longitude = value;
                    RaisePropertyChanged("StartedWgs84Longitude");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public string FinishedDT
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("FinishedDT");
                return _FinishedDT;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("FinishedDT", value);
                }
                else
                {
                    _FinishedDT = value;
                    RaisePropertyChanged("FinishedDT");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public double? FinishedWgs84Latitude
        {
            get
            {
                if (IsManaged)
                    return GetNullableDoubleValue("FinishedWgs84Latitude");
                return _FinishedWgs84Latitude;
            }

            set
            {
                if (IsManaged)
                {
                    SetNullableDoubleValue("FinishedWgs84Latitude", value);
                }
                else
                {
                    _FinishedWgs84Latitude = value;
                    RaisePropertyChanged("FinishedWgs84Latitude");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public double? FinishedWgs84Longitude
        {
            get
            {
                if (IsManaged)
                    return GetNullableDoubleValue("FinishedWgs84Longitude");
                return _FinishedWgs84Longitude;
            }

            set
            {
                if (IsManaged)
                {
                    SetNullableDoubleValue("FinishedWgs84Longitude", value);
                }
                else
                {
                    _FinishedWgs84Longitude = value;
                    RaisePropertyChanged("FinishedWgs84Longitude");
                }
            }
        }
        /// <summary>
        /// Get-only: callers change the contents, never the list itself. The first read caches
        /// either a fresh List (unmanaged) or the realm-backed list (managed), and later reads
        /// return that same instance.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public IList<RealmVisit> Visits
        {
            get
            {
                if (_Visits == null)
                {
                    if (IsManaged)
                        _Visits = GetListValue<RealmVisit>("Visits");
                    else
                        _Visits = new List<RealmVisit>();
                }
                return _Visits;
            }
        }
        [Preserve]
        [WovenProperty]
        public IList<RealmTaskPair> TaskPairs
        {
            get
            {
                if (_TaskPairs == null)
                {
                    if (IsManaged)
                        _TaskPairs = GetListValue<RealmTaskPair>("TaskPairs");
                    else
                        _TaskPairs = new List<RealmTaskPair>();
                }
                return _TaskPairs;
            }
        }
        [Preserve]
        [WovenProperty]
        public IList<RealmOrder> Orders
        {
            get
            {
                if (_Orders == null)
                {
                    if (IsManaged)
                        _Orders = GetListValue<RealmOrder>("Orders");
                    else
                        _Orders = new List<RealmOrder>();
                }
                return _Orders;
            }
        }
        [Preserve]
        [WovenProperty]
        public IList<RealmCargo> Cargos
        {
            get
            {
                if (_Cargos == null)
                {
                    if (IsManaged)
                        _Cargos = GetListValue<RealmCargo>("Cargos");
                    else
                        _Cargos = new List<RealmCargo>();
                }
                return _Cargos;
            }
        }
        [Preserve]
        [WovenProperty]
        public IList<RealmUnit> Units
        {
            get
            {
                if (_Units == null)
                {
                    if (IsManaged)
                        _Units = GetListValue<RealmUnit>("Units");
                    else
                        _Units = new List<RealmUnit>();
                }
                return _Units;
            }
        }
        [Preserve]
        [WovenProperty]
        public IList<RealmCustomer> Customers
        {
            get
            {
                if (_Customers == null)
                {
                    if (IsManaged)
                        _Customers = GetListValue<RealmCustomer>("Customers");
                    else
                        _Customers = new List<RealmCustomer>();
                }
                return _Customers;
            }
        }
        [Preserve]
        [WovenProperty]
        public IList<RealmLoader> Loaders
        {
            get
            {
                if (_Loaders == null)
                {
                    if (IsManaged)
                        _Loaders = GetListValue<RealmLoader>("Loaders");
                    else
                        _Loaders = new List<RealmLoader>();
                }
                return _Loaders;
            }
        }
        [Preserve]
        [WovenProperty]
        public IList<RealmDrop> Drops
        {
            get
            {
                if (_Drops == null)
                {
                    if (IsManaged)
                        _Drops = GetListValue<RealmDrop>("Drops");
                    else
                        _Drops = new List<RealmDrop>();
                }
                return _Drops;
            }
        }
        /// <summary>
        /// use to mark route as started but due to some problems not yet send to the server
        /// </summary>
        [Preserve]
        [WovenProperty]
        public bool NeedToSendRouteStarted
        {
            // Non-nullable flag read and written through the boolean accessors; the same pattern
            // repeats for the flags that follow.
            get
            {
                if (IsManaged)
                    return GetBooleanValue("NeedToSendRouteStarted");
                return _NeedToSendRouteStarted;
            }

            set
            {
                if (IsManaged)
                {
                    SetBooleanValue("NeedToSendRouteStarted", value);
                }
                else
                {
                    _NeedToSendRouteStarted = value;
                    RaisePropertyChanged("NeedToSendRouteStarted");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public bool NeedToSendRouteEnd
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("NeedToSendRouteEnd");
                return _NeedToSendRouteEnd;
            }
            set
            {
                if (IsManaged)
                {
                    SetBooleanValue("NeedToSendRouteEnd", value);
                }
                else
                {
                    _NeedToSendRouteEnd = value;
                    RaisePropertyChanged("NeedToSendRouteEnd");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public bool NeedToRouteForget
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("NeedToRouteForget");
                return _NeedToRouteForget;
            }
            set
            {
                if (IsManaged)
                {
                    SetBooleanValue("NeedToRouteForget", value);
                }
                else
                {
                    _NeedToRouteForget = value;
                    RaisePropertyChanged("NeedToRouteForget");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public bool RouteCanBeDeleted
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("RouteCanBeDeleted");
                return _RouteCanBeDeleted;
            }

            set
            {
                if (IsManaged)
                {
                    SetBooleanValue("RouteCanBeDeleted", value);
                }
                else
                {
                    _RouteCanBeDeleted = value;
                    RaisePropertyChanged("RouteCanBeDeleted");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public bool NeedToSendRouteCancel
        {
            get
            {
                if (IsManaged)
                    return GetBooleanValue("NeedToSendRouteCancel");
                return _NeedToSendRouteCancel;
            }

            set
            {
                if (IsManaged)
                {
                    SetBooleanValue("NeedToSendRouteCancel", value);
                }
                else
                {
                    _NeedToSendRouteCancel = value;
                    RaisePropertyChanged("NeedToSendRouteCancel");
                }
            }
        }
        /// <summary>
        /// Text behind CheckedForRemoving; like StartedDT, a non-blank value must parse with
        /// DateTime.Parse or reading the derived property throws.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string CheckedForRemovingDT
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("CheckedForRemovingDT");
                return _CheckedForRemovingDT;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("CheckedForRemovingDT", value);
                }
                else
                {
                    _CheckedForRemovingDT = value;
                    RaisePropertyChanged("CheckedForRemovingDT");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public string StartedBy_VehicleToken
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("StartedBy_VehicleToken");
                return _StartedBy_VehicleToken;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("StartedBy_VehicleToken", value);
                }
                else
                {
                    _StartedBy_VehicleToken = value;
                    RaisePropertyChanged("StartedBy_VehicleToken");
                }
            }
        }
        [Preserve]
        [WovenProperty]
        public string StartedBy_Vehicle
        {
            get
            {
                if (IsManaged)
                    return GetStringValue("StartedBy_Vehicle");
                return _StartedBy_Vehicle;
            }

            set
            {
                if (IsManaged)
                {
                    SetStringValue("StartedBy_Vehicle", value);
                }
                else
                {
                    _StartedBy_Vehicle = value;
                    RaisePropertyChanged("StartedBy_Vehicle");
                }
            }
        }
        /// <summary>
        /// The places of the route that its order rows refer to by LocationId.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public IList<RealmLocation> Locations
        {
            // Compressed form of the lazy cache used by the other list properties: the assignment
            // inside ?? runs only while _Locations is null.
            get { return _Locations ?? (_Locations = IsManaged ? GetListValue<RealmLocation>("Locations") : new List<RealmLocation>()); }
        }
        /// <summary>
        /// When the route last took in changes made on the device.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public DateTimeOffset DownloadedTimestamp
        {
            // Managed reads go to the realm; unmanaged reads return the field, which is
            // default(DateTimeOffset) until set.
            get { return IsManaged ? GetDateTimeOffsetValue("DownloadedTimestamp") : _DownloadedTimestamp; }
            set { if (!IsManaged) { _DownloadedTimestamp = value; RaisePropertyChanged("DownloadedTimestamp"); } else { SetDateTimeOffsetValue("DownloadedTimestamp", value); } }
        }
        /// <summary>
        /// The same moment as DownloadedTimestamp, in UTC ticks.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public long SyncTimestamp
        {
            // Stored independently of DownloadedTimestamp: setting one never changes the other, so
            // callers must keep them in step. The managed value comes back as a RealmInteger<long>
            // and is cast to long.
            get { return IsManaged ? (long)GetRealmIntegerValue<long>("SyncTimestamp") : _SyncTimestamp; }
            set { if (!IsManaged) { _SyncTimestamp = value; RaisePropertyChanged("SyncTimestamp"); } else { SetRealmIntegerValue<long>("SyncTimestamp", value); } }
        }



        /// <summary>
        /// Derived, not stored. Starts as Ready and scans visits in list order: a visit with no
        /// RealArrival sets NonActive and the scan continues, a visit that arrived but has no
        /// RealDeparture sets Started and stops the scan, and a visit with both leaves the state as
        /// it was. Examples: [done, done] gives Ready; [done, not arrived] and [not arrived, done]
        /// give NonActive; [not arrived, arrived only] gives Started; an empty list gives
        /// NonActive.
        /// </summary>
        [Ignored]
        public EventState State
        {
            get
            {
                EventState state = EventState.Ready;
                if (Visits.Count < 1)
                {
                    state = EventState.NonActive;
                }
                else
                {
                    foreach (var visit in Visits)
                    {
                        if (!visit.RealArrival.HasValue)
                        {
                            state = EventState.NonActive;
                        }
                        else if (!visit.RealDeparture.HasValue)
                        {
                            state = EventState.Started;
                            break;
                        }
                    }
                }
                return state;
            }
        }

        /// <summary>
        /// Same result as IsStarted: true exactly when Started parses to a value.
        /// </summary>
        [Ignored]
        public bool Active
        {
            get
            {
                return this.Started == null ? false : true;
            }
        }

        [Ignored]
        public DateTime? Started
        {
            get
            {
                // Blank, whitespace or null text gives null; other text is parsed with
                // DateTime.Parse under the current culture, which throws FormatException for text
                // it cannot read.
                return !string.IsNullOrWhiteSpace(StartedDT) ? DateTime.Parse(StartedDT) : new DateTime?();
            }
        }

        [Ignored]
        public bool IsStarted
        {
            get
            {
                return Started == null ? false : true;
            }
        }

        [Ignored]
        public DateTime? Finished
        {
            get
            {
                // Same parsing rule as Started, applied to FinishedDT.
                return !string.IsNullOrWhiteSpace(FinishedDT) ? DateTime.Parse(FinishedDT) : new DateTime?();
            }
        }

        [Ignored]
        public bool IsFinished
        {
            get
            {
                return Finished == null ? false : true;
            }
        }

        [Ignored]
        public DateTime? CheckedForRemoving
        {
            get
            {
                // Same parsing rule, applied to CheckedForRemovingDT.
                return !string.IsNullOrWhiteSpace(CheckedForRemovingDT) ? DateTime.Parse(CheckedForRemovingDT) : new DateTime?();
            }
        }

        [Ignored]
        public bool IsOpenOrder => Orders.Any(o => o.Open == true);

        /// <summary>
        /// Deferred iterator: nothing runs until the result is enumerated, and Visits and each
        /// visit's Tasks are read at that time. Tasks come out in visit order, then in task order
        /// within a visit. Every match is returned, so matches under several visits all appear, and
        /// no match yields an empty sequence.
        /// </summary>
        public IEnumerable<RealmTask> GetTasksByOrderRowId(long orderRowId)
        {
            foreach (var visit in Visits)
            {
                foreach (var task in visit.Tasks)
                {
                    if (task.OrderRowId == orderRowId)
                    {
                        yield return task;
                    }
                }
            }
        }

        /// <summary>
        /// Implements IReflectableType by delegating to TypeInfoHelper for RealmRoute.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<RealmRoute>();
        }

        /// <summary>
        /// Helper named by the Woven attribute; because it is nested, its methods can read and
        /// reset the route's private backing fields directly.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public RealmObject CreateInstance()
            {
                // Returns a fresh unmanaged instance with all fields at their defaults.
                return new RealmRoute();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // The cast throws InvalidCastException if anything other than a RealmRoute is
                // passed.
                var route = (RealmRoute)instance;

                // The assignments below go through the public setters, which write to the realm
                // only when IsManaged is already true. With skipDefaults set, a null field is
                // skipped and the stored value is left untouched; without it, every value is
                // written, nulls included. Example: skipDefaults true and _RouteName null leaves
                // RouteName as stored.
                if (!skipDefaults || route._RouteIdentity != null)
                    route.RouteIdentity = route._RouteIdentity;
                if (!skipDefaults || route._DriverIdentification != null)
                    route.DriverIdentification = route._DriverIdentification;
                // Nullable flags and coordinates are copied regardless of skipDefaults, so a null
                // here overwrites a stored value.
                route.Cancel = route._Cancel;
                route.BadRequestEncountered = route._BadRequestEncountered;
                if (!skipDefaults || route._RouteName != null)
                    route.RouteName = route._RouteName;
                if (!skipDefaults || route._TransportMode != null)
                    route.TransportMode = route._TransportMode;
                if (!skipDefaults || route._PlannedStartDT != null)
                    route.PlannedStartDT = route._PlannedStartDT;
                if (!skipDefaults || route._StartedDT != null)
                    route.StartedDT = route._StartedDT;
                route.StartedWgs84Latitude = route._StartedWgs84Latitude;
                route.StartedWgs84Longitude = route._StartedWgs84Longitude;
                if (!skipDefaults || route._FinishedDT != null)
                    route.FinishedDT = route._FinishedDT;
                route.FinishedWgs84Latitude = route._FinishedWgs84Latitude;
                route.FinishedWgs84Longitude = route._FinishedWgs84Longitude;

                // Each list follows the same steps. Without skipDefaults the block runs even when
                // the field is null, and then it only clears the stored list.
                if (!skipDefaults || route._Visits != null)
                {
                    // Capture the unmanaged list, then null the field so the next Visits read
                    // fetches the realm-backed list. Without this, Visits would return the
                    // captured list, and the loop would add to the list it is enumerating.
                    var visits = route._Visits;
                    route._Visits = null;
                    if (!skipDefaults)
                        route.Visits.Clear();
                    if (visits != null)
                    {
                        foreach (var visit in visits)
                        {
                            // Each child is added to the realm first, with the same update flag,
                            // and then linked into the route's list.
                            route.Realm.Add(visit, update);
                            route.Visits.Add(visit);
                        }
                    }
                }
                if (!skipDefaults || route._TaskPairs != null)
                {
                    var taskPairs = route._TaskPairs;
                    route._TaskPairs = null;
                    if (!skipDefaults)
                        route.TaskPairs.Clear();
                    if (taskPairs != null)
                    {
                        foreach (var taskPair in taskPairs)
                        {
                            route.Realm.Add(taskPair, update);
                            route.TaskPairs.Add(taskPair);
                        }
                    }
                }
                if (!skipDefaults || route._Orders != null)
                {
                    var orders = route._Orders;
                    route._Orders = null;
                    if (!skipDefaults)
                        route.Orders.Clear();
                    if (orders != null)
                    {
                        foreach (var order in orders)
                        {
                            route.Realm.Add(order, update);
                            route.Orders.Add(order);
                        }
                    }
                }
                if (!skipDefaults || route._Cargos != null)
                {
                    var cargos = route._Cargos;
                    route._Cargos = null;
                    if (!skipDefaults)
                        route.Cargos.Clear();
                    if (cargos != null)
                    {
                        foreach (var cargo in cargos)
                        {
                            route.Realm.Add(cargo, update);
                            route.Cargos.Add(cargo);
                        }
                    }
                }
                if (!skipDefaults || route._Units != null)
                {
                    var units = route._Units;
                    route._Units = null;
                    if (!skipDefaults)
                        route.Units.Clear();
                    if (units != null)
                    {
                        foreach (var unit in units)
                        {
                            route.Realm.Add(unit, update);
                            route.Units.Add(unit);
                        }
                    }
                }
                if (!skipDefaults || route._Customers != null)
                {
                    var customers = route._Customers;
                    route._Customers = null;
                    if (!skipDefaults)
                        route.Customers.Clear();
                    if (customers != null)
                    {
                        foreach (var customer in customers)
                        {
                            route.Realm.Add(customer, update);
                            route.Customers.Add(customer);
                        }
                    }
                }
                if (!skipDefaults || route._Loaders != null)
                {
                    var loaders = route._Loaders;
                    route._Loaders = null;
                    if (!skipDefaults)
                        route.Loaders.Clear();
                    if (loaders != null)
                    {
                        foreach (var loader in loaders)
                        {
                            route.Realm.Add(loader, update);
                            route.Loaders.Add(loader);
                        }
                    }
                }
                if (!skipDefaults || route._Drops != null)
                {
                    var drops = route._Drops;
                    route._Drops = null;
                    if (!skipDefaults)
                        route.Drops.Clear();
                    if (drops != null)
                    {
                        foreach (var drop in drops)
                        {
                            route.Realm.Add(drop, update);
                            route.Drops.Add(drop);
                        }
                    }
                }

                // For the non-nullable flags, skipDefaults treats false as the default: a false
                // value is not written, so a stored true survives. Example: skipDefaults true and
                // _NeedToSendRouteEnd false leaves the stored flag unchanged.
                if (!skipDefaults || route._NeedToSendRouteStarted)
                    route.NeedToSendRouteStarted = route._NeedToSendRouteStarted;
                if (!skipDefaults || route._NeedToSendRouteEnd)
                    route.NeedToSendRouteEnd = route._NeedToSendRouteEnd;
                if (!skipDefaults || route._NeedToRouteForget)
                    route.NeedToRouteForget = route._NeedToRouteForget;
                if (!skipDefaults || route._RouteCanBeDeleted)
                    route.RouteCanBeDeleted = route._RouteCanBeDeleted;
                if (!skipDefaults || route._NeedToSendRouteCancel)
                    route.NeedToSendRouteCancel = route._NeedToSendRouteCancel;
                if (!skipDefaults || route._CheckedForRemovingDT != null)
                    route.CheckedForRemovingDT = route._CheckedForRemovingDT;
                if (!skipDefaults || route._StartedBy_VehicleToken != null)
                    route.StartedBy_VehicleToken = route._StartedBy_VehicleToken;
                if (!skipDefaults || route._StartedBy_Vehicle != null)
                    route.StartedBy_Vehicle = route._StartedBy_Vehicle;
                if (!skipDefaults || route._Locations != null)
                {
                    var locations = route._Locations;
                    route._Locations = null;
                    if (!skipDefaults)
                        route.Locations.Clear();
                    // A null captured list is replaced by an empty one, so a full copy with no
                    // locations just clears the stored list.
                    foreach (var location in locations ?? new List<RealmLocation>())
                    {
                        route.Realm.Add(location, update);
                        route.Locations.Add(location);
                    }
                }
                // Written unconditionally, so with skipDefaults a timestamp that was never set
                // still overwrites the stored one with its default.
                route.DownloadedTimestamp = route._DownloadedTimestamp;
                route.SyncTimestamp = route._SyncTimestamp;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var route = (RealmRoute)instance;
                // Reports the key as found in every case; a null Id is handed over as null.
                value = route.Id;
                return true;
            }
        }
    }
}
