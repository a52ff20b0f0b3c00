/*
 * Binds a list of strengths to StrengthsCollectionItem rows in a single section without headers.
 * The list is used as given, with the row index as the list index, and GetItemCount reads its
 * current Count. A tapped row is reported through RowActioned with its position only.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
	public class SuperpowersBinder : ICollectionViewBinder
	{
		public event EventHandler RowActioned;
		public List<Strength> strengths = new List<Strength>();

		public SuperpowersBinder (List<Strength> strengths)
		{
			this.strengths = strengths;
		}

		public void BindItem (ICollectionViewItem item, Position position)
		{
			(item as StrengthsCollectionItem).Strength = strengths[position.Row];
			(item as StrengthsCollectionItem).Bind ();
		}

		public void BindSectionHeader (ICollectionViewItem item, int section) { }

		public bool DisplaySectionHeaders ()
		{
			return false;
		}

		public object GetDataForItem (Position position)
		{
			return strengths[position.Row];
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
			return typeof (StrengthsCollectionItem);
		}

		public Type GetTypeForSectionHeader (int section) { return null; }

		/// <summary>
		/// The event carries the position, not the strength, so handlers look up the row through
		/// GetDataForItem or their own list.
		/// </summary>
		public void OnItemActioned (Position position)
		{
			if (RowActioned != null)
			{
				RowActioned.Invoke (this, new CollectionViewItemEventArgs (position));
			}
		}
	}
}
