/*
 * Shows a raised, rounded card with a partner image, a centred description and a GET STARTED
 * button, and passes taps on the button to its own ButtonActioned event. The constructor builds
 * the child views, places them in a ConstraintLayout that fills the card, and lays them out from
 * top to bottom. Setting Partner fills in the image and the description; the property has no
 * getter.
 */
using System;
using Android.Content;
using AndroidX.ConstraintLayout.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using View = Android.Views.View;

namespace Pelnetix.Views;


public class FirstTimePartnerView : XContainerView
{
	private ConstraintLayout constraintLayout;
	private IImageView? imageView;
	private ILabel? subtitle;
	private BigButton? button;

	/// <summary>
	/// This is a public delegate field, raised with this view as the sender rather than the inner
	/// button.
	/// </summary>
	public EventHandler? ButtonActioned;
	public FirstTimePartnerView(Context context) : base(context)
	{
		// This creates the child views that the following lines use through the null-forgiving
		// operator, so it has to come first.
		Initialise();
		constraintLayout = new ConstraintLayout(context);
		constraintLayout.Id = View.GenerateViewId();
		constraintLayout.Id = View.GenerateViewId();
		// Passing -1 for width and height means MATCH_PARENT, so the layout fills the card.
		AddView(constraintLayout,-1,-1);
		Extensions.AddViews(constraintLayout,[imageView!.AsNative(),subtitle!.AsNative(),button!.AsNative()]);
		this.AsNative().ClipToOutline = true;
		this.AsNative().OutlineProvider =  new RoundedCornerOutlineProvider(15.dp());
		// The elevation casts the card's shadow along the rounded outline set just above.
		this.AsNative().Elevation = 5.dp();

		SetConstraints();
	}

	private void SetConstraints()
	{
		var properties = new ConstraintSet();
		var parent = constraintLayout;
		properties.Connect(imageView!.AsNative().Id, (int)ConstraintSetCircleDirection.Top, parent.Id, (int)ConstraintSetCircleDirection.Top, Constants.Padding);
		properties.Connect(imageView!.AsNative().Id, (int)ConstraintSetCircleDirection.Right, parent.Id, (int)ConstraintSetCircleDirection.Right, Constants.Padding);
		properties.Connect(imageView!.AsNative().Id, (int)ConstraintSetCircleDirection.Left, parent.Id, (int)ConstraintSetCircleDirection.Left, Constants.Padding);
		// The left and right padding constraints set the width, and the 16:9 ratio derives the
		// height from it; for example, an image 320 px wide is 180 px tall.
		properties.SetDimensionRatio(imageView!.AsNative().Id, "16:9");
		
		properties.Connect(subtitle!.AsNative().Id, (int)ConstraintSetCircleDirection.Top, imageView!.AsNative().Id, (int)ConstraintSetCircleDirection.Bottom, Constants.Padding);
		properties.Connect(subtitle!.AsNative().Id, (int)ConstraintSetCircleDirection.Left, parent.Id, (int)ConstraintSetCircleDirection.Left, Constants.Padding);
		properties.Connect(subtitle!.AsNative().Id, (int)ConstraintSetCircleDirection.Right, parent.Id, (int)ConstraintSetCircleDirection.Right, Constants.Padding);
		properties.ConstrainHeight(subtitle!.AsNative().Id,ConstraintSet.WrapContent);
		
		// The button is tied both to the subtitle and to the parent's bottom, which completes a
		// vertical chain of image, subtitle and button across the card.
		properties.Connect(button!.AsNative().Id, (int)ConstraintSetCircleDirection.Top, subtitle!.AsNative().Id, (int)ConstraintSetCircleDirection.Bottom, Constants.PaddingDoubled);
		properties.Connect(button!.AsNative().Id, (int)ConstraintSetCircleDirection.Left, parent.Id, (int)ConstraintSetCircleDirection.Left, Constants.Padding);
		properties.Connect(button!.AsNative().Id, (int)ConstraintSetCircleDirection.Right, parent.Id, (int)ConstraintSetCircleDirection.Right, Constants.Padding);
		properties.Connect(button!.AsNative().Id, (int)ConstraintSetCircleDirection.Bottom, parent.Id, (int)ConstraintSetCircleDirection.Bottom, Constants.Padding);
		properties.ConstrainHeight(button!.AsNative().Id,58.dp());

		properties.ApplyTo(parent);
	}

	private async void LoadImage(string url)
	{
		// A null or empty URL leaves whatever image was shown before.
		if (!string.IsNullOrEmpty(url))
		{
			imageView!.SetImageFromURL(url);
		}
	}

	private void Initialise()
	{
		imageView = this.CreateView<IImageView>(view =>
		{
			view.ScaleMode = ImageScaleMode.ScaleAspectFit;
		});

		subtitle = this.CreateView<ILabel>(view =>
		{
			view.MaximumLines = 0;
			view.HorizontalGravity = HorizontalGravity.Center;
			view.TextColour = BrandColour.Stone1;
			view.Font = BrandFont.MuliRegular(16);
		});
		button = this.CreateView<BigButton>(view =>
		{
			view.Style = ButtonStyle.FilledOrangeWithShadow;
			view.Text = "GET STARTED";
			view.Actioned += buttonActioned;
		});
	}

	private void buttonActioned(object? sender, EventArgs e)
	{
		// This re-raises the tap with this view as the sender and empty args, so subscribers don't
		// need to know about the inner button.
		ButtonActioned?.Invoke(this,EventArgs.Empty);
	}

	public SponsorshipPartner Partner
	{
		set
		{
			// Each time a partner is set, the description is replaced, but an empty ImageURL keeps
			// the previous image.
			LoadImage(value.ImageURL);
			subtitle!.Text = value.Description;
		}
	}
}
