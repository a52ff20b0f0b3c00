/*
 * Adapts a DeclarativeDataSource and a set of optional supplementary interfaces to the collection
 * view's binder contracts. Counts, types and data for sections and items are read from the data
 * source. Item lifecycle, scroll and selection calls are forwarded to the registered helpers, and
 * taps go to the actioned callback. The data source can be swapped with SetData and is cleared on
 * Dispose.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI.Droid;

namespace WelbeBex.Xplat.UI.Droid
{
	internal class DeclarativeBinder
		: ICollectionViewBinder,
		  ICollectionViewItemLifecycleBinder,
		  ICollectionViewSupplementaryInterface,
		  ICollectionViewScrollDelegate,
		  ICollectionViewItemSelectionBinder,
		  IDisposable
	{
		private DeclarativeDataSource dataSource;
		private Action<ItemBinder, Position> actioned;
		private readonly List<ICollectionViewItemLifecycleBinder> lifecycleBinders;
		private readonly ICollectionViewItemSelectionBinder selectionBinder;
		private readonly ICollectionViewScrollDelegate scrollDelegate;

		internal DeclarativeBinder(DeclarativeDataSource dataSource, Action<ItemBinder, Position> actioned, Dictionary<Type, List<ICollectionViewSupplementaryInterface>> supplementaryInterfaces)
		{
			this.dataSource = dataSource;
			this.actioned = actioned;

			// Every lifecycle binder registered under this key is kept once Distinct removes
			// repeats, so one binder added twice is called once per event. With no key the list is
			// empty, never null. Each entry must implement the interface, or Cast throws when
			// ToList enumerates.
			this.lifecycleBinders =
				supplementaryInterfaces.GetValueOrDefault(typeof(ICollectionViewItemLifecycleBinder))
					?.Distinct()
					.Cast<ICollectionViewItemLifecycleBinder>()
					.ToList()
				?? new List<ICollectionViewItemLifecycleBinder>();

			// Only the first selection binder is used. The field stays null when none is
			// registered, and the selection members below test for that.
			this.selectionBinder = supplementaryInterfaces.GetValueOrDefault(typeof(ICollectionViewItemSelectionBinder))
					?.Distinct()
					.Cast<ICollectionViewItemSelectionBinder>()
					.FirstOrDefault();

			this.scrollDelegate = supplementaryInterfaces.GetValueOrDefault(typeof(ICollectionViewScrollDelegate))
					?.Cast<ICollectionViewScrollDelegate>()
					.FirstOrDefault();
		}

		public void SetData(DeclarativeDataSource data)
		{
			this.dataSource = data;
		}

		/// <summary>
		/// Returns 0 when no data source has been set.
		/// </summary>
		public int GetSectionCount()
		{
			return dataSource?.Keys.Count()
				?? 0;
		}

		/// <summary>
		/// Match yields typeof(Exception) from its first branch and the section key's ItemType from
		/// its second.
		/// </summary>
		public Type GetTypeForSectionHeader(int section)
		{
			return dataSource.Keys.ElementAtOrDefault(section)
				.Match(
					_ => typeof(Exception),
					ic => ic.ItemType
				);
		}

		public bool DisplaySectionHeaders()	
		{
			return dataSource.DisplaySections;
		}
		
		public object GetDataForSectionHeader(int section)
		{
			return dataSource.Keys.ElementAtOrDefault(section)
				.Match(
					_ => null,
					ic => ic
				);
		}

		public void BindSectionHeader(ICollectionViewItem item, int section)
		{
		}

		public int GetItemCount(int section)
		{
			// Both the data source and a missing section are null-checked, so an unknown section
			// counts as 0 items.
			return this.dataSource?.GetValueOrDefault(section)?.Count()
				?? 0;
		}

		/// <summary>
		/// Unlike GetItemCount this has no null handling, so the position must lie within the
		/// counts reported above.
		/// </summary>
		public Type GetTypeForItem(Position position)
		{
			return this.dataSource.GetValueOrDefault(position.Section).ElementAtOrDefault(position.Row).ItemType;
		}

		public object GetDataForItem(Position position)
		{
			return this.dataSource.GetValueOrDefault(position.Section).ElementAtOrDefault(position.Row);
		}

		public void BindItem(ICollectionViewItem item, Position position)
		{

		}

		public void OnItemActioned(Position position)
		{
			// Data that is not an ItemBinder reaches the callback as null. After Dispose the
			// callback is null and nothing is invoked.
			actioned?.Invoke(this.GetDataForItem(position) as ItemBinder, position);
		}

		public void OnItemAppeared(ICollectionViewItem item, Position position)
		{
			this.lifecycleBinders.ForEach(binder => binder.OnItemAppeared(item, position));
		}

		public void OnItemDisappeared(ICollectionViewItem item, Position position)
		{
			this.lifecycleBinders.ForEach(binder => binder.OnItemDisappeared(item, position));
		}

		public void Scrolled(ICollectionView collectionView, ScrollDirection direction)
		{
			scrollDelegate?.Scrolled(collectionView, direction);
		}

		public bool ShouldScrollToTop(ICollectionView collectionView)
		{
			// With no scroll delegate, scrolling to top is allowed.
			return scrollDelegate?.ShouldScrollToTop(collectionView) ?? true;
		}

		bool ICollectionViewItemSelectionBinder.BinderEnabled => selectionBinder != null;
		public bool AnimateSelections() => selectionBinder != null && selectionBinder.AnimateSelections();
		public bool SelectionEnabled(Position position) => selectionBinder != null && selectionBinder.SelectionEnabled(position);
		/// <summary>
		/// These members call selectionBinder without a null check, so they rely on BinderEnabled
		/// being true.
		/// </summary>
		public bool AllowsMultipleSelection() => selectionBinder.AllowsMultipleSelection();
		public SelectionFallthrough Fallthrough(Position position) => selectionBinder.Fallthrough(position);
		public Position[] ShouldSelectItems(Position position, Position[] currentlySelected) => selectionBinder.ShouldSelectItems(position, currentlySelected);
		public void OnItemSelected(ICollectionViewItem item, Position position) => selectionBinder.OnItemSelected(item, position);
		public Position[] ShouldDeselectItems(Position position, Position[] currentlySelected) => selectionBinder.ShouldDeselectItems(position, currentlySelected);
		public void OnItemDeselected(ICollectionViewItem item, Position position) => selectionBinder.OnItemDeselected(item, position);

		public void Dispose()
		{
			// Clear acts on the data source instance that was passed in, so any other holder of it
			// sees it emptied.
			dataSource.Clear();
			actioned = null;
		}
	}
}
