// Stands in for Mono.Android's Java.Lang binding: the Java base object, char sequences and
// Class.FromType, the members that MobileHRDroid uses.
using System;

namespace Java.Lang
{
    /// <summary>The base of every Java object; here a plain disposable .NET object.</summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        protected Object(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
    }

    /// <summary>A Java string, as the OS hands messages to callbacks.</summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? string.Empty;
        }

        public override string ToString() => value;
    }

    /// <summary>A Java class object; it carries the .NET type so that system services can be looked up by it.</summary>
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }
}
