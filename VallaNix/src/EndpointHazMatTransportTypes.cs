/*
 * Gives the address of the hazardous-material transport type list and the DTO that its JSON reply
 * is read into.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointHazMatTransportTypes
	{
		/// <summary>
		/// The key hazMatTransportTypes must match the backend response.
		/// </summary>
		public static string Uri => Constants.RemoteAddress + Constants.EndpointHazMatTransportTypes;

		/// <summary>
		/// Under OptIn, Json.NET skips members here that lack JsonProperty.
		/// </summary>
		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{
			[JsonProperty("hazMatTransportTypes")]
			public List<JsonHazMatTransportType> HazMatTransportTypes { get; set; }
		}
	}
}
