/*
 * Declares the data layer over a Realm database for routes, visits, tasks, orders, customers,
 * working times, loading requests, odometers and related records. Callers write through Store, Set
 * and Update methods, many of which return a bool for success. Reads come back either as stored
 * objects and queries, such as IQueryable and GetRoute, or as copies from the methods whose names
 * end in MemoryClone(s). Through IHandlerAccess the manager also exposes an Android Handler and a
 * Thread, beside schema migration and debug helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Android.Content;
using Android.OS;
using VallaNix.Utilities;
using Realms;

namespace VallaNix
{
    public interface IDatabaseManager : IHandlerAccess
    {
        /// <summary>
        /// Redeclared with the same type as IHandlerAccess.Handler, so one public Handler property
        /// in an implementation satisfies both.
        /// </summary>
        Handler Handler { get; }
        RealmConfiguration RealmConfiguration { get; set; }
        void ClearDatabase();
        void Dispose();
        RealmSettings GetSettings();
        bool StoreSettings(RealmSettings settings);

        IQueryable<RealmFailedVisit> GetAllFailedVisits();

        IQueryable<RealmRoute> GetAllRoutes();

        bool IsSameRealm(Realm r);

        void Refresh();
        /// <summary>
        /// Two removal overloads: one takes a string ident and reports nothing, the other takes a
        /// nullable numeric id and returns a bool.
        /// </summary>
        void RemoveRouteFromDatabase(string ident);
        bool RemoveRouteFromDatabase(long? id);
        /// <summary>
        /// Besides the bool result, routeUpdated and routeInserted report separately whether an
        /// existing route was updated or a new one inserted, so callers can tell the two outcomes
        /// apart.
        /// </summary>
        bool WriteRouteToDatabase(RealmRoute realmRoute, out bool routeUpdated, out bool routeInserted);
        bool StoreRouteAndMergeWithExisting(RealmRoute realmRoute, out bool routeUpdated, out bool routeInserted);

        /// <summary>
        /// oldTempIds is optional and defaults to null, so callers without earlier ids can leave it
        /// out.
        /// </summary>
        bool StoreNewOrdersInRoute(RealmRoute realmRoute, out bool routeUpdated, out bool routeInserted,
            List<long> oldTempIds = null);

        bool StoreVisit(RealmVisit visit);
        bool StoreVisitsAndOrderRow(IEnumerable<RealmVisit> visits, RealmOrderRow orderRow);
        bool StoreVisitAndMergeWithExisting(RealmVisit visit);

        /// <summary>
        /// Takes a route id, departure and destination visits, pickup and delivery tasks, their
        /// pair and an order row; cargo and unit default to null, and the route comes back through
        /// updatedRoute.
        /// </summary>
        bool StoreNewTasks(long routeId, out RealmRoute updatedRoute, RealmVisit departureVisit,
            RealmVisit destinationVisit, RealmTask pickupTask, RealmTask deliveryTask, RealmTaskPair taskPair,
            RealmOrderRow orderRow, RealmCargo cargo = null, RealmUnit unit = null);

        /// <summary>
        /// Each of these overloads takes an id map from an endpoint DTO together with the route id
        /// and returns a bool; the NewOrder and OpenOrder variants use the same two map types.
        /// </summary>
        bool StorePermanentIds(List<EndpointRouteVisitsForNewVisits.IdMapItemDto> idMap, long routeId);
        bool StorePermanentIds(List<EndPointIdMap> idMap, long routeId);
        bool StorePermanentIdsNewOrder(List<EndPointIdMap> idMap, long routeId);
        bool StorePermanentIdsOpenOrder(List<EndpointRouteVisitsForNewVisits.IdMapItemDto> idMap, long routeId);

        /// <summary>
        /// Unlike the id-map overloads, this one takes a new-route response and returns a nullable
        /// long instead of a success flag.
        /// </summary>
        long? StorePermanentIds(EndpointRouteNew.ResponseDto response, long routeId);
        bool StorePlaces(List<RealmPlace> places);
        List<RealmPlace> GetPlaces();
        /// <summary>
        /// These generic helpers work on any RealmObject type T; GetObject also needs a
        /// parameterless constructor (new()) and looks up by either a string or a long id.
        /// </summary>
        bool StoreObjects<T>(IList<T> objects) where T : RealmObject;
        /// <summary>
        /// findCriteria is a predicate over T, used to decide whether realmObject already has a
        /// stored match.
        /// </summary>
        bool StoreObjectIfDoesNotExist<T>(T realmObject, Func<T, bool> findCriteria) where T : RealmObject;
        bool StoreObject<T>(T realmObject) where T : RealmObject;
        List<T> GetObjects<T>() where T : RealmObject;
        T GetObject<T>(string id) where T : RealmObject, new();
        T GetObject<T>(long id) where T : RealmObject, new();
        bool AddAcknowledgementToAllOrderRows(RealmRoute route, RealmCustomerAcknowledgement acknowledgement);
        bool SetVisitNOTSynchronizedWithBackend(long? visitId);
        bool SetAllVisitsAndTasksSynchronizedWithBackend(long? routeId);
        bool SetAllOrderRowsSynchronizedWithBackend(long? routeId);
        bool SetAllOrderRowLoadingRequestsSynchronizedWithBackend(long? routeId);
        bool SetAllCustomersSynchronizedWithBackend(long? routeId);
        bool MarkHazardousMaterialSigned(long? orderRowId);

        /// <summary>
        /// Sets the property given by reflection PropertyInfo on the RObj object found by keyVal,
        /// with value passed as object. Neither type argument appears in a parameter, so callers
        /// must write both explicitly, as in SetRObjProp&lt;RealmRoute, bool&gt;(...).
        /// </summary>
        bool SetRObjProp<RObj, TValue>(object keyVal, PropertyInfo propertyInfo, object value)
            where RObj : RealmObject;

        /// <summary>
        /// selector is an expression such as r =&gt; ... over RealmRoute that picks which value of
        /// the route with routeId to return as TValue.
        /// </summary>
        TValue GetRouteProp<TValue>(long? routeId, Expression<Func<RealmRoute, TValue>> selector);
        /// <summary>
        /// isAttachmentSynchronizedWithBackend defaults to false when omitted.
        /// </summary>
        bool SetAttachmentPreStoredToBackend(string attachmentId, string uriFromBackend, bool isAttachmentSynchronizedWithBackend = false);

        bool SetAttachmentUri(string attachmentId, string uri);

        /// <summary>
        /// Time comes as a string, and lat and lon are nullable, so calls can pass no position.
        /// </summary>
        void SetRouteStarted(long routeId, string dateTime, double? lat, double? lon, string startedByDeviceToken,
            string startedByVehicle);

        void SetRouteFinished(long routeId, string dateTime, double? lat, double? lon);
        void SetVisitArrived(long visitId, string dateTime, double? lat, double? lon);
        void SetVisitDeparted(long visitId, string dateTime, double? lat, double? lon);
        void SetRouteCheckedForDeleting(long routeId, string dateTime);
        bool IsRouteStarted(long? routeId);
        bool IsRouteActive(long? routeId);
        /// <summary>
        /// Has the shape of a Realm migration callback: a Migration plus the previous schema
        /// version as a ulong.
        /// </summary>
        void Migrate(Migration m, ulong oldVersion);
        List<RealmRoute> AllRoutes();
        /// <summary>
        /// Shares its filter parameters with GetRouteCount: filterByDriverIdent turns the driver
        /// filter on, onlyStartedByMe defaults to true, and driverIdent and startedByMeDeviceToken
        /// default to null.
        /// </summary>
        List<RealmRoute> AllRoutesAsMemoryClones(bool filterByDriverIdent, string driverIdent = null, bool onlyStartedByMe = true, string startedByMeDeviceToken = null);
        
        int GetRouteCount(bool filterByDriverIdent, string driverIdent = null, bool onlyStartedByMe = true, string startedByMeDeviceToken = null);
        List<RealmVisit> AllVisits();
        List<RealmCustomerAcknowledgement> AllCustomerAcknowledgements();
        /// <summary>
        /// Working times are selected per user ident and returned as memory clones.
        /// </summary>
        IList<RealmWorkingTime> GetActiveWorkingTimesAsMemoryClones(string userIdent);
        IList<RealmWorkingTime> GetUnsyncedWorkingTimesAsMemoryClones(string userIdent);
        void SetNeedToSendRouteStarted(long routeId, bool value);
        void SetNeedToSendRouteEnd(long routeId, bool value);
        void SetNeedToSendRouteCancel(long routeId, bool value);
        void SetNeedToRouteForget(long routeId, bool value);
        bool SetRouteCanceledAndNeedToSendRouteForget(long? routeId);
        bool SetRouteCanceledAndCanBeDeleted(long? routeId);
        /// <summary>
        /// Returns the stored route as a memory clone, which the caller goes on with.
        /// </summary>
        RealmRoute SetRouteConversionFailed(RealmRoute route, bool value);
        void SetRouteCanBeDeleted(long routeId, bool value);
        void SetNeedToSynchronizeWorkingTime(string workingTimeGuid, bool value);
        RealmRoute GetRoute(long pkId);
        RealmRoute GetRouteByVisit(long? visitId);
        /// <summary>
        /// GetRoute takes a primary key; this variant returns a memory clone instead.
        /// </summary>
        RealmRoute GetRouteAsMemoryClone(long pkId);
        RealmVisit GetVisit(long pkId);
        RealmVisit GetVisitAsMemoryClone(long visitId, long routeId);
        /// <summary>
        /// The routes are handed to resultHandler rather than returned.
        /// </summary>
        void GetRoutesFromDatabase(Action<List<RealmRoute>> resultHandler);
        /// <summary>
        /// primaryKey is nullable; the second overload also takes a RealmResidence.
        /// </summary>
        T ReloadIfUnManaged<T>(T obj, long? primaryKey) where T : RealmObject;
        T ReloadIfUnManaged<T>(T obj, long? primaryKey, RealmResidence residence) where T : RealmObject;
        /// <summary>
        /// monthsToLookBack sets how many months back to look, and byCustomerId switches matching
        /// to the customer's id.
        /// </summary>
        RealmResidence GetResidenceByCustomer(RealmCustomer customer, int monthsToLookBack, bool byCustomerId);

        void UpdateCustomer(long routeId, RealmOrder order, RealmCustomer customer,
            RealmProvisionalCustomer provisionalCustomer);

        void SetNeedToSendProvisionalCustomer(long orderId, bool value);
        void SetCustomerAcknowledgementSynced(RealmCustomerAcknowledgement customerAcknowledgement, bool value);
        void SetEndTime(RealmWorkingTime workingTime, string endTime);
        void RemoveRouteWorkingTimes(long routeId);
        /// <summary>
        /// Debug helpers for printing, diagnosing or removing stored data by route, task or order
        /// id.
        /// </summary>
        void DebugOrphanUnsaveds();
        void DebugShowUnsaveds();
        void DebugPrintRoute(long? routeId);
        void DebugPrintRouteWithOrders(long? routeId);
        void DebugRemoveTask(long? taskId);
        void DebugRemoveOrder(long? routeId, long? orderId);
        void DebugDiagnose();
        RealmCargo CloneCargo(RealmCargo cargo);

        void AddReceiptRecipients(long routeId, long orderId,
            IList<RealmReceiptRecipient> recipients);
        void SetReceiptRecipientsNotSyncedWithBackend(long routeId, long orderId, bool value);
        /// <summary>
        /// Returns a RealmDrop for the given drop place and task pairs; RemoveDrop takes such a
        /// drop back with its route id.
        /// </summary>
        RealmDrop AddDrop(long routeId, long dropPlaceId, IList<RealmTaskPair> taskPairs);
        void RemoveDrop(long routeId, RealmDrop drop);
        IList<RealmVehicleLocation> GetVehicleLoactionsAsMemoryClones();
        void RemoveVehicleLocations(IEnumerable<RealmVehicleLocation> locations);
        /// <summary>
        /// newRequest is the backend's copy: updateChildren, when given, is also the stored
        /// request's sync flag; null leaves the flag as it is.
        /// </summary>
        void UpdateLoadingRequest(RealmLoadingRequest originalRequest, RealmLoadingRequest newRequest, bool? updateChildren = null);
        bool UpdateLoadingRequest(RealmLoadingRequest request);
        /// <summary>
        /// isSynchronized is optional and nullable, with null as the default.
        /// </summary>
        bool UpdateLoadingRequestState(RealmLoadingRequest request, string newState, bool? isSynchronized = null);
        void SetLoadingRequestSynchronizedWithBackend(string requestId, bool val);
        IList<RealmLoadingRequest> GetLoadingRequestsAsMeMoryClones(long placeId);

        bool UpdateLoadingRequests(long placeId, IList<RealmLoadingRequest> requests);
        bool RemoveTasksWithUnexistingOrderRows(long routeId);
        IList<RealmOdometer> GetOdometers(string vehicle);
        bool SaveOdometers(string vehicle, IEnumerable<RealmOdometer> odometers);
        void RemoveVisits(long routeId);
    }
}
