/*
 * Layout settings for a collection view: direction, columns, insets and spacing. It offers a
 * per-section inset lookup and hooks called when a RecyclerView moves from or to this layout.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace WelbeBex.Xplat.UI
{
	public interface ICollectionViewLayout
	{
		Direction Direction { get; set; }

		Boolean ScrollingEnabled { get; set; }

		Int32 NumberOfColumns { get; set; }

		EdgeInsets SectionInset { get; set; }

		Single InteritemSpacing { get; set; }

		Single LineSpacing { get; set; }

		event Action<Int32, SectionInsetArgs> OnSectionInsets;

		EdgeInsets GetInsetForSection(Int32 section);

		void DidMoveFromLayout(RecyclerView recyclerView);
		void DidMoveToLayout(RecyclerView recyclerView);
	}

	public enum Direction
	{
		Horizontal,
		Vertical,
	}
}
