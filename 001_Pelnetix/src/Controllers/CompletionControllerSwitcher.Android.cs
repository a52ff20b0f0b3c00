/*
 * Android half of the completion switcher: it places the shared child container in a full-size
 * vertical LinearLayout and swaps child controllers into that container. A new child is attached,
 * its view is added at full size, and it is told it moved to this parent; the previous child is
 * then dismissed without animation. Dismiss fades the switcher out before closing it.
 */
using System;
using Android.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat;
using Pelnetix.Models;
using Pelnetix.Services;
using static Pelnetix.Constants;
using Pelnetix;
using Pelnetix.Controllers;

namespace Pelnetix.Controllers
{
    public partial class CompletionControllerSwitcher : ViewController
    {
        public override void OnViewLoadedNative()
        {
            base.OnViewLoadedNative();

            CreateSubviewsNative();
        }

        void CreateSubviewsNative()
        {
            var layout = new Android.Widget.LinearLayout(Activity);
            layout.Orientation = Android.Widget.Orientation.Vertical;

            View.AddView(layout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layout.AddView(childControllerContainerView.AsNative(), ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        void SwitchToViewControllerNative(ViewController oldChildController, ViewController newChildController)
        {

            // First switch: there is nothing to remove, so the child is simply attached, shown and
            // recorded as current.
            if (oldChildController == null)
            {
                AddChildController(newChildController);
                childControllerContainerView.AsNative<XContainerView>().AddView(newChildController.View, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                newChildController.DidMoveToParentController(this);
                currentChildController = newChildController;
                return;
            }

            // Attaching is skipped for a controller that already has a parent, and its view is
            // added only when not yet in the tree; a view already present is brought to the front
            // instead of being added twice.
            if (newChildController.ParentController == null)
            {
                AddChildController(newChildController);
            }

            if (newChildController.View.Parent == null)
            {
                childControllerContainerView.AsNative<XContainerView>().AddView(newChildController.View, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                newChildController.DidMoveToParentController(this);
            }
            else
            {
                newChildController.View.BringToFront();
            }

            currentChildController = newChildController;
            // The old child is dismissed only after the new one is in place and recorded as
            // current.
            oldChildController.DismissController(false, null);
        }

        public void Dismiss(bool shouldDismissParent = false)
        {
            View.Animate().SetDuration(500).Alpha(0).Start();

            // Dismissal starts after a DoAfter delay of 0.25 while the 500 ms fade is still
            // running; DismissParent is raised only when requested and only if something has
            // subscribed.
            Async.DoAfter(0.25, () =>
            {
                DismissController(false, () =>
                {
                    if (shouldDismissParent)
                    {
                        DismissParent?.Invoke(this, EventArgs.Empty);
                    }
                });
            });
        }
    }
}
