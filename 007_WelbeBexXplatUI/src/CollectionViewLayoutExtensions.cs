/*
 * Maps a layout's spacing and insets onto its scroll direction. "Starting" and "ending" lie along
 * the scroll axis, while "leading" and "trailing" lie across it. Vertical keeps the raw values,
 * and any other direction swaps them.
 */
using WelbeBex.Xplat.UI;

namespace WelbeBex.Xplat.UI
{
    public static class CollectionViewLayoutExtensions
    {
        public static float GetInteritemSpacing(this ICollectionViewLayout layout)
        {
            // For a non-vertical layout with InteritemSpacing 4 and LineSpacing 10, this returns
            // 10.
            return layout.Direction == Direction.Vertical ? layout.InteritemSpacing : layout.LineSpacing;
        }

        public static float GetLineSpacing(this ICollectionViewLayout layout)
        {
            return layout.Direction == Direction.Vertical ? layout.LineSpacing : layout.InteritemSpacing;
        }

        public static float GetStartingInset(this ICollectionViewLayout layout)
        {
            // A vertical layout starts at the top inset; any other direction starts at the left.
            return layout.Direction == Direction.Vertical ? layout.SectionInset.Top : layout.SectionInset.Left;
        }

        public static float GetEndingInset(this ICollectionViewLayout layout)
        {
            return layout.Direction == Direction.Vertical ? layout.SectionInset.Bottom : layout.SectionInset.Right;
        }

        public static float GetLeadingInset(this ICollectionViewLayout layout)
        {
            return layout.Direction == Direction.Vertical ? layout.SectionInset.Left : layout.SectionInset.Top;
        }

        public static float GetTrailingInset(this ICollectionViewLayout layout)
        {
            return layout.Direction == Direction.Vertical ? layout.SectionInset.Right : layout.SectionInset.Bottom;
        }
    }
}
