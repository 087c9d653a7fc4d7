using System;
using System.Collections.Generic;
using TransportPacket;
using H264TS_Cutter.Share;

namespace H264TS_Cutter.TS_v2
{
  /// <summary>
  /// Cuts the cut points of a project into one new transport stream; the timestamps are rebased so
  /// that each part goes on where the part before it ended. Errors are thrown to the caller.
  /// </summary>
  class CutTS
  {
    /// <summary>
    /// A video frame of the input: the offset of its first packet, its timestamps and its type.
    /// </summary>
    private struct VideoFrame
    {
      public long Offset;
      public long PTS;
      public long DTS;
      public FrameType Type;
    }

    public CutTS(ProjectCutPoints prjCutPoints, frmMain parent, string outputFilename)
    {
      parent.SetMenuState(MenuState.TScutting);
      try
      {
        List<OffsetCutPoint> offsetCutPoints = new List<OffsetCutPoint>();
        foreach (CutPoint cut in prjCutPoints.cutPoint)
        {
          offsetCutPoints.Add(FindOffsets(cut));
        }

        TSwriter.TSwriter writer = new TSwriter.TSwriter(outputFilename, Setting.Instanz.RecalcPTS, Setting.Instanz.ResetCC,
          prjCutPoints.exportedPIDs, Setting.Instanz.SplittOutput ? Setting.Instanz.SplittSize : 0);
        long addPTS = 0;
        long addDTS = 0;
        foreach (OffsetCutPoint offsetCut in offsetCutPoints)
        {
          writer.SetCutPTSandDTS(offsetCut.CutInPTS, offsetCut.CutInDTS, offsetCut.CutOutPTS, offsetCut.CutOutDTS);
          WriteSegment(writer, offsetCut, addPTS, addDTS);
          writer.SetInitToCurrent();
          // The next part starts one frame after the last frame written, as in the input.
          addPTS = offsetCut.NextPTS - offsetCut.CutOutPTS;
          addDTS = offsetCut.NextDTS - offsetCut.CutOutDTS;
        }
        writer.Close();
      }
      finally
      {
        parent.SetMenuState(MenuState.TSloaded);
      }
    }

    /// <summary>
    /// A setting of IDRandIFrame takes IDR and I frames; any other setting only its own type.
    /// </summary>
    private static bool FitsFrameType(FrameType frame, FrameType setting)
    {
      if (setting == FrameType.IDRandIFrame)
      {
        return frame == FrameType.IDR_Frame || frame == FrameType.I_Frame;
      }
      return frame == setting;
    }

    /// <summary>
    /// Finds the frames where the cut point's times fall in its file, CutIn and CutOut being
    /// milliseconds from the first video frame.
    /// </summary>
    private static OffsetCutPoint FindOffsets(CutPoint cut)
    {
      List<VideoFrame> frames = new List<VideoFrame>();
      TSreader.TSreader reader = new TSreader.TSreader(cut.TsFilename);
      long endOffset = reader.Length / Konstanten.TsPacketSize * Konstanten.TsPacketSize;
      try
      {
        long offset = reader.Position;
        TransportPacket.TransportPacket packet;
        while ((packet = reader.Read()) != null)
        {
          if (packet.HasPES && packet.Pes.StreamID == 0xE0)
          {
            VideoFrame frame = new VideoFrame();
            frame.Offset = offset;
            frame.PTS = packet.Pes.getPTS();
            frame.DTS = packet.Pes.getDTS();
            frame.Type = packet.Frame;
            frames.Add(frame);
          }
          offset = reader.Position;
        }
      }
      finally
      {
        reader.Close();
      }

      if (frames[0].PTS > frames[frames.Count - 1].PTS)
      {
        throw new Exception(Konstanten.Fehler1PTSgrosserLettzer);
      }
      long cutInTarget = frames[0].PTS + cut.CutIn * 90;
      long cutOutTarget = frames[0].PTS + cut.CutOut * 90;

      int cutIn = -1;
      for (int i = 0; i < frames.Count; i++)
      {
        if (FitsFrameType(frames[i].Type, Setting.Instanz.CutInFrameType) == false)
        {
          continue;
        }
        if (cut.CutInOnNextIDR && frames[i].PTS >= cutInTarget)
        {
          cutIn = i;
          break;
        }
        if (!cut.CutInOnNextIDR && frames[i].PTS <= cutInTarget)
        {
          cutIn = i;
        }
      }
      for (int i = 0; cutIn == -1 && i < frames.Count; i++)
      {
        if (FitsFrameType(frames[i].Type, Setting.Instanz.CutInFrameType))
        {
          cutIn = i;
        }
      }

      int cutOut = frames.Count;
      for (int i = cutIn + 1; i < frames.Count; i++)
      {
        if (frames[i].PTS >= cutOutTarget &&
          (!Setting.Instanz.CutOutOnIDRFrames || FitsFrameType(frames[i].Type, Setting.Instanz.CutOutFrameType)))
        {
          cutOut = i;
          break;
        }
      }
      VideoFrame last = frames[cutOut - 1];
      VideoFrame next = cutOut < frames.Count ? frames[cutOut] : last;
      if (cutOut < frames.Count)
      {
        endOffset = next.Offset;
      }
      return new OffsetCutPoint(frames[cutIn].Offset, frames[cutIn].PTS, frames[cutIn].DTS,
        endOffset, last.PTS, last.DTS, next.PTS, next.DTS, cut.TsFilename);
    }

    /// <summary>
    /// Writes the packets from the cut-in up to the cut-out, less the B frames that follow the
    /// cut-in frame (DropBFrames) and the audio that starts before it (SyncAVdelay).
    /// </summary>
    private static void WriteSegment(TSwriter.TSwriter writer, OffsetCutPoint offsetCut, long addPTS, long addDTS)
    {
      TSreader.TSreader reader = new TSreader.TSreader(offsetCut.TsFilename);
      try
      {
        reader.Position = offsetCut.CutInOffset;
        long videoPID = -1;
        bool dropBFrames = Setting.Instanz.DropBFrames;
        bool inBFrame = false;
        Dictionary<long, bool> dropAudio = new Dictionary<long, bool>();
        TransportPacket.TransportPacket packet;
        while (reader.Position < offsetCut.CutOutOffset && (packet = reader.Read()) != null)
        {
          if (packet.HasPES && packet.Pes.StreamID == 0xE0)
          {
            if (videoPID == -1)
            {
              videoPID = packet.PID; // the cut-in frame
            }
            else
            {
              inBFrame = dropBFrames && packet.Frame == FrameType.B_Frame;
              dropBFrames = inBFrame;
            }
          }
          else if (packet.HasPES && ((packet.Pes.StreamID >= 0xC0 && packet.Pes.StreamID <= 0xDF) || packet.Pes.StreamID == 0xBD))
          {
            dropAudio[packet.PID] = Setting.Instanz.SyncAVdelay && packet.Pes.getPTS() < offsetCut.CutInPTS;
          }

          bool drop;
          if ((inBFrame && packet.PID == videoPID) ||
            (dropAudio.TryGetValue(packet.PID, out drop) && drop))
          {
            continue;
          }
          writer.Write(packet, addPTS, addDTS);
        }
      }
      finally
      {
        reader.Close();
      }
    }
  }
}
