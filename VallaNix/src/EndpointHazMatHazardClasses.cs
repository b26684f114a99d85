/*
 * Uri joins the remote address and the hazard-class endpoint path on each read. ResponseDto adds
 * the "hazMatHazardClasses" list to the common response base.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointHazMatHazardClasses
	{
		public static string Uri => Constants.RemoteAddress + Constants.EndpointHazMatHazardClasses;

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{
			[JsonProperty("hazMatHazardClasses")]
			public List<JsonHazMatHazardClass> HazMatHazardClasses { get; set; }
		}
	}
}
