/*
 * Describes the cargo catalogue endpoint: its address plus Newtonsoft.Json response shapes for
 * cargos and units. Every class opts in to serialization, so only members tagged with a JSON name
 * are read or written. A cargo carries its usual units, a default unit given by id alone, and a
 * list of subtypes that are themselves CargoDto, so the catalogue can nest to any depth.
 */
using System;
using System.Collections.Generic;

namespace VallaNix
{
    public class EndpointCargos
    {
        public static bool UseTestData = false;

        /// <summary>
        /// Drops the last character of RemoteAddress before appending the cargo path, where the
        /// other endpoint classes concatenate directly; an empty RemoteAddress makes Remove throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string Uri => (
                Constants.RemoteAddress
                .Remove(Constants.RemoteAddress.Length - 1)) 
                + VallaNix.Constants.EndpointCargos;

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class ResponseDto : ResponseDtoBase
        {
            [Newtonsoft.Json.JsonProperty("cargos")]
            public List<CargoDto> Cargos { get; set; }
        }

        /// <summary>
        /// Adds a top-level units list beside the cargos, for replies that carry both in one
        /// payload.
        /// </summary>
        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class CargosAndUnitsResponseDto : ResponseDtoBase
        {
            [Newtonsoft.Json.JsonProperty("cargos")]
            public List<CargoDto> Cargos { get; set; }

            [Newtonsoft.Json.JsonProperty("units")]
            public List<UnitDto> Units { get; set; }
        }

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class CargoDto
        {
            [Newtonsoft.Json.JsonProperty("id")]
            public long? Id { get; set; }

            [Newtonsoft.Json.JsonProperty("name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonProperty("billingName")]
            public string BillingName { get; set; }

            [Newtonsoft.Json.JsonProperty("transportName")]
            public string TransportName { get; set; }

            [Newtonsoft.Json.JsonProperty("kdi")]
            public string Kdi { get; set; }

            [Newtonsoft.Json.JsonProperty("loadable")]
            public bool? Loadable { get; set; }

            [Newtonsoft.Json.JsonProperty("hazardousMaterial")]
            public JsonHazardousMaterial HazardousMaterial { get; set; }

            [Newtonsoft.Json.JsonProperty("usualUnits")]
            public List<UnitDto> UsualUnits { get; set; }

            [Newtonsoft.Json.JsonProperty("forOpenOrder")]
            public bool? ForOpenOrder { get; set; }

            [Newtonsoft.Json.JsonProperty("forOrderRow")]
            public bool? ForOrderRow { get; set; }

            /// <summary>
            /// Only a unit id is read here, not a full UnitDto with a name.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("defaultUnit")]
            public DefaultUnitDto DefaultUnit { get; set; }

            /// <summary>
            /// Subtypes reuse CargoDto, so each subtype can have its own subtypes, units and
            /// hazardous-material data.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("subtypes")]
            public List<CargoDto> Subtypes { get; set; }
        }

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class DefaultUnitDto
        {
            [Newtonsoft.Json.JsonProperty("id")]
            public long? Id { get; set; }
        }

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class UnitDto
        {
            /// <summary>
            /// Non-nullable, unlike CargoDto.Id: a unit with no "id" key deserializes with Id 0,
            /// and an explicit null makes Newtonsoft throw.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("id")]
            public long Id { get; set; }

            [Newtonsoft.Json.JsonProperty("name")]
            public string Name { get; set; }
        }
    }
}
