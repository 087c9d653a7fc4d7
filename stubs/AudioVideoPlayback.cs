// Stand-in for Managed DirectX's Microsoft.DirectX.AudioVideoPlayback, which drives Windows'
// DirectShow and is not had on Mono. Only the members that DxVideo calls: the video draws nothing,
// it keeps the position and play state it is given and takes duration and time per frame from the
// file's video PTS.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.AudioVideoPlayback
{
  public class Video : IDisposable
  {
    private Stubs.StreamTimes times;
    private bool playing;
    private double currentPosition;

    public Video(string fileName)
    {
      if (File.Exists(fileName) == false)
      {
        throw new FileNotFoundException("Video file not found", fileName);
      }
      times = new Stubs.StreamTimes(fileName);
    }

    public Control Owner { get; set; }

    public bool Playing
    {
      get { return playing; }
    }

    public double Duration
    {
      get { return times.Duration; }
    }

    public double AverageTimePerFrame
    {
      get { return times.TimePerFrame; }
    }

    public double CurrentPosition
    {
      get { return currentPosition; }
      set { currentPosition = value; }
    }

    public Size DefaultSize
    {
      get { return Owner == null ? Size.Empty : Owner.Size; }
    }

    public void Play()
    {
      playing = true;
    }

    public void Pause()
    {
      playing = false;
    }

    public void Stop()
    {
      playing = false;
      currentPosition = 0;
    }

    public void Dispose()
    {
      times = null;
    }
  }
}
