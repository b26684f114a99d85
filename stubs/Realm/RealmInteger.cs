// Stand-in for Realm .NET's RealmInteger<T> (Realms): an integer property value, converted to and
// from T.
using System;

namespace Realms
{
    public struct RealmInteger<T> : IEquatable<RealmInteger<T>> where T : struct
    {
        private readonly T _value;

        internal RealmInteger(T value)
        {
            _value = value;
        }

        internal T Value => _value;

        public static implicit operator T(RealmInteger<T> integer) => integer._value;

        public static implicit operator RealmInteger<T>(T value) => new RealmInteger<T>(value);

        public bool Equals(RealmInteger<T> other) => _value.Equals(other._value);

        public override bool Equals(object obj) => obj is RealmInteger<T> other ? Equals(other) : obj is T value && _value.Equals(value);

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString();
    }
}
