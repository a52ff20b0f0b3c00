/*
 * Step display states with fixed numeric values.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;

namespace Pelnetix.Views
{
    public enum ExpandableStepState
    {
        /// <summary>
        /// The only negative value; the rest run from 0 to 4.
        /// </summary>
        Locked = -1,
        NotStarted = 0,
        InProgress = 1,
        Complete = 2,
        CompleteExpanded = 3,
        InProgressCollapsed = 4
    }
}
