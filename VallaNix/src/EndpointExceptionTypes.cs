/*
 * Describes the reply that lists exception types, fetched from the account base URI plus a
 * constant path; each type carries a code, a title and its own list of subtypes, so the reply
 * forms a tree.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointExceptionTypes
    {
        public static string Uri { get { return MobApiMyAccount.Uri + Constants.EndpointExceptionTypes; } }

        [JsonObject(MemberSerialization.OptOut)]
        public class ResponseDto : ResponseDtoBase
        {
            [JsonProperty("exceptionTypes")]
            public List<ExceptionTypeDto> ExceptionTypes { get; set; }
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class ExceptionTypeDto
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            /// <summary>
            /// Recursive: a subtype has the same shape as its parent, so nesting of any depth
            /// deserializes into the same class.
            /// </summary>
            [JsonProperty("subtypes")]
            public List<ExceptionTypeDto> SubTypes { get; set; }
        }
    }
}
