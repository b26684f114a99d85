/*
 * A Json.NET contract resolver that skips every public property RealmObject itself declares and
 * any member marked as a Realm backlink. Serializing stored objects then emits only their own
 * data. The names are gathered once, by reflection, when the resolver is created.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Realms;

namespace VallaNix {
    internal class IgnoreRealmObjectPropertiesResolver : DefaultContractResolver {
		private string[] ignoreProperties;

        public IgnoreRealmObjectPropertiesResolver() {
            // Get all properties in RealmObject.
			var realmObjecteMembers = typeof(RealmObject).GetMembers().Where(m => m.MemberType == System.Reflection.MemberTypes.Property);
			// Matching is by name alone, so a subclass property that shares a name with a
			// RealmObject property is ignored too.
			ignoreProperties = realmObjecteMembers.Select(m => m.Name).ToArray();
		}

        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization) {
	        var prop = base.CreateProperty(member, memberSerialization);

            #region ignore back-linkings
            //https://stackoverflow.com/a/42214967
            //https://stackoverflow.com/a/48193808/9582456

            if (ignoreProperties.Contains(prop.PropertyName)
				|| member.CustomAttributes.Any(a => a.AttributeType == typeof(BacklinkAttribute)) ) {
                //Ignore backing RealmObject properties e.g. _name, _value and any other backlinking properties
                prop.Ignored = true;
            }
			#endregion

            return prop;
        }
    }
}
