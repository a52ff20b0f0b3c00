/*
 * Wraps a Material TabLayout with two 0.5dp lines pinned to its top and bottom edges. Tab titles
 * are read from and inserted into the TabLayout through Items. Selecting a tab, by touch or
 * through SelectedItemPosition, raises SegmentChanged with that tab's position. The colour setters
 * convert cross-platform colours into the tab indicator, the tab text and the line backgrounds.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Google.Android.Material.Tabs;
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class MaterialTabBar : XContainerView, IMaterialTabBar
    {
		public TabLayout TabBar { get; }
		public FrameLayout BottomLine { get; }
		public FrameLayout TopLine { get; }

		public const int DefaultHeight = 48;

        public event EventHandler<TabBarItemSelectedEventArgs>? SegmentChanged;

		public MaterialTabBar(global::Android.Content.Context context) : base(context)
		{
			TabBar = new TabLayout(context);
			// TabSelected fires only when a different tab becomes selected, not when the current
			// tab is reselected.
			TabBar.TabSelected += (s, e) => SegmentChanged?.Invoke(this, new TabBarItemSelectedEventArgs(e.Tab.Position));
			AddView(TabBar, -1, -2);

			BottomLine = new FrameLayout(context);
			// Gravity pins each 0.5dp strip to the bottom or top edge of the container.
			this.AddView(BottomLine, -1, 0.5f.dp(), config => config.Gravity = global::Android.Views.GravityFlags.Bottom);

			TopLine = new FrameLayout(context);
			this.AddView(TopLine, -1, 0.5f.dp(), config => config.Gravity = global::Android.Views.GravityFlags.Top);
		}

		public string[] Items
		{
			get
			{
				var itemsList = new List<string>();

				// The null-forgiving operator assumes every tab was created with text, as the
				// setter does.
				for (var i = 0; i < TabBar.TabCount; i++)
					itemsList.Add(TabBar.GetTabAt(i).Text!);

				return itemsList.ToArray();
			}
			set
			{
				// Tabs are inserted at positions 0, 1, 2 in array order, ahead of any tabs already
				// present. For example, setting ["X","Y"] on a bar holding ["A"] gives
				// ["X","Y","A"].
				var i = 0;
				foreach (var item in value)
				{
					var tab = TabBar.NewTab().SetText(item)!;
					TabBar.AddTab(tab, i);

					i++;
				}
			}
		}
		
		public int SelectedItemPosition 
		{ 
			get { return TabBar.SelectedTabPosition;  } 
			set
			{
				// The value must be a valid tab index. Selecting a tab that is not already
				// selected also raises SegmentChanged through the TabSelected handler.
				TabBar.GetTabAt(value).Select();
			}
		}
		/// <summary>
		/// Each colour goes through its ARGB hex string and Color.ParseColor to become an Android
		/// colour int.
		/// </summary>
		public WelbeBex.Xplat.UI.Colour SelectedItemTintColour { set { TabBar.SetSelectedTabIndicatorColor((int)global::Android.Graphics.Color.ParseColor(value.ToARGBHexString())); } }
		/// <summary>
		/// The second argument comes from the default colour of the current text colour list.
		/// </summary>
		public WelbeBex.Xplat.UI.Colour UnSelectedItemTintColour { set { TabBar.SetTabTextColors((int)global::Android.Graphics.Color.ParseColor(value.ToARGBHexString()), TabBar.TabTextColors!.DefaultColor); } }
		/// <summary>
		/// Normal tab text uses the brand FieldText colour, and the given value colours the
		/// selected tab's text.
		/// </summary>
		public WelbeBex.Xplat.UI.Colour TintColour { set { TabBar.SetTabTextColors(
			(int)global::Android.Graphics.Color.ParseColor(BrandColour.FieldText.ToARGBHexString()),
			(int)global::Android.Graphics.Color.ParseColor(value.ToARGBHexString())); 
		} }

		public WelbeBex.Xplat.UI.Colour BottomLineColour { set { BottomLine.SetBackgroundColor(value); } }
		public WelbeBex.Xplat.UI.Colour TopLineColour { set { TopLine.SetBackgroundColor(value); } }
	}
}
