using Android.Content;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views
{
    /// <summary>
    /// Plain label type with no behaviour beyond XLabel.
    /// </summary>
    public class Label : XLabel
    {
        public Label(Context context) : base(context)
        {
        }
    }
}
