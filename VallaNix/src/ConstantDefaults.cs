/*
 * Holds compile-time defaults for feature switches, route sort order, UI configuration, task
 * scheduler intervals and the sets of open-order fields that must be filled in. The class is
 * abstract, so it cannot be instantiated. Because it is marked Obsolete without the error flag,
 * any direct reference to it compiles with a warning rather than failing.
 */
namespace VallaNix
{
    /// <summary>
    /// The ConstantDefaults class only provides default values for Constants
    /// and should not be used elsewhere.  Use e.g. Constants.AppUpdatingEnabled
    /// rather than ConstantDefaults.AppUpdatingEnabled, even if the Constants
    /// class does not define AppUpdatingEnabled for most customers.
    /// </summary>
    [System.Obsolete(
        "The ConstantDefaults class only provides default values for Constants " +
        "and should not be used elsewhere.  Use e.g. Constants.AppUpdatingEnabled " +
        "rather than ConstantDefaults.AppUpdatingEnabled, even if the Constants " +
        "class does not define AppUpdatingEnabled for most customers.")]
    public abstract class ConstantDefaults
    {
        public const bool AdjustUnloadAmountOnLoadChange = false;
        public const bool AppUpdatingEnabled = true;
        public const bool CreateNewRouteEnabled = true;
        public const bool CustomerVisible = false;
        /// <summary>
        /// TimeSpan cannot be a C# const, so the 24-hour refresh interval is a static readonly
        /// field instead.
        /// </summary>
        public static readonly System.TimeSpan DataSourceCacheRefreshInterval = System.TimeSpan.FromHours(24);
        /// <summary>
        /// A nullable double cannot be const either, so this is static readonly; null means no
        /// default ordered amount is supplied.
        /// </summary>
        public static readonly double? DefaultAmountOrdered = null;
        public const VallaNix.CommonManagers.ERouteSortOrder DefaultRouteSortOrder = VallaNix.CommonManagers.ERouteSortOrder.NewFirstThenByOrder;
        public const bool FilterRoutesByDriverIdent = false;
        public const bool HideReferenceOnVisit = false;
        public const bool HideShipmentOnVisit = false;
        public const bool LoaderModeEnabled = false;
        public const bool LoadingRequestsEnabled = false;
        public const bool OfficedetailsEnabled = true;
        public const bool OrderReceiptsEnabled = false;
        public const bool RequireSeparateVisitStartAndDepart = false;
        public const bool ReverseLogisticsEnabled = false;
        public const bool SetZeroLoadAmountsToUnload = false;
        public const bool ShowDebugLogMsgs = false;
        public const bool ShowOrdersOriginalPickupPlace = false;
        public const bool TerminalDropsEnabled = false;
        /// <summary>
        /// Finished routes older than this many days, here 3, are the ones the clear-database task
        /// removes.
        /// </summary>
        public const int TaskSchedulerSetting_ClearDatabaseTask_RemoveFinishedRoutesOlderThanInDays = 3;
        /// <summary>
        /// The recorder interval is 60 seconds, and the value on the next line caps it at 3600
        /// seconds, which is one hour.
        /// </summary>
        public const int TaskSchedulerSetting_LocationRecorderTaskIntervalInSeconds = 60;
        public const int TaskSchedulerSetting_MaxLocationRecorderTaskIntervalInSeconds = 3600;
        /// <summary>
        /// The member name keeps its spelling; the value is a movement threshold of 5 meters for
        /// recording a new location.
        /// </summary>
        public const int TaskSchedulerSetting_LocationRecorderMovementTresholdInmeters = 5;
        /// <summary>
        /// Location fixes are acceptable up to 10 meters of accuracy; the F suffix makes the
        /// literal a float to match the field type.
        /// </summary>
        public const float TaskSchedulerSetting_LocationRecorderAcceptableAccuracyLimitInMeters = 10.0F;
        public const int TaskSchedulerSetting_SynchronizationWithBackendTaskIntervalInSeconds = 60;
        public const bool ReclamationEnabled = true;
        /// <summary>
        /// uiConf is an enum nested in Constants, so the default refers to that type directly.
        /// </summary>
        public const Constants.uiConf UIConf = Constants.uiConf.Normal;
        public const bool UpdateCheckOn = true;
        public const bool AddOrderEnabled = false;
        public const bool RequireAmountInOpeOrderLoading = true;
        public const bool BillingNameIsEditable = true;
        public const bool BillingNameVisible = true;
        public const bool UsualUnitFilteringEnabled = false;
        public const bool DrivingRotationsEnabled = false;
        public const bool ShowDrivingRotationListOrder = false;
        public const bool OpenOrderTaskEditingEnabled = false;
        public const bool ShowDateSettingForOpenOrder = false;
        public const bool AutomaticWorkingTimeCalculation = false;
        public const bool DeEmphasizeCompletedVisits = false;
        public const bool HazardousMaterialEnabled = false;
        public const bool ConsignorConsigneeEnabled = true;
        public const bool TaskPackageCodesEnabled = false;
        public const bool JoinDrivingRotationsAfterRoutesFinished = false;
        public const bool ShowOrderAutonumber = false;
        public const bool OdometersEnabled = false;
        public const bool CancelOrderEnabled = false;
        /// <summary>
        /// The flags are combined with bitwise OR, so a new route requires four fields: departure
        /// location, destination location, cargo and unit.
        /// </summary>
        public const OpenOrderFields NewRouteMandatoryFields = OpenOrderFields.DepartureLocation | OpenOrderFields.DestinationLocation | OpenOrderFields.Cargo | OpenOrderFields.Unit;
        /// <summary>
        /// This is the new-route set plus Amount, so loading requires five fields, with the amount
        /// added to the four listed above.
        /// </summary>
        public const OpenOrderFields LoadingMandatoryFields = OpenOrderFields.DepartureLocation | OpenOrderFields.DestinationLocation | OpenOrderFields.Cargo | OpenOrderFields.Unit | OpenOrderFields.Amount;
    }
}
