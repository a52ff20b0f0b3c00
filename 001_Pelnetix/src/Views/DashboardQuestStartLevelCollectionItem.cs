/*
 * Shows a dashboard card that invites the user to start the next level of a quest: the quest title
 * sits above a coloured, rounded panel that holds a heading and a button. The constructor creates
 * the child views, puts them in a ConstraintLayout and then applies constraints, and that order
 * matters because later steps dereference the views and the layout id. Bind works out the level
 * from the bound quest and the user's completed levels and stores it in Level, which the button's
 * handler reads when it is tapped.
 */
using System.Linq;
using Android.Content;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views;

public class DashboardQuestStartLevelCollectionItem: DashboardQuestCollectionItem
{
	private ConstraintLayout layout;
	private ILabel? skillTitle;
	private IContainerView? containerView;
	private ILabel? titleLabel;
	private BigButton? textButton;

	public DashboardQuestStartLevelCollectionItem(Context context) : base(context)
	{
		// This must run first, because AddViews and ConfigureConstraints use the fields it fills
		// through the null-forgiving operator.
		InitialiseViews();
		layout = new ConstraintLayout(context);
		// The constraint set connects the children to this id as their parent, so the layout needs
		// a generated id before ConfigureConstraints runs.
		layout.Id = Android.Views.View.GenerateViewId();
		// The children must already be in the layout when the ConstraintSet is applied, because
		// ApplyTo acts on the layout's existing children.
		AddViews(); 
		ConfigureConstraints();
	}
	
	public void AddViews()
	{
		Extensions.AddViews(layout,[skillTitle!.AsNative(),containerView!.AsNative(),titleLabel!.AsNative(),textButton!.AsNative()]);       
		// Passing -1 for width and height means MATCH_PARENT, so the layout fills the item's view.
		View.AddView(layout,-1,-1);
		// Clipping to the outline makes the 15dp rounded corners visible on the coloured panel,
		// since the outline provider on its own only shapes the outline.
		containerView!.AsNative().ClipToOutline = true;
		containerView!.AsNative().OutlineProvider =  new RoundedCornerOutlineProvider(15.dp());
	}  
	
	private void ConfigureConstraints()
	{
		var properties = new ConstraintSet();
        properties.Connect(skillTitle!.AsNative().Id, (int)ConstraintSetCircleDirection.Top,layout.Id, (int)ConstraintSetCircleDirection.Top);
        properties.Connect(skillTitle!.AsNative().Id,(int)ConstraintSetCircleDirection.Left,layout.Id,(int)ConstraintSetCircleDirection.Left,Constants.Padding2);
        properties.Connect(skillTitle!.AsNative().Id, (int)ConstraintSetCircleDirection.Right, layout.Id,(int)ConstraintSetCircleDirection.Right,Constants.Padding2);
        properties.ConstrainHeight(skillTitle!.AsNative().Id,ConstraintSet.WrapContent);
        
        // The panel starts 5dp below the skill title and is pinned to the layout's bottom, so
        // together the title and the panel span the item vertically.
        properties.Connect(containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Top, skillTitle!.AsNative().Id,(int)ConstraintSetCircleDirection.Bottom, 5.dp());
        properties.Connect(containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Left, layout.Id, (int)ConstraintSetCircleDirection.Left);
        properties.Connect(containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Right,layout.Id,(int)ConstraintSetCircleDirection.Right);
        properties.Connect(containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Bottom,layout.Id,(int)ConstraintSetCircleDirection.Bottom);
        
        properties.Connect(titleLabel!.AsNative().Id,(int)ConstraintSetCircleDirection.Top, containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Top, Constants.Padding);
        properties.Connect(titleLabel!.AsNative().Id,(int)ConstraintSetCircleDirection.Left, containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Left, Constants.Padding);
        properties.Connect(titleLabel!.AsNative().Id, (int)ConstraintSetCircleDirection.Right, containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Right, Constants.Padding);
        properties.ConstrainHeight(titleLabel!.AsNative().Id,ConstraintSet.WrapContent);

        // The 58dp button hangs below the heading and is also pinned to the panel's bottom, each
        // with Constants.Padding, so it fills the panel's lower part.
        properties.Connect(textButton!.AsNative().Id,(int)ConstraintSetCircleDirection.Top, titleLabel!.AsNative().Id, (int)ConstraintSetCircleDirection.Bottom, Constants.Padding);
        properties.Connect(textButton!.AsNative().Id,(int)ConstraintSetCircleDirection.Left, containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Left, Constants.Padding);
        properties.Connect(textButton!.AsNative().Id, (int)ConstraintSetCircleDirection.Right, containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Right, Constants.Padding);
        properties.Connect(textButton!.AsNative().Id, (int)ConstraintSetCircleDirection.Bottom, containerView!.AsNative().Id, (int)ConstraintSetCircleDirection.Bottom, Constants.Padding);        
        properties.ConstrainHeight(textButton!.AsNative().Id,58.dp());
        properties.ApplyTo(layout);
	}
	
	private void InitialiseViews()
	{
		DynamicDimension = DimensionType.Height;

		skillTitle = this.CreateView<ILabel>(view =>
		{
			view.Font = BrandFont.MuliRegular(12);
			view.TextColour = BrandColour.Stone2;
			view.VerticalGravity = VerticalGravity.Bottom;
			view.HorizontalGravity = HorizontalGravity.Left;
			view.MaximumLines = 0;
		});

		containerView = this.CreateView<IContainerView>(view => { });

		titleLabel = this.CreateView<ILabel>(view =>
		{
			view.Font = BrandFont.MuliExtraBold(21);
			view.TextColour = Colour.White;
			view.VerticalGravity = VerticalGravity.Bottom;
			view.HorizontalGravity = HorizontalGravity.Left;
			view.MaximumLines = 0;
		});

		textButton = this.CreateView<BigButton>(label =>
		{
			label.Style = ButtonStyle.TransparentWhiteBorder;
			// The handler reads Level at tap time rather than when it is created, so it sends
			// whichever level the latest Bind chose.
			label.Actioned += (s, e) =>
			{
				FlowManager.Shared.LevelSelected(Level);
			};
		});
	} 
	
	public override void Bind()
	{
		// Data that is not a Quest leaves the views as they were, apart from what Unbind cleared.
		if(Data is Quest quest)
		{
			// Keeps the quest's levels whose matching entry in the user's quest levels has status
			// Complete, comparing IDs as text, and takes the last one in the quest's order.
			var currentUserLevel = quest.Levels.Where(l => App.UserData.QuestLevels.FirstOrDefault(qs => qs.ID.ToString() == l.ID).Status == Status.Complete)
				.LastOrDefault();
			// Level.Number serves as an index into quest.Levels. For example, with four levels, a
			// last completed Number of 2 picks Levels[2]. A Number of 4 is not below the count of
			// 4, so the last level is picked. If no level is complete, Levels[0] is picked.
			Level = currentUserLevel != null ? (currentUserLevel.Number < quest.Levels.Count() ? quest.Levels[currentUserLevel.Number] : quest.Levels.Last()) : quest.Levels[0];

			skillTitle!.Text = quest.Title.ToUpper();
			titleLabel!.Text = "Ready to take this skill to the next level?";
	
			textButton!.Text =  $"START LEVEL {Level.Number}";
			containerView!.BackgroundColour = Colour.FromString(quest.ColorHexString);
		}
	}
	
	public override void Unbind()
	{
		// Only the button text is cleared; the title, heading and panel colour stay until the next
		// Bind overwrites them.
		textButton!.Text = "";
	}
}
