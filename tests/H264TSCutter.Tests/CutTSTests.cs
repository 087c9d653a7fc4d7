/*
 * Each test cuts a stream that TsBuilder writes, then reads back the packets of the result. xUnit
 * makes a new instance for every test, so the constructor gives each test fresh defaults in the
 * shared Setting.Instanz and its own 30-frame stream in a new temp folder. Tests change single
 * settings before cutting. Cut runs CutTS with a frmMain and returns the path of cut.ts beside the
 * input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using H264TS_Cutter;
using H264TS_Cutter.Share;
using H264TS_Cutter.TS_v2;
using TransportPacket;
using Xunit;
using TP = TransportPacket.TransportPacket;

namespace H264TSCutter.Tests
{
    public class CutTSTests
    {
        private readonly string ts;

        public CutTSTests()
        {
            TsBuilder.DefaultSettings();
            ts = TsBuilder.WriteStream(TsBuilder.NewFolder(), 30);
        }

        /// <summary>A cut point from frame to frame, in milliseconds as the main window sets it.</summary>
        private CutPoint Frames(int cutInFrame, int cutOutFrame, bool cutInOnNextIDR = false)
        {
            // Frames are 40 ms apart, since Step is 3600 ticks of the 90 kHz clock; Frames(7, 13)
            // cuts from 280 to 520 ms.
            return new CutPoint(cutInFrame * 40, cutOutFrame * 40, ts, cutInFrame, cutOutFrame, cutInOnNextIDR);
        }

        private static string Cut(params CutPoint[] cuts)
        {
            ProjectCutPoints project = new ProjectCutPoints(cuts[0].TsFilename);
            // DataPID is not among the exported PIDs, so its packets must not reach the output.
            project.exportedPIDs = new ArrayList { 0L, TsBuilder.PmtPID, TsBuilder.VideoPID, TsBuilder.AudioPID };
            project.cutPoint.AddRange(cuts);
            string output = Path.Combine(Path.GetDirectoryName(cuts[0].TsFilename), "cut.ts");
            using (frmMain main = new frmMain())
            {
                new CutTS(project, main, output);
            }
            return output;
        }

        private static List<TP> Video(string file)
        {
            return TsBuilder.ReadAll(file).Where(p => p.HasPES && p.Pes.StreamID == 0xE0).ToList();
        }

        /// <summary>The input frames in a cut written with RecalcPTS off.</summary>
        private static List<long> InputFrames(params CutPoint[] cuts)
        {
            // Maps a PTS back to its input frame index: PTS 918000 gives (918000 - 900000) / 3600
            // = 5.
            return Video(Cut(cuts)).Select(p => (p.Pes.getPTS() - TsBuilder.FirstPTS) / TsBuilder.Step).ToList();
        }

        [Fact]
        public void TwoCutPointsMakeOneStream()
        {
            List<TP> packets = TsBuilder.ReadAll(Cut(Frames(7, 13), Frames(21, 26)));

            Assert.DoesNotContain(packets, p => p.PID == TsBuilder.DataPID);
            List<TP> video = packets.Where(p => p.HasPES && p.Pes.StreamID == 0xE0).ToList();
            // frames 5 (I) to 12 and 20 (IDR) to 25, less the B frames after each cut-in frame
            Assert.Equal(new[] { FrameType.I_Frame, FrameType.P_Frame, FrameType.P_Frame, FrameType.IDR_Frame, FrameType.B_Frame, FrameType.B_Frame,
                FrameType.IDR_Frame, FrameType.P_Frame, FrameType.B_Frame, FrameType.I_Frame }, video.Select(p => p.Frame).ToArray());
            // Two dropped B frames leave a gap of three steps (10800) after the first frame of
            // each cut, and the second cut starts one step after the last PTS of the first.
            Assert.Equal(new long[] { 270000, 280800, 284400, 288000, 291600, 295200, 298800, 309600, 313200, 316800 },
                video.Select(p => p.Pes.getPTS()));
            Assert.Equal(100000, video[0].Pes.getDTS());
        }

        [Fact]
        public void CutInFindsKeyFrameBeforeOrAfter()
        {
            Setting.Instanz.RecalcPTS = false;
            Setting.Instanz.DropBFrames = false;
            Assert.Equal(5, InputFrames(Frames(7, 13))[0]);
            Assert.Equal(10, InputFrames(Frames(7, 13, true))[0]);
            Setting.Instanz.CutInFrameType = FrameType.IDR_Frame;
            Assert.Equal(0, InputFrames(Frames(7, 13))[0]);
            Assert.Equal(10, InputFrames(Frames(13, 19))[0]); // IDR slice in the packet of its SPS
        }

        [Fact]
        public void CutOutOnIDRFramesEndsBeforeKeyFrame()
        {
            Setting.Instanz.RecalcPTS = false;
            Setting.Instanz.DropBFrames = false;
            Assert.Equal(12, InputFrames(Frames(0, 13)).Last());
            Setting.Instanz.CutOutOnIDRFrames = true;
            Assert.Equal(14, InputFrames(Frames(0, 13)).Last());
            // no key frame after the cut out: the cut goes to the end of the file
            Assert.Equal(29, InputFrames(Frames(0, 26)).Last());
        }

        [Fact]
        public void DropBFramesAfterCutIn()
        {
            Setting.Instanz.RecalcPTS = false;
            Assert.Equal(new long[] { 5, 8, 9, 10, 11, 12 }, InputFrames(Frames(7, 13)));
            Setting.Instanz.DropBFrames = false;
            Assert.Equal(new long[] { 5, 6, 7, 8, 9, 10, 11, 12 }, InputFrames(Frames(7, 13)));
        }

        [Fact]
        public void SyncAVdelayDropsAudioBeforeCutIn()
        {
            Setting.Instanz.RecalcPTS = false;
            List<TP> audio = TsBuilder.ReadAll(Cut(Frames(7, 13))).Where(p => p.PID == TsBuilder.AudioPID).ToList();
            // Fourteen packets are seven audio PES of two packets each; frame 5's audio, 1800
            // ticks before the cut's first frame, is left out.
            Assert.Equal(14, audio.Count);
            Assert.All(audio.Where(p => p.HasPES), p => Assert.True(p.Pes.getPTS() >= TsBuilder.FirstPTS + 5 * TsBuilder.Step));
            Setting.Instanz.SyncAVdelay = false;
            audio = TsBuilder.ReadAll(Cut(Frames(7, 13))).Where(p => p.PID == TsBuilder.AudioPID).ToList();
            Assert.Equal(16, audio.Count);
            Assert.Equal(TsBuilder.FirstPTS + 5 * TsBuilder.Step - 1800, audio[0].Pes.getPTS());
        }

        [Fact]
        public void SplittOutputMakesParts()
        {
            Setting.Instanz.SplittOutput = true;
            Setting.Instanz.SplittSize = 1;
            // 200 frames of 30 video, 2 audio and 1 data packet each, 6204 bytes a frame and about
            // 1.24 MB in all; the output then comes as numbered parts in place of cut.ts.
            string big = TsBuilder.WriteStream(TsBuilder.NewFolder(), 200, 30);
            string output = Cut(new CutPoint(0, 10000, big, 0, 250, false));
            Assert.False(File.Exists(output));
            Assert.True(File.Exists(Path.ChangeExtension(output, ".1.ts")));
            Assert.True(File.Exists(Path.ChangeExtension(output, ".2.ts")));
        }

        [Fact]
        public void FirstPTSAboveLastIsRefused()
        {
            // A negative step makes PTS fall from 900000 to 795600 over the 30 frames, so CutTS
            // refuses the cut.
            string reversed = TsBuilder.WriteStream(TsBuilder.NewFolder(), 30, 1, -TsBuilder.Step);
            ProjectCutPoints project = new ProjectCutPoints(reversed);
            project.cutPoint.Add(new CutPoint(0, 400, reversed, 0, 10, false));
            using (frmMain main = new frmMain())
            {
                Exception ex = Assert.ThrowsAny<Exception>(() => new CutTS(project, main, reversed + ".cut.ts"));
                Assert.Equal(Konstanten.Fehler1PTSgrosserLettzer, ex.Message);
                Assert.True(main.trackBar.Enabled); // TSloaded again
            }
        }
    }
}
