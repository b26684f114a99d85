using System;
using System.Collections.Generic;

namespace VallaNix
{
	/// <summary>
	/// Constants.
	/// </summary>
	public abstract class Constants : ConstantDefaults
	{
        /// <summary>
        /// Base address the relative endpoint paths below are resolved against; it ends in a slash
        /// so paths without a leading slash append to it. The environment variable
        /// VALLANIX_REMOTE_ADDRESS overrides the value written here.
        /// </summary>
        public static readonly string RemoteAddress = Environment.GetEnvironmentVariable("VALLANIX_REMOTE_ADDRESS") ?? "https://driver-mob.example/mob/";
        public static readonly string ServerUrl = RemoteAddress;
		public const string ApplicationName = "Example Transport - Kuljettajan sovellus";
		public const bool LoadingRequestsEnabled = true;
		public const bool LoaderModeEnabled = true;
		public const bool ShowDrivingRotationListOrder = true;
		public const int TaskSchedulerSetting_ClearDatabaseTask_RemoveFinishedRoutesOlderThanInDays = 90;
		public const int TaskSchedulerSetting_SynchronizationWithBackendTaskIntervalInSeconds = 30;
		public const bool HazardousMaterialEnabled = true;
		//Show odometers dialogs in route report
		public const bool OdometersEnabled = false;

		/* Below are cloned original VELNEFENApp constants. */
		// constants that can't be set in the shared project

		public enum ExceptionCode
        {
            /// <summary>
            /// Backend exception codes; the numeric values are part of the backend contract and
            /// must match it.
            /// </summary>
            NO_LOADING = 3002,
            NO_UNLOADING = 3001
        }
		/// <summary>
		/// Identifiers for the available UI configurations; code that stores or compares these by
		/// position depends on their order.
		/// </summary>
		public enum uiConf
        {
			Normal,
			Norretec,
            NorretecZC,
			OAK,
			Valbefen,
			EvleZa,
            Galtefen
        }

		public const string ProductNameForRequests = "VELNEFENApp";
		public const string UpdateUri = "swupdate.json";

		public const string UserApiUri = "user/v1";
		public const string EndpointAuthenticateUser = UserApiUri + "/authenticateUser";

		// Uri Constants
		// Remote base Uri for the Api

		public const string DriverAPIVersionNumber = "8";
		/// <summary>
		/// Built from DriverAPIVersionNumber, so changing the version moves every driver endpoint
		/// that uses this prefix, e.g. "8" gives "drv/v8".
		/// </summary>
		public static readonly string DriverAPIUri = "drv/v" + DriverAPIVersionNumber;
		public static readonly string EndpointSessionVehicle = DriverAPIUri + "/session/vehicle";
		public static readonly string EndpointAuthorize = DriverAPIUri + "/authorizeDriver";
		public static readonly string EndpointPoll = DriverAPIUri + "/poll";
		public static readonly string EndpointPollAck = DriverAPIUri + "/pollAck";
		/// <summary>
		/// Route paths with a {0} placeholder are format strings; the caller supplies the route id
		/// and the prefix.
		/// </summary>
		public static readonly string EndpointRoute = "/route/{0}";
		public static readonly string EndpointRouteAck = "/route/{0}/ack";
		public static readonly string EndpointForgetRoutes = DriverAPIUri + "/forgetRoutes";
		public static readonly string EndpointRouteVisits = "/route/{0}/visits";
		/// <summary>
		/// Same visits path with different prefixes: "drv/route/{0}/visits" is unversioned, while
		/// EndpointDriverRouteVisits gives "drv/v8/route/{0}/visits".
		/// </summary>
		public static readonly string EndpointDriverRouteVisitsUnversioned = "drv/route/{0}/visits";
		public static readonly string EndpointDriverRouteVisits = DriverAPIUri + "/route/{0}/visits";
		public static readonly string EndpointRouteStatus = "/route/{0}/status";
		public static readonly string EndpointRouteCancel = "/route/{0}/cancel";
		public static readonly string EndpointPackageTypes = DriverAPIUri + "/packageTypes";
		public static readonly string EndpointNewFile = "/newFile";
		/// <summary>
		/// Endpoints with a leading slash and those without resolve differently against
		/// RemoteAddress, so keep each form as the backend expects it.
		/// </summary>
		public static readonly string EndpointRouteNew = "/route/new";
		public static readonly string EndpointNewRoute = DriverAPIUri + EndpointRouteNew;
		/// <summary>
		/// Three ordered placeholders: route id, user ident, working time guid.
		/// </summary>
		public static readonly string EndpointWorkingTime = "/workingTime?routeId={0}&userIdent={1}&workingTimeGuid={2}";
		public static readonly string EndpointPlaces = "/" + DriverAPIUri + "/places";
		public static readonly string EndpointUnits = "/" + DriverAPIUri + "/units";
		public static readonly string EndpointCargos = "/" + DriverAPIUri + "/cargos";
		public static readonly string EndpointLoaders = "/" + DriverAPIUri + "/loaders";
		public static readonly string EndpointCustomers = "/" + DriverAPIUri + "/customers";
		public static readonly string EndpointExceptionTypes = DriverAPIUri + "/exceptionTypes";
		/// <summary>
		/// Uses the "api" prefix with the driver version number instead of DriverAPIUri, e.g.
		/// "api/v8/parcelStatusForDriver".
		/// </summary>
		public static readonly string EndpointParcelStatus = "api/v" + DriverAPIVersionNumber + "/parcelStatusForDriver";
		/// <summary>
		/// {0} is the order id and {1} the route id.
		/// </summary>
		public static readonly string EndpointOrderReceipts = DriverAPIUri + "/order/{0}/receipts?routeId={1}";
		public static readonly string EndpointSuggestedDropPlaces = "/" + DriverAPIUri + "/route/{0}/suggestedDropPlaces";
		public static readonly string EndpointRouteDrop = "/" + DriverAPIUri + "/route/{0}/drop";
		public static readonly string EndpointVehicleLocations = "/" + DriverAPIUri + "/vehicleLocations";

        public static readonly string EndpointLoadingRequest = DriverAPIUri + "/route/{0}/loadingRequest";

		public static readonly string EndpointDrivingRotations = DriverAPIUri + "/drivingRotations";
		public static readonly string EndpointDrivingRotationsRemove = DriverAPIUri + "/drivingRotations/remove";

		public static readonly string EndpointHazMatHazardClasses = "/" + DriverAPIUri + "/hazMatHazardClasses";
		public static readonly string EndpointHazMatPackingGroups = "/" + DriverAPIUri + "/hazMatPackingGroups";
		public static readonly string EndpointHazMatPackingTypes = "/" + DriverAPIUri + "/hazMatPackingTypes";
		public static readonly string EndpointHazMatSubrisks = "/" + DriverAPIUri + "/hazMatSubrisks";
		public static readonly string EndpointHazMatTransportTypes = "/" + DriverAPIUri + "/hazMatTransportTypes";

		public static readonly string EndpointWasteIdentifiers = "/" + DriverAPIUri + "/wasteIdentifiers";
		public static readonly string EndpointWasteMatterStates = "/" + DriverAPIUri + "/wasteMatterStates";
		public static readonly string EndpointWasteQualities = "/" + DriverAPIUri + "/wasteQualities";

		//Loader
		public const string LoaderApiUri = "/ldr/v2";
		/// <summary>
		/// Loader endpoints use their own API prefix and version, independent of
		/// DriverAPIVersionNumber.
		/// </summary>
		public const string EndpointSessionLoader = LoaderApiUri + "/session/loader";

		public const string EndpointLoadingRequestPlaces = LoaderApiUri + "/places?use=loadingRequest";
		public const string EndpointLoadingRequestPlace = LoaderApiUri + "/loadingRequestPlace?loaderIdent={0}";
		public const string EndpointLoaderLoadingRequest = LoaderApiUri + "/loadingRequest?guid={0}";
		public const string EndpointLoaderLoadingRequests = LoaderApiUri + "/loadingRequests?placeId={0}";
		public const string EndpointLoadingRequests = LoaderApiUri + "/loadingRequests";

		// To simulate a backend OK responses for development purposes. Handy when there is no backend access.
		// So at the moment only HTTP GET requests to driver ping ja poll and HTTP PUT requests where client
		// sends info to the backend e.g. session info, route status and visit status are supported.
		// But there are HTTP GET endpoints like EndpointVehicleLocations = "/drv/v8/vehicleLocations", which the backend
		// expects to return a list of vehicle locations
		// So let's clearly mark this for development purposes only by shortening the
		// setting name to DEV and mark the actual field readonly so that it's value may not be changed unintentionally
		// during compile time by setting this as a true constant.
		public static readonly bool DEV_SimulateBackendOKResponses = false;

		public const int HttpClientTimeoutInSeconds = 60;

		/// <summary>
		/// Realm schema version; it has to be raised whenever a stored model changes.
		/// </summary>
		internal const ulong DBSchemaVersion = 47;

		// Image constants
		public const int MaxThumbnailImageWidth = 200;
		public const int MaxSmallImageWidth = 1600;
		/// <summary>
		/// Photos are scaled so neither side much exceeds this value before upload.
		/// </summary>
		public const int MaxScaledImageWidthOrHeightForSendingToBackend = 1600;
		/// <summary>
		/// JPEG quality in the 0–100 range used when encoding photos for upload.
		/// </summary>
		public const int ImageQualityForSendingToBackend = 90;

		// snoozing App update reminders
		public const float appUpdateSnoozeTimeInMinutes = 10;

		public const bool AutomaticLogoutInUse = false;
		public const double AutomaticLogoutTimeInHoursIfDriverAppNotUsed = 12;

		// background task scheduler setup
		public const int TaskSchedulerSetting_RestApiPollIntervalInSeconds = 60;
		public const int TaskSchedulerSetting_ClearDatabaseInHours = 2;

		// Legacy constants
		public const int TaskSchedulerSetting_ClearDatabaseTask_RemoveNewRoutesOlderThanInDays = 30;
		public const int TaskSchedulerSetting_LoadingRequestSyncTaskIntervalInSeconds = 30;
		public const int TaskSchedulerSetting_RefreshDatasourceCachesTaskIntervalInSeconds = 120;

		public const string AppPreferencesName = "VELNEFEN";

		/// <summary>
		/// Content type of problem replies; replies of this type carry the title and detail fields
		/// named below.
		/// </summary>
		public const string PROBLEM = "application/problem+json";
		public const string JSON = "application/json";
		public const string TEXT = "text/html";

		public const string EXCEPTION = "exception";
		public const string ERROR = "error";
		public const string SUCCESS = "success";

		public const string ERROR_RESPONSE_TITLE = "title";
		public const string ERROR_RESPONSE_DETAILS = "detail";

		public const int daysToStoreLogFiles = 10;

		// Transport mode values

		public const string TRANSPORT_MODE_FRAME = "FRAME";
		public const string TRANSPORT_MODE_UNLOAD = "UNLOAD"; // Legacy 

		public const string PICK = "pick";
		public const string DROP = "drop";

		public const string TaskSubtypePickup = "PICKUP";
		public const string TaskSubtypeDelivery = "DELIV";
		public const string TaskSubtypeDrop = "DROP";
		public const string TaskSubtypeLoad = "LOAD"; // Legacy
		public const string TaskSubtypeUnload = "UNLOAD"; // Legacy

		// Backend specific contracts.
		public const string MandatoryPackageReadNo = "NO"; // Backend value for No mandatory package operation
		public const string MandatoryPackageReadAll = "ALL"; // Backend value for Package operation for all packages
		public const string MandatoryPackageReadCombined = "COMBINED"; // Backend value for Package operation for some packages

		public const bool SilentMode = false;
		
		/// <summary>
		/// Problem type identifiers compared with the "type" field of backend problem replies; they
		/// must match the backend exactly.
		/// </summary>
		public const string BackendErrorRouteAlreadyReserved = "tag:zaldazo.fi,2019:velnefen/problem/route-already-reserved";
		public const string BackendErrorRouteAccessSequence = "tag:zaldazo.fi,2019:velnefen/problem/route-access-sequence";
		public const string BackendErrorRouteNotAssignedToVehicle = "tag:zaldazo.fi,2019:velnefen/problem/route-not-assigned-to-vehicle";
		public const string BackendErrorHazardousMaterialAlreadySigned = "tag:zaldazo.fi,2019:velnefen/problem/hazardous-material-already-signed";

		public const bool UnitLoadExceptionOverRide = true;
		public const bool CargoNameExceptionOverRide = false;
		public const bool VisitExceptionOverRide = true;

		/// <summary>
		/// Factors convert a weight to kilograms by multiplication, e.g. 2.5 "tn" × 1000 = 2500 kg;
		/// units missing from the table have no factor.
		/// </summary>
		public static readonly Dictionary<string, double> WeightUnitConversionFactors = new Dictionary<string, double>()
		{
			// We consider all weight units to be based off kilograms.
			// If that changes, this needs to be re-written.
			{ "tn", 1000.0 },
			{ "kg", 1.0 },
		};

		public const string AutomaticWorkingTimeUnit = "h";

		/// <summary>
		/// The stored key is spelled "KeepScrrenOn"; changing it would lose settings already saved
		/// under it.
		/// </summary>
		public const string KeppScreenOnSettingKey = "KeepScrrenOn";
	}
}
