// Stand-in for DirectShowLib, the .NET wrapper of Windows' DirectShow, which Mono on Linux does not
// have. Only the members that DsWrapperVideo calls: the graph draws nothing, it keeps the position
// and play state it is given and takes duration and time per frame from the file's video PTS.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DirectShowLib
{
  public enum FilterState
  {
    Stopped,
    Paused,
    Running
  }

  [Flags]
  public enum WindowStyle
  {
    ClipSiblings = 0x04000000,
    Child = 0x40000000
  }

  public enum OABool
  {
    False = 0,
    True = -1
  }

  public interface IGraphBuilder
  {
    int RenderFile(string file, string playList);
  }

  public interface IMediaControl
  {
    int Run();
    int Pause();
    int Stop();
    int GetState(int msTimeout, out FilterState state);
  }

  public interface IMediaPosition
  {
    int get_Duration(out double duration);
    int get_CurrentPosition(out double position);
    int put_CurrentPosition(double position);
  }

  public interface IBasicVideo
  {
    int get_AvgTimePerFrame(out double timePerFrame);
    int GetVideoSize(out int width, out int height);
  }

  public interface IVideoWindow
  {
    int put_Owner(IntPtr owner);
    int put_WindowStyle(WindowStyle style);
    int SetWindowPosition(int left, int top, int width, int height);
    int put_Visible(OABool visible);
  }

  public static class DsError
  {
    public static void ThrowExceptionForHR(int hr)
    {
      if (hr < 0)
      {
        throw new COMException("DirectShow error 0x" + hr.ToString("X8"), hr);
      }
    }
  }

  public class FilterGraph : IGraphBuilder, IMediaControl, IMediaPosition, IBasicVideo, IVideoWindow
  {
    private const int FileNotFound = unchecked((int)0x80070002);

    private Stubs.StreamTimes times;
    private FilterState state = FilterState.Stopped;
    private double position;
    private Control owner;

    public int RenderFile(string file, string playList)
    {
      if (System.IO.File.Exists(file) == false)
      {
        return FileNotFound;
      }
      times = new Stubs.StreamTimes(file);
      return 0;
    }

    public int Run()
    {
      state = FilterState.Running;
      return 0;
    }

    public int Pause()
    {
      state = FilterState.Paused;
      return 0;
    }

    public int Stop()
    {
      state = FilterState.Stopped;
      position = 0;
      return 0;
    }

    /// <summary>
    /// Ignores the timeout and never reports an intermediate state as a DirectShow graph can.
    /// </summary>
    public int GetState(int msTimeout, out FilterState state)
    {
      state = this.state;
      return 0;
    }

    public int get_Duration(out double duration)
    {
      duration = times.Duration;
      return 0;
    }

    public int get_CurrentPosition(out double position)
    {
      position = this.position;
      return 0;
    }

    public int put_CurrentPosition(double position)
    {
      this.position = position;
      return 0;
    }

    public int get_AvgTimePerFrame(out double timePerFrame)
    {
      timePerFrame = times.TimePerFrame;
      return 0;
    }

    /// <summary>
    /// Gives the owner control's size, or 0 by 0 with no owner; DirectShow's IBasicVideo reports
    /// the native size of the video.
    /// </summary>
    public int GetVideoSize(out int width, out int height)
    {
      width = owner == null ? 0 : owner.Width;
      height = owner == null ? 0 : owner.Height;
      return 0;
    }

    public int put_Owner(IntPtr owner)
    {
      this.owner = Control.FromHandle(owner);
      return 0;
    }

    /// <summary>
    /// Ignored here, as are the window position and visibility below; DirectShow's IVideoWindow
    /// applies them to its video window.
    /// </summary>
    public int put_WindowStyle(WindowStyle style)
    {
      return 0;
    }

    public int SetWindowPosition(int left, int top, int width, int height)
    {
      return 0;
    }

    public int put_Visible(OABool visible)
    {
      return 0;
    }
  }
}
