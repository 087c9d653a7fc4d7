// Helper of the stand-ins for DirectShowLib and Managed DirectX's AudioVideoPlayback (not the real
// renderers): reads the timestamps of a transport stream's video, as both stand-ins need them.
using System.IO;

namespace Stubs
{
  internal class StreamTimes
  {
    private double duration;
    private double timePerFrame = 0.04;

    public double Duration
    {
      get { return duration; }
    }

    public double TimePerFrame
    {
      get { return timePerFrame; }
    }

    /// <summary>
    /// Duration is the span of the video PTS plus one frame, in seconds; time per frame is that
    /// span over the frames between.
    /// </summary>
    public StreamTimes(string tsFilename)
    {
      long lowest = long.MaxValue;
      long highest = long.MinValue;
      int frames = 0;
      using (FileStream fs = new FileStream(tsFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        byte[] tsArray = new byte[TransportPacket.TransportPacket.TSPacketLenght];
        while (fs.Read(tsArray, 0, tsArray.Length) == tsArray.Length)
        {
          TransportPacket.TransportPacket packet = new TransportPacket.TransportPacket(tsArray);
          if (packet.HasPES && packet.Pes.StreamID == 0xE0)
          {
            long pts = packet.Pes.getPTS();
            lowest = System.Math.Min(lowest, pts);
            highest = System.Math.Max(highest, pts);
            frames++;
          }
        }
      }
      if (frames > 1)
      {
        timePerFrame = (highest - lowest) / 90000.0 / (frames - 1);
      }
      if (frames > 0)
      {
        duration = (highest - lowest) / 90000.0 + timePerFrame;
      }
    }
  }
}
