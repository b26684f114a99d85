// Stand-in for Realm .NET's TypeInfoHelper (Realms), which woven classes use for IReflectableType.
using System.Reflection;

namespace Realms
{
    public static class TypeInfoHelper
    {
        public static TypeInfo GetInfo<T>()
        {
            return typeof(T).GetTypeInfo();
        }
    }
}
