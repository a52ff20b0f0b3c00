/*
 * Lists sidekicks in a single headerless section and pairs each row with the quest its QuestID
 * points to. The quest list is searched at bind time, so it must already hold that quest when the
 * row is bound. Taps are passed on through RowActioned with the row's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Controllers
{
	public class SidekickBinder : ICollectionViewBinder
	{
		public event EventHandler<CollectionViewItemEventArgs> RowActioned;

		public List<Sidekick> Sidekicks = new List<Sidekick>();
		public List<Quest> Quests = new List<Quest>();

		public SidekickBinder (List<Sidekick> Sidekicks, List<Quest> Quests)
		{
			this.Sidekicks = Sidekicks;
			this.Quests = Quests;
		}

		/// <summary>
		/// FirstOrDefault gives a null Quest when no quest ID matches, and the item is bound with
		/// that null; when IDs repeat, the first matching quest in list order wins.
		/// </summary>
		public void BindItem (ICollectionViewItem item, Position position)
		{
			(item as SidekickCollectionItem).Sidekick = Sidekicks[position.Row];
			(item as SidekickCollectionItem).Quest = Quests.FirstOrDefault (q => q.ID == Sidekicks[position.Row].QuestID);
			(item as SidekickCollectionItem).Bind ();
		}

		public void BindSectionHeader (ICollectionViewItem item, int section) { }

		public bool DisplaySectionHeaders ()
		{
			return false;
		}

		public object GetDataForItem (Position position)
		{
			return Sidekicks[position.Row];
		}

		public object GetDataForSectionHeader (int section) { return null; }

		public int GetItemCount (int section)
		{
			return Sidekicks.Count;
		}

		public int GetSectionCount ()
		{
			return 1;
		}

		public Type GetTypeForItem (Position position)
		{
			return typeof (SidekickCollectionItem);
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
