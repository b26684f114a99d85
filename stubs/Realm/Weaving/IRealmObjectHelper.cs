// Stand-in for Realm .NET's Realms.Weaving.IRealmObjectHelper: the helper the weaver writes into
// each woven class, which the Realm calls when it adds an object.
namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        /// <summary>
        /// Writes the unmanaged field values through the managed accessors, and adds the related
        /// objects; called right after the instance has become managed.
        /// </summary>
        void CopyToRealm(RealmObject instance, bool update, bool skipDefaults);

        RealmObject CreateInstance();

        bool TryGetPrimaryKeyValue(RealmObject instance, out object value);
    }
}
