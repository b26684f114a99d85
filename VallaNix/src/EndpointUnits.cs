/*
 * Gives the units endpoint address and the reply shape: a list of units, each with an id, a name
 * and two optional flags.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointUnits
    {
        public static bool UseTestData = false;

        public static string Uri { get { return MobApiMyAccount.Uri + Constants.EndpointUnits; } }

        public class ResponseDto : ResponseDtoBase
        {
            /// <summary>
            /// Has no JsonProperty, so the key is matched by property name, case-insensitively when
            /// reading.
            /// </summary>
            public List<UnitDto> Units { get; set; }
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class UnitDto
        {
            [JsonProperty("id")]
            public long? Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// These two flags have no JsonProperty either, so they bind by property name and stay
            /// null when the reply leaves them out.
            /// </summary>
            public bool? ForOpenOrderPlanned { get; set; }

            public bool? ForOpenOrderOrdered { get; set; }
        }
    }
}
