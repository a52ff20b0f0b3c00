/*
 * Shows grouped user reflections in a collection view, one row per dictionary entry, with a
 * per-row expand flag kept beside the data. Setting reflections rebuilds that flag list so its
 * length matches the entry count. BindItem hands each row its reflections and the quest list, and
 * routes the row's delete and show-more actions out through DeleteButtonActioned and ReloadNeeded.
 * Rows are read by position with ElementAt, so row order follows the dictionary's enumeration
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using Pelnetix.Views;

namespace Pelnetix.Controllers
{
	public class ReflectionsBinder : ICollectionViewBinder
	{
		public event EventHandler RowActioned;
		public event EventHandler<ActionLoggedEventArgs> DeleteButtonActioned;

		List<Quest> Quests;

		public Dictionary<string, List<UserReflection>> reflections
		{
			get
			{
				return _reflections;
			}
			// Every entry starts with its flag false and flags from a previous list are dropped,
			// so flag index and entry index stay aligned.
			set
			{
				_reflections = value;
				isCollapsedList.Clear ();
				
				foreach (var item in value)
				{
					isCollapsedList.Add(false);
				}
			}
		}

		Dictionary<string, List<UserReflection>> _reflections = new Dictionary<string, List<UserReflection>>();
		List<bool> isCollapsedList = new List<bool>();
		public event EventHandler<CollectionViewItemEventArgs> ReloadNeeded;

		public ReflectionsBinder (Dictionary<string, List<UserReflection>> reflections, List<Quest> Quests)
		{
			this.reflections = reflections;
			this.Quests = Quests;
		}

		public void BindItem (ICollectionViewItem item, Position position)
		{
			var listview = (item as ReflectionCollectionItem);
			(item as ReflectionCollectionItem).UserReflections = reflections.ElementAt (position.Row).Value;
			
			listview.Quests = Quests;

			// The forwarding handler is removed before it is added, so a reused item holds it once.
			listview.DeleteButtonActioned -= OnItemDeleteButtonActioned;
			listview.DeleteButtonActioned += OnItemDeleteButtonActioned;
			// The lambda captures this binding's position; a tap flips that row's flag and asks
			// the owner to reload the row so the new state is drawn.
			listview.ShowMoreInfoActioned = () =>
			{
				isCollapsedList[position.Row] = !isCollapsedList[position.Row];
				ReloadNeeded.Invoke (this, new CollectionViewItemEventArgs (position));
			};

			listview.ShouldShowAllReflections = isCollapsedList[position.Row];

			listview.Bind ();
		}

		void OnItemDeleteButtonActioned (object sender, ActionLoggedEventArgs e)
		{
			DeleteButtonActioned?.Invoke (sender, e);
		}

		public void BindSectionHeader (ICollectionViewItem item, int section)
		{

		}

		public bool DisplaySectionHeaders ()
		{
			return false;
		}

		public object GetDataForItem (Position position)
		{
			return reflections.ElementAt (position.Row);
		}

		public object GetDataForSectionHeader (int section)
		{
			return null;
		}

		public int GetItemCount (int section)
		{
			return reflections.Count;
		}

		public int GetSectionCount ()
		{
			return 1;
		}

		public Type GetTypeForItem (Position position)
		{
			return typeof (ReflectionCollectionItem);
		}

		public Type GetTypeForSectionHeader (int section)
		{
			return null;
		}

		public void OnItemActioned (Position position)
		{
			RowActioned?.Invoke (this, new CollectionViewItemEventArgs (position));
		}
	}
}
