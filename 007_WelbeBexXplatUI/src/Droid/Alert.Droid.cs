/*
 * Android side of Alert: Show builds the alert's views in a Dialog over the controller's activity
 * and returns a task that completes when the alert is dismissed. The static current field keeps at
 * most one alert open. Showing a new alert, Close, Back handling, the Success timer and button
 * taps all end in Dismiss, which clears current, closes the dialog and completes the task.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace WelbeBex.Xplat.UI
{
    using WelbeBex.Xplat.UI.Droid;

    public partial class Alert
    {
        /// <summary>
        /// The alert now on screen, or null; it is shared by all alerts, so each Show first
        /// dismisses whatever is open.
        /// </summary>
        static Alert current;

        Dialog dialog;
        Activity activity;
        /// <summary>
        /// Completed by Dismiss; TrySetResult lets Dismiss run more than once without throwing, for
        /// example from a button tap and then Close.
        /// </summary>
        TaskCompletionSource closed;

        public void Open(XViewController controller) => Show(controller);

        /// <summary>
        /// Closes the open alert, if any, without calling a button's handler.
        /// </summary>
        public static void Close() => current?.Dismiss();

        /// <summary>
        /// Shows the alert as a dialog over the controller's activity; the task completes when the
        /// alert closes. A Success alert without buttons closes itself after a moment.
        /// </summary>
        internal Task Show(XViewController controller)
        {
            current?.Dismiss();
            current = this;
            activity = controller.Activity;
            closed = new TaskCompletionSource();
            dialog = new Dialog(activity);
            dialog.SetCancelable(Cancellable);
            dialog.SetContentView(CreateContent(activity));
            dialog.Show();
            if (Mode == AlertMode.Success && !Buttons.Any())
            {
                Async.DoAfter(1.5, Dismiss);
            }
            return closed.Task;
        }

        /// <summary>
        /// Back on the activity: closes its open alert if the alert is cancellable. True when an
        /// alert is open there, since Back then goes no further.
        /// </summary>
        internal static bool HandleBackPressed(Activity activity)
        {
            var alert = current;
            // The null-conditional check covers both cases: no open alert, or one on another
            // activity, gives false and leaves Back to the activity.
            if (alert?.activity != activity)
            {
                return false;
            }
            // A non-cancellable alert still swallows Back: it stays open and true is returned.
            if (alert.Cancellable)
            {
                alert.Dismiss();
            }
            return true;
        }

        void Dismiss()
        {
            // Clears current only if it is still this alert, for example when the Success timer
            // fires after another alert has replaced this one.
            if (current == this)
            {
                current = null;
            }
            dialog?.Dismiss();
            dialog = null;
            closed?.TrySetResult();
        }

        View CreateContent(Context context)
        {
            var content = new LinearLayout(context) { Orientation = Orientation.Vertical };
            content.SetPadding(24.dp(), 24.dp(), 24.dp(), 16.dp());
            content.SetLayerRoundedDrawable(12.dp(), Colour.White);
            if (!string.IsNullOrEmpty(Title))
            {
                content.AddView(new XLabel(context)
                {
                    Text = Title,
                    Font = SystemFont.Medium(18),
                    TextColour = Mode == AlertMode.Error ? Colour.Red : Colour.Black,
                });
            }
            if (Mode == AlertMode.Progress)
            {
                var spinner = new XSpinner(context);
                spinner.Start();
                content.AddView(spinner);
            }
            if (!string.IsNullOrEmpty(Message))
            {
                content.AddView(new XLabel(context) { Text = Message, Font = SystemFont.Regular(15), TextColour = Colour.Black });
            }
            // ActionSheet stacks its buttons vertically; other modes lay them out in a row,
            // right-aligned.
            var buttons = new LinearLayout(context) { Orientation = Mode == AlertMode.ActionSheet ? Orientation.Vertical : Orientation.Horizontal };
            buttons.SetGravity(GravityFlags.Right);
            foreach (var button in Buttons)
            {
                var view = new XTextButton(context)
                {
                    Text = button.Label,
                    Font = button.Type == ButtonType.Important ? SystemFont.Medium(15) : SystemFont.Regular(15),
                    TextColour = button.Type == ButtonType.Destructive ? Colour.Red : Colour.Black,
                };
                view.Actioned += (sender, e) =>
                {
                    // Dismissed before the handler runs, so the alert's task has already completed
                    // when the handler is called.
                    Dismiss();
                    button.Handler?.Invoke();
                };
                buttons.AddView(view);
            }
            content.AddView(buttons);
            return content;
        }
    }
}
