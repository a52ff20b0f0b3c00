/*
 * Section header cell that shows a light 14-point dark grey label on a white background, filling
 * the cell inside margins of 16. ManualHeight can optionally fix its height.
 */
using Android.Animation;
using Android.Content;
using Android.Widget;
using WelbeBex.Xplat.UI;
using static Android.Widget.LinearLayout;
using static Android.Widget.RelativeLayout;
using View = Android.Views.View;

namespace WelbeBex.Xplat.UI.Droid
{
	public class HeaderItem : XCollectionViewItem
	{
		public static int PreferredHeight = 50;
		
		public ILabel label;
		
		float _height;

        public HeaderItem(Context context) : base(context)
		{
			InitialiseViews();

			View.AddView (label.AsNative(), -1, -1, config => 
            {
                config.SetMargins (16.dp(), 16.dp(), 16.dp(), 16.dp());
			});
		}

		public void ConfigureNative()
        { }

		/// <summary>
		/// Builds fresh parameters from GetLayoutParams, which follow DynamicDimension, and then
		/// replaces only the height with dp() of the requested value.
		/// </summary>
		private void SetHeightNative (float newHeight)
        {
			var p = GetLayoutParams ();
			p.Height = newHeight.dp();
			LayoutParameters = p;
		}
		
		public float ManualHeight 
		{
			get => _height;
			set
			{
				_height = value;
				SetHeightNative(value);
			}
		}

		void InitialiseViews()
		{
			BackgroundColour = Colour.White;
			label = CreateView<ILabel>(config: view => 
            {
				view.Font = SystemFont.Light(14);
				view.TextColour = Colour.FromString("#333333");
			});
		}

		public override void Bind()
		{
			// Clearing the text first keeps a recycled header from showing its previous title when
			// the new data is null, empty or not a string.
			label.Text = null;

			if (!string.IsNullOrEmpty(Data as string))
            {
				label.Text = Data as string;
			}
		}

		public override void Unbind()
		{ }
	}
}
