/*
 * Uri joins the remote address and the subrisk endpoint path. ResponseDto adds the
 * "hazMatSubrisks" list to the common response base.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointHazMatSubrisks
	{
		public static string Uri => Constants.RemoteAddress + Constants.EndpointHazMatSubrisks;

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{
			[JsonProperty("hazMatSubrisks")]
			public List<JsonHazMatSubrisk> HazMatSubrisks { get; set; }
		}
	}
}
