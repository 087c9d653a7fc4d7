/*
 * Plays a transport-stream file inside a Windows Forms control through the DirectX
 * AudioVideoPlayback Video class, for the IVideo interface. SetTSFilename opens the clip and
 * leaves it paused; the other members act on that one shared Video and return 0 or do nothing
 * while no clip is loaded. Bars and SeekTo count in frames, while GetPosition and GetDuration
 * return seconds; TimePerFrame converts between the two. Most DirectX errors are shown in a
 * message box instead of being thrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.AudioVideoPlayback;
using System.IO;
using TransportPacket;

namespace H264TS_Cutter.From
{
  internal class DxVideo : IVideo
  {
    private Video video;
    /// <summary>
    /// The control's size at construction, applied to it again each time the video is attached.
    /// </summary>
    private Size targetSize;
    private Control targetControl;

    public DxVideo(Control target)
    {
      this.targetSize = target.Size;
      this.targetControl = target;
    }

    #region IVideo-Members

    public void SetTSFilename(string tsFilename)
    {
      // A missing file only shows a message, and any clip already loaded stays in place.
      if (File.Exists(tsFilename) == false)
      {
        MessageBox.Show("DxVideo: File not exits (" + tsFilename + ")");
        return;
      }
      try
      {
        video = new Video(tsFilename);

        video.Owner = targetControl;
        targetControl.Size = targetSize;
        // Play followed by Pause leaves the clip loaded and paused rather than stopped, ready for
        // SeekTo and PlayPause.
        video.Play();
        video.Pause();
      }
      catch (Exception)
      {
        throw;
      }
    }

    public void SetTrackbar(TrackBar bar)
    {
      if (video != null)
      {
        try
        {
          // The maximum is a frame count: duration in seconds divided by seconds per frame,
          // truncated by the cast; for example, 60 s at 0.04 gives 1500.
          bar.Maximum = (int)(video.Duration * (1.0 / TimePerFrame));
        }
        catch (Exception ex)
        {
          MessageBox.Show("DxError: " + ex.Message + "\n" + ex.StackTrace, "DxError", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    public void SetScrollbar(ScrollBar bar)
    {
      if (video != null)
      {
        try
        {
          bar.Maximum = (int)(video.Duration * (1.0 / TimePerFrame));
        }
        catch (Exception ex)
        {
          MessageBox.Show("DxError: " + ex.Message + "\n" + ex.StackTrace, "DxError", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    public void SeekTo(double seekPosition)
    {
      if (video != null)
      {
        try
        {
          // This turns a frame index back into seconds, which is the same as seekPosition *
          // TimePerFrame; for example, frame 750 at 0.04 seeks to 30 s.
          video.CurrentPosition = seekPosition * 1.0 / (1.0 / TimePerFrame);
        }
        catch (Exception ex)
        {
          MessageBox.Show("DxError: " + ex.Message + "\n" + ex.StackTrace, "DxError", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return;
    }

    public double GetPosition()
    {
      if (video != null)
      {
        try
        {
          // The result is in seconds, not frames, so a caller must divide it by TimePerFrame to
          // match the bar units.
          return video.CurrentPosition;
        }
        catch (Exception ex)
        {
          MessageBox.Show("DxError: " + ex.Message + "\n" + ex.StackTrace, "DxError", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return 0.0;
    }

    public void PlayPause()
    {
      if (video != null)
      {
        if (video.Playing == true)
          video.Pause();
        else
          video.Play();
      }
      return;
    }

    /// <summary>
    /// This does the same as CloseClip, but without the catch, so DirectX errors reach the caller.
    /// </summary>
    public void Dispose()
    {
      if (video != null)
      {
        video.Stop();
        video.Dispose();
        video = null;
      }
    }

    public void CloseClip()
    {
      if (video != null)
      {
        try
        {
          video.Stop();
          video.Dispose();
          video = null;
        }
        catch (Exception ex)
        {
          MessageBox.Show("DxError: " + ex.Message + "\n" + ex.StackTrace, "DxError", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return;
    }

    public double GetDuration()
    {
      if (video != null)
      {
        try
        {
          return video.Duration;
        }
        catch (Exception ex)
        {
          MessageBox.Show("DxError: " + ex.Message + "\n" + ex.StackTrace, "DxError", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return 0.0;
    }

    public void RefreshVideoSize()
    {
      if (video != null)
      {
        video.Owner = targetControl;
        targetControl.Size = targetSize;
        // Pending window messages are handled here so the new owner and size take effect before
        // the method returns.
        Application.DoEvents();
      }
    }

    public double TimePerFrame
    {
      get
      {
        if (video != null)
        {
          return video.AverageTimePerFrame;
        }
        else
        {
          // Without a clip the value falls back to 0.04 s (25 frames per second), which keeps the
          // frame conversions from dividing by zero.
          return 0.04;
        }
      }
    }

    public int Width
    {
      get
      {
        if (video == null)
        {
          return 0;
        }
        else
        {
          // DefaultSize is the clip's own frame size, not the size of the control.
          return video.DefaultSize.Width;
        }
      }
    }

    public int Height
    {
      get
      {
        if (video == null)
        {
          return 0;
        }
        else
        {
          return video.DefaultSize.Height;
        }
      }
    }
    #endregion
  }
}
