/*
 * Data contracts for hazardous-material records, the parties to a shipment, and the ident/name
 * lookup lists, all read and written with Newtonsoft.Json. Every type except JsonPackage uses
 * opt-in serialization, so only members tagged with JsonProperty appear in the JSON.
 * JsonHazardousMaterial keeps its coded fields (waste qualities, packing type, matter state,
 * transport type, hazard class, subrisks, packing group) as plain strings and lists of strings.
 * The lookup types each hold an ident and a name. The endpoint response classes return these
 * lookup types in lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	/// <summary>
	/// With opt-in serialization, an untagged property added to this class stays out of the JSON in
	/// both directions.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonHazardousMaterial
	{
		[JsonProperty("wasteIdentifier")]
		public string WasteIdentifier { get; set; }

		/// <summary>
		/// Nullable, so a missing or null netMass reads as null rather than 0. The unit travels
		/// separately in NetMassUnit.
		/// </summary>
		[JsonProperty("netMass")]
		public double? NetMass { get; set; }

		[JsonProperty("netMassUnit")]
		public string NetMassUnit { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("structure")]
		public string Structure { get; set; }

		/// <summary>
		/// Holds plain strings, not the ident/name objects of JsonWasteQuality.
		/// </summary>
		[JsonProperty("wasteQualities")]
		public List<string> WasteQualities { get; set; }

		[JsonProperty("packingType")]
		public string PackingType { get; set; }

		[JsonProperty("packingTypeDescription")]
		public string PackingTypeDescription { get; set; }

		[JsonProperty("matterState")]
		public string MatterState { get; set; }

		[JsonProperty("matterStateDescription")]
		public string MatterStateDescription { get; set; }

		[JsonProperty("transportType")]
		public string TransportType { get; set; }

		[JsonProperty("transportTypeDescription")]
		public string TransportTypeDescription { get; set; }

		/// <summary>
		/// A long? so that an absent UN number stays null instead of becoming 0.
		/// </summary>
		[JsonProperty("unNumber")]
		public long? UnNumber { get; set; }

		[JsonProperty("officialName")]
		public string OfficialName { get; set; }

		[JsonProperty("hazardClass")]
		public string HazardClass { get; set; }

		/// <summary>
		/// The wire key is "subRisks" while the property is Subrisks. Only the attribute string
		/// controls the JSON name, so renaming the property does not change the format.
		/// </summary>
		[JsonProperty("subRisks")]
		public List<string> Subrisks { get; set; }

		[JsonProperty("packingGroup")]
		public string PackingGroup { get; set; }

	}

	internal class JsonPackage
	{
		[JsonProperty("")]
		public string Name { get; set; }
	}

	/// <summary>
	/// A shipment party with contact details, postal fields and a business ID, all kept as strings.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonParty
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("streetAddress")]
		public string StreetAddress { get; set; }

		[JsonProperty("postCode")]
		public string PostCode { get; set; }

		[JsonProperty("postOffice")]
		public string PostOffice { get; set; }

		[JsonProperty("contactPerson")]
		public string ContactPerson { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("telephone")]
		public string Telephone { get; set; }

		[JsonProperty("officialName")]
		public string OfficialName { get; set; }

		[JsonProperty("businessID")]
		public string BusinessID { get; set; }

	}

	/// <summary>
	/// This lookup type and the ones after it share the same ident/name shape, but they are
	/// separate classes so each endpoint response has its own element type.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonWasteQuality
	{
		[JsonProperty("ident")]
		public string Ident { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonWasteMatterState
	{
		[JsonProperty("ident")]
		public string Ident { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonWasteIdentifier
	{
		[JsonProperty("ident")]
		public string Ident { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonHazMatTransportType
	{
		[JsonProperty("ident")]
		public string Ident { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonHazMatSubrisk
	{
		[JsonProperty("ident")]
		public string Ident { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonHazMatPackingType
	{
		[JsonProperty("ident")]
		public string Ident { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonHazMatPackingGroup
	{
		[JsonProperty("ident")]
		public string Ident { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JsonHazMatHazardClass
	{
		[JsonProperty("ident")]
		public string Ident { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
