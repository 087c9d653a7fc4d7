using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using H264TS_Cutter.Share;
using TransportPacket;

namespace H264TSCutter.Tests
{
    /// <summary>
    /// Makes transport streams in code: PAT, PMT, H.264 video frames with PCR, PTS and DTS, an
    /// audio PID and a PID outside the program.
    /// </summary>
    internal static class TsBuilder
    {
        public const long PmtPID = 0x1000, VideoPID = 0x100, AudioPID = 0x101, DataPID = 0x1FF;
        public const long FirstPTS = 900000, Step = 3600;
        /// <summary>Frame k has type Gop[k % 20]: D IDR, S IDR slice in the packet of its SPS, I, P, B.</summary>
        public const string Gop = "DBBPBIBBPPSBBPBIBBPP";

        public static byte[] Packet(long pid, bool start, int cc, long pcr, byte[] payload)
        {
            byte[] p = Enumerable.Repeat((byte)0xFF, 188).ToArray();
            p[0] = 0x47;
            p[1] = (byte)((start ? 0x40 : 0) | ((pid >> 8) & 0x1F));
            p[2] = (byte)pid;
            p[3] = (byte)((pcr >= 0 ? 0x30 : 0x10) | (cc & 0x0F));
            int offset = 4;
            if (pcr >= 0)
            {
                p[4] = 7;
                p[5] = 0x10;
                PTS.setPCR(p, 6, pcr);
                offset = 12;
            }
            Array.Copy(payload, 0, p, offset, payload.Length);
            return p;
        }

        /// <summary>A PES header with PTS, and DTS unless it is below 0, then the data.</summary>
        public static byte[] Pes(byte streamId, long pts, long dts, params byte[] data)
        {
            byte[] h = new byte[dts >= 0 ? 19 : 14];
            h[2] = 1;
            h[3] = streamId;
            h[6] = 0x80;
            h[7] = (byte)(dts >= 0 ? 0xC0 : 0x80);
            h[8] = (byte)(h.Length - 9);
            PTS.setPES_PTSField(h, 9, pts);
            if (dts >= 0)
            {
                h[9] = (byte)((h[9] & 0x0F) | 0x30);
                PTS.setPES_PTSField(h, 14, dts);
                h[14] = (byte)((h[14] & 0x0F) | 0x10);
            }
            return h.Concat(data).ToArray();
        }

        public static byte[] Nal(char type)
        {
            switch (type)
            {
                case 'D': return new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0, 0, 0, 1, 0x68, 0xCE };
                case 'S': return Nal('D').Concat(Nal('I')).ToArray();
                case 'I': return new byte[] { 0, 0, 0, 1, 0x65 };
                case 'P': return new byte[] { 0, 0, 0, 1, 0x61 };
                default: return new byte[] { 0, 0, 0, 1, 0x01 };
            }
        }

        public static byte[] Pat()
        {
            return Packet(0, true, 0, -1, new byte[] { 0, 0x00, 0xB0, 13, 0, 1, 0xC1, 0, 0, 0, 1, 0xF0, 0x00, 0x2A, 0xB1, 0x04, 0xB2 });
        }

        /// <summary>Video 0x100 (also the PCR PID) and audio 0x101 with an AC-3 descriptor of "deu".</summary>
        public static byte[] Pmt()
        {
            return Packet(PmtPID, true, 0, -1, new byte[] { 0, 0x02, 0xB0, 32, 0, 1, 0xC1, 0, 0, 0xE1, 0x00, 0xF0, 0,
                0x1B, 0xE1, 0x00, 0xF0, 0, 0x03, 0xE1, 0x01, 0xF0, 9, 0x6A, 1, 0, 0x0A, 4, (byte)'d', (byte)'e', (byte)'u', 0,
                1, 2, 3, 4 });
        }

        /// <summary>
        /// PAT, PMT, then per frame k: the video start packet (PTS FirstPTS + step * k, DTS one
        /// step less, PCR = DTS), more video packets, an audio PES 1800 ticks before the frame
        /// with one more audio packet, and a packet of a PID outside the program.
        /// </summary>
        public static string WriteStream(string folder, int frames, int videoPackets = 1, long step = Step)
        {
            List<byte[]> packets = new List<byte[]> { Pat(), Pmt() };
            int videoCC = 0, audioCC = 0;
            for (int k = 0; k < frames; k++)
            {
                long pts = FirstPTS + step * k;
                packets.Add(Packet(VideoPID, true, videoCC++, pts - step, Pes(0xE0, pts, pts - step, Nal(Gop[k % Gop.Length]))));
                for (int i = 1; i < videoPackets; i++)
                {
                    packets.Add(Packet(VideoPID, false, videoCC++, -1, new byte[0]));
                }
                packets.Add(Packet(AudioPID, true, audioCC++, -1, Pes(0xC0, pts - 1800, -1)));
                packets.Add(Packet(AudioPID, false, audioCC++, -1, new byte[0]));
                packets.Add(Packet(DataPID, false, k, -1, new byte[0]));
            }
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "stream.ts");
            File.WriteAllBytes(file, packets.SelectMany(p => p).ToArray());
            return file;
        }

        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "h264ts_tests", Guid.NewGuid().ToString("N"));
        }

        public static List<TransportPacket.TransportPacket> ReadAll(string file)
        {
            TSreader.TSreader reader = new TSreader.TSreader(file);
            List<TransportPacket.TransportPacket> packets = new List<TransportPacket.TransportPacket>();
            TransportPacket.TransportPacket packet;
            while ((packet = reader.Read()) != null)
            {
                packets.Add(packet);
            }
            reader.Close();
            return packets;
        }

        /// <summary>The settings' defaults, as a start without setting.xml has them.</summary>
        public static void DefaultSettings()
        {
            Setting.Instanz = (Setting)Activator.CreateInstance(typeof(Setting), true);
        }

        /// <summary>Runs the action, closing each MessageBox it shows; returns how many there were.</summary>
        public static int CountMessageBoxes(Action action)
        {
            int count = 0;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    count++;
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return count;
        }
    }
}
