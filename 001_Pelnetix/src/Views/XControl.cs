/*
 * Forwards every Click on this container as an Actioned event, with this control as sender and the
 * click's arguments.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelbeBex.Xplat.UI.Droid;

namespace Pelnetix.Views {
  public class XControl : XContainerView {
    public event EventHandler Actioned;

    public XControl(Context context) : base(context) {

      this.Click
        += (object sender, EventArgs eventArgs)
        => Actioned?.Invoke(this, eventArgs);
    }
  }
}
