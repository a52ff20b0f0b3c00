/*
 * Wraps an Android VideoView for one video identified by an index, and reports playback progress
 * for that index. A 100 ms System.Timers.Timer polls the player and raises ProgressChanged with
 * the index and the fraction played. Start and ResetAndPlay switch the timer on, and Pause
 * switches it off. Finish and ResetDontPlay report 1 and 0 directly. Timer ticks, and so
 * ProgressChanged handlers, run on a thread-pool thread, not the UI thread.
 */
using System;
using Android.Widget;
using Pelnetix.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.Droid;
using View = Android.Views.View;

namespace Pelnetix.Views {
  public class VideoView : XContainerView {
    private Android.Widget.VideoView videoView;
    public Action<int, double> ProgressChanged;
    public string VideoURLString { get; private set; }
    private int index;
    private System.Timers.Timer timer = new System.Timers.Timer(100);

    public VideoView(string videoURLString, int index) : base(App.Activity) {
      VideoURLString = videoURLString;
      this.index = index;
      videoView = new Android.Widget.VideoView(this.Context);

      videoView.SetVideoURI(Android.Net.Uri.Parse(videoURLString));

      videoView.SetZOrderOnTop(true);
      this.AddView(videoView, -1, -1, config => {
        config.Gravity = Android.Views.GravityFlags.CenterHorizontal;
      });
      timer.Elapsed += OnTimedEvent;
      timer.Enabled = true;
    }

    void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e) {
      // For example, 3000 ms into a 12000 ms video gives 0.25. The division is in doubles, so a
      // zero duration gives NaN or infinity rather than an exception.
      var fractionComplete = (double)videoView.CurrentPosition / (double)videoView.Duration;
      if (videoView.CurrentPosition > 100) {
        ProgressChanged?.Invoke(index, fractionComplete);
      }
    }

    private void Pause(object sender, EventArgs e) {
      this.Pause();
    }

    private void Reset(object sender, EventArgs e) {
      this.ResetAndPlay();
    }

    private void Start(object sender, EventArgs e) {
      this.Start();
      timer.Enabled = true;
    }

    public void Finish() {
      Pause();
      ProgressChanged?.Invoke(index, 1);
    }

    public void Pause() {
      videoView.Pause();
      timer.Enabled = false;
    }

    public void ResetDontPlay() {
      ProgressChanged?.Invoke(index, 0);
      this.Pause();
    }

    public void ResetAndPlay() {
      timer.Enabled = true;
      videoView.SeekTo(0);
      this.Start();
    }

    public void Start() {
      videoView.Start();
      timer.Enabled = true;
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        timer.Elapsed -= OnTimedEvent;
      }
      base.Dispose(disposing);
    }
  }
}
