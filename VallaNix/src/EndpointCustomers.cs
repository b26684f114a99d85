/*
 * Gives the customers endpoint address and the response shape, whose customers array is read into
 * CustomerDto objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointCustomers
	{
		public static string Uri
		{
			get { return Constants.ServerUrl + Constants.EndpointCustomers; }
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class ResponseDto : ResponseDtoBase
		{
			[JsonProperty("customers")]
			public List<CustomerDto> Customers { get; set; }
		}
	}
}
