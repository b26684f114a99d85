/*
 * Declares the loader list endpoint: its address, RemoteAddress followed by the loaders path, and
 * the opt-in response shape, a list of loaders each with an ident and a title.
 */
using System;
using System.Collections.Generic;

namespace VallaNix
{
    public class EndpointLoaders
    {
        public static bool UseTestData = false;

        public static string Uri => Constants.RemoteAddress + VallaNix.Constants.EndpointLoaders;

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class ResponseDto : ResponseDtoBase
        {
            [Newtonsoft.Json.JsonProperty("loaders")]
            public List<LoaderDto> Loaders { get; set; }
        }

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class LoaderDto
        {
            /// <summary>
            /// The string key; EndpointRouteVisitsForNewOrders.LoaderDto sends back only this field
            /// when a task names its loader.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("ident")]
            public string Ident { get; set; }

            [Newtonsoft.Json.JsonProperty("title")]
            public string Title { get; set; }
        }
    }
}
