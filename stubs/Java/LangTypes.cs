// Stand-in for Java.Lang (Mono.Android): Class, ICharSequence, the boxed-number Type handles and the throwables the code names.
namespace Java.Lang
{
    /// <summary>A Java class handle: here just the .NET type it names.</summary>
    public sealed class Class : Object
    {
        private Class(System.Type type) { Type = type; }

        public System.Type Type { get; }

        public string Name => Type.FullName;

        public static Class FromType(System.Type type) => new Class(type);

        public bool IsInstance(object value) => value != null && Type.IsInstanceOfType(value);

        /// <summary>Only methods the stand-in's own types declare by their Java name exist; the hidden ones the code probes do not.</summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
            => throw new NoSuchMethodException($"{Type.FullName}.{name}");

        public override bool Equals(object obj) => obj is Class other && other.Type == Type;

        public override int GetHashCode() => Type.GetHashCode();

        public override string ToString() => "class " + Type.FullName;
    }

    public sealed class Integer : Object
    {
        public static Class Type { get; } = Class.FromType(typeof(int));
    }

    public sealed class Float : Object
    {
        public static Class Type { get; } = Class.FromType(typeof(float));
    }

    /// <summary>Java's CharSequence.</summary>
    public interface ICharSequence : IEnumerable<char>, IDisposable
    {
        char CharAt(int index);
        int Length();
        ICharSequence SubSequenceFormatted(int start, int end);
        string ToString();
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class AbstractMethodError : Throwable
    {
        public AbstractMethodError() { }
        public AbstractMethodError(string message) : base(message) { }
    }

    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : Throwable
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class NoSuchMethodException : Throwable
    {
        public NoSuchMethodException(string message) : base(message) { }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        public object Invoke(object receiver, params object[] args) => null;
    }
}
