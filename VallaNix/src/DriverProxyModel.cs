/*
 * Two IProvisionalCustomerDto implementations: an empty one and one carrying a provisional
 * customer's name, address, postal and contact fields for the JSON payload.
 */
using Newtonsoft.Json;

namespace VallaNix
{
	/// <summary>
	/// Opt-in with no tagged members, so an instance serializes to an empty JSON object.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class EmptyProvisionalCustomerDto : IProvisionalCustomerDto
	{

	}

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ProvisionalCustomerDto : IProvisionalCustomerDto
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("address")]
		public string Address { get; set; }

		[JsonProperty("postalCode")]
		public string PostalCode { get; set; }

		[JsonProperty("postOffice")]
		public string PostOffice { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("telephone")]
		public string Telephone { get; set; }
	}
}
