/*
 * RealmTask is a Realm-stored loading or unloading task within a visit. Its Subtype decides which
 * kind it is, and the route's TaskPairs link each loading task to its delivery partner. From that
 * link it derives place names, waybill and planned packages for display. It also merges additional
 * infos coming from elsewhere and decides whether package codes still need scanning before the
 * task can be completed. Visit and OrderRow are not persisted, so the caller must assign them
 * after loading or the derived properties return null or fall back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Android.Util;
using Newtonsoft.Json;
using System.Globalization;

namespace VallaNix
{
    [Preserve(AllMembers = true)]
    public class RealmTask : RealmObject
	{
		
		/// <summary>
		/// Realm fills this from every visit whose Tasks list contains this task, so it is
		/// read-only and is not set by code.
		/// </summary>
		[Backlink(nameof(RealmVisit.Tasks))]
		[Preserve]
		public IQueryable<RealmVisit> Visits { get; }

		/// <summary>
		/// Pair, the place names and the combined scan check all reach the route through this
		/// reference.
		/// </summary>
		[Ignored]
		public RealmVisit Visit { get; set; }

		[Ignored]
        public RealmVisit Parent { get { return Visit; } }

		[Ignored]
		public RealmOrderRow OrderRow { get; set; }
		
		[Ignored]
        public TaskType TaskType
        {
            get
            {
				// Only LOAD or PICKUP, in any letter case, makes a loading task; every other
				// subtype counts as unloading.
				if (Subtype.Equals("LOAD", StringComparison.OrdinalIgnoreCase) || Subtype.Equals("PICKUP", StringComparison.OrdinalIgnoreCase))
                    return VallaNix.TaskType.Loading;
                return VallaNix.TaskType.Unloading;
            }
        }

        [Ignored]
        public RealmTask Pickup
        {
            get {
                // Gives this task for a loading task, otherwise its partner, which is null when no
                // pair is found.
                if (TaskType == VallaNix.TaskType.Loading)
                    return this;
                else
                    return Pair;
            }
        }

        [Ignored]
        public RealmTask Drop
        {
            get
            {
                if (TaskType == VallaNix.TaskType.Unloading)
                    return this;
                else
                    return Pair;
            }
        }

        [Ignored]
        public RealmTask Pair
        {
            get
            {
                // Finds the entry in the route's TaskPairs that holds this task's Id on its own
                // side. For example, loading task 5 with the pair {pickup 5, delivery 9} yields 9.
                long? pairTaskId = null;
                if (TaskType == VallaNix.TaskType.Loading)
                    pairTaskId = Visit?.Route?.TaskPairs?.FirstOrDefault(tp => tp.PickupTaskId == this.Id)?.DeliveryTaskId;
                else
                    pairTaskId = Visit?.Route?.TaskPairs?.FirstOrDefault(tp => tp.DeliveryTaskId == this.Id)?.PickupTaskId;
                if (pairTaskId != null)
                {
                    // Searches every visit of the route, because the partner task usually belongs
                    // to a different visit.
                    var allTasks = Visit.Route.Visits.SelectMany(v => v.Tasks);
                    return allTasks.FirstOrDefault(t => t.Id == pairTaskId);
                }
                return null;
            }
        }

        [Ignored]
        public string UnloadingPlaceName
        {
            get
            {
                return Drop?.Visit?.PlaceName;
            }
        }

        [Ignored]
        public string LoadingPlaceName
        {
            get
            {
                return Pickup?.Visit?.PlaceName;
            }
        }

        [Ignored]
        public string PlannedString
        {
            get
            {
                string plannedString = "Suunniteltu: ";

                // A missing amount or unit formats as empty text, leaving only the prefix and
                // spaces.
                plannedString += string.Format(CultureInfo.CurrentCulture, "{0} {1}", AmountsPlanned?.PlannedAmount, AmountsPlanned?.Unit?.Name);
                return plannedString;
            }
        }

        [Ignored]
        public string WaybillNumberToShow
        {
            get
            {
                // An unloading task with a blank waybill shows the waybill of its loading partner.
                if (TaskType == VallaNix.TaskType.Unloading && string.IsNullOrWhiteSpace(WaybillNumber) && Pair != null && Pair.TaskType == VallaNix.TaskType.Loading)
                    return Pair.WaybillNumber;
                return WaybillNumber;
            }
        }

        [Ignored]
        public bool HasDetails
        {
            get
            {
                // On a null chain the comparison with 0 is false, so a missing order row or order
                // means no details.
                if (OrderRow?.AdditionalInfos?.Count() > 0)
                    return true;
                if (OrderRow?.Order?.AdditionalInfos?.Count() > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Passes the task to the app database and returns that call's success flag.
        /// </summary>
        public bool Store()
        {
            return R2MSApp.Db.StoreObject(this);
        }

        /// <summary>
        /// The same Id is matched against the pickup and delivery ids in the route's TaskPairs.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public long? Id { get; set; }

        [Preserve]
        public long? ReplacedWith { get; set; }

        [Preserve]
        public string Subtype { get; set; }

        [Preserve]
        public string WaybillNumber { get; set; }

        [Preserve]
        public string MandatoryPackageRead { get; set; }

        [Preserve]
        public bool? MandatorySignature { get; set; }

        [Preserve]
        public long? OrderRowId { get; set; }

        [Preserve]
        public long? VisitId { get; set; }

        [Preserve]
        public string TaskPairId { get; set; }

        [Preserve]
        public RealmAmounts AmountsOrdered { get; set; }

        [Preserve]
        public RealmAmounts AmountsPlanned { get; set; }

        [Preserve]
        public long? HandlingOrder { get; set; }

        [Preserve]
        public string LoaderIdent { get; set; }

        [Preserve]
        public string WeighingIdentifier { get; set; }

        [Preserve]
        public double? Km { get; set; }

        [Preserve]
        public string CustomerReference { get; set; }

        [Preserve]
        public RealmDeliveryPlace DeliveryPlace { get; set; }

        [Preserve]
        public bool NotSynchronizedWithBackend { get; set; }

        [Preserve]
        public bool SyncCancelledBecauseOfError { get; set; }

        [Preserve]
        public IList<RealmAdditionalInfo> AdditionalInfos { get; }

        [Preserve]
        public IList<RealmAdditionalInfo> TaskAdditionalInfos { get; }

        [Preserve]
        public IList<RealmPackage> PlannedPackages { get; }

        [Preserve]
        public IList<RealmPackage> ReadPackages { get; }

        [Preserve]
        public RealmLoadingRequest LoadingRequest { get; set; }

        public bool HasActiveLoadingRequest()
        {
            // A request in any state other than FINISHED or CANCELED counts as active, including a
            // request with no state.
            return LoadingRequest != null && LoadingRequest.State != "FINISHED" && LoadingRequest.State != "CANCELED";
        }

        /// <summary>
        /// Merges by Guid. A known info takes the new text and is marked unsynchronized only when
        /// the text changed, and it gains only the attachments whose Guid it lacks. An unknown info
        /// is appended, and a null list changes nothing.
        /// </summary>
        public void SetTaskAdditionalInfos(IList<RealmAdditionalInfo> infos)
        {
            if (infos != null)
            {
                foreach (var info in infos)
                {
					var existingInfo = TaskAdditionalInfos.FirstOrDefault(ai => info.Guid == ai.Guid);
					if (existingInfo != null)
					{
						if (info.InfoText != existingInfo.InfoText)
						{
							existingInfo.InfoText = info.InfoText;
							existingInfo.SynchronizedWithBackend = false;
						}
						foreach (var attachment in info.Attachments)
						{
							if (!existingInfo.Attachments.Any(a => a.Guid == attachment.Guid))
							{
								existingInfo.Attachments.Add(attachment);
							}
						}
					}
					else
					{
						TaskAdditionalInfos.Add(info);
					}
                }
            }
        }

        public RealmAdditionalInfo GetEditableNonOfficeInfo()
        {
            // Takes the first info not aimed at the office (TargetOffice false or null) that has a
            // Guid. A newly created one is not added to TaskAdditionalInfos, so the caller must
            // add it.
            var editableInfo = TaskAdditionalInfos.FirstOrDefault(ai => ai.TargetOffice != true && ai.Guid != null);

            if (editableInfo == null)
                editableInfo = new RealmAdditionalInfo
                {
                    Guid = Guid.NewGuid().ToString(),
                    TargetOffice = false
                };
            return editableInfo;
        }

        public IList<RealmAdditionalInfo> GetOrderRowAdditionaInfos()
        {
            // The order row's infos take precedence, and the task's own list is used only when the
            // row has none.
            if (OrderRow?.AdditionalInfos?.Any() == true)
                return OrderRow.AdditionalInfos;
            return AdditionalInfos;
        }

        public bool PackageCodesNeedScanning()
        {
            // ALL needs every planned code read, COMBINED one code of the waybill; other modes none.
            switch (MandatoryPackageRead)
            {
                case Constants.MandatoryPackageReadAll:
                    return PackageCodesNeedScanningReadAll();
                case Constants.MandatoryPackageReadCombined:
                    return PackageCodesNeedScanningCombined();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Lists the planned codes not yet read, or nothing when the scanning mode does not require
        /// a read.
        /// </summary>
        public IEnumerable<string> GetUnScannedPackageCodes()
        {
            if (!PackageCodesNeedScanning())
                return new string[0];
            var readCodes = ReadPackages.Select(p => p.IdentificationCode).ToList();
            return GetPlannedPackages().Select(p => p.IdentificationCode).Where(c => !readCodes.Contains(c));
        }

        public IEnumerable<RealmPackage> GetPlannedPackages()
        {
            // An unloading task expects exactly the packages its pickup partner actually read.
            if (TaskType == VallaNix.TaskType.Unloading)
                return Pickup.ReadPackages;
            return PlannedPackages;
        }

        bool PackageCodesNeedScanningCombined()
        {
            // Collects the tasks of the same type and the same waybill across all visits under
            // this visit's parent, so one read anywhere counts for the whole waybill.
            var tasks = Visit.Parent.Visits.SelectMany(v => v.Tasks).Where(t => (t.TaskType == this.TaskType && t.WaybillNumber == WaybillNumber));
            var plannedCodes = tasks.SelectMany(t => t.GetPlannedPackages()).Select(p => p.IdentificationCode);
            var readCodes = tasks.SelectMany(t => t.ReadPackages).Select(p => p.IdentificationCode).ToList();
            // Scanning is needed only if codes are planned and none of them has been read. With
            // planned A and B and read B the result is false; with nothing read it is true.
            return plannedCodes.Any() && !plannedCodes.Any(readCodes.Contains);
        }

        bool PackageCodesNeedScanningReadAll()
        {
            var readCodes = ReadPackages.Select(p => p.IdentificationCode).ToList();
            // The result stays true while any planned code is unread. With planned A and B and
            // only A read it is true.
            return GetPlannedPackages().Any(ppp => !readCodes.Contains(ppp.IdentificationCode));
        }
    }
}
