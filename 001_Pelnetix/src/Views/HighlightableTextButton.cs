/*
 * A text button whose touch override passes every event straight to the base class, so it behaves
 * like a plain XTextButton. Its private constructor always binds it to App.Activity as the
 * context.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using static Android.Views.View;

namespace Pelnetix.Views
{
    public class HighlightableTextButton : XTextButton
    {
        HighlightableTextButton() : base(App.Activity)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    break;
                case MotionEventActions.Up:
                    break;
                case MotionEventActions.Move:
                    break;
                case MotionEventActions.Cancel:
                    break;
            }
            return base.OnTouchEvent(e);
        }
    }
}
