/*
 * Shows the logger's messages in a dark debug screen, with a text field that filters them and
 * buttons to clear or close. The search field is made in the constructor so it already exists when
 * OnViewLoadedShared builds the collection view that filters on its text changes. SetupNativeUI
 * then lays both out. The bindings passed disposeBag are disposed when the view unloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat.UI;
using Android.App;
using Android.Views;
using Android.Widget;
using Java.Util;

namespace WelbeBex.Xplat.UI
{
    public class DebugCollectionView : XViewController
    {
        XTextField searchField;
        XDeclarativeCollectionView<string> collectionView;
        /// <summary>
        /// This snapshot is taken once, when the controller is built. Numbering happens before the
        /// filter, so the numbers keep their original positions. For example, ["a", "LoggerItem x",
        /// "b"] becomes ["1. a", "3. b"].
        /// </summary>
        readonly List<string> data = Logger.LogMessages
                                        .Select((log, index) => $"{index + 1}. {log}")
                                        .ToList()
                                        .Where(msg => !msg.Contains("LoggerItem"))
                                        .Where(msg => !msg.Contains("DebugCollectionView"))
                                        .ToList();
        List<IDisposable> disposeBag = new List<IDisposable>();

        public DebugCollectionView(Activity activity) : base(activity)
        {
            Title = "XCollectionView Logs";

            searchField = this.CreateView((XTextField view) =>
            {
                view.BackgroundColour = Colour.Black.LighterShade(2);
                view.IsMultiLine = false;
                view.TextColour = Colour.Green;
                view.PlaceholderText = "Filter";
                view.PlaceholderTextColour = Colour.Green.DarkerShade(2);
                view.Text = null;
            });
        }

        ~DebugCollectionView()
        {
            Logger.Debug($"{GetType().Name} finalized {GetHashCode()}");
        }


        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            View.BackgroundColour = Colour.Black;
            NavigationItem.LeftBarButtonItem = new XBarButtonItem { Title = "Clear" };
            NavigationItem.LeftBarButtonItem.Actioned += ClearLogStack;
            NavigationItem.RightBarButtonItem = new XBarButtonItem { Title = "Close" };
            NavigationItem.RightBarButtonItem.Actioned += DismissSelf;

            // Each string is bound to a LoggerItem's Text. Filtering is case-insensitive because
            // both sides are lowered with ToLowerInvariant. An actioned item is re-logged as
            // verbose, with null turned into an empty string.
            collectionView = Droid.XCollectionView.With(data)
                .Items(args => args.Create((string log, LoggerItem item) => item.Text = log))
                .ItemsFilteredWhen<TextChangedEventArgs>(searchField, (log, args) => log.ToLowerInvariant().Contains(args.Text.ToLowerInvariant()))
                .Actioned((_data, _pos) => Logger.Verbose(_data ?? ""))
                .Configure(cv => cv.BackgroundColour = Colour.Black)
                .Layout(new LazyVerticalTableLayout(Activity))
                .Create(this, disposeBag);

            // This must run after the collection view is created, because it adds collectionView
            // to the layout.
            SetupNativeUI();
        }

        void ClearLogStack(object sender, EventArgs e)
        {
            Logger.LogMessages.Clear();
            // This clears the shared log store and shows an empty list, but it leaves the local
            // data list unchanged.
            collectionView.UpdateWith(new string[0], true, true);
        }

        void DismissSelf(object sender, EventArgs e)
        {
            DismissController();
        }

        public override void OnViewUnloadedShared()
        {
            // Disposing and then clearing means a later load starts with an empty bag and does not
            // dispose the same objects twice.
            disposeBag.ForEach(d => d.Dispose());
            disposeBag.Clear();
            base.OnViewUnloadedShared();
        }

        void SetupNativeUI()
        {
            LinearLayout layout = new LinearLayout(Activity)
            {
                Orientation = Android.Widget.Orientation.Vertical
            };
            View.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            
            // The search field gets a fixed 44 dp height, and the collection view's weight of 1
            // makes it take the remaining vertical space.
            layout.AddView(searchField, ViewGroup.LayoutParams.MatchParent, 44.dp());
            layout.AddView(collectionView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, new Action<LinearLayout.LayoutParams>(config => config.Weight = 1));
        }
    }
}
