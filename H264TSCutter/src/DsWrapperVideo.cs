using System;
using System.Drawing;
using System.Windows.Forms;
using DirectShowLib;
using System.IO;

namespace H264TS_Cutter
{
  /// <summary>
  /// Preview player that renders a transport stream into a given control through DirectShowLib;
  /// every member does nothing or returns zero while no clip is open.
  /// </summary>
  internal class DsWrapperVideo : From.IVideo
  {
    private IMediaControl mediaControl;
    private IMediaPosition mediaPosition;
    private IBasicVideo basicVideo;
    private IVideoWindow videoWindow;
    private Size targetSize;
    private Control targetControl;

    public DsWrapperVideo(Control target)
    {
      // The size is captured once here because attaching the video window can resize the control,
      // and it is put back after each attach.
      this.targetSize = target.Size;
      this.targetControl = target;
    }

    #region IVideo-Members

    public void SetTSFilename(string tsFilename)
    {
      if (File.Exists(tsFilename) == false)
      {
        MessageBox.Show("DsWrapperVideo: File not exits (" + tsFilename + ")");
        return;
      }
      IGraphBuilder graphBuilder = (IGraphBuilder)new FilterGraph();
      DsError.ThrowExceptionForHR(graphBuilder.RenderFile(tsFilename, null));
      mediaControl = (IMediaControl)graphBuilder;
      mediaPosition = (IMediaPosition)graphBuilder;
      basicVideo = (IBasicVideo)graphBuilder;
      videoWindow = (IVideoWindow)graphBuilder;

      videoWindow.put_Owner(targetControl.Handle);
      videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings);
      videoWindow.SetWindowPosition(0, 0, targetSize.Width, targetSize.Height);
      targetControl.Size = targetSize;
      // Run followed at once by Pause makes the graph render the first frame while still leaving
      // the clip paused.
      mediaControl.Run();
      mediaControl.Pause();
    }

    public void SetTrackbar(TrackBar bar)
    {
      if (mediaControl != null)
      {
        try
        {
          // The slider counts frames, not seconds.
          bar.Maximum = (int)(GetDuration() * (1.0 / TimePerFrame));
        }
        catch (Exception ex)
        {
          ShowError(ex);
        }
      }
    }

    public void SetScrollbar(ScrollBar bar)
    {
      if (mediaControl != null)
      {
        try
        {
          bar.Maximum = (int)(GetDuration() * (1.0 / TimePerFrame));
        }
        catch (Exception ex)
        {
          ShowError(ex);
        }
      }
    }

    public void SeekTo(double seekPosition)
    {
      if (mediaControl != null)
      {
        try
        {
          // Converts a frame index back to seconds.
          DsError.ThrowExceptionForHR(mediaPosition.put_CurrentPosition(seekPosition * 1.0 / (1.0 / TimePerFrame)));
        }
        catch (Exception ex)
        {
          ShowError(ex);
        }
      }
    }

    public double GetPosition()
    {
      double position = 0.0;
      if (mediaControl != null)
      {
        try
        {
          DsError.ThrowExceptionForHR(mediaPosition.get_CurrentPosition(out position));
        }
        catch (Exception ex)
        {
          ShowError(ex);
        }
      }
      return position;
    }

    public void PlayPause()
    {
      if (mediaControl != null)
      {
        FilterState state;
        mediaControl.GetState(0, out state);
        if (state == FilterState.Running)
          mediaControl.Pause();
        else
          mediaControl.Run();
      }
    }

    /// <summary>
    /// Unlike CloseClip, exceptions raised here are not caught.
    /// </summary>
    public void Dispose()
    {
      if (mediaControl != null)
      {
        ReleaseClip();
      }
    }

    public void CloseClip()
    {
      if (mediaControl != null)
      {
        try
        {
          ReleaseClip();
        }
        catch (Exception ex)
        {
          ShowError(ex);
        }
      }
    }

    public double GetDuration()
    {
      double duration = 0.0;
      if (mediaControl != null)
      {
        try
        {
          DsError.ThrowExceptionForHR(mediaPosition.get_Duration(out duration));
        }
        catch (Exception ex)
        {
          ShowError(ex);
        }
      }
      return duration;
    }

    public void RefreshVideoSize()
    {
      if (mediaControl != null)
      {
        videoWindow.SetWindowPosition(0, 0, targetSize.Width, targetSize.Height);
        targetControl.Size = targetSize;
        // Pumps pending window messages so the resize is drawn before returning.
        Application.DoEvents();
      }
    }

    public double TimePerFrame
    {
      get
      {
        double timePerFrame;
        if (mediaControl != null && basicVideo.get_AvgTimePerFrame(out timePerFrame) == 0)
        {
          return timePerFrame;
        }
        // Fallback of 0.04 s, which is 25 frames per second, used while no clip is open.
        return 0.04;
      }
    }

    public int Width
    {
      get
      {
        int width = 0;
        int height;
        if (mediaControl != null)
        {
          basicVideo.GetVideoSize(out width, out height);
        }
        return width;
      }
    }

    public int Height
    {
      get
      {
        int width;
        int height = 0;
        if (mediaControl != null)
        {
          basicVideo.GetVideoSize(out width, out height);
        }
        return height;
      }
    }
    #endregion

    private void ReleaseClip()
    {
      mediaControl.Stop();
      videoWindow.put_Visible(OABool.False);
      videoWindow.put_Owner(IntPtr.Zero);
      mediaControl = null;
      mediaPosition = null;
      basicVideo = null;
      videoWindow = null;
    }

    private static void ShowError(Exception ex)
    {
      MessageBox.Show("DsError: " + ex.Message + "\n" + ex.StackTrace, "DsError", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
  }
}
