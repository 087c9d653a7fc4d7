/*
 * Checks the transport packet library and the stream reader and writer on packets and streams
 * built by TsBuilder. Most tests parse the raw array again, so a setter is shown to change the
 * bytes and not just a parsed field. The assembly attribute runs tests one at a time, because the
 * window tests share the static settings and fixed file paths.
 */
using System.Collections;
using System.IO;
using System.Linq;
using TransportPacket;
using Xunit;
using TP = TransportPacket.TransportPacket;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace H264TSCutter.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Builds a video packet with continuity counter 5 and a DTS 3600 below the PTS. The PCR
        /// equals the PTS unless one is given, so VideoPacket('P', 900000) has DTS 896400 and PCR
        /// 900000.
        /// </summary>
        private static TP VideoPacket(char type, long pts, long pcr = -1)
        {
            return new TP(TsBuilder.Packet(TsBuilder.VideoPID, true, 5, pcr == -1 ? pts : pcr, TsBuilder.Pes(0xE0, pts, pts - 3600, TsBuilder.Nal(type))));
        }

        [Fact]
        public void PacketHeaderPesAndSetters()
        {
            TP packet = VideoPacket('P', 900000);
            Assert.Equal(TsBuilder.VideoPID, packet.PID);
            Assert.Equal(5, packet.ContinuityCounter);
            // 12 is the 4-byte header plus the adaptation length, the flags and the 6-byte PCR;
            // the bare packet below, with no PCR and no payload, starts its payload right after
            // the header.
            Assert.Equal(12, packet.PayloadOffset);
            Assert.True(packet.HasPES && packet.PCR_Flag);
            Assert.Equal(0xE0, packet.Pes.StreamID);
            Assert.Equal(900000, packet.Pes.getPTS());
            Assert.Equal(896400, packet.Pes.getDTS());
            Assert.Equal(4, new TP(TsBuilder.Packet(0x100, false, 0, -1, new byte[0])).PayloadOffset);

            // 8589934000 lies just below 2^33, so this tests all 33 PTS bits.
            packet.Pes.setPTS(8589934000);
            packet.Pes.setDTS(123456);
            packet.setPID(0x1234);
            packet.setContinuityCounter(14);
            packet.setPesStreamID(0xC0);
            // Changing a clone's PID must leave this packet's bytes alone, as the 0x1234 check
            // below shows.
            packet.Clone().setPID(0x100);
            TP again = new TP(packet.TsPacketArray);
            Assert.Equal(8589934000, again.Pes.getPTS());
            Assert.Equal(123456, again.Pes.getDTS());
            Assert.Equal(0x1234, again.PID);
            Assert.True(again.HasPES);
            Assert.Equal(14, again.ContinuityCounter);
            Assert.Equal(0xC0, again.Pes.StreamID);
        }

        [Fact]
        public void PcrWrittenReadsBack()
        {
            TP packet = VideoPacket('P', 900000);
            packet.setPCR(63001);
            Assert.Equal(63001, packet.getPCR());
            // The fresh parse shows that setPCR wrote the value into the bytes.
            Assert.Equal(63001, new TP(packet.TsPacketArray).getPCR());
        }

        [Fact]
        public void PcrFieldDeletedAndCreated()
        {
            TP packet = VideoPacket('P', 900000);
            // Once the field is dropped, a fresh parse sees no flag and getPCR yields 0.
            packet.DeletePCRField();
            Assert.False(packet.PCR_Flag);
            TP again = new TP(packet.TsPacketArray);
            Assert.False(again.PCR_Flag);
            Assert.Equal(0, again.getPCR());

            // CreatePCRTS builds a packet without PES that carries only the given PCR.
            TP pcrPacket = TP.CreatePCRTS(0x1FFE, 7, 27000000);
            Assert.Equal(0x1FFE, pcrPacket.PID);
            Assert.True(pcrPacket.PCR_Flag);
            Assert.False(pcrPacket.HasPES);
            Assert.Equal(27000000, pcrPacket.getPCR());
        }

        [Fact]
        public void PatOfOneProgramGivesOneEntry()
        {
            TP packet = new TP(TsBuilder.Pat());
            Assert.True(packet.HasPAT);
            Assert.Single(packet.Pat.Programm_map_PID);
            Assert.Equal(1, packet.Pat.Programm_map_PID[(int)TsBuilder.PmtPID]);
        }

        [Fact]
        public void PmtStreamsPcrAndLanguage()
        {
            TP packet = new TP(TsBuilder.Pmt());
            // The PMT is read from the raw array at the payload offset; type 0x1B is H.264, and
            // only the audio stream has a language descriptor.
            PMT pmt = new PMT(packet.TsPacketArray, packet.PayloadOffset);
            Assert.Equal(TsBuilder.VideoPID, pmt.PCR_Pid);
            Assert.Equal(new[] { TsBuilder.VideoPID, TsBuilder.AudioPID }, pmt.Streams.Keys.OrderBy(k => k));
            Assert.Equal(0x1B, pmt.Streams[TsBuilder.VideoPID].stream_type);
            Assert.Null(pmt.Streams[TsBuilder.VideoPID].descriptor);
            Assert.Equal("deu", pmt.Streams[TsBuilder.AudioPID].descriptor.Lang);
        }

        [Fact]
        public void FrameTypesAndDoublePacketIdr()
        {
            Assert.Equal(FrameType.IDR_Frame, VideoPacket('D', 0).Frame);
            Assert.True(VideoPacket('D', 0).IsIDR);
            Assert.Equal(FrameType.I_Frame, VideoPacket('I', 0).Frame);
            Assert.Equal(FrameType.P_Frame, VideoPacket('P', 0).Frame);
            Assert.Equal(FrameType.B_Frame, VideoPacket('B', 0).Frame);
            Assert.False(VideoPacket('I', 0).IsIDR);

            // A pair counts as IDR when its second packet holds the IDR, but not for P then B.
            Assert.True(new DoubleTransportPacket(VideoPacket('P', 0), VideoPacket('D', 0)).IsIDR);
            Assert.False(new DoubleTransportPacket(VideoPacket('P', 0), VideoPacket('B', 0)).IsIDR);
        }

        /// <summary>
        /// A null PID list keeps every PID, and a split size above 0 writes numbered parts.
        /// </summary>
        private static TSwriter.TSwriter Writer(string file, ArrayList pids, int splittSize = 0)
        {
            return new TSwriter.TSwriter(file, true, true, pids, splittSize);
        }

        [Fact]
        public void WriterKeepsExportedPidsAndRenumbersCC()
        {
            string file = Path.Combine(TsBuilder.WriteStream(TsBuilder.NewFolder(), 1), "..", "out.ts");
            TSwriter.TSwriter writer = Writer(file, new ArrayList { TsBuilder.VideoPID, TsBuilder.AudioPID });
            // Only the audio packets are kept, and their counters 9, 10, 10, 3 are renumbered from
            // 0.
            foreach (int cc in new[] { 9, 10, 10, 3 })
            {
                writer.Write(new TP(TsBuilder.Packet(TsBuilder.AudioPID, false, cc, -1, new byte[0])));
                writer.Write(new TP(TsBuilder.Packet(TsBuilder.DataPID, false, cc, -1, new byte[0])));
            }
            writer.Close();
            var packets = TsBuilder.ReadAll(file);
            Assert.All(packets, p => Assert.Equal(TsBuilder.AudioPID, p.PID));
            // a repeated counter stays repeated
            Assert.Equal(new short[] { 0, 1, 1, 2 }, packets.Select(p => p.ContinuityCounter));
        }

        [Fact]
        public void WriterRebasesAndContinuesTimestamps()
        {
            string file = Path.Combine(TsBuilder.NewFolder() + ".ts");
            TSwriter.TSwriter writer = Writer(file, null);
            // Cut-in PTS 900000 and DTS 896400 map to 270000 and 100000. The PCR 837000 maps to
            // 207000, which keeps its 63000 gap to the PTS.
            writer.SetCutPTSandDTS(900000, 896400, 903600, 900000);
            // the PCR runs 63000 below the PTS, as in most recordings
            writer.Write(VideoPacket('D', 900000, 837000), 0, 0);
            writer.Write(VideoPacket('P', 903600, 840600), 0, 0);
            // The next segment continues from the last written values plus the 3600 passed: PTS
            // 273600 + 3600 = 277200, DTS 107200, PCR 214200.
            writer.SetInitToCurrent();
            writer.SetCutPTSandDTS(2000000, 1996400, 2000000, 1996400);
            writer.Write(VideoPacket('D', 2000000, 1937000), 3600, 3600);
            writer.Close();
            var packets = TsBuilder.ReadAll(file);
            Assert.Equal(new long[] { 270000, 273600, 277200 }, packets.Select(p => p.Pes.getPTS()));
            Assert.Equal(new long[] { 100000, 103600, 107200 }, packets.Select(p => p.Pes.getDTS()));
            Assert.Equal(new long[] { 207000, 210600, 214200 }, packets.Select(p => p.getPCR()));
        }

        [Fact]
        public void WriterSplitsIntoParts()
        {
            string folder = TsBuilder.NewFolder();
            Directory.CreateDirectory(folder);
            // 6000 packets of 188 bytes, 1,128,000 bytes in all, must yield exactly two parts at
            // split size 1.
            TSwriter.TSwriter writer = Writer(Path.Combine(folder, "name.ts"), null, 1);
            for (int i = 0; i < 6000; i++)
            {
                writer.Write(new TP(TsBuilder.Packet(TsBuilder.DataPID, false, i, -1, new byte[0])));
            }
            writer.Close();
            Assert.Equal(new[] { "name.1.ts", "name.2.ts" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void ReaderReadsInOrderSeeksAndEnds()
        {
            string file = TsBuilder.WriteStream(TsBuilder.NewFolder(), 2);
            TSreader.TSreader reader = new TSreader.TSreader(file);
            // Length and Position count bytes; the two-frame stream is ten packets, with the PAT
            // first and the PMT second.
            Assert.Equal(10 * 188, reader.Length);
            Assert.True(reader.Read().HasPAT);
            Assert.Equal(TsBuilder.PmtPID, reader.Read().PID);
            Assert.Equal(2 * 188, reader.Position);
            reader.Position = 6 * 188;
            TP packet = reader.Read();
            Assert.Equal(TsBuilder.FirstPTS + TsBuilder.Step, packet.Pes.getPTS());
            // Packet 9, the last, is a data packet, and a read past the end returns null.
            reader.Position = 9 * 188;
            Assert.Equal(TsBuilder.DataPID, reader.Read().PID);
            Assert.Null(reader.Read());
            reader.Close();
        }
    }
}
