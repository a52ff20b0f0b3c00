/*
 * Passes each touch event to a callback without consuming it.
 */
using System;

using Android.Views;

namespace Pelnetix.Helpers
{
    public class TextTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private Action<MotionEvent> action;

        public TextTouchListener(Action<MotionEvent> action) => this.action = action;

        public bool OnTouch(View v, MotionEvent e)
        {
            action(e);
            // Returning false lets other touch handling still proceed.
            return false;
        }
    }
}
