// Stand-in for Xamarin.Android's Android.Runtime: the Java peer interface, handle ownership,
// JavaCast and the wrapper that carries a .NET object through Java-typed APIs.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// A .NET object handed to a Java-typed API (an ArrayAdapter item, a View tag...). The app
    /// unwraps it again through <see cref="Instance"/>.
    /// </summary>
    public class JavaObject : Java.Lang.Object
    {
        public JavaObject(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; }

        public override string ToString() => Instance?.ToString();

        public override bool Equals(object obj) => obj is JavaObject other ? Equals(other.Instance, Instance) : false;

        public override int GetHashCode() => Instance?.GetHashCode() ?? 0;
    }

    public static class Extensions
    {
        /// <summary>Casts a Java object to a bound type; here every peer already is its .NET type.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
                return null;
            return instance as TResult ?? throw new InvalidCastException($"{instance.GetType()} is not {typeof(TResult)}");
        }
    }
}
