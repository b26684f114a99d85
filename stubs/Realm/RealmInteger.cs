// Stand-in for Realm .NET's RealmInteger<T> (Realms): an integer property value, converted to and
// from T.
namespace Realms
{
    public struct RealmInteger<T> where T : struct
    {
        private readonly T _value;

        internal RealmInteger(T value)
        {
            _value = value;
        }

        internal T Value => _value;

        public static implicit operator T(RealmInteger<T> integer) => integer._value;

        public static implicit operator RealmInteger<T>(T value) => new RealmInteger<T>(value);
    }
}
