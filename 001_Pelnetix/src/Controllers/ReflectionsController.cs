/*
 * Lists the user's saved reflections, grouped by GroupId with the newest group first, under a
 * button that opens AddReflectionController for a new entry. OnViewLoadedShared builds the button,
 * collection view and ReflectionsBinder, and it subscribes to FlowManager's reflections-added
 * list. OnViewLoadedNative then places those same views in a scrolling constraint layout, so it
 * depends on the shared step having created them. Tapping a row opens that group for editing, and
 * the binder's delete button goes through a confirm alert to a server delete. A successful delete
 * or a reflections-added notification rebuilds the grouping and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelnetix.Models;
using Pelnetix.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using ConstraintLayout = AndroidX.ConstraintLayout.Widget.ConstraintLayout;

using Constraints = AndroidX.ConstraintLayout.Widget.ConstraintSet;

namespace Pelnetix.Controllers
{
	public class ReflectionsController : ViewController
	{
		ConstraintLayout layout;
		AndroidX.Core.Widget.NestedScrollView scrollView;
		System.Threading.CancellationTokenSource cancellationTokenSource;

		BigButton addReflectionButton;

		ICollectionView reflectionsCollectionView;
		ICollectionViewLayout reflectionsCollectionLayout;

		ReflectionsBinder reflectionsBinder;

		public override void OnViewLoadedNative()
		{
			base.OnViewLoadedNative();

			AddSubviewsNative();
			ConfigureConstraintsNative();
		}

		/// <summary>
		/// Builds the hierarchy root view &gt; scroll view &gt; constraint layout &gt; (button,
		/// list). It also turns off child clipping on the list and the layout, so their children
		/// may draw past their own bounds.
		/// </summary>
		void AddSubviewsNative()
		{
			layout = new ConstraintLayout(Activity);
			layout.Id = Android.Views.View.GenerateViewId();

			scrollView = new AndroidX.Core.Widget.NestedScrollView(Activity);
			scrollView.Id = Android.Views.View.GenerateViewId();

			// The button sits inside the scroll view, so it scrolls away with the list rather than
			// staying pinned.
			layout.AddViews(addReflectionButton.AsNative(), reflectionsCollectionView.AsNative());
			scrollView.AddView(layout, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
			View.AddView(scrollView, Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

			((Android.Views.ViewGroup)reflectionsCollectionView.AsNative()).SetClipChildren(false);
			((Android.Views.ViewGroup)layout).SetClipChildren(false);
		}

		/// <summary>
		/// The button is pinned to the top and both sides with Padding2 margins, at a fixed 58dp
		/// height. The list starts Padding below it, spans the full width, ends Padding2 above the
		/// bottom and takes its content height, so it grows inside the scroll view.
		/// </summary>
		void ConfigureConstraintsNative()
		{
			var constraints = new Constraints();

			constraints.Connect(addReflectionButton.AsNative().Id, Constraints.Top, layout.Id, Constraints.Top, Constants.Padding2);
			constraints.Connect(addReflectionButton.AsNative().Id, Constraints.Right, layout.Id, Constraints.Right, Constants.Padding2);
			constraints.Connect(addReflectionButton.AsNative().Id, Constraints.Left, layout.Id, Constraints.Left, Constants.Padding2);
			constraints.ConstrainHeight(addReflectionButton.AsNative().Id, DroidExtensions.dp(58));

			constraints.Connect(reflectionsCollectionView.AsNative().Id, Constraints.Top, addReflectionButton.AsNative().Id, Constraints.Bottom, Constants.Padding);
			constraints.Connect(reflectionsCollectionView.AsNative().Id, Constraints.Right, layout.Id, Constraints.Right);
			constraints.Connect(reflectionsCollectionView.AsNative().Id, Constraints.Left, layout.Id, Constraints.Left);
			constraints.Connect(reflectionsCollectionView.AsNative().Id, Constraints.Bottom, layout.Id, Constraints.Bottom, Constants.Padding2);
			constraints.ConstrainHeight(reflectionsCollectionView.AsNative().Id, Constraints.WrapContent);

			constraints.ApplyTo(layout);
		}

		void ScrollToTopNative()
		{
			scrollView.SmoothScrollTo(0, 0);
		}

		/// <summary>
		/// Rebuilt from App.UserData on every read. It groups entries by GroupId and orders the
		/// groups newest first by their first entry's CreationDate. GroupBy never yields an empty
		/// group, so First() cannot throw. For example, groups whose first entries date from day 5
		/// and day 9 come out day 9, then day 5.
		/// </summary>
		Dictionary<string, List<UserReflection>> dictionary
		{
			get
			{
				return App.UserData.UserReflections
					.GroupBy(data => data.GroupId)
						.ToDictionary(x => x.Key, x => x.ToList())
						.OrderByDescending(e => e.Value.First().CreationDate)
						.ToDictionary(x => x.Key, x => x.Value);
			}
		}

		/// <summary>
		/// The same tab image is tinted Stone2 when unselected and Orange1 when selected.
		/// </summary>
		public ReflectionsController()
		{
			TabBarItem.Image = Image.FromBundle("tab_reflections").TintedImage(BrandColour.Stone2);
			TabBarItem.SelectedImage = Image.FromBundle("tab_reflections").TintedImage(BrandColour.Orange1);
			TabBarItem.Title = Strings.TabLabelReflections;
			NavigationItem.Title = Strings.ReflectionsControllerTitle;
		}

		public override void OnViewLoadedShared()
		{
			base.OnViewLoadedShared();

			CreateViews();

			// Paired with the removal in OnViewUnloadedShared, so the listener is dropped when the
			// view unloads.
			FlowManager.ReflectionsAddedListeners.Add(ReflectionsAdded);
		}

		public override void OnViewUnloadedShared()
		{
			base.OnViewUnloadedShared();
			FlowManager.ReflectionsAddedListeners.Remove(ReflectionsAdded);
		}

		public override void OnViewAppearedShared(bool animated)
		{
			base.OnViewAppearedShared(animated);
			AnalyticsHelper.LogScreenView("Reflections");
			Mixpanel.Instance.Track("Reflections Screen Viewed", new
			{
				OperatingSystem = App.Instance.OperatingSystemName,
				UserId = Mixpanel.Instance.DistinctId
			});
		}

		void CreateViews()
		{
			View.BackgroundColour = BrandColour.Blank;

			addReflectionButton = this.CreateView<BigButton>(view =>
			{
				view.Style = ButtonStyle.FilledOrangeWithShadow;
				view.Text = "ADD A REFLECTION";
				view.Actioned += AddReflectitionActioned;
			});


			reflectionsCollectionLayout = new VerticalTableLayout(Activity) { InteritemSpacing = 12, LineSpacing = 12, SectionInset = new EdgeInsets(16, 0, 16, 0) };

			reflectionsCollectionView = this.CreateView<XCollectionView>(cv =>
			{
				cv.BackgroundColour = Colour.Transparent;
				cv.Layout = reflectionsCollectionLayout;
				cv.WrapContent = true;
			});

			// The binder gets the grouped reflections and one flat quest list: the main quests
			// followed by the quests of every mini-quest category.
			reflectionsBinder = new ReflectionsBinder(dictionary, AppData.Quests.Concat(AppData.MiniQuestCategories.SelectMany(c => c.Quests)).ToList());
			reflectionsBinder.RowActioned += (sender, e) =>
			{
				var args = e as CollectionViewItemEventArgs;
				// Recomputes the grouping and opens the group at the tapped row index.
				var addReflection = new AddReflectionController(dictionary.ElementAt(args.Position.Row).Value);
				NavigationController.PushController(addReflection, true);
			};
			reflectionsBinder.DeleteButtonActioned += DeleteReflectitionActioned;
			// Refreshes only the reported item instead of the whole list.
			reflectionsBinder.ReloadNeeded += (s, e) =>
			{
				var args = e as CollectionViewItemEventArgs;
				reflectionsCollectionView.ReloadItemAtPosition(args.Position, true, false);
			};

			reflectionsCollectionView.Adapter = new XCollectionViewAdapter(reflectionsBinder);
		}

		void AddReflectitionActioned(object sender, EventArgs e)
		{
			var addReflection = new AddReflectionController();
			NavigationController.PushController(addReflection, true);
		}

		void ReflectionsAdded(ActionLoggedEventArgs args)
		{
			Reload();
		}

		void DeleteReflectitionActioned(object sender, ActionLoggedEventArgs e)
		{
			// Delete passes the event's group of reflections to DeleteAction; Cancel only hides
			// the alert.
			var deleteAlert = new Alert()
			{
				Title = "Are you sure you want to delete this reflection?",
				Mode = AlertMode.Alert,
				Cancellable = true,
				SecondaryButtons = new[] {
					new Alert.Button { Label = "Delete",Handler = () =>   DeleteAction(e.Reflections), Type = Alert.ButtonType.Destructive },
					new Alert.Button { Label = "Cancel", Handler = () => this.HideAlert() , Type = Alert.ButtonType.Ok }
				}
			};

			deleteAlert.Open(this);
		}

		/// <summary>
		/// Deletes every reflection in the group by ID in one call, and each call replaces the
		/// token source field. On a non-null Error it returns without reloading, so the group stays
		/// listed.
		/// </summary>
		private async void DeleteAction(List<UserReflection> userReflections)
		{
			cancellationTokenSource = new System.Threading.CancellationTokenSource();
			var deleteReflection = await AppData.DeleteActionReflection(userReflections.Select(r => r.ID).ToArray(), cancellationTokenSource.Token);
			if(deleteReflection.Error != null)
			{
				return;
			}

			Reload();
		}

		void Reload()
		{
			// The binder keeps its own reference, so it must get a fresh grouping before the
			// reload or it redraws old data.
			reflectionsBinder.reflections = dictionary;
			reflectionsCollectionView.Reload();
		}

	}
}
