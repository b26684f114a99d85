/*
 * Uri joins the remote address and the packing-group endpoint path on each read. ResponseDto
 * extends the common response base with the "hazMatPackingGroups" list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointHazMatPackingGroups
    {
        public static string Uri => Constants.RemoteAddress + Constants.EndpointHazMatPackingGroups;

        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class ResponseDto : ResponseDtoBase
        {
            [JsonProperty("hazMatPackingGroups")]
            public List<JsonHazMatPackingGroup> HazMatPackingGroups { get; set; }
        }
    }
}
