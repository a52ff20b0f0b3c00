/*
 * A RecyclerView that sets grid layout-animation parameters for each child itself when it sits two
 * levels below an XCollectionView whose layout is a grid or staggered grid manager. In every other
 * case it uses the base behavior.
 */
namespace WelbeBex.Xplat.UI.Droid;

public class AnimationFriendlyRecyclerView : AndroidX.RecyclerView.Widget.RecyclerView
{
	public AnimationFriendlyRecyclerView(Android.Content.Context context) : base(context) { }

	protected override void AttachLayoutAnimationParameters(Android.Views.View child, Android.Views.ViewGroup.LayoutParams? @params, int index, int count)
	{
		if (Parent?.Parent is XCollectionView c
			&& c.Layout is { } collectionLayout
			&& (collectionLayout is AndroidX.RecyclerView.Widget.GridLayoutManager
				|| collectionLayout is AndroidX.RecyclerView.Widget.StaggeredGridLayoutManager))
		{
			// Reuses any grid parameters already on the child's layout params, and creates and
			// attaches new ones only when none exist.
			var layoutParams = (Android.Views.Animations.GridLayoutAnimationController.AnimationParameters?)@params!.LayoutAnimationParameters;
			if (layoutParams is null)
			{
				layoutParams = new Android.Views.Animations.GridLayoutAnimationController.AnimationParameters();
				@params.LayoutAnimationParameters = layoutParams;
			}

			layoutParams.Count = count;
			layoutParams.Index = index;

			layoutParams.ColumnsCount = collectionLayout.NumberOfColumns;
			layoutParams.RowsCount = (int)Math.Ceiling(count / (double)(collectionLayout.NumberOfColumns));

			// Children are counted from the last one backwards, so the grid fills from the bottom
			// right. With 5 children and 2 columns, RowsCount is 3; index 4 (inverted 0) gets
			// Column 1, Row 2, and index 0 (inverted 4) gets Column 1, Row 0.
			int invertedIndex = count - 1 - index;
			layoutParams.Column = collectionLayout.NumberOfColumns - 1 - (invertedIndex % collectionLayout.NumberOfColumns);
			layoutParams.Row = layoutParams.RowsCount - 1 - (invertedIndex / collectionLayout.NumberOfColumns);
			return;
		}

		base.AttachLayoutAnimationParameters(child, @params, index, count);
	}
}
