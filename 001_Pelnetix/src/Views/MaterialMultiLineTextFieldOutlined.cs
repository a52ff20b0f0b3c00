/*
 * Wraps a Material TextInputLayout in outlined-box mode around a multi-line TextInputEditText,
 * giving a rounded, bordered text area with a floating label. LabelText maps to the layout's hint
 * and ValueText to the edit text. Each text change is forwarded to whatever handler is assigned to
 * TextDidChanged, carrying the new text.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Google.Android.Material.TextField;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
	public class MaterialMultiLineTextFieldOutlined : XContainerView, IMaterialMultiLineTextFieldOutlined
	{
		public TextInputLayout Layout { get; }
		public TextInputEditText EditText { get; }

		public MaterialMultiLineTextFieldOutlined(Context context) : base(context)
		{
			Layout = new TextInputLayout(context);
			Layout.BoxStrokeColor = (int)(Color)BrandColour.Blue2;
			Layout.SetBoxCornerRadii((float)(10.dp()), (float)(10.dp()), (float)(10.dp()), (float)(10.dp()));
			Layout.BoxBackgroundMode = global::Google.Android.Material.TextField.TextInputLayout.BoxBackgroundOutline;
			// The first matching state wins. A focused field shows a Blue2 hint; the negated
			// attribute matches "not focused" and gives Stone2.
			Layout.DefaultHintTextColor = new
			ColorStateList(
				new[] { new[] { global::Android.Resource.Attribute.StateFocused }, new[] { -global::Android.Resource.Attribute.StateFocused } },
				new[] { (int)(Color)BrandColour.Blue2, (int)(Color)BrandColour.Stone2 }
			);
			AddView(Layout, -1, -1);

			EditText = new TextInputEditText(context);
			// Removing the edit text's own background leaves only the outlined box drawn by the
			// layout.
			EditText.Background = null;
			EditText.SetTextColor(BrandColour.Stone2);
			EditText.Typeface = BrandFont.MuliRegular(15);
			// The null-forgiving operator assumes this brand font always carries a size.
			EditText.TextSize = BrandFont.MuliRegular(15).Size!.Value;
			// Multi-line input with top gravity makes text start at the top of the box and wrap
			// onto further lines.
			EditText.SetSingleLine(false);
			EditText.Gravity = GravityFlags.Top;
			EditText.SetPadding(15.dp(), 10.dp(), 15.dp(), 10.dp());
			// The null-conditional invoke makes typing harmless when no handler is assigned.
			EditText.TextChanged += (sender, e) => _textDidChanged?.Invoke(sender, new TextfieldEventArgs(e.Text.ToString()));
			Layout.AddView(EditText, -1, -1, config => { });
		}

		public string LabelText { get { return Layout.Hint; } set { Layout.Hint = value; } }
		public string ValueText { get { return EditText.Text; } set { EditText.Text = value; } }

		private event EventHandler<TextfieldEventArgs> _textDidChanged;
		/// <summary>
		/// Because this is a delegate property, assigning it replaces any earlier handler rather
		/// than adding one.
		/// </summary>
		public EventHandler<TextfieldEventArgs> TextDidChanged { get { return _textDidChanged; } set { _textDidChanged = value; } }
	}
}
