/*
 * Shows an image, blurred while masked, under rows of wave-shaped mask images that can scroll
 * sideways in a loop. On a height change, HeightDidChange sizes every row to 15% of the height and
 * adds or removes rows to cover it, and OnLayout stacks them with overlapping negative margins.
 * Each row is a Mask with two copies of the image; StartAnimating slides each pair by one view
 * width, and the last animator's end action restarts the cycle until StopAnimating clears
 * isAnimating.
 */
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.ViewGroup;

namespace Pelnetix.Views {
	public class MaskedImageView : XContainerView {

		XContainerView maskContainer;
		public BlurredImageView ContentImageView;
		bool isAnimating;
		/// <summary>
		/// Negative, so the first row starts slightly above the top edge.
		/// </summary>
		readonly int initialRowSpacing = -5.dp();
		/// <summary>
		/// Negative, so each row overlaps the one above it.
		/// </summary>
		readonly int interRowSpacing = -6.dp();
		public Colour _themeColour = BrandColour.Cranberry2;
		private LinesThickness _thickness = LinesThickness.Thin;

		List<Mask> masks = new List<Mask>();

		public MaskedImageView(Context context) : base(context) {
			CreateSubviews();
			this.SetClipChildren(true);
			this.SetClipToPadding(true);
			this.AddView(ContentImageView, -1, -1, layout => {
				
			});
			this.AddView(maskContainer, -1, -1, layout => {
				
			});
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh) {
			base.OnSizeChanged(w, h, oldw, oldh);
			if (h != oldh) {
				HeightDidChange();	
			}
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom) {
			base.OnLayout(changed, left, top, right, bottom);
			// Each row's margin is offsetY, which then advances by the row height plus the
			// negative spacing. With 1dp = 1px and 60px rows, margins are -5, 49, 103 and so on.
			if (changed) {
				var offsetY = initialRowSpacing;
				for (var i = 0; i < masks.Count; i++) {
					var mask = masks[i];

					var layoutParams = mask.ImageView1.LayoutParameters as Android.Widget.FrameLayout.LayoutParams;
					layoutParams.TopMargin = offsetY;
					mask.ImageView1.LayoutParameters = layoutParams;

					layoutParams = mask.ImageView2.LayoutParameters as Android.Widget.FrameLayout.LayoutParams;
					layoutParams.TopMargin = offsetY;
					mask.ImageView2.LayoutParameters = layoutParams;

					offsetY += mask.ImageView1.LayoutParameters.Height + interRowSpacing;
				}
			}
		}

		void AddMask(Mask mask) {
			// Each row takes rowHeight at the time it is added; HeightDidChange resizes rows
			// already present.
			maskContainer.AddView(mask.ImageView1, -1, (int)rowHeight, layout => {
			});
			maskContainer.AddView(mask.ImageView2, -1, (int)rowHeight, layout => {
			});
		}

		void RemoveMask(Mask mask) {
			maskContainer.RemoveView(mask.ImageView1);
			maskContainer.RemoveView(mask.ImageView2);
		}

		void PerformStartAnimating() {
			if (!isAnimating) return;
			// Rows exist only after a height change, so poll every second while isAnimating stays
			// set.
			if (masks.Count == 0) {
				Async.DoAfter(TimeSpan.FromSeconds(1), PerformStartAnimating);
				return;
			}
			// First pass moves the idle copy one Width ahead. For a Left row at rest both are 0,
			// so ImageView2 goes to +Width; after a cycle, the copy that ended at -Width goes to
			// +Width.
			for (var i = 0; i < masks.Count; i++) {
				var mask = masks[i];
				switch (mask.Direction) {
					case Mask.DirectionType.Left: {
						if (mask.ImageView1.TranslationX == 0 && mask.ImageView2.TranslationX == 0) {
							mask.ImageView1.TranslationX = 0;
							mask.ImageView2.TranslationX = Width;
						} else if (mask.ImageView1.TranslationX < 0) {
							mask.ImageView1.TranslationX = Width;
						} else if (mask.ImageView2.TranslationX < 0) {
							mask.ImageView2.TranslationX = Width;
						}
						break;
					}
					case Mask.DirectionType.Right: {
						if (mask.ImageView1.TranslationX == 0 && mask.ImageView2.TranslationX == 0) {
							mask.ImageView1.TranslationX = 0;
							mask.ImageView2.TranslationX = -Width;
						} else if (mask.ImageView1.TranslationX > 0) {
							mask.ImageView1.TranslationX = -Width;
						} else if (mask.ImageView2.TranslationX > 0) {
							mask.ImageView2.TranslationX = -Width;
						}
						break;
					}
				}
			}

			// Second pass slides the copy at 0 out by one Width and brings the other to 0. Left
			// example, Width 400: ImageView1 goes 0 to -400 while ImageView2 goes 400 to 0; next
			// cycle ImageView1 restarts at 400 and moves to 0 while ImageView2 goes to -400.
			var animations = new List<Android.Views.ViewPropertyAnimator>();
			for (var i = 0; i < masks.Count; i++) {
				var mask = masks[i];
				var end1 = 0;
				var end2 = 0;
				switch (mask.Direction) {
					case Mask.DirectionType.Left: {
						if (mask.ImageView1.TranslationX == 0) {
							end1 = -Width;
							end2 = 0;
						} else if (mask.ImageView2.TranslationX == 0) {
							end1 = 0;
							end2 = -Width;
						}
						break;
					}
					case Mask.DirectionType.Right: {
						if (mask.ImageView1.TranslationX == 0) {
							end1 = Width;
							end2 = 0;
						} else if (mask.ImageView2.TranslationX == 0) {
							end1 = 0;
							end2 = Width;
						}
						break;
					}
				}
				animations.Add(mask.ImageView1.Animate().TranslationX(end1));
				animations.Add(mask.ImageView2.Animate().TranslationX(end2));
			}
			for (var i = 0; i < animations.Count; i++) {
				var animation = animations[i];
				// All animators share the same 6 second linear duration, so only the last one
				// carries the action that starts the next cycle.
				if (i == animations.Count - 1) {
					animation = animation.WithEndAction(new Java.Lang.Runnable(PerformStartAnimating));
				}
				animation
					.SetInterpolator(new LinearInterpolator())
					.SetDuration((long)TimeSpan.FromSeconds(6).TotalMilliseconds)
					.SetStartDelay(0)
					.Start();
			}
		}

		public void StopAnimating() {
			// Clearing the flag and cancelling the animators ends the cycle; both copies go back to
			// 0, so the next start lays the rows out afresh.
			isAnimating = false;
			maskContainer.ClearAnimation();
			foreach (var mask in masks) {
				mask.ImageView1.Animate().Cancel();
				mask.ImageView2.Animate().Cancel();
				mask.ImageView1.TranslationX = 0;
				mask.ImageView2.TranslationX = 0;
				mask.ImageView1.ClearAnimation();
				mask.ImageView2.ClearAnimation();
			}
		}

		/// <summary>
		/// The bundle name uses the thickness enum's integer value; ThemeColour is applied only
		/// when this is read, at row creation or on a thickness change.
		/// </summary>
		Image maskImage => Image.FromBundle($"mask_wave_{(int)thickness}")?.TintedImage(ThemeColour);

		public Colour ThemeColour { 
			get { return _themeColour; } 
			set { _themeColour = value; }
		}

		public LinesThickness thickness {
			get { return _thickness; }
			set { 
				_thickness = value;
				ReloadMasks();
			}
		}

		float rowHeight => HeightFloat * 0.15f;

		void CreateSubviews() {
			maskContainer = this.CreateView<XContainerView>(view => {
			});
			ContentImageView = this.CreateView<BlurredImageView>(view => {
				view.imageView.ScaleMode = ImageScaleMode.AspectFill;
			});

		}

		
		/// <summary>
		/// Calculates the required number of mask rows to cover the included height
		/// </summary>
		int RequiredMaskRows() {
			// Example with 1dp = 1px and height 1000: rows are 150, covered height 1006, step 144;
			// 1006 / 144 truncates to 6, plus 1 gives 7 rows, the last ending at 1009.
			float coveredHeight = HeightFloat - interRowSpacing;
			float rowTotalHeight = rowHeight + interRowSpacing;
			return (int)(coveredHeight / rowTotalHeight) + 1;
		}

		void HeightDidChange() {
			var required = RequiredMaskRows();
			// Kept rows are resized first; rows added below take the new rowHeight in AddMask.
			foreach (var existing in masks) {
				var lp1 = existing.ImageView1.LayoutParameters;
				lp1.Height = (int)rowHeight;
				existing.ImageView1.LayoutParameters = lp1;
				var lp2 = existing.ImageView2.LayoutParameters;
				lp2.Height = (int)rowHeight;
				existing.ImageView2.LayoutParameters = lp2;
			}
			if (masks.Count > required) {
				// Surplus rows go from the end, backwards so indices stay valid.
				for (var i = masks.Count - 1; i >= required; i--) {
					var mask = masks[i];
					RemoveMask(mask);
					masks.RemoveAt(i);
				}
			} else if (masks.Count < required) {
				var toAdd = required - masks.Count;
				for (var i = 0; i < toAdd; i++) {
					var imageView1 = this.CreateView<XImageView>(view => {
						view.Image = maskImage;
						view.ScaleMode = ImageScaleMode.AspectFill;
					});
					var imageView2 = this.CreateView<XImageView>(view => {
						view.Image = maskImage;
						view.ScaleMode = ImageScaleMode.AspectFill;
					});
					// Direction alternates by i, the index within this batch, starting with Left.
					var mask = new Mask(i % 2 == 0 ? Mask.DirectionType.Left : Mask.DirectionType.Right, imageView1, imageView2);
					AddMask(mask);
					masks.Add(mask);
				}
			}
		}

		public void SetMaskHidden(bool hidden) {
			if (hidden) {
				StopAnimating();
			}
			maskContainer.IsHidden = hidden;
			// The blur shows only while the masks do. Unhiding does not restart the animation;
			// StartAnimating is needed for that.
			ContentImageView.ShowBlur(!hidden);
		}

		public void StartAnimating() {
			// Prevents a second, overlapping animation cycle.
			if (isAnimating) return;
			isAnimating = true;
			PerformStartAnimating();
		}

		void ReloadMasks() {
			foreach (var mask in masks) {
				mask.ImageView1.Image = maskImage;
				mask.ImageView2.Image = maskImage;
			}
		}

		/// <summary>
		/// One mask row: two copies of the wave image that swap places as they scroll in Direction.
		/// </summary>
		public class Mask {
			
			public readonly DirectionType Direction;
			public readonly XImageView ImageView1, ImageView2;

			public Mask(DirectionType direction, XImageView imageView1, XImageView imageView2) {
				Direction = direction;
				ImageView1 = imageView1;
				ImageView2 = imageView2;
			}

			public enum DirectionType { Left, Right }
		}

	}

}
