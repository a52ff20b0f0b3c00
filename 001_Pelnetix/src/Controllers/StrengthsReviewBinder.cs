/*
 * Shows a list of strengths in one headerless section where each row can be expanded or collapsed.
 * A bool list parallel to the strengths records each row's collapsed state. Tapping a row flips
 * its flag and raises RowActioned so the owner can redraw it.
 */
using System;

using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Services;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
	public class StrengthsReviewBinder : ICollectionViewBinder
	{
		public event EventHandler RowActioned;
		public event EventHandler NeedsLayout;

		public List<Strength> strengths
		{
			get
			{
				return _strengths;
			}
			// Replacing the list resets every row to collapsed, which keeps the flag list the same
			// length as the strengths.
			set
			{
				_strengths = value;
				ResetSelections ();
			}
		}
		private List<Strength> _strengths = new List<Strength>();
		private List<bool> isCollapsedList = new List<bool>();

		public StrengthsReviewBinder (List<Strength> strengths)
		{
			this.strengths = strengths;
			ResetSelections ();
		}

		public void ResetSelections ()
		{
			isCollapsedList.Clear ();

			foreach (var s in strengths)
			{
				isCollapsedList.Add (true);
			}
		}

		public void BindItem (ICollectionViewItem item, Position position)
		{
			(item as StrengthReviewCollectionItem).Strength = strengths[position.Row];
			(item as StrengthReviewCollectionItem).Collapsed = isCollapsedList[position.Row];
			(item as StrengthReviewCollectionItem).Bind ();
		}

		public void BindSectionHeader (ICollectionViewItem item, int section) { }

		public bool DisplaySectionHeaders ()
		{
			return false;
		}

		public object GetDataForItem (Position position)
		{
			// The item data is a (Strength, bool) value tuple, so callers reading it must unpack
			// both parts.
			return (strengths[position.Row], isCollapsedList[position.Row]);
		}

		public object GetDataForSectionHeader (int section) { return null; }

		public int GetItemCount (int section)
		{
			return strengths.Count;
		}

		public int GetSectionCount ()
		{
			return 1;
		}

		public Type GetTypeForItem (Position position)
		{
			return typeof (StrengthReviewCollectionItem);
		}

		public Type GetTypeForSectionHeader (int section) { return null; }

		/// <summary>
		/// The flag is flipped before the event fires, so a handler that rebinds the row sees the
		/// new state: a collapsed row (true) becomes false and binds expanded.
		/// </summary>
		public void OnItemActioned (Position position)
		{
			isCollapsedList[position.Row] = !isCollapsedList[position.Row];

			RowActioned?.Invoke (this, new CollectionViewItemEventArgs (position));
		}
	}
}
