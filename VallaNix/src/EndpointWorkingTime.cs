/*
 * Builds the URL and PUT body for storing one working-time record, addressed by route, user and
 * record guid.
 */
using System;
using Newtonsoft.Json;

namespace VallaNix
{
    class EndpointWorkingTime
    {
        public static string Uri(RealmWorkingTime workingTime)
        {
            // Takes the three path values from the stored record and passes them to the overload
            // below.
            return Uri(workingTime.RouteId, workingTime.UserIdent, workingTime.Guid);
        }
        public static string Uri(long routeId, string userIdent, string guid)
        {
            // userIdent and guid are escaped with EscapeDataString, so characters such as '/' or
            // spaces in them cannot change the path; routeId is a number and goes in as it is.
            return Constants.RemoteAddress + Constants.DriverAPIUri + string.Format(Constants.EndpointWorkingTime, routeId, System.Uri.EscapeDataString(userIdent), System.Uri.EscapeDataString(guid));
        }

        public static RequestDto CreatePutRequestDto(RealmWorkingTime workingTime)
        {
            // The whole record is mapped to a single WorkingTimeDto by the app's object mapper.
            return new RequestDto { WorkingTime = R2MSApp.AutoObjectMapper.Map<WorkingTimeDto>(workingTime) };
        }

        #region JSON DTO

        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("workingTime")]
            public WorkingTimeDto WorkingTime { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class WorkingTimeDto
        {
            [JsonProperty("guid")]
            public string Guid { get; set; }

            [JsonProperty("userIdent")]
            public string UserIdent { get; set; }

            [JsonProperty("routeId")]
            public long RouteId { get; set; }

            [JsonProperty("startDt")]
            public string StartDt { get; set; }

            [JsonProperty("endDt")]
            public string EndDt { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }
        }
        #endregion
    }
}
