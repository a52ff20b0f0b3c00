// Stand-in for Google Material Components (Google.Android.Material.*): text fields, tabs and the navigation bar keep what is set on them.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.TextField
{
    /// <summary>Holds a TextInputEditText; the layout's hint is also put on that field, where a host looks for it.</summary>
    public class TextInputLayout : LinearLayout
    {
        public const int BoxBackgroundNone = 0;
        public const int BoxBackgroundFilled = 1;
        public const int BoxBackgroundOutline = 2;

        private string hint;

        public TextInputLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public EditText EditText { get; private set; }

        public string Hint
        {
            get => hint;
            set
            {
                hint = value;
                if (EditText != null)
                {
                    EditText.Hint = value;
                }
            }
        }

        public ColorStateList DefaultHintTextColor { get; set; }

        public int BoxStrokeColor { get; set; }

        public int BoxBackgroundMode { get; set; }

        public float[] BoxCornerRadii { get; private set; }

        public Typeface Typeface { get; set; }

        private bool errorEnabled, helperTextEnabled;
        private string error, helperText;
        private TextView indicator;

        public bool ErrorEnabled { get => errorEnabled; set { errorEnabled = value; ShowIndicator(); } }

        public string Error { get => error; set { error = value; ShowIndicator(); } }

        public bool HelperTextEnabled { get => helperTextEnabled; set { helperTextEnabled = value; ShowIndicator(); } }

        /// <summary>Setting a text enables the helper text, and setting none disables it.</summary>
        public string HelperText { get => helperText; set { helperText = value; helperTextEnabled = !string.IsNullOrEmpty(value); ShowIndicator(); } }

        /// <summary>Under the field: the error while errors are enabled, else the helper text while that is enabled.</summary>
        private void ShowIndicator()
        {
            var text = errorEnabled && !string.IsNullOrEmpty(error) ? error : helperTextEnabled ? helperText : null;
            if (indicator == null && !string.IsNullOrEmpty(text))
            {
                indicator = new TextView(Context);
                AddView(indicator);
            }
            if (indicator != null)
            {
                indicator.Text = text;
                indicator.Visibility = string.IsNullOrEmpty(text) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public void SetBoxCornerRadii(float boxCornerRadiusTopStart, float boxCornerRadiusTopEnd, float boxCornerRadiusBottomStart, float boxCornerRadiusBottomEnd)
            => BoxCornerRadii = new[] { boxCornerRadiusTopStart, boxCornerRadiusTopEnd, boxCornerRadiusBottomStart, boxCornerRadiusBottomEnd };

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            if (child is EditText editText && EditText == null)
            {
                EditText = editText;
                if (hint != null)
                {
                    editText.Hint = hint;
                }
            }
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }

        public ColorStateList SupportBackgroundTintList { get; set; }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>Each tab is a clickable TabView child showing the tab's text; clicking it selects the tab.</summary>
    public class TabLayout : LinearLayout
    {
        private readonly List<Tab> tabs = new List<Tab>();
        private Tab selected;

        public TabLayout(Context context) : base(context)
        {
            Orientation = Orientation.Horizontal;
            // The theme's colours: grey text, black when selected.
            SetTabTextColors(unchecked((int)0x99000000), unchecked((int)0xFF000000));
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public int TabCount => tabs.Count;

        public int SelectedTabPosition => selected?.Position ?? -1;

        public int SelectedTabIndicatorColor { get; private set; }

        public ColorStateList TabTextColors { get; private set; }

        public Tab NewTab() => new Tab(this);

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public void AddTab(Tab tab) => AddTab(tab, tabs.Count);

        /// <summary>The first tab added is selected, as on Android.</summary>
        public void AddTab(Tab tab, int position)
        {
            tabs.Insert(position, tab);
            AddView(tab.View, position);
            if (selected == null)
            {
                Select(tab);
            }
        }

        public void SetSelectedTabIndicatorColor(int color) => SelectedTabIndicatorColor = color;

        public void SetTabTextColors(int normalColor, int selectedColor)
            => TabTextColors = new ColorStateList(new[] { new[] { global::Android.Resource.Attribute.StateSelected }, new int[0] }, new[] { selectedColor, normalColor });

        internal void Select(Tab tab)
        {
            if (tab == selected)
            {
                return;
            }
            selected = tab;
            foreach (var each in tabs)
            {
                each.View.Selected = each == tab;
            }
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout parent;

            internal Tab(TabLayout parent)
            {
                this.parent = parent;
                View = new TabView(parent.Context, this);
            }

            public TabView View { get; }

            public int Position => parent.tabs.IndexOf(this);

            public string Text => View.Text;

            public Tab SetText(string text)
            {
                View.Text = text;
                return this;
            }

            public void Select() => parent.Select(this);
        }

        public class TabView : TextView
        {
            public TabView(Context context, Tab tab) : base(context)
            {
                Clickable = true;
                Click += (sender, e) => tab.Select();
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }

            public Tab Tab { get; }
        }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : FrameLayout
    {
        public const int LabelVisibilityAuto = -1;
        public const int LabelVisibilitySelected = 0;
        public const int LabelVisibilityLabeled = 1;
        public const int LabelVisibilityUnlabeled = 2;

        public NavigationBarView(Context context) : base(context) { }

        public int LabelVisibilityMode { get; set; } = LabelVisibilityAuto;
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Shape
{
    public class ShapeAppearanceModel : Java.Lang.Object
    {
    }
}
