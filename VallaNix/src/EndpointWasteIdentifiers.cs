/*
 * Gives the address of the waste identifier list and the DTO that its JSON response is
 * deserialized into.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointWasteIdentifiers
	{
		/// <summary>
		/// Reference data list, read through ResponseDto.
		/// </summary>
		public static string Uri => Constants.RemoteAddress + Constants.EndpointWasteIdentifiers;

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{
			/// <summary>
			/// Stays null when the response has no wasteIdentifiers key.
			/// </summary>
			[JsonProperty("wasteIdentifiers")]
			public List<JsonWasteIdentifier> WasteIdentifiers { get; set; }
		}
	}
}
