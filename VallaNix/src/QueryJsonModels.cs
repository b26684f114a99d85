/*
 * Holds the JSON shapes exchanged with the server: attachment info, customers, driver and loader
 * forms of a loading request, amounts, loaders, vehicles, places and units. JsonProperty maps each
 * property to its key. ShouldSerialize methods, which Newtonsoft.Json matches by property name,
 * leave fields out of outgoing JSON. The driver and loader forms share most keys but write
 * different ones. The driver form writes the order fields and loaded amounts. The loader form
 * writes only state, loader, loaded amounts, weighing identifier and times.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
    // ==================================================
    // ===== Common (general object) for all classes ====
    // ==================================================
    [JsonObject(MemberSerialization.OptOut)]
    public class AdditionalInfoDto
    {
        [JsonProperty("infoText")]
        public string InfoText { get; set; }

        [JsonProperty("guid")]
        public string Guid { get; set; }

        /// <summary>
        /// TargetOffice is left out of the JSON while unset, rather than written as null.
        /// </summary>
        [JsonProperty("targetOffice")]
        public Nullable<Boolean> TargetOffice { get; set; }
        public bool ShouldSerializeTargetOffice()
        {
            return TargetOffice.HasValue;
        }

        /// <summary>
        /// The attachment lists start empty. A missing key therefore reads back as an empty list,
        /// and an unused list is written as [].
        /// </summary>
        [JsonProperty("attachments")]
        public List<AttachmentDto> Attachments { get; set; } = new List<AttachmentDto>();

        [JsonProperty("preStoredAttachments")]
        public List<FileReferenceDto> PreStoredAttachments { get; set; } = new List<FileReferenceDto>();
    }

    public class FileReferenceDto
    {
        [JsonProperty("fileUri")]
        public string FileUri { get; set; }
    }

    // =======================================================
    // ========= EndpointCustomers (rest endpoint) ===========
    // =======================================================
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomerDto
    {
        [JsonProperty("id")]
        public Nullable<long> Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("postOffice")]
        public string PostOffice { get; set; }

        [JsonProperty("reverseLogistics")]
        public Nullable<Boolean> ReverseLogistics { get; set; }
    }

    // =======================================================
    // ========= DriverLoadingRequest (rest endpoint) ========
    // =======================================================
    [JsonObject(MemberSerialization.OptIn)]
    public class DriverLoadingRequestDto
    {
        /// <summary>
        /// Guid can be read from JSON but is never written by this form.
        /// </summary>
        [JsonProperty("guid")]
        public string Guid { get; set; }
        public bool ShouldSerializeGuid() { return false; }

        [JsonProperty("state")]
        public string State { get; set; }
        /// <summary>
        /// State is written only once it is set, so a new request without a state has no state key.
        /// </summary>
        public bool ShouldSerializeState() { return (State != null); }

        /// <summary>
        /// PlaceId, CargoId and TaskId are plain longs. They are always written, as 0 when not set.
        /// </summary>
        [JsonProperty("placeId")]
        public long PlaceId { get; set; }

        [JsonProperty("cargoId")]
        public long CargoId { get; set; }

        [JsonProperty("amount1")]
        public AmountDto Amount1 { get; set; }

        [JsonProperty("amount2")]
        public AmountDto Amount2 { get; set; }

        [JsonProperty("worksite")]
        public string WorkSite { get; set; }

        [JsonProperty("deliveryAddress")]
        public string DeliveryAddress { get; set; }

        [JsonProperty("customerName")]
        public string CustomerName { get; set; }

        /// <summary>
        /// Loader, weighing identifier, start time and end time are read but never written by this
        /// form.
        /// </summary>
        [JsonProperty("loader")]
        public LoaderDto Loader { get; set; }
        public bool ShouldSerializeLoader() { return false; }

        [JsonProperty("loadedAmount1")]
        public AmountDto LoadedAmount1 { get; set; }

        [JsonProperty("loadedAmount2")]
        public AmountDto LoadedAmount2 { get; set; }

        [JsonProperty("weighingIdentifier")]
        public string WeighingIdentifier { get; set; }
        public bool ShouldSerializeWeighingIdentifier() { return false; }

        [JsonProperty("startDt")]
        public Nullable<DateTime> StartDt { get; set; }
        public bool ShouldSerializeStartDt() { return false; }

        [JsonProperty("endDt")]
        public Nullable<DateTime> EndDt { get; set; }
        public bool ShouldSerializeEndDt() { return false; }

        [JsonProperty("vehicleIdent")]
        public string VehicleIdent { get; set; }
        /// <summary>
        /// VehicleIdent, like State, is left out while it is null.
        /// </summary>
        public bool ShouldSerializeVehicleIdent() { return (VehicleIdent != null); }

        [JsonProperty("taskId")]
        public long TaskId { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class LoaderLoadingRequestDto
    {
        [JsonProperty("guid")]
        public string Guid { get; set; }
        public bool ShouldSerializeGuid() { return false; }

        [JsonProperty("state")]
        public string State { get; set; }
        public bool ShouldSerializeState() { return (State != null); }

        /// <summary>
        /// None of the order fields (place, cargo, amounts, worksite, address, customer, vehicle)
        /// are written by the loader form. They are read only.
        /// </summary>
        [JsonProperty("placeId")]
        public long PlaceId { get; set; }
        public bool ShouldSerializePlaceId() { return false; }

        [JsonProperty("cargoId")]
        public long CargoId { get; set; }
        public bool ShouldSerializeCargoId() { return false; }

        [JsonProperty("amount1")]
        public AmountDto Amount1 { get; set; }
        public bool ShouldSerializeAmount1() { return false; }

        [JsonProperty("amount2")]
        public AmountDto Amount2 { get; set; }
        public bool ShouldSerializeAmount2() { return false; }

        [JsonProperty("worksite")]
        public string WorkSite { get; set; }
        public bool ShouldSerializeWorkSite() { return false; }

        [JsonProperty("deliveryAddress")]
        public string DeliveryAddress { get; set; }
        /// <summary>
        /// ShouldSerialize methods are matched by property name, not by position. This one governs
        /// CustomerName below, and the next one governs DeliveryAddress above.
        /// </summary>
        public bool ShouldSerializeCustomerName() { return false; }

        [JsonProperty("customerName")]
        public string CustomerName { get; set; }
        public bool ShouldSerializeDeliveryAddress() { return false; }

        [JsonProperty("loader")]
        public LoaderDto Loader { get; set; }

        [JsonProperty("loadedAmount1")]
        public AmountDto LoadedAmount1 { get; set; }

        [JsonProperty("loadedAmount2")]
        public AmountDto LoadedAmount2 { get; set; }

        [JsonProperty("weighingIdentifier")]
        public string WeighingIdentifier { get; set; }

        [JsonProperty("startDt")]
        public Nullable<DateTime> StartDt { get; set; }

        [JsonProperty("endDt")]
        public Nullable<DateTime> EndDt { get; set; }

        [JsonProperty("vehicle")]
        public VehicleDto Vehicle { get; set; }
        public bool ShouldSerializeVehicle() { return false; }
    }

    public class AmountDto
    {
        [JsonProperty("unitId")]
        public Nullable<long> UnitId { get; set; }

        /// <summary>
        /// An amount without a value is written with only its unitId. UnitId itself is always
        /// written, as null when unset.
        /// </summary>
        [JsonProperty("amount")]
        public Nullable<decimal> Amount { get; set; }
        public bool ShouldSerializeAmount()
        {
            return Amount.HasValue;
        }
    }

    public class LoaderDto
    {
        [JsonProperty("ident")]
        public string Ident { get; set; }
    }

    public class VehicleDto
    {
        [JsonProperty("ident")]
        public string Ident { get; set; }

        [JsonProperty("regNr")]
        public string RegNr { get; set; }

        [JsonProperty("telephone")]
        public string Telephone { get; set; }

        [JsonProperty("contractor")]
        public VehicleContractorDto Cotractor { get; set; }
    }

    public class VehicleContractorDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    // =======================================================
    // ==================== JsonPlace (utility) ==============
    // =======================================================
    public class JsonPlace
    {
        [JsonProperty("id")]
        public Nullable<long> Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("town")]
        public string Town { get; set; }

        [JsonProperty("wgs84")]
        public JsonWgs84 Wgs84 { get; set; }

        /// <summary>
        /// The two lists start empty, and the two bools are false when their keys are missing.
        /// </summary>
        [JsonProperty("codeNumbers")]
        public List<string> CodeNumbers { get; set; } = new List<string>();

        [JsonProperty("requireLoader")]
        public bool RequireLoader { get; set; }

        [JsonProperty("allowLoadingRequest")]
        public bool AllowLoadingRequest { get; set; }

        [JsonProperty("allowedCargoIds")]
        public List<long> AllowedCargoIds { get; set; } = new List<long>();

        /// <summary>
        /// A place is shown by its name wherever it is turned into text. The result is null when
        /// the name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    // =======================================================
    // ==================== UnitDto (utility) ================
    // =======================================================
    [JsonObject(MemberSerialization.OptIn)]
    public class UnitDto
    {
        [JsonProperty("id")]
        public Nullable<long> Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
