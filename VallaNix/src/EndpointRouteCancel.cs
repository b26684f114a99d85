/*
 * Builds the route-cancel URI by formatting the route id into the endpoint template after the
 * remote address and driver API path. The request body has no fields of its own.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace VallaNix
{
	public class EndpointRouteCancel
	{
		public static string Uri(long routeId)
		{
			// Invariant culture keeps the formatted id independent of the device locale.
			string uri = Constants.RemoteAddress + Constants.DriverAPIUri + string.Format(CultureInfo.InvariantCulture, Constants.EndpointRouteCancel, routeId);
			return uri;
		}

		public static RequestDto CreatePostRequestDto()
		{
			RequestDto b = new RequestDto();
			return b;
		}

		public class RequestDto : RequestDtoBase
		{
		}
	}
}
