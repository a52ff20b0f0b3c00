/*
 * Shows one module as an expandable card. The header holds an icon-and-time column, the title and
 * a chevron. The content area below it holds a description, then either a "log" button or the
 * user's notes button and reflections. Tapping the header toggles Collapsed, and each change to
 * Collapsed, HasLoggedAction or UpdateNote re-runs UpdateUINative, which recomputes every
 * visibility and rewires how the content area hangs below the header. Construction order matters:
 * Initialise creates the child views, the constructor arranges them, SetConstraints applies the
 * base layout, and setting Collapsed draws the first state. Assigning UserReflections rebuilds the
 * reflection labels and ends the list with a row holding the last-edit date and delete and edit
 * buttons. Button taps go to FlowManager.Shared.UpdateAction or raise MyNotesActioned.
 */
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static WelbeBex.Xplat.UI.Droid.DroidExtensions;
using Image = WelbeBex.Xplat.UI.Image;
using Android.Views;
using Color = Android.Graphics.Color;
using Path = System.IO.Path;
using Pelnetix.Helpers;
namespace Pelnetix.Views;

public class ActionView : XContainerView
{
	private ConstraintLayout constraintLayout;
	
	LinearLayout reflectionsContainer;
	LinearLayout horizontalContainer;
	LinearLayout verticalContainer;

	ILabel description;

	/// <summary>
	/// Starts true so the card opens collapsed; the constructor still assigns Collapsed to apply
	/// the matching layout.
	/// </summary>
	bool _collapsed = true;
	public Module Module;
	/// <summary>
	/// Stays null until UserReflections is assigned, and ReloadUserReflections does nothing while
	/// it is null.
	/// </summary>
	List<UserReflection> _userReflections = null;
	bool _hasLoggedAction = false;

	IImageView iconView;
	ILabel timeLabel;
	ILabel showTitle;
	IImageView arrowIcon;
	IContainerView contentContainer;
	IContainerView separator;
	IContainerView descriptionSeparator;
	BigButton logActionButton;
	IImageButton deleteButton;
	ILabel lastEditTitle;
	IImageButton editButton;
	LeftAlignedIconButton myNotesButton;
	XControl clickableView;
	/// <summary>
	/// Parallel to reflectionsDescriptions and to UserReflections: index i in each list belongs to
	/// the same reflection, which ReloadUserReflectionsNative relies on.
	/// </summary>
	List<ILabel> reflectionsTitles = new List<ILabel>();
	List<ILabel> reflectionsDescriptions = new List<ILabel>();

	/// <summary>
	/// Initialise must run first, because every line below reads the child views it creates.
	/// </summary>
	public ActionView(Module module) : base(App.Activity)
	{
		Module = module;

		Initialise();

		constraintLayout = new ConstraintLayout(App.Activity);
		constraintLayout.Id = Android.Views.View.GenerateViewId();

		constraintLayout.Id = Android.Views.View.GenerateViewId();

		reflectionsContainer = new LinearLayout(App.Activity);
		reflectionsContainer.Orientation = Orientation.Vertical;
		reflectionsContainer.Id = Android.Views.View.GenerateViewId();

		verticalContainer = new LinearLayout(App.Activity);
		verticalContainer.Orientation = Orientation.Vertical;
		verticalContainer.Id = Android.Views.View.GenerateViewId();

		horizontalContainer = new LinearLayout(App.Activity);
		horizontalContainer.Orientation = Orientation.Horizontal;
		// In these AddView calls, -1 and -2 are Android's MATCH_PARENT and WRAP_CONTENT sizes.
		horizontalContainer.AddView(lastEditTitle.AsNative(), -2, -2,
			config => {
				config.Gravity = GravityFlags.CenterHorizontal;
			});

		// A zero-width Space with weight 1 takes all spare width, which pushes the delete and edit
		// buttons to the right end of the row.
		horizontalContainer.AddView(new Space(App.Activity), 0, dp(25), 1.0f,
			config => {
			});

		horizontalContainer.AddView(deleteButton.AsNative(), dp(25), dp(25), 
			config => {
				config.RightMargin = dp(10);
			});

		horizontalContainer.AddView(editButton.AsNative(), dp(25), dp(25), 
			config => {
			});

		verticalContainer.AddView(iconView.AsNative(), dp(25), dp(25),
			config => {
			});

		verticalContainer.AddView(timeLabel.AsNative(), -2, -2,
			config => {
			});

		AddView(constraintLayout, -1, -1);
		// clickableView is added after the header views, so it is drawn above them and gets
		// touches first across the whole header.
		constraintLayout.AddViews(verticalContainer, arrowIcon.AsNative(), showTitle.AsNative(), contentContainer.AsNative(), reflectionsContainer, description.AsNative(), separator.AsNative(), logActionButton.AsNative(), descriptionSeparator.AsNative(), clickableView.AsNative(), myNotesButton.AsNative());

		// Clips children to an outline with corners of radius dp(10), so nothing draws past the
		// rounded card edge.
		AsNative().ClipToOutline = true;
		AsNative().OutlineProvider = new RoundedCornerOutlineProvider(dp(10));

		SetConstraints();

		// Runs UpdateUINative for the first time; without it the header-to-content links would not
		// exist yet.
		Collapsed = true; //Starts collapsed
	}

	void SetupViewsNative()
	{
		// Links tapped in the module intro HTML are passed to App.Instance.HtmlLinkActioned
		// instead of being handled by the label.
		description = this.CreateView<ILabel>(view =>
		{
			view.MaximumLines = 0;
			view.TextColour = BrandColour.Stone1;
			view.Font = BrandFont.MuliRegular(16);
			view.LineTruncationMode = LineTruncation.Wrap;
			view.SetHTMLText(Module.Intro, e => {
				App.Instance.HtmlLinkActioned(e.Link);
			});
		});
	}

	/// <summary>
	/// Builds the base layout in a fresh ConstraintSet. It does not link the header to
	/// contentContainer, which UpdateUINative adds on every state change.
	/// </summary>
	void SetConstraints()
	{
		var set = new ConstraintSet();
		var parent = constraintLayout;

		set.Connect(verticalContainer.Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top, dp(12));
		set.Connect(verticalContainer.Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left, Constants.Padding2);
		set.ConstrainWidth(verticalContainer.Id, ConstraintSet.WrapContent);
		set.ConstrainHeight(verticalContainer.Id, ConstraintSet.WrapContent);

		set.Connect(showTitle.AsNative().Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top, dp(12));
		set.Connect(showTitle.AsNative().Id, (int)ConstraintSet.Left, verticalContainer.Id, (int)ConstraintSet.Right, Constants.Padding);
		set.Connect(showTitle.AsNative().Id, (int)ConstraintSet.Right, arrowIcon.AsNative().Id, (int)ConstraintSet.Left, Constants.Padding2);
		set.ConstrainHeight(showTitle.AsNative().Id, ConstraintSet.WrapContent);
		
		set.Connect(arrowIcon.AsNative().Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top, Constants.Padding2);
		set.Connect(arrowIcon.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right, Constants.Padding2);
		set.ConstrainWidth(arrowIcon.AsNative().Id, dp(25));
		set.ConstrainHeight(arrowIcon.AsNative().Id, dp(25));

		// The tap area spans the full width from the card top down to contentContainer's top, so
		// its height follows whichever header element UpdateUINative attaches the content to.
		set.Connect(clickableView.AsNative().Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top);
		set.Connect(clickableView.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left);
		set.Connect(clickableView.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right);
		set.Connect(clickableView.AsNative().Id, (int)ConstraintSet.Bottom, contentContainer.AsNative().Id, (int)ConstraintSet.Top);

		{
			// contentContainer is pinned to the bottom of the card, so the card grows with the
			// header above it.
			set.Connect(contentContainer.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right);
			set.Connect(contentContainer.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left);
			set.Connect(contentContainer.AsNative().Id, (int)ConstraintSet.Bottom, parent.Id, (int)ConstraintSet.Bottom);
		}

				
		//Expanded
		{
			// The children below are positioned against contentContainer, not inside it, and
			// overlay its area from its top edge downward.
			set.Connect(separator.AsNative().Id, (int)ConstraintSet.Top, contentContainer.AsNative().Id, (int)ConstraintSet.Top);
			set.Connect(separator.AsNative().Id, (int)ConstraintSet.Right, contentContainer.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding2);
			set.Connect(separator.AsNative().Id, (int)ConstraintSet.Left, contentContainer.AsNative().Id, (int)ConstraintSet.Left, Constants.Padding2);
			set.ConstrainHeight(separator.AsNative().Id, dp(1));

			set.Connect(description.AsNative().Id, (int)ConstraintSet.Top, separator.AsNative().Id, (int)ConstraintSet.Bottom, dp(12));
			set.Connect(description.AsNative().Id, (int)ConstraintSet.Right, separator.AsNative().Id, (int)ConstraintSet.Right);
			set.Connect(description.AsNative().Id, (int)ConstraintSet.Left, separator.AsNative().Id, (int)ConstraintSet.Left);
			set.ConstrainHeight(description.AsNative().Id, ConstraintSet.WrapContent);

			set.Connect(descriptionSeparator.AsNative().Id, (int)ConstraintSet.Top, description.AsNative().Id, (int)ConstraintSet.Bottom, dp(12));
			set.Connect(descriptionSeparator.AsNative().Id, (int)ConstraintSet.Right, contentContainer.AsNative().Id, (int)ConstraintSet.Right, Constants.Padding2);
			set.Connect(descriptionSeparator.AsNative().Id, (int)ConstraintSet.Left, contentContainer.AsNative().Id, (int)ConstraintSet.Left, Constants.Padding2);
			set.ConstrainHeight(descriptionSeparator.AsNative().Id, dp(1));

			set.Connect(myNotesButton.Id, (int)ConstraintSet.Top, descriptionSeparator.AsNative().Id, (int)ConstraintSet.Bottom);
			set.Connect(myNotesButton.Id, (int)ConstraintSet.Right, contentContainer.AsNative().Id, (int)ConstraintSet.Right);
			set.Connect(myNotesButton.Id, (int)ConstraintSet.Left, contentContainer.AsNative().Id, (int)ConstraintSet.Left);
			set.ConstrainHeight(myNotesButton.Id, ConstraintSet.WrapContent);

			// reflectionsContainer and logActionButton both sit below descriptionSeparator and
			// both pin their bottoms to the content bottom. UpdateUINative shows at most one of
			// them: the button before the action is logged, the reflections after.
			set.Connect(reflectionsContainer.Id, (int)ConstraintSet.Top, myNotesButton.AsNative().Id, (int)ConstraintSet.Bottom);
			set.Connect(reflectionsContainer.Id, (int)ConstraintSet.Right, separator.AsNative().Id, (int)ConstraintSet.Right);
			set.Connect(reflectionsContainer.Id, (int)ConstraintSet.Left, separator.AsNative().Id, (int)ConstraintSet.Left);
			set.Connect(reflectionsContainer.Id, (int)ConstraintSet.Bottom, contentContainer.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);

			set.ConstrainHeight(reflectionsContainer.Id, ConstraintSet.WrapContent);

			set.Connect(logActionButton.AsNative().Id, (int)ConstraintSet.Top, descriptionSeparator.AsNative().Id, (int)ConstraintSet.Bottom, dp(12));
			set.Connect(logActionButton.AsNative().Id, (int)ConstraintSet.Right, separator.AsNative().Id, (int)ConstraintSet.Right);
			set.Connect(logActionButton.AsNative().Id, (int)ConstraintSet.Left, separator.AsNative().Id, (int)ConstraintSet.Left);
			set.Connect(logActionButton.AsNative().Id, (int)ConstraintSet.Bottom, contentContainer.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
			set.ConstrainHeight(logActionButton.AsNative().Id, dp(58));
		}

		set.ApplyTo(parent);

		// Hides the expanded parts before the first UpdateUINative call sets visibility from
		// state.
		reflectionsContainer.Visibility = ViewStates.Gone;
		contentContainer.AsNative().Visibility = ViewStates.Gone;
		logActionButton.AsNative().Visibility = ViewStates.Gone;
		description.AsNative().Visibility = ViewStates.Gone;
		descriptionSeparator.AsNative().Visibility = ViewStates.Gone;
	}

	/// <summary>
	/// Recomputes the whole visible state from Collapsed, HasLoggedAction and hasNote. Call it
	/// again whenever any of these changes.
	/// </summary>
	void UpdateUINative()
	{
		contentContainer.AsNative().Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;
		// The log button shows only when the card is expanded and nothing is logged yet.
		logActionButton.AsNative().Visibility = Collapsed || HasLoggedAction ? ViewStates.Gone : ViewStates.Visible;
		description.AsNative().Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;
		descriptionSeparator.AsNative().Visibility = Collapsed ? ViewStates.Gone : ViewStates.Visible;
		timeLabel.AsNative().Visibility = HasLoggedAction ? ViewStates.Gone : ViewStates.Visible;
		// A logged action swaps the clock icon for a check mark and hides the time label, leaving
		// just the icon in the left column.
		iconView.Image = Icon.Image(HasLoggedAction ? "check-circle" : "clock-outline", 25, HasLoggedAction ? BrandColour.Electric : BrandColour.Stone3);
		arrowIcon.Image = Icon.Image(Collapsed ? "chevron-down" : "chevron-up", 25, BrandColour.Stone2);

		reflectionsContainer.Visibility = Collapsed || !HasLoggedAction ? ViewStates.Gone : ViewStates.Visible;

		// My notes shows only when the card is expanded, the action is logged and a note exists
		// for this module.
		myNotesButton.Visibility = !hasNote || !HasLoggedAction || Collapsed ? ViewStates.Gone : ViewStates.Visible;

		// Cloning keeps the base constraints from SetConstraints. The Clear calls then drop the
		// header-to-content links from the previous call, so repeated toggles don't pile up
		// conflicting links.
		var set = new ConstraintSet();
		set.Clone(constraintLayout);

		if (HasLoggedAction)
		{
			set.Clear(verticalContainer.Id, (int)ConstraintSet.Bottom);
			set.Clear(contentContainer.AsNative().Id, (int)ConstraintSet.Top);

			// Links title and content both ways. The Padding2 margin on the title's bottom sets
			// the gap above the content.
			set.Connect(showTitle.AsNative().Id, (int)ConstraintSet.Bottom, contentContainer.AsNative().Id, (int)ConstraintSet.Top, Constants.Padding2);
			set.Connect(contentContainer.AsNative().Id, (int)ConstraintSet.Top, showTitle.AsNative().Id, (int)ConstraintSet.Bottom);
		}
		else
		{
			set.Clear(verticalContainer.Id, (int)ConstraintSet.Bottom);
			set.Clear(showTitle.AsNative().Id, (int)ConstraintSet.Bottom);
			set.Clear(contentContainer.AsNative().Id, (int)ConstraintSet.Top);

			// A title that wraps is taller than the icon-and-time column, so the content hangs
			// below the title; otherwise it hangs below the column. TextView.LineCount is 0 before
			// the first layout pass, so an early call takes the else branch.
			if (showTitle.AsNative<TextView>().LineCount > 1)
			{
				set.Connect(contentContainer.AsNative().Id, (int)ConstraintSet.Top, showTitle.AsNative().Id, (int)ConstraintSet.Bottom);
				set.Connect(showTitle.AsNative().Id, (int)ConstraintSet.Bottom, contentContainer.AsNative().Id, (int)ConstraintSet.Top, Constants.Padding2);
			}
			else
			{
				set.Connect(contentContainer.AsNative().Id, (int)ConstraintSet.Top, verticalContainer.Id, (int)ConstraintSet.Bottom);
				set.Connect(verticalContainer.Id, (int)ConstraintSet.Bottom, contentContainer.AsNative().Id, (int)ConstraintSet.Top, Constants.Padding2);
			}
		}

		set.ApplyTo(constraintLayout);
	}

	/// <summary>
	/// Repopulates the list from the label lists that ReloadUserReflections has just rebuilt. With
	/// two reflections the top margins are Padding2, 4, 24, 4, and then 34 for the closing row.
	/// </summary>
	void ReloadUserReflectionsNative() 
	{
		// Also detaches horizontalContainer, which is re-added after the last reflection; a view
		// can have only one parent.
		reflectionsContainer.RemoveAllViews();
		for (int i = 0; i < UserReflections.Count(); i++) {
			var topPadding = i == 0 ? Constants.Padding2 : dp(24);
			reflectionsContainer.AddView(reflectionsTitles[i].AsNative(), -1, -2,
				config =>
				{
					config.TopMargin = topPadding;
				});
			reflectionsContainer.AddView(reflectionsDescriptions[i].AsNative(), -1, -2,
				config =>
				{
					config.TopMargin = dp(4);
				});
			// The last-edit, delete and edit row is added only after the last reflection, so an
			// empty list shows no such row.
			if (i == UserReflections.Count() - 1)
				reflectionsContainer.AddView(horizontalContainer, -1, -2,
				config =>
				{
					config.TopMargin = dp(34);
				});
		}
	}

	/// <summary>
	/// Assigning rebuilds the reflection views at once. Assigning null leaves the views already in
	/// the list as they were.
	/// </summary>
	public List<UserReflection> UserReflections
	{
		get
		{
			return _userReflections;
		}
		set
		{
			_userReflections = value;
			ReloadUserReflections();
		}
	}

	/// <summary>
	/// The setter redraws on every assignment, even when the value is unchanged.
	/// </summary>
	public bool Collapsed
	{
		get
		{
			return _collapsed;
		}
		set
		{
			_collapsed = value;
			UpdateUINative();
		}
	}

	public bool HasLoggedAction
	{
		get
		{
			return _hasLoggedAction;
		}
		set
		{
			_hasLoggedAction = value;
			UpdateUINative();
		}
	}

	/// <summary>
	/// Set in Initialise from App.UserData.UserNotes, true when any note's ParentId equals
	/// Module.ID. Update it afterwards only through UpdateNote so the notes button visibility is
	/// refreshed.
	/// </summary>
	bool hasNote;
	/// <summary>
	/// Raised when My notes is tapped, with the button as sender and ArticleActionedEventArgs
	/// carrying this Module.
	/// </summary>
	public event EventHandler MyNotesActioned;

	/// <summary>
	/// Creates and styles every child view and wires its handlers. It ends with SetupViewsNative
	/// for the HTML description, so all fields are set before the constructor arranges them.
	/// </summary>
	void Initialise() 
	{
		hasNote = App.UserData.UserNotes.Where(n => n.ParentId == Module.ID).FirstOrDefault() != null;

		clickableView = this.CreateView<XControl>(view =>
		{
			view.Actioned += ViewActioned;
		});

		iconView = this.CreateView<IImageView>(view =>
		{
			view.Image = Icon.Image("check-circle", 25, BrandColour.Electric);
			view.ScaleMode = ImageScaleMode.AspectFit;
		});

		showTitle = this.CreateView<ILabel>(view =>
		{
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Left;
			view.TextColour = BrandColour.Stone1;
			view.VerticalGravity = VerticalGravity.Top;
			view.Font = BrandFont.MuliExtraBold(16);
			view.Text = Module.QuestionTitle;
		});

		timeLabel = this.CreateView<ILabel>(view =>
		{
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Center;
			view.TextColour = BrandColour.Stone3;
			view.Font = BrandFont.MuliSemiBold(10);
			view.Text = $"{Module.Time} min";
		});

		arrowIcon = this.CreateView<IImageView>(view =>
		{
			view.Image = Icon.Image("chevron-down", 25, BrandColour.Stone3);
			view.ScaleMode = ImageScaleMode.AspectFit;
		});

		contentContainer = this.CreateView<IContainerView>(view =>
		{
		});

		separator= this.CreateView<IContainerView>(view =>
		{
			view.BackgroundColour = BrandColour.GreyBorder;
		});

		descriptionSeparator= this.CreateView<IContainerView>(view =>
		{
			view.BackgroundColour = BrandColour.GreyBorder;
		});

		// Shown only before the action is logged; the tap asks FlowManager to log this module.
		logActionButton = this.CreateView<BigButton>(view =>
		{
			view.Style = ButtonStyle.FilledOrangeWithShadow;
			view.Text = "LOG THIS ACTION";
			view.Actioned += (s, e) =>
			{
				FlowManager.Shared.UpdateAction(Module, ActionSelectedEventArgs.ActionSelectionType.Log);
			};
		});

		// Its text is filled only by ReloadUserReflections, with the newest reflection's formatted
		// creation date.
		lastEditTitle = this.CreateView<ILabel>(view =>
		{
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Left;
			view.TextColour = BrandColour.Stone3;
			view.Font = BrandFont.MuliSemiBold(14);
		});

		deleteButton = this.CreateView<IImageButton>(view => {
			view.Image = Icon.Image("delete", 25, BrandColour.Stone3);
			view.ScaleMode = ImageScaleMode.AspectFit;
			view.Actioned += (s, e) =>
			{
				FlowManager.Shared.UpdateAction(Module, ActionSelectedEventArgs.ActionSelectionType.Delete);
			};
		});

		// Editing sends the same Log selection type as the log button, while delete sends Delete.
		editButton = this.CreateView<IImageButton>(view => {
			view.Image = Icon.Image("pencil", 25, BrandColour.Stone3);
			view.ScaleMode = ImageScaleMode.AspectFit;
			view.Actioned += (s, e) =>
			{
				FlowManager.Shared.UpdateAction(Module, ActionSelectedEventArgs.ActionSelectionType.Log);
			};
		});

		myNotesButton = this.CreateView<LeftAlignedIconButton>(view => {
			view.Title = "My notes";
			view.Icon = Image.FromBundle("note");
			view.isUnderlined = true;
			view.BackgroundColour = Colour.Transparent;
			view.Actioned += (sender, e) => {
				ArticleActionedEventArgs a = new ArticleActionedEventArgs(Module);
				MyNotesActioned?.Invoke(sender, a);
			};
		});

		SetupViewsNative();
	}

	/// <summary>
	/// Stores the note flag and redraws, so the My notes button appears or hides at once.
	/// </summary>
	public void UpdateNote(bool hasNote) {
		this.hasNote = hasNote;
		UpdateUINative();
	}

	/// <summary>
	/// Rebuilds one title label and one description label per reflection, in list order, then lays
	/// them out through ReloadUserReflectionsNative.
	/// </summary>
	void ReloadUserReflections()
	{
		if (UserReflections == null) { return; }

		if (UserReflections.Count > 0)
		{
			// Sorts ascending by CreationDate and takes the last, so the header shows the newest
			// reflection's date whatever the list order.
			lastEditTitle.Text = UserReflections?.OrderBy(r => r.CreationDate).Last().GetCreationDateFormatted();
		}

		// Clearing first keeps the label lists the same length as UserReflections for the native
		// indexing.
		reflectionsTitles.Clear();
		reflectionsDescriptions.Clear();

		foreach (UserReflection reflection in UserReflections)
		{
			var reflectionTitle = this.CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone1;
				view.Font = BrandFont.MuliExtraBold(14);
				view.Text = reflection.Title;
			});
			reflectionsTitles.Add(reflectionTitle);

			var reflectionDescription = this.CreateView<ILabel>(view =>
			{
				view.MaximumLines = 0;
				view.HorizontalGravity = HorizontalGravity.Left;
				view.TextColour = BrandColour.Stone1;
				view.Font = BrandFont.MuliRegular(16);
				// Puts each tag, followed by ". ", before the content: tags "Calm" and "Focus"
				// with content "Went well" give "Calm. Focus. Went well". With no tags only the
				// content shows.
				var tags = "";
				foreach (var tag in reflection.Tags)
				{
					tags += tag + ". ";
				}
				view.Text = tags + reflection.Content;
			});
			reflectionsDescriptions.Add(reflectionDescription);
		}
		ReloadUserReflectionsNative();
	}
	

    /// <summary>
    /// Tap handler for the header area; it flips Collapsed, whose setter redraws the card.
    /// </summary>
    void ViewActioned(object sender, EventArgs e)
    {
        Collapsed = !Collapsed;
    }
}
