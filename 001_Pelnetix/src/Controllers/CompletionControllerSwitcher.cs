/*
 * Shared half of a container controller that hosts the completion screens one at a time. Once its
 * view loads it creates an empty container view and then shows a GenericCompletionController.
 * Later screens replace the current one through SwitchToViewController, which passes the old and
 * new controllers to the Android partial.
 */
using System;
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
        Quest quest;
        Level level;
        CompletionType completionType;

        /// <summary>
        /// Null until the first switch, which the native code treats as the case with nothing to
        /// dismiss.
        /// </summary>
        ViewController currentChildController = null;
        IContainerView childControllerContainerView;

        /// <summary>
        /// Raised by Dismiss only when it is asked to close the parent as well.
        /// </summary>
        public event EventHandler DismissParent;

        public CompletionControllerSwitcher(Quest quest, Level level, CompletionType completionType)
        {
            this.quest = quest;
            this.level = level;
            this.completionType = completionType;
        }

        public override void OnViewLoadedShared()
        {
            base.OnViewLoadedShared();
            CreateViews();
        }

        public override void OnAfterViewLoadedShared()
        {
            base.OnAfterViewLoadedShared();
            // MiniQuest starts with a mini-quest screen; every other type, including Quest and
            // Status, starts with the Level screen.
            if (completionType == CompletionType.MiniQuest)
            {
                SwitchToViewController(new GenericCompletionController(quest, level, CompletionType.MiniQuest));
            }
            else
            {
                SwitchToViewController(new GenericCompletionController(quest, level, CompletionType.Level));
            }
        }

        public void CreateViews()
        {
            childControllerContainerView = CreateView<IContainerView>();
        }

        public void SwitchToViewController(ViewController newChildController)
        {
            var oldChildController = currentChildController;
            SwitchToViewControllerNative(oldChildController, newChildController);
        }
    }
}
