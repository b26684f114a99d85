using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Realms;

namespace VallaNix
{
    public class RealmVisit : RealmObject
    {
        /// <summary>
        /// The using the Realms.Backlink attribute here marks this
        /// links property as a "back-reference". This means that
        /// this property itself is a calculated result based on
        /// analysis of the Visits links of the parent type Route.
        /// This property contains the Routes that have links to
        /// this RealmVisit.
        /// </summary>
        [Backlink("Visits")]
        public IQueryable<RealmRoute> Routes { get; }
        /// <summary>
        /// Not persisted; it has to be assigned after loading, because Parent, VisitState and
        /// IsEditable read it.
        /// </summary>
        [Ignored]
        public RealmRoute Route { get; set; }
        [Ignored]
        public RealmRoute Parent => this.Route;

        /// <summary>
        /// Editable when the visit has not completed yet (is in
        /// state started) and the route is editable.
        /// </summary>
        [Ignored]
        public bool IsEditable => 
            VisitState == VisitState.Started && Parent.Active;

        [Ignored]
        public DateTime? PlannedArrival
        {
            get
            {
                // Parsing uses the current culture. Text that does not parse throws
                // FormatException from the getter and does not return null. Empty or whitespace
                // text means the time is not set.
                if (!string.IsNullOrWhiteSpace(PlannedArrivalDT))
                {
                    return DateTime.Parse(PlannedArrivalDT);
                }
                else
                {
                    return null;
                }
            }
        }

        [Ignored]
        public DateTime? PlannedDeparture
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(PlannedDepartureDT))
                {
                    return DateTime.Parse(PlannedDepartureDT);
                }
                else
                {
                    return null;
                }
            }
        }

        [Ignored]
        public DateTime? RealArrival
        {
            get
            {
                // Same rule as the planned times. Both arrival and departure times also drive
                // VisitState.
                if (!string.IsNullOrWhiteSpace(ArrivedDT))
                {
                    return DateTime.Parse(ArrivedDT);
                }
                else
                {
                    return null;
                }
            }
        }

        [Ignored]
        public DateTime? RealDeparture
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(DepartedDT))
                {
                    return DateTime.Parse(DepartedDT);
                }
                else
                {
                    return null;
                }
            }
        }

        [Ignored]
        public DateTime? Started
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(StartedDT))
                {
                    return DateTime.Parse(StartedDT);
                }
                else
                {
                    return null;
                }
            }
        }

        [Ignored]
        public DateTime? Completed
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(CompletedDT))
                {
                    return DateTime.Parse(CompletedDT);
                }
                else
                {
                    return null;
                }
            }
        }

        [Ignored]
        public VisitState VisitState
        {
            get
            {
                // Order matters: a route that has not started makes every stop RouteNotActive,
                // whatever its own times are. After that the latest stage wins, so a stop with
                // both departure and arrival times reads Departed. A missing Route also gives
                // RouteNotActive here.
                if (string.IsNullOrWhiteSpace(Parent?.StartedDT))
                {
                    return VisitState.RouteNotActive;
                }
                else if (!string.IsNullOrWhiteSpace(DepartedDT))
                {
                    return VisitState.Departed;
                }
                else if (!string.IsNullOrWhiteSpace(CompletedDT))
                {
                    // A completed stop that has not left yet reports NotDeparted, which is checked
                    // before StartedDT, so completing a stop hides its started state.
                    return VisitState.NotDeparted;
                }
                else if (!string.IsNullOrWhiteSpace(StartedDT))
                {
                    return VisitState.Started;
                }
                else if (!string.IsNullOrWhiteSpace(ArrivedDT))
                {
                    return VisitState.Arrived;
                }
                else
                {
                    return VisitState.NotArrived;
                }
            }
        }

        //Note that this method is only to be used when adding in 
        //additional info. The reclamation pictures has task set to 0 
        //when sent with the order info and use orderrow instead
        public RealmReclamation GetReclamationByTaskId(long taskId)
        {
            // SingleOrDefault throws when two reclamations share the task id. Several reclamations
            // carrying task id 0 would therefore throw on a lookup for 0.
            return Reclamations?.SingleOrDefault(r => r.TaskId == taskId);
        }

        /// <summary>
        ///     Returns a list with all attachments for this visit from Reclamations 
        ///     and from Additional info.
        /// </summary>
        /// <returns>
        ///     This list may be empty, or contain attachments.
        /// </returns>
        public IEnumerable<RealmAttachment> GetAllAttachments()
        {
            //Collect attachments from additional info
            List<RealmAttachment> attachments = Tasks?.SelectMany(t => t.GetOrderRowAdditionaInfos())?.SelectMany(ai => ai.Attachments)?.ToList();

            //Collect attachments from reclamations
            List<RealmAttachment> recAttachments = Reclamations?.SelectMany(r => r.Attachments)?.ToList();

            //Collect attachments from additional infos
            IEnumerable<RealmAttachment> infoAttachments = Tasks?.SelectMany(t => t.TaskAdditionalInfos)?.SelectMany(ai => ai.Attachments);

            // Order of the result: order row info attachments first, then reclamation attachments,
            // then task info attachments. The same attachment can show up more than once if it is
            // reachable by more than one path.
            attachments?.AddRange(recAttachments);
            attachments?.AddRange(infoAttachments);

            return attachments;
        }

        /// <summary>
        ///     Returns a list with all additional info for this visit. This is
        ///     additional info that belongs to the order row and is to be sent
        ///     with the order.
        /// </summary>
        /// <returns>
        ///     This list may be empty, or contain additional infos.
        /// </returns>
        public IEnumerable<RealmAdditionalInfo> GetAllAdditionalInfos()
        {
            //Collect attachments from additional info
            List<RealmAdditionalInfo> additionalInfos = Tasks?.SelectMany(t => t.GetOrderRowAdditionaInfos())?.ToList();

            return additionalInfos;
        }

        /// <summary>
        /// Nullable primary key. Two stops without an Id would collide as the same key.
        /// </summary>
        [PrimaryKey]
        public long? Id { get; set; }

        public long? PlaceId { get; set; }

        public string PlaceName { get; set; }

        public string Address { get; set; }

        public string PostalCode { get; set; }

        public string Town { get; set; }

        public string ContactPerson { get; set; }

        public string Telephone { get; set; }

        public string DrivingInstructions { get; set; }

        public string ExtId { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public string PlannedArrivalDT { get; set; }

        public string PlannedDepartureDT { get; set; }

        public string Info { get; set; }

        public bool? IsHazMat { get; set; }

        public string ArrivedDT { get; set; }

        public double? ArrivedWgs84Latitude { get; set; }

        public double? ArrivedWgs84Longitude { get; set; }

        public string DepartedDT { get; set; }

        public double? DepartedWgs84Latitude { get; set; }

        public double? DepartedWgs84Longitude { get; set; }

        public string StartedDT { get; set; }

        public string CompletedDT { get; set; }

        public bool RequireLoader { get; set; }

        public bool AllowLoadingRequest { get; set; }

        public bool NotSynchronizedWithBackend { get; set; }

        public bool SyncCancelledBecauseOfError { get; internal set; }

        /// <summary>
        /// A marker set while a new visit is stored before its task is linked.
        /// </summary>
        public long Unknown { get; set; }

        public long RouteId { get; set; }

        public IList<RealmTask> Tasks { get; }

        public IList<RealmCustomerAcknowledgement> CustomerAcknowledgements { get; }

        public IList<RealmAdditionalInfo> AdditionalInfos { get; }

        public IList<RealmReclamation> Reclamations { get; }

        public IList<RealmPackageCount> ReverseLogistics { get; }

        internal String GetCargos()
        {
            StringBuilder cargoes = new StringBuilder();
            foreach (var task in this.Tasks)
            {
                // Each task adds one line, even when Drop or Visit is null. A null part becomes an
                // empty string, so such a task yields " \n".
                String cargo = task.Drop?.Visit?.PlaceName + " " + task.Drop?.Visit?.Town + "\n";
                cargoes.Append(cargo);
            }

            return cargoes.ToString();
        }

        public String CalculateAmounts()
        {
            Dictionary<String, decimal> dictionary = new Dictionary<string, decimal>();
            StringBuilder returnValue = new StringBuilder();

            foreach (var task in this.Tasks)
            {
                // A failure in one task is logged and the loop moves on, so one bad task does not
                // stop the others from being counted.
                try
                {
                    var key = "";
                    Decimal value = 0;
                    //Some tasks does not have an amount planned (i.e. 0). These should be ignored
                    if (task.AmountsPlanned?.PlannedAmount > 0)
                    {
                        value = (Decimal)task.AmountsPlanned.PlannedAmount; 
                        key = task.AmountsPlanned.Unit?.Name;
                    }
                    else
                    {
                        continue;
                    }
                    
                    // An amount with no unit name is left out of the total and not counted under
                    // an empty key.
                    if (key != null)
                    {
                        if (dictionary.ContainsKey(key))
                        {
                            // Amounts with the same unit name add up. For example, 2 and 3 under
                            // "kg" give 5 under "kg".
                            dictionary[key] += value;
                        }
                        else
                        {
                            dictionary.Add(key, value);
                        }
                    }
                }
                catch (Exception e)
                {
                    Utils.Log(NLog.Level.ERROR, "An exception occurred in the task enumeration phase of RealmVisit.CalculateAmounts: " + e.Message + e.StackTrace);
                }
            }

            // When the string building fails, whatever was built so far is still returned.
            try
            {
                using var enumerator = dictionary.GetEnumerator();
                // Output looks like "5 kg + 2 pallets". Entries come out in dictionary enumeration
                // order, and no tasks gives an empty string.
                if (enumerator.MoveNext())
                {
                    //Add the first element of the dictionary without " + "
                    //in front of it
                    returnValue.Append(enumerator.Current.Value);
                    returnValue.Append(' ');
                    returnValue.Append(enumerator.Current.Key);

                    while (enumerator.MoveNext())
                    {
                        returnValue.Append(" + ");
                        returnValue.Append(enumerator.Current.Value);
                        returnValue.Append(' ');
                        returnValue.Append(enumerator.Current.Key);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.Log(NLog.Level.ERROR, "An exception occurred in the string building phase of RealmVisit.CalculateAmounts: " + e.Message + e.StackTrace);
            }

            return returnValue.ToString();
        }

        public bool CanBeNavigatedTo()
        {
            // Coordinates are preferred. Without both of them, a non-empty address is enough.
            // Latitude 0 and longitude 0 still count as set.
            if (this.Latitude == null || this.Longitude == null)
            {
                return !String.IsNullOrEmpty(this.Address);
            }

            return true;
        }
    }
}
