/*
 * Builds a rounded, styleable button by stacking a full-size text button and a small left-aligned
 * icon inside a frame container. Setting Style is the single entry point for appearance: the
 * setter stores the value and reruns ConfigureDefaults. That method resets the shared defaults,
 * applies the colours, border and font for the chosen style, then calls ConfigureDefaultsNative
 * for Android-only elevation, shadow colour, text alignment and padding. Text, colours, enabled
 * state and the Actioned event are passed straight to the inner text button, so the container
 * itself holds only the style.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

using XLabel = WelbeBex.Xplat.UI.Droid.XLabel;
using XImageView = WelbeBex.Xplat.UI.Droid.XImageView;

namespace Pelnetix.Views
{
	/// <summary>
	/// Children overlap in a frame, and the icon is added second, so it is drawn over the left edge
	/// of the text button rather than beside it.
	/// </summary>
	public class BigButton : XContainerView
	{
		// BigButton just wraps Button, nothing too complex
		public const int DefaultHeight = 58;
		
		/// <summary>
		/// Backing field for Style. It is only assigned in the Style setter, so every change to it
		/// is followed by a full ConfigureDefaults pass.
		/// </summary>
		ButtonStyle style;

		/// <summary>
		/// Inner button that fills the whole container and owns the text, colours, border, enabled
		/// state and click events. Several members cast it to XTextButton, so it must stay that
		/// concrete type.
		/// </summary>
		ITextButton textButtonView;
		/// <summary>
		/// Icon drawn over the text button. ConfigureDefaults hides it unless the style is one of
		/// the three icon styles.
		/// </summary>
		IImageView iconView;

		public int MaximumLines
		{
			get => this.textButtonView.AsNative<XTextButton>().MaximumLines;
			set => this.textButtonView.AsNative<XTextButton>().MaximumLines = value;
		}

		public BigButton(Context context) : base(context)
		{
			// Children are not clipped to the outline, but the outline still shapes the elevation
			// shadow that ConfigureDefaultsNative turns on.
			ClipToOutline = false;
			OutlineProvider = new ClipOutlineProvider();
			
			textButtonView = new XTextButton(context);
			// Match-parent in both directions makes the text button cover the whole area, so
			// padding set in ConfigureDefaultsNative alone positions the text.
			AddView(textButtonView.AsNative(), LayoutParams.MatchParent, LayoutParams.MatchParent);
			
			iconView = new XImageView(context);
			// The icon is vertically centred on the left, 16dp in from the edge. The
			// NoFillNoBorderWithIcon style later sets this margin to 0, and no other path sets it
			// back to 16dp.
			this.AddView(iconView.AsNative(), LayoutParams.WrapContent, LayoutParams.WrapContent, (FrameLayout.LayoutParams config) =>
			{
				config.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
				config.LeftMargin = 16.dp();
			});
		}

		// Configure button style appearance here
		void ConfigureDefaultsNative()
		{
			// Apply elevation
			if ( Style == ButtonStyle.FilledOrangeWithShadow )
			{
				// Only FilledOrangeWithShadow gets elevation. Every other style, including the
				// other ...WithShadow ones, is set to 0 in the else branch.
				Elevation = 25.dp();
				
				// ShadowColor
				if ( (int) Build.VERSION.SdkInt >= 28 )
				{
					// The outline shadow colour setters exist only from API 28, so older devices
					// keep the default shadow colour.
					this.SetOutlineAmbientShadowColor( (Color) BrandColour.Orange1 );
					this.SetOutlineSpotShadowColor( (Color) BrandColour.Orange1 );
				}
			} 
			else
			{
				Elevation = 0;
			}
			
			// Update other properties
			XTextButton textButton = ( (XTextButton) textButtonView );
			
			// Icon is off to the left, so shift the text over
			if ( Style == ButtonStyle.FilledOrangeWithIcon || Style == ButtonStyle.OutlinedWhiteWithIcon )
			{
				// Icon styles left-align the text and pad it 64dp, so the text starts past the
				// icon, which sits 16dp in.
				textButton.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
				textButton.SetPadding( 64.dp(), 0, 0, 0 );
				
			}
			else if ( Style == ButtonStyle.NoFillNoBorderWithIcon )
			{
				textButton.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
				// This style pads the text only 32dp because the next line also pulls the icon
				// margin to 0.
				textButton.SetPadding( 32.dp(), 0, 0, 0 );
				
				( iconView.AsNative().LayoutParameters as FrameLayout.LayoutParams ).LeftMargin = 0.dp();
			}
			else
			{
				// All other styles centre the text and clear any padding left over from an icon
				// style.
				textButton.Gravity = GravityFlags.Center;
				textButton.SetPadding( 0, 0, 0, 0 );
			}
		}
		
		/// <summary>
		/// Assigning the same style again still reruns the full configuration.
		/// </summary>
		public ButtonStyle Style
		{
			get { return style; }
			set
			{
				style = value;
				ConfigureDefaults();
			}
		}
		
		public string Text
		{
			// Both getters return "" for null. Text uppercases on write using the current culture,
			// so setting "Next step" reads back as "NEXT STEP".
			get => this.textButtonView.Text ?? "";
			set => this.textButtonView.Text = ( value ?? "" ).ToUpper(); 
		}
		
		public string TextNormal
		{
			get => this.textButtonView.Text ?? "";
			// Uses the same storage as Text but keeps the casing as given, so whichever of the two
			// was set last wins.
			set => this.textButtonView.Text = ( value ?? "" );
		}
		
		/// <summary>
		/// Every style case assigns both text colours, so values set here are overwritten the next
		/// time Style is set. Set colours after the style.
		/// </summary>
		public Colour TextColour
		{
			get => this.textButtonView.TextColour;
			set => this.textButtonView.TextColour = value;
		}
		
		public Colour HighlightedTextColour
		{
			get => this.textButtonView.HighlightedTextColour;
			set => this.textButtonView.HighlightedTextColour = value;
		}
		
		/// <summary>
		/// Setting an image does not unhide the icon; only the three icon styles make it visible.
		/// </summary>
		public Image Icon
		{
			get => this.iconView.Image;
			set => this.iconView.Image = value;
		}
		
		public bool Enabled 
		{
			get { return textButtonView.IsEnabled; }
			set { textButtonView.IsEnabled = value; }
		}
		
		/// <summary>
		/// Subscriptions go straight to the inner text button, and nothing is stored on this
		/// container.
		/// </summary>
		public event EventHandler Actioned
		{
			add { textButtonView.Actioned += value; }
			remove { textButtonView.Actioned -= value; }
		}
		
		// Optional styles for text and button
		public override void ConfigureDefaults()
		{
			// Base defaults run first. The shared values (corner radius, font, icon hidden) are
			// then reset before the switch, so a larger font or visible icon from a previous style
			// does not carry over. Border and colours are not reset here, so a style with no case
			// keeps whatever the previous style set.
			base.ConfigureDefaults();
			
			textButtonView.CornerRadius = 15.0f;
			textButtonView.Font = BrandFont.MuliBold( 16f );
			iconView.IsHidden = true;
			
			switch ( Style )
			{
				case ButtonStyle.FilledOrangeWithShadow:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Orange1;
					textButtonView.HighlightedBackgroundColour = Colour.FromString( "#F6845A" ); // Composite #FFA079
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
				
				case ButtonStyle.FilledOrangeWithIcon:
				{
					iconView.IsHidden = false;
					
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Orange1;
					textButtonView.HighlightedBackgroundColour = Colour.FromString( "#F6845A" ); // Composite #FFA079
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
			
				case ButtonStyle.OutlinedWhite:
				{
					textButtonView.BorderWidth = 2;
					textButtonView.BorderColour = BrandColour.Orange1;
					
					textButtonView.BackgroundColour = Colour.White;
					textButtonView.HighlightedBackgroundColour = Colour.FromString( "#FDE9E2" ); // Composited #FFF0E8
					
					textButtonView.TextColour = BrandColour.Orange1;
					textButtonView.HighlightedTextColour = BrandColour.Orange1;
					
					break;
				}
				
				case ButtonStyle.OutlinedWhiteWithIcon:
				{
					iconView.IsHidden = false;
					
					textButtonView.BorderWidth = 2;
					textButtonView.BorderColour = BrandColour.GreyBorder;
					
					textButtonView.BackgroundColour = Colour.White;
					textButtonView.HighlightedBackgroundColour = Colour.FromString( "#FDE9E2" ); // Composited #FFF0E8
					
					textButtonView.TextColour = BrandColour.Stone1;
					textButtonView.HighlightedTextColour = BrandColour.Stone1;
					break;
				}
				
				case ButtonStyle.FilledWhite:
				{ 
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = Colour.White;
					textButtonView.HighlightedBackgroundColour = Colour.FromString( "#FDE9E2" ); // Composited #FFF0E8
					
					textButtonView.TextColour = BrandColour.Orange1;
					textButtonView.HighlightedTextColour = BrandColour.Orange1;
					break;
				}
			
				case ButtonStyle.FilledPurpleWithShadow:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Purple2;
					textButtonView.HighlightedBackgroundColour = BrandColour.Purple1;
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
				
				case ButtonStyle.FilledPepperWithShadow:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Pepper;
					textButtonView.HighlightedBackgroundColour = BrandColour.Cranberry1;
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
				
				case ButtonStyle.FilledMagentaWithShadow:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Magenta2;
					textButtonView.HighlightedBackgroundColour = BrandColour.Magenta1;
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
				
				case ButtonStyle.FilledTealWithShadow:
				{	
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Teal1;
					// The highlight is the same teal at 80% opacity rather than a separate shade.
					textButtonView.HighlightedBackgroundColour = BrandColour.Teal1.WithAlpha( 0.8f );
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
				
				case ButtonStyle.FilledCranberryWithShadow:
				{	
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Cranberry2;
					textButtonView.HighlightedBackgroundColour = BrandColour.Cranberry1;
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
				
				case ButtonStyle.FilledBlueWithShadow:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Blue2;
					textButtonView.HighlightedBackgroundColour = BrandColour.Blue1;
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}

				case ButtonStyle.FilledYellowWithShadow:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Yellow2;
					textButtonView.HighlightedBackgroundColour = BrandColour.Yellow1;
					
					textButtonView.TextColour = BrandColour.Sky2;
					// The text changes from Sky2 to white while the button is pressed.
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
				
				case ButtonStyle.FilledElectricWithShadow:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Electric;
					textButtonView.HighlightedBackgroundColour = BrandColour.Teal1;
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}


				
				case ButtonStyle.NoFillOrange:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = Colour.Transparent;
					textButtonView.HighlightedBackgroundColour = Colour.Transparent;
					
					textButtonView.TextColour = BrandColour.Orange1;
					// The text turns white when pressed, against the unchanged transparent
					// background.
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;
				}
				
				
				case ButtonStyle.NoFillNoBorderWithIcon:
				{
					iconView.IsHidden = false;
					
					textButtonView.BorderWidth = 0;
					textButtonView.BorderColour = Colour.Transparent;
					
					textButtonView.BackgroundColour = Colour.Transparent;
					textButtonView.HighlightedBackgroundColour = Colour.Transparent;
					
					textButtonView.TextColour = Colour.White;
					// Overrides the shared MuliBold 16 set before the switch with a smaller,
					// regular-weight font.
					textButtonView.Font = BrandFont.MuliRegular( 12f );
					textButtonView.HighlightedTextColour = Colour.White;
					
					break;	
				}

				case ButtonStyle.FilledGreyNoIcon:
				{
					
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = BrandColour.Stone5;
					textButtonView.HighlightedBackgroundColour = BrandColour.Stone5;
					
					textButtonView.TextColour = BrandColour.Stone3;
					textButtonView.HighlightedTextColour = BrandColour.Stone3;
					break;
				}

				case ButtonStyle.TransparentWhite:
				{
					textButtonView.BorderWidth = 0;
					
					textButtonView.BackgroundColour = Colour.Transparent;
					textButtonView.HighlightedBackgroundColour = Colour.Transparent;
					
					textButtonView.TextColour = Colour.White;
					// Both backgrounds stay transparent, so the only pressed feedback is the text
					// dropping to 70% opacity.
					textButtonView.HighlightedTextColour = Colour.White.WithAlpha( 0.7f );
					break;
				}

				case ButtonStyle.TransparentWhiteBorder:
				{
					textButtonView.BorderWidth = 2;

					textButtonView.BackgroundColour = Colour.Transparent;
					textButtonView.BorderColour =  Colour.White;
					
					textButtonView.HighlightedBackgroundColour = Colour.Transparent;
					
					textButtonView.TextColour = Colour.White;
					textButtonView.HighlightedTextColour = Colour.White.WithAlpha( 0.7f );
					break;
				}
				
				case ButtonStyle.TransparentDarkBorder:
				{
					textButtonView.BorderWidth = 2;

					textButtonView.BackgroundColour = Colour.Transparent;
					textButtonView.BorderColour =  BrandColour.Sky2;
					
					textButtonView.HighlightedBackgroundColour = Colour.Transparent;
					
					textButtonView.TextColour = BrandColour.Sky2;
					textButtonView.HighlightedTextColour = BrandColour.Sky2.WithAlpha( 0.7f );
					break;
				}

				case ButtonStyle.TransparentOrangeBorder:
				{
					textButtonView.BorderWidth = 2;

					textButtonView.BackgroundColour = Colour.Transparent;
					textButtonView.BorderColour = BrandColour.Orange1;
					
					textButtonView.HighlightedBackgroundColour = Colour.Transparent;
					
					textButtonView.TextColour = BrandColour.Orange1;
					textButtonView.HighlightedTextColour = BrandColour.Orange1.WithAlpha( 0.7f );
					break;
				}
			}
			
			
			// Runs last because it reads Style again and adjusts elevation, gravity and padding on
			// top of what the switch set.
			ConfigureDefaultsNative();
		}
		
		class ClipOutlineProvider : ViewOutlineProvider
		{
			public override void GetOutline( Android.Views.View view, Outline outline )
			{
				// Rounded rectangle covering the whole view at radius 25 in raw pixels, not passed
				// through dp(). It is recomputed from the view's current size each time the
				// outline is requested.
				outline.SetRoundRect( new Rect( 0, 0, view.Width, view.Height ), 25f );
			}
		}
		
	}
}
