/*
 * Base for linear snap helpers that expose a settable scroll direction for subclasses to
 * implement.
 */
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI.Droid;

public abstract class DirectionalLinearSnapHelper : LinearSnapHelper
{
	public abstract ScrollDirection ScrollDirection { get; set; }
}
