// Stand-in of the Android host: the Java side (java.lang.Object with Java value equality, boxed values, strings)
// and the Android.Runtime cast helper.
using Android.Runtime;

namespace Java.Lang
{
	public interface ICharSequence
	{
	}

	public class Object : IJavaObject, IDisposable
	{
		public IntPtr Handle => IntPtr.Zero;

		// java.lang.Object.equals: identity, overridden by the boxed value types below
		public virtual bool Equals(Object? obj) => ReferenceEquals(this, obj);

		public override bool Equals(object? obj) => obj is Object other && Equals(other);

		public override int GetHashCode() => base.GetHashCode();

		public void Dispose()
		{
		}

		public static implicit operator Object(bool value) => new Boxed(value);

		public static implicit operator Object(int value) => new Boxed(value);

		public static implicit operator Object?(string? value) => value == null ? null : new String(value);

		public static explicit operator int(Object value) => value is Boxed { Value: int i } ? i : throw new InvalidCastException($"{value} is not a java.lang.Integer");

		public static explicit operator bool(Object value) => value is Boxed { Value: bool b } ? b : throw new InvalidCastException($"{value} is not a java.lang.Boolean");
	}

	// java.lang.Boolean / java.lang.Integer: equal only to a boxed value of the same type
	internal sealed class Boxed : Object
	{
		internal readonly object Value;

		internal Boxed(object value) => Value = value;

		public override bool Equals(Object? obj) => obj is Boxed other && Value.Equals(other.Value);

		public override int GetHashCode() => Value.GetHashCode();

		public override string ToString() => Value is bool b ? (b ? "true" : "false") : Value.ToString()!;
	}

	public sealed class String : Object, ICharSequence
	{
		private readonly string _mValue;

		public String(string value) => _mValue = value;

		public override bool Equals(Object? obj) => obj is String other && other._mValue == _mValue;

		public override int GetHashCode() => _mValue.GetHashCode();

		public override string ToString() => _mValue;
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
	}
}

namespace Android.Runtime
{
	public interface IJavaObject
	{
		IntPtr Handle { get; }
	}

	public static class Extensions
	{
		// null stays null, a peer of the type is itself, anything else is a failed Java cast
		public static TResult? JavaCast<TResult>(this IJavaObject? instance) where TResult : class, IJavaObject
		{
			if (instance == null) return null;
			return instance as TResult ?? throw new InvalidCastException($"{instance.GetType().Name} cannot be cast to {typeof(TResult).Name}");
		}
	}
}
