/*
 * Uri joins the remote address and the packing-type endpoint path. ResponseDto adds the
 * "hazMatPackingTypes" list to the common response base.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointHazMatPackingTypes
	{
		public static string Uri => Constants.RemoteAddress + Constants.EndpointHazMatPackingTypes;

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{
			[JsonProperty("hazMatPackingTypes")]
			public List<JsonHazMatPackingType> HazMatPackingTypes { get; set; }
		}
	}
}
