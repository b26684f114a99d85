/*
 * Declares an empty request type that takes all its behavior and members from RestAPIClientBase.
 */
using System.Net.Http;
using System.Net.Http.Headers;

using Android.Util;

using Realms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using AutoMapper;

namespace VallaNix
{
    class RepublishRouteRequest : RestAPIClientBase
    {
    }
}
