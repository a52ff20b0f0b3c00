/*
 * An immutable value of four insets, left, top, right and bottom, compared by value.
 */
namespace WelbeBex.Xplat.UI
{
    public readonly record struct EdgeInsets(int Left, int Top, int Right, int Bottom);
}
