/*
 * Builds a single-line Material text field: a TextInputLayout with a floating label, helper text,
 * an error state and an optional trailing icon. ShowError swaps the helper text for an error; any
 * later text change clears the error, re-enables the helper text and restores the focus-dependent
 * colours. SetKeyboardEntryType maps the entry kind to an Android input type and masking.
 * TrailingIcon places a drawable at the end of the edit text. It also installs a
 * TextFieldOnTouchListener that detects taps on that drawable and either raises TrailingViewTapped
 * or toggles password masking.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Text.Method;
using Android.Text;
using Android.Views;
using Android.Widget;
using Google.Android.Material.TextField;
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public class MaterialTextField : XContainerView, IMaterialTextField
    {
		public TextInputLayout Layout { get; }
		public TextInputEditText EditText { get; }

        public const int DefaultHeight = 90;

		public MaterialTextField(global::Android.Content.Context context) : base(context)
		{
			Layout = new TextInputLayout(context);
			// Each tuple pairs a state with a colour, and a negated attribute means "not focused".
			// Here a focused hint is Blue1 and an unfocused hint is Stone2.
			Layout.DefaultHintTextColor = this.CreateColorStateList(new[] { (global::Android.Resource.Attribute.StateFocused, BrandColour.Blue1), (-global::Android.Resource.Attribute.StateFocused, BrandColour.Stone2) });
			Layout.Typeface = BrandFont.MuliBlack(18);
			AddView(Layout, -1, -2);

			EditText = new TextInputEditText(context);
			EditText.SetSingleLine();
			// Keeps the default horizontal padding but sets 5dp above the text and 15dp below it.
			EditText.SetPadding(EditText.PaddingLeft, 5.dp(), EditText.PaddingRight, 15.dp());
			EditText.SetTextColor(BrandColour.Stone1);
			EditText.Typeface = BrandFont.MuliSemiBold(18);
			Layout.AddView(EditText, -1, -2);

			// Runs on every change, including programmatic ValueText assignments, so setting a
			// value also clears a shown error.
			EditText.TextChanged += (sender, args) =>
			{
				Layout.ErrorEnabled = false;
				Layout.HelperTextEnabled = true;

				Layout.DefaultHintTextColor = this.CreateColorStateList(new[] { (global::Android.Resource.Attribute.StateFocused, BrandColour.Blue1), (-global::Android.Resource.Attribute.StateFocused, BrandColour.Stone2) });
				EditText.SupportBackgroundTintList = this.CreateColorStateList(new[] { (global::Android.Resource.Attribute.StateFocused, BrandColour.Blue2), (-global::Android.Resource.Attribute.StateFocused, BrandColour.Stone2) });
			};
		}

        public string LabelText 
        { 
            get { return Layout.Hint; } 
            set { Layout.Hint = value; }
        }
		public string ValueText 
        { 
            get { return EditText.Text; } 
            set { EditText.Text = value; }
        }

        private string _hintText;
		public string HintText 
        {
			get { return _hintText; } 
            set 
			{
				// The value is kept locally so the getter returns exactly what was set, and it is
				// also shown as the helper text.
				_hintText = value;
				Layout.HelperText = value; 
			} 
		}

		public event EventHandler TrailingViewTapped;

		/// <summary>
		/// Shows the message in place of the helper text until the user types again.
		/// </summary>
		public void ShowError(string message)
		{
			Layout.HelperTextEnabled = false;
			Layout.ErrorEnabled = true;
			Layout.Error = message;
		}

		/// <summary>
		/// SecureText masks as the password toggle does, so the toggle sees the field as masked.
		/// </summary>
		public void SetKeyboardEntryType(Models.KeyboardEntryType type)
		{
			// Entry kinds not listed fall back to plain text.
			EditText.InputType = type switch
			{
				Models.KeyboardEntryType.Default => InputTypes.ClassText | InputTypes.TextFlagCapSentences,
				Models.KeyboardEntryType.Name => InputTypes.ClassText | InputTypes.TextVariationPersonName | InputTypes.TextFlagCapWords,
				Models.KeyboardEntryType.Numbers => InputTypes.ClassNumber,
				Models.KeyboardEntryType.Email => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
				Models.KeyboardEntryType.Url => InputTypes.ClassText | InputTypes.TextVariationUri,
				Models.KeyboardEntryType.SecureText => InputTypes.TextVariationPassword,
				_ => InputTypes.ClassText,
			};
			// Any other kind clears the transformation, so moving away from SecureText unmasks the
			// text.
			EditText.TransformationMethod = type == Models.KeyboardEntryType.SecureText ? new PasswordTransformationMethod() : null;
		}

        private TrailingIcon _trailingIcon;
        public TrailingIcon TrailingIcon 
        {
			get { return _trailingIcon; }
			set
			{
				// Values other than the two cases only update the field; a drawable and listener
				// installed by an earlier value stay in place.
				_trailingIcon = value;
                switch (_trailingIcon)
				{
					case TrailingIcon.Info:
                        // The icon goes in the right-hand compound drawable slot, which is the
                        // slot the touch listener hit-tests.
                        EditText.SetCompoundDrawablesWithIntrinsicBounds(null, null, (BitmapDrawable)Icon.Image("information", 22, BrandColour.Stone2), null);
						
                        var infoListener = new TextFieldOnTouchListener(this);
                        infoListener.Touch += (sender, e) =>
						{
                            TrailingViewTapped?.Invoke(sender, e);
                        };
                        EditText.SetOnTouchListener(infoListener);
                        break;
                    case TrailingIcon.TogglePasswordVisibility:
                        var passwordListener = new TextFieldOnTouchListener(this);
                        passwordListener.Touch += (sender, e) =>
                        {
							// When anyone subscribes to TrailingViewTapped, the tap goes only to
							// them and the masking is left unchanged.
							if (TrailingViewTapped is not null)
							{
								TrailingViewTapped(sender, e);
								return;
							}

							// Compares against the exact value that SecureText and this handler
							// set. A masked field becomes plain text with no transformation;
							// anything else becomes masked.
							if ((InputTypes)EditText.InputType == InputTypes.TextVariationPassword)
							{
								EditText.InputType = InputTypes.ClassText;
								EditText.TransformationMethod = null;
							}
							else
							{
								EditText.InputType = InputTypes.TextVariationPassword;
								EditText.TransformationMethod = new PasswordTransformationMethod();
							}
						};
                        EditText.SetOnTouchListener(passwordListener);

                        // The eye icon appears only while there is text. With no text the slot is
                        // empty, so the listener ignores touches there.
                        EditText.TextChanged += (sender, e) =>
                        {
                            if (EditText.Text.Length == 0)
                                EditText.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, null);
							else
								EditText.SetCompoundDrawablesWithIntrinsicBounds(null, null, (BitmapDrawable)Icon.Image("eye", 22, BrandColour.Stone2), null);
						};
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Turns a finger-down touch on a text field's right-hand compound drawable into a Touch event
    /// and consumes that touch.
    /// </summary>
    public class TextFieldOnTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public event EventHandler Touch;

        /// <summary>
        /// Held to read the field's edit text and its current trailing icon on each touch.
        /// </summary>
        private MaterialTextField textField;
        public TextFieldOnTouchListener(MaterialTextField textField)
        {
            this.textField = textField;
        }

		public bool OnTouch(View? v, MotionEvent? motionEvent)
		{
            // Only the initial press is checked, so moves and releases fall through and return
            // false.
            if (motionEvent.Action == MotionEventActions.Down)
            {
                // Index 2 of GetCompoundDrawables is the right slot. A press counts when its
                // screen X is at least the edit text's right edge minus the drawable width; for
                // example, with a right edge of 1000 and a 60-wide icon, presses at 940 or beyond
                // count.
                Drawable? drawable = textField.EditText.GetCompoundDrawables()[2];
                if (drawable == null)
                    return false;
                else if (motionEvent.RawX >= (textField.EditText.Right - drawable.Bounds.Width()))
                {
                    // Focus is cleared for the info icon but kept for the password toggle, so the
                    // user can keep typing after revealing the text.
                    if (textField.TrailingIcon != TrailingIcon.TogglePasswordVisibility)
                        textField.EditText.ClearFocus();

                    // Raised with null arguments; subscribers get only the sender.
                    Touch?.Invoke(this, null);
                    // Returning true consumes the press, so the edit text does not also handle it.
                    // Returning false elsewhere leaves normal touch handling, such as cursor
                    // placement, in place.
                    return true;
                }
            }

            return false;
		}
	}
}
