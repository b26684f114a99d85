/*
 * Builds the body that posts a loader identifier to the session loader path, which is written
 * inline rather than taken from Constants. CreatePostRequest copies the given string as it is,
 * null included.
 */
using System;
using Newtonsoft.Json;

namespace VallaNix
{
    class EndpointSessionLoader
    {
        public static string Uri => MobApiMyAccount.Uri + "/ldr/v2/session/loader";

        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("loaderIdent")]
            public string LoaderIdent { get; set; }
        }

        internal static RequestDto CreatePostRequest(string loader)
        {
            return new RequestDto
            {
                LoaderIdent = loader
            };
        }
    }
}
