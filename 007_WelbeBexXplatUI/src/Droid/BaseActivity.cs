using Android.App;

namespace WelbeBex.Xplat.UI.Droid
{
    /// <summary>
    /// An activity that shows a controller as its content; Back goes back through the controllers
    /// before closing the activity.
    /// </summary>
    public class BaseActivity : Activity
    {
        public XViewController ContentController => XViewController.GetRootController(this);

        public void SetContentController(XViewController controller) => XViewController.SetRootController(this, controller);

        protected override void OnDestroy()
        {
            base.OnDestroy();
            XViewController.UnloadRootController(this);
        }

        public override void OnBackPressed()
        {
            if (!XViewController.HandleBackPressed(this))
            {
                base.OnBackPressed();
            }
        }
    }
}
