/*
 * Gives the address of the waste matter state list and the DTO that its JSON response is
 * deserialized into.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointWasteMatterStates
	{
		/// <summary>
		/// Reference data list, read through ResponseDto.
		/// </summary>
		public static string Uri => Constants.RemoteAddress + Constants.EndpointWasteMatterStates;

		/// <summary>
		/// OptIn makes Json.NET skip members here that lack JsonProperty.
		/// </summary>
		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{
			[JsonProperty("wasteMatterStates")]
			public List<JsonWasteMatterState> WasteMatterStates { get; set; }
		}
	}
}
