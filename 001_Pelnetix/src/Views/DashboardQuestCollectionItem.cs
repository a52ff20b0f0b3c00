/*
 * Collection item that holds a Level in a public field; Bind and Unbind are empty, so binding
 * changes nothing.
 */
using Android.Content;
using WelbeBex.Xplat.UI.Droid;
using Pelnetix.Models;

namespace Pelnetix.Views
{
    public class DashboardQuestCollectionItem : XCollectionViewItem
    {
        public Level Level;

        public DashboardQuestCollectionItem(Context context) : base(context)
        {
        }

        public override void Bind()
        {
        }

        public override void Unbind()
        {
        }
    }
}
