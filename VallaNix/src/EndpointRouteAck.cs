/*
 * Supplies the route ack address, formatted from the route id with the invariant culture, and a
 * request body that adds nothing to RequestDtoBase.
 */
using System;
using System.Globalization;

namespace VallaNix
{
    public class EndpointRouteAck
    {
        public static bool UseTestData = false;

        public static string Uri(long routeId)
        {
            string url = Constants.RemoteAddress + Constants.DriverAPIUri + String.Format(CultureInfo.InvariantCulture, Constants.EndpointRouteAck, routeId);
            return url;
        }

        public static RequestDto CreatePostRequestDto()
        {
            var requestDto = new RequestDto();            
            return requestDto;
        }

        public class RequestDto : RequestDtoBase
        {

        }

    }
}
