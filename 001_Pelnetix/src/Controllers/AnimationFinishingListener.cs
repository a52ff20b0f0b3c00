/*
 * Adapts a .NET callback to Android's animator listener interface: the supplied action runs when
 * an animation ends, while start, repeat and cancel events do nothing.
 */
using System;


using Android.Animation;

namespace Pelnetix.Controllers
{
  class AnimationFinishingListener : Java.Lang.Object, Animator.IAnimatorListener
  {
    private Action complete;

    public AnimationFinishingListener(Action complete)
    {
      this.complete = complete;
    }

    public void OnAnimationCancel(Animator animation)
    {
    }

    public void OnAnimationEnd(Animator animation)
    {
      this.complete?.Invoke();
    }

    public void OnAnimationRepeat(Animator animation)
    {
    }

    public void OnAnimationStart(Animator animation)
    {
    }
  }
}
