/*
 * Passes an Activity on as the Context of a VerticalTableLayout and adds nothing else.
 */
using Android.Content;

namespace WelbeBex.Xplat.UI.Droid
{
    public class LazyVerticalTableLayout : VerticalTableLayout
    {
        public LazyVerticalTableLayout(Android.App.Activity activity) : base(activity)
        {
        }
    }
}
