/*
 * Builds the order receipts address and the request that adds receipt recipients, and defines the
 * JSON shapes that endpoint returns. Each recipient is mapped on its own into RecipientDto. That
 * type is the entry type for the request list and for every list in the responses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace VallaNix
{
    public class EndpointOrderReceipts
    {
        public static string GetUri(long orderId, long routeId)
        {
            // String.Format puts orderId into {0} and routeId into {1}, so swapping the arguments
            // would swap the ids in the path.
            var orderIDAndRouteID = String.Format(CultureInfo.InvariantCulture, Constants.EndpointOrderReceipts, orderId, routeId);
            var uri = Constants.RemoteAddress + orderIDAndRouteID;
            return uri;
        }

        /// <summary>
        /// The recipients to add, each with its name and e-mail address.
        /// </summary>
        public static RequestDto CreatePostRequest(IEnumerable<RealmReceiptRecipient> recipients)
        {
            // ToList runs the mapping once, right here. An empty input still yields an empty list
            // rather than null. A null input throws ArgumentNullException from Select.
            return new RequestDto
            {
                AddRecipients = recipients.Select(r => R2MSApp.AutoObjectMapper.Map<RecipientDto>(r)).ToList()
            };
        }

        public static bool ContentIsValid(ResponseDto responseJsonObject)
        {
            return true;
        }

        /// <summary>
        /// OptIn serializes only members marked JsonProperty. OrderIsReady is a plain bool, so a
        /// reply without that key reads as false.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class ResponseDto: ResponseDtoBase
        {
            [JsonProperty("customerContacts")]
            public List<RecipientDto> CustomerContacts { get; set; }

            [JsonProperty("attemptedRecipients")]
            public List<RecipientDto> AttemptedRecipients { get; set; }            

            [JsonProperty("pendingRecipients")]
            public List<RecipientDto> PendingRecipients { get; set; }

            [JsonProperty("orderIsReady")]
            public bool OrderIsReady { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class PostResponseDto : ResponseDtoBase
        {
            [JsonProperty("orderIsReady")]
            public bool OrderIsReady { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            [JsonProperty("addRecipients")]
            public List<RecipientDto> AddRecipients { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class RecipientDto
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("emailAddress")]
            public string EmailAddress { get; set; }
        }
    }
}
