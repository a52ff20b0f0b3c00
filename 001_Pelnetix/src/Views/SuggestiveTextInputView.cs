/*
 * Builds a titled multi-line text field with a horizontal strip of toggleable suggestion chips
 * above it. The three views are stacked in a ConstraintLayout. Suggestions is a dictionary from
 * suggestion text to selected state, held by the binder. Setting PersistanceKey ties the view to
 * the settings store: the description text is saved under the key itself, and the selected
 * suggestion keys under the key plus "-selected-suggestion-keys". Both values are restored when
 * the key is set. Suggestions must already hold a dictionary when PersistanceKey is assigned,
 * because the setter indexes into it.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    public class SuggestiveTextInputView : XContainerView
    {
        ConstraintLayout constraintLayout;
        ILabel title;
        IMaterialMultiLineTextFieldOutlined descriptionTextField;

        XCollectionView suggestionsCollectionView;
        ICollectionViewLayout suggestionsLayout;
        SuggestionsBinder suggestionsBinder;

        public SuggestiveTextInputView(Context context) : base(context)
        {
            InitialiseViews();
            // The child views are created before the layout so they exist when they are added to
            // it and constrained.
            constraintLayout = new ConstraintLayout(context) { Id = GenerateViewId() };
            constraintLayout.Id = GenerateViewId();
            AddView(constraintLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            constraintLayout.AddViews(title.AsNative(), suggestionsCollectionView.AsNative(), descriptionTextField.AsNative());
            SetConstraints();
        }

        void SetConstraints()
        {
            ConstraintSet set = new ConstraintSet();
            var parent = constraintLayout;

            set.Connect(title.AsNative().Id, (int)ConstraintSet.Top, parent.Id, (int)ConstraintSet.Top);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.Connect(title.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.ConstrainHeight(title.AsNative().Id, ViewGroup.LayoutParams.WrapContent);

            // The chip strip runs edge to edge with no side margin. The 16-unit section inset of
            // its layout supplies the horizontal padding instead.
            set.Connect(suggestionsCollectionView.AsNative().Id, (int)ConstraintSet.Top, title.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(suggestionsCollectionView.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left);
            set.Connect(suggestionsCollectionView.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right);
            // A fixed 30dp height fits exactly one row of 30dp-tall suggestion chips.
            set.ConstrainHeight(suggestionsCollectionView.AsNative().Id, 30.dp());

            // The text field sits below the chips, is pinned to the parent bottom and is fixed at
            // 120dp tall.
            set.Connect(descriptionTextField.AsNative().Id, (int)ConstraintSet.Top, suggestionsCollectionView.AsNative().Id, (int)ConstraintSet.Bottom, Constants.Padding2);
            set.Connect(descriptionTextField.AsNative().Id, (int)ConstraintSet.Left, parent.Id, (int)ConstraintSet.Left, Constants.Padding2);
            set.Connect(descriptionTextField.AsNative().Id, (int)ConstraintSet.Right, parent.Id, (int)ConstraintSet.Right, Constants.Padding2);
            set.Connect(descriptionTextField.AsNative().Id, (int)ConstraintSet.Bottom, parent.Id, (int)ConstraintSet.Bottom);
            set.ConstrainHeight(descriptionTextField.AsNative().Id, 120.dp());
            set.ConstrainWidth(descriptionTextField.AsNative().Id, ViewGroup.LayoutParams.MatchParent);
            set.ApplyTo(parent);
        }

        void InitialiseViews()
        {
            title = this.CreateView<ILabel>((label) =>
            {
                label.MaximumLines = 0;
                label.HorizontalGravity = HorizontalGravity.Left;
                label.TextColour = BrandColour.Stone1;
                label.Font = BrandFont.MuliExtraBold(16);
            });

            descriptionTextField = this.CreateView<MaterialMultiLineTextFieldOutlined>((view) => { });


            // Chips are laid out in one horizontal row with 12 units between them.
            suggestionsLayout = new HorizontalTableLayout(null)
            {
                SectionInset = new EdgeInsets(16, 0, 16, 0),
                Direction = Direction.Horizontal,
                InteritemSpacing = 12f,
            };

            suggestionsCollectionView = this.CreateView<XCollectionView>((cv) =>
            {
                cv.BackgroundColour = Colour.Transparent;
                cv.Layout = suggestionsLayout;
            });

            suggestionsBinder = new SuggestionsBinder();
            // Each time a chip is actioned, the current selection is written to the store and the
            // strip reloaded so the chip colours update. The key is read at the moment the event
            // fires, so it uses whatever PersistanceKey holds then.
            suggestionsBinder.RowActioned += (sender, e) =>
            {
                Bootstrapper.SettingsStore.SetStringArray(PersistanceKey + "-selected-suggestion-keys", SelectedSuggestions.ToArray());
                suggestionsCollectionView.Reload();
            };
            
            suggestionsCollectionView.Adapter = new XCollectionViewAdapter(suggestionsBinder);
        }

        public string Title
        {
            get
            {
                return title.Text;
            }
            set
            {
                title.Text = value;
            }
        }

        public string Content
        {
            get
            {
                return descriptionTextField.ValueText;
            }
            set
            {
                descriptionTextField.ValueText = value;
            }
        }

        public Dictionary<string, bool> Suggestions
        {
            get
            {
                return suggestionsBinder.Suggestions;
            }
            set
            {
                // Replacing the dictionary needs a reload, because the collection view does not
                // observe the binder's data.
                suggestionsBinder.Suggestions = value;
                suggestionsCollectionView.Reload();
            }
        }

        public List<string> SelectedSuggestions
        {
            get
            {
                // Returns the keys whose value is true, in the dictionary's enumeration order. For
                // example, {"a": true, "b": false, "c": true} gives ["a", "c"]. An empty
                // dictionary gives an empty list.
                return Suggestions.Where(s => s.Value is true).Select(s => s.Key).ToList();
            }
        }

        public string DescriptionPlaceHolder
        {
            set
            {
                descriptionTextField.LabelText = value;
            }
        }

        string _persistanceKey;
        public string PersistanceKey
        {
            get
            {
                return _persistanceKey;
            }
            set
            {
                _persistanceKey = value;
                
                // Text already entered takes precedence. The saved text is used only when Content
                // is null or empty.
                descriptionTextField.ValueText = string.IsNullOrEmpty(Content) ? Bootstrapper.SettingsStore.GetString(value) : Content;

                // From now on every text change is saved under this key. The handler captures this
                // particular key value.
                descriptionTextField.TextDidChanged += (sender, e) =>
                {
                    Bootstrapper.SettingsStore.SetString(value, e.Text);
                };

                // When nothing is saved, an empty array is used, so the loop simply does nothing.
                var existingSuggestions = Bootstrapper.SettingsStore.GetStringArray(value + "-selected-suggestion-keys") ?? new string[] { };
                foreach (var existingSuggestion in existingSuggestions)
                {
                    // Each saved key is marked selected. A saved key missing from the current
                    // dictionary is added as a new, selected suggestion.
                    Suggestions[existingSuggestion] = true;
                    suggestionsCollectionView.Reload();
                }
            }
        }

        public void RemovePersistance()
        {
            // Both stored values are cleared. The text entry is removed, and the selected-keys
            // entry is overwritten with an empty array.
            Bootstrapper.SettingsStore.Remove(PersistanceKey);
            Bootstrapper.SettingsStore.SetStringArray(PersistanceKey + "-selected-suggestion-keys", new string[] { });
        }
    }
}
