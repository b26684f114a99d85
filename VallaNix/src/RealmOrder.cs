using System.Collections.Generic;
using Realms;

namespace VallaNix
{
    /// <summary>
    /// An order of a route: its customer, parties, rows and infos.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmOrder : RealmObject
    {
        [PrimaryKey, Preserve]
        public long? Id { get; set; }

        [Preserve]
        public long? AutoNumber { get; set; }

        [Preserve]
        public string Number { get; set; }

        [Preserve]
        public string Orderer { get; set; }

        [Preserve]
        public string OriginalFreeFormTelephone { get; set; }

        [Preserve]
        public long? CustomerId { get; set; }

        [Preserve]
        public string CustomerReference { get; set; }

        /// <summary>
        /// True for an open order, to which the driver may add rows.
        /// </summary>
        [Preserve]
        public bool? Open { get; set; }

        [Preserve]
        public RealmParty Consignor { get; set; }

        [Preserve]
        public RealmParty Consignee { get; set; }

        [Preserve]
        public IList<RealmOrderRow> OrderRows { get; set; }

        [Preserve]
        public IList<RealmAdditionalInfo> AdditionalInfos { get; }

        [Preserve]
        public RealmCustomer Customer { get; set; }

        [Preserve]
        public RealmProvisionalCustomer ProvisionalCustomer { get; set; }

        [Preserve]
        public IList<RealmReceiptRecipient> ReceiptRecipients { get; }

        [Preserve]
        public bool NeedToSendProvisionalCustomer { get; set; }

        /// <summary>
        /// True for an order made on the device.
        /// </summary>
        [Preserve]
        public bool UserCreated { get; set; }

        [Preserve]
        public bool SyncCancelledBecauseOfError { get; set; }

        /// <summary>
        /// Order data the server sends back after saving an order made on the device.
        /// </summary>
        [Preserve]
        public string OrderNumber { get; set; }

        [Preserve]
        public string TransportType { get; set; }

        [Preserve]
        public string CarrierName { get; set; }

        [Preserve]
        public string CarrierNo { get; set; }

        [Preserve]
        public long? ConsignorId { get; set; }

        [Preserve]
        public string Dropplace { get; set; }

        [Preserve]
        public long? LoadplaceId { get; set; }

        [Preserve]
        public bool? NonWorkingLoad { get; set; }

        [Preserve]
        public long? RequestId { get; set; }

        [Preserve]
        public string RowHash { get; set; }

        [Preserve]
        public string Status { get; set; }

        [Preserve]
        public long? VehicleId { get; set; }
    }
}
