// Stand-in for Xamarin.Android's Java.Lang binding: the Java object base that every bound type
// derives from, the boxed primitives the app passes as Java objects, and the Java exceptions.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// Base of every bound Java type. Holds no Java peer; a .NET value handed over as a Java object
    /// is wrapped in <see cref="JavaObject"/> (property Instance) or in a boxed primitive.
    /// </summary>
    public class Object : IJavaObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>Wraps a .NET value the way Xamarin hands it to Java (null stays null).</summary>
        public static Object FromObject(object value)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return o;
                case string s: return new String(s);
                case int i: return new Integer(i);
                case long l: return new Long(l);
                case bool b: return new Boolean(b);
                case double d: return new Double(d);
                case float f: return new Float(f);
                default: return new JavaObject(value);
            }
        }

        /// <summary>The .NET value behind a Java object: the wrapped instance or the boxed primitive.</summary>
        public static object ToObject(Object value)
        {
            switch (value)
            {
                case null: return null;
                case JavaObject j: return j.Instance;
                case String s: return s.ToString();
                case Integer i: return i.IntValue();
                case Long l: return l.LongValue();
                case Boolean b: return b.BooleanValue();
                case Double d: return d.DoubleValue();
                case Float f: return f.FloatValue();
                default: return value;
            }
        }

        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
    }

    public interface ICharSequence : IJavaObject, IEnumerable<char>
    {
        string ToString();
    }

    public interface IComparable : IJavaObject
    {
    }

    /// <summary>A Java string: the .NET string it holds, as an <see cref="ICharSequence"/>.</summary>
    public sealed class String : Object, ICharSequence
    {
        readonly string _value;

        public String(string value)
        {
            _value = value ?? "";
        }

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is String s && s._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        public IEnumerator<char> GetEnumerator() => _value.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _value.GetEnumerator();
    }

    public abstract class Number : Object
    {
        public abstract double DoubleValue();
        public virtual int IntValue() => (int)DoubleValue();
        public virtual long LongValue() => (long)DoubleValue();
        public virtual float FloatValue() => (float)DoubleValue();
        /// <summary>
        /// Values are compared as doubles, so two Long values that differ beyond double precision
        /// compare equal here. Java compares the exact values.
        /// </summary>
        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && ((Number)obj).DoubleValue() == DoubleValue();
        public override int GetHashCode() => DoubleValue().GetHashCode();
        /// <summary>
        /// The invariant .NET formatting prints a whole Double as "1", where Java's Double.toString
        /// prints "1.0".
        /// </summary>
        public override string ToString() => Convert.ToString(ToObject(this), System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Integer : Number
    {
        readonly int _value;
        public Integer(int value) { _value = value; }
        public override double DoubleValue() => _value;
        public override int IntValue() => _value;
    }

    public sealed class Long : Number
    {
        readonly long _value;
        public Long(long value) { _value = value; }
        public override double DoubleValue() => _value;
        public override long LongValue() => _value;
    }

    public sealed class Double : Number
    {
        readonly double _value;
        public Double(double value) { _value = value; }
        public override double DoubleValue() => _value;
    }

    public sealed class Float : Number
    {
        readonly float _value;
        public Float(float value) { _value = value; }
        public override double DoubleValue() => _value;
        public override float FloatValue() => _value;
    }

    public sealed class Boolean : Object
    {
        readonly bool _value;
        public Boolean(bool value) { _value = value; }
        public bool BooleanValue() => _value;
        public override bool Equals(object obj) => obj is Boolean b && b._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value ? "true" : "false";
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable(string message) : base(message) { }
        public void Dispose() { }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    /// <summary>A Java thread, run on a .NET thread.</summary>
    public class Thread : Object
    {
        readonly System.Threading.Thread _thread;

        public Thread(string name)
        {
            // The thread is a background thread, so the process can end while Run is still going.
            // Java threads are non-daemon by default.
            _thread = new System.Threading.Thread(Run) { IsBackground = true, Name = name };
        }

        public virtual void Run()
        {
        }

        public void Start() => _thread.Start();
    }

}
