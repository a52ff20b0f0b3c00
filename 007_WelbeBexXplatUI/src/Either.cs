/*
 * Holds one of two values and treats a value equal to its type's default as absent, so an
 * Either<int?, X> built from 0 is left, but one built from null is neither left nor right.
 */
namespace WelbeBex.Xplat.UI;

public class Either<T, U> : IEquatable<Either<T, U>>
{
	private readonly T? one;
	private readonly U? two;

	public Either(T one)
	{
		this.one = one;
	}

	public Either(U two)
	{
		this.two = two;
	}

	public bool IsLeft()
	{
		return !EqualityComparer<T?>.Default.Equals(one, default);
	}

	public bool IsRight()
	{
		return !EqualityComparer<U?>.Default.Equals(two, default);
	}

	public V Match<V>(Func<T, V> left, Func<U, V> right)
	{
		// When neither side is set, the right branch runs with the default right value.
		return IsLeft() ? left(one!) : right(two!);
	}

	public override int GetHashCode()
	{
		return Match(left => one!.GetHashCode(), right => EqualityComparer<U?>.Default.GetHashCode(two!));
	}

	public bool Equals(Either<T, U>? other)
	{
		// Two instances are equal only when both hold a value on the same side; a left value is
		// compared with its own Equals.
		return Match(left => other!.Match(l => l!.Equals(left), r => false),
			right => other!.Match(l => false, r => EqualityComparer<U?>.Default.Equals(r, right)));
	}
}
