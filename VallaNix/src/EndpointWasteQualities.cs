/*
 * Uri joins the remote address and the waste-qualities endpoint path. ResponseDto adds the
 * "wasteQualities" list to the common response base.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointWasteQualities
	{
		public static string Uri => Constants.RemoteAddress + Constants.EndpointWasteQualities;

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{
			[JsonProperty("wasteQualities")]
			public List<JsonWasteQuality> WasteQualities { get; set; }
		}
	}
}
