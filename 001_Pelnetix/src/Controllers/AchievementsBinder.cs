/*
 * Feeds a list of achievements to a collection view as one flat section with no headers, each row
 * showing one AchievementCollectionItem. The view asks for counts and item types, hands reusable
 * items to BindItem to fill, and reports taps back through OnItemActioned, which raises
 * RowActioned.
 */
using System;
using System.Collections.Generic;
using Pelnetix.Models;
using Pelnetix.Services;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
	public class AchievementsBinder : ICollectionViewBinder
	{
		public event EventHandler RowActioned;
		public List<Achievement> achievements = new List<Achievement>();

		public AchievementsBinder (List<Achievement> achievements)
		{
			this.achievements = achievements;
		}

		/// <summary>
		/// The row index maps straight onto the list index, and the item must be an
		/// AchievementCollectionItem, as GetTypeForItem declares.
		/// </summary>
		public void BindItem (ICollectionViewItem item, Position position)
		{
			(item as AchievementCollectionItem).Achievement = achievements[position.Row];
			(item as AchievementCollectionItem).Bind ();
		}

		public void BindSectionHeader (ICollectionViewItem item, int section) { }

		public bool DisplaySectionHeaders ()
		{
			return false;
		}

		public object GetDataForItem (Position position)
		{
			return achievements[position.Row];
		}

		public object GetDataForSectionHeader (int section) { return null; }

		public int GetItemCount (int section)
		{
			return achievements.Count;
		}

		public int GetSectionCount ()
		{
			return 1;
		}

		public Type GetTypeForItem (Position position)
		{
			return typeof (AchievementCollectionItem);
		}

		public Type GetTypeForSectionHeader (int section) { return null; }

		public void OnItemActioned (Position position)
		{
			if (RowActioned != null)
			{
				RowActioned.Invoke (this, new CollectionViewItemEventArgs (position));
			}
		}
	}
}
