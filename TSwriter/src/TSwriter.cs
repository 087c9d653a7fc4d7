/*
 * Writes MPEG transport stream packets to a file, optionally rewriting their timestamps and
 * continuity counters so that packets from cut ranges or several sources play as one continuous
 * stream. Callers set the cut start with SetCutPTSandDTS, pass each packet to Write, and may call
 * SetInitToCurrent between segments so that the next segment continues from the last values
 * written. Write filters by PID, then runs SetContinuityCounter and SetPTSandDTS, which keep their
 * state in per-PID dictionaries. It then appends the packet and, when splitting is on, rolls over
 * to a new numbered file. Close ends the output.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace TSwriter
{
    public class TSwriter
    {
        private string filename = ""; // filename of output file
        private BinaryWriter binaryWriter; // FileHandle of output file

        private bool recalcPTS = true; // sets new PTS and DTS normalized to 0 when exporting
        private bool recalcCC = true; // recalc Continuity Counter of Packets
        private long fileSizeAll; // Filesize of all written files in bytes
        private long fileSizeCurrent; // current Filesize in bytes
        private ArrayList exportedPIDs; // PIDs which are exported
        /// <summary>
        /// Output continuity counter per PID, as assigned by SetContinuityCounter.
        /// </summary>
        private Dictionary<long, byte> pidContinuityCounter;
        /// <summary>
        /// The input continuity counter of each PID's last packet, used to detect repeated packets.
        /// SetInitToCurrent clears it.
        /// </summary>
        private Dictionary<long, short> pidContinuityCounterOld;

        private Dictionary<long, long> aktPTS; // holds the current PTS per PID
        private Dictionary<long, long> aktDTS; // holds the current DTS per PID
        /// <summary>
        /// Rewritten PCR of the last packet that carried one. It is -1 until the first PCR, and
        /// SetPTSandDTS uses that to choose its base.
        /// </summary>
        private long aktPCR; // current PCR

        private Dictionary<long, long> initPTS; // holds the PTS on Export for each PID
        private Dictionary<long, long> initDTS; // holds the DTS on Export for each PID
        /// <summary>
        /// Base added to PCRs on PIDs that have no PTS base. The constructor's value is replaced
        /// before first use, because aktPCR starts at -1.
        /// </summary>
        private long initPCR = -1;
        private long cutEndPTS; // for cutMode: holds the end PTS for export
        private long cutEndDTS; // for cutMode: holds the end DTS for export
        private long cutStartPTS; // for cutMode: holds the start PTS for export
        private long cutStartDTS; // for cutMode: holds the start DTS for export
        private int splittNr = 1; // Number of SplittFiles, 1=File.1.ts
        private long addPTS;// additional PTS value, is added before writing
        private long addDTS;// additional DTS value, is added before writing
        public long FileSizeAll
        {
            get
            {
                return fileSizeAll;
            }
        }
        public long FileSizeCurrent
        {
            get
            {
                return fileSizeCurrent;
            }
        }
        private bool doSplitt;
        /// <summary>
        /// Byte threshold for starting a new split file, computed in the constructor.
        /// </summary>
        private long splittSize;
        private bool saveBackUp;

        public TSwriter(string filename, bool recalcPTS, bool recalcCC, ArrayList exportedPIDs, int splittSize)
        {
            fileSizeAll = 0;
            fileSizeCurrent = 0;
            this.filename = filename;
            if (splittSize > 0)
            {
                doSplitt = true;
                // splittSize is given in MiB. Files grow one packet at a time and roll over once
                // they pass this threshold, so subtracting one packet length keeps each part at no
                // more than splittSize MiB.
                this.splittSize = splittSize * 1048576L - TransportPacket.TransportPacket.TSPacketLenght;
                splittNr = 1;
                // The first part gets ".1" before the extension, so out.ts becomes out.1.ts.
                // Unsplit output uses filename as given.
                binaryWriter = new BinaryWriter(new FileStream(Path.Combine(Path.GetDirectoryName(filename) ?? "", Path.GetFileNameWithoutExtension(filename) + "." + splittNr + Path.GetExtension(filename)), FileMode.Create));
            }
            else
            {
                doSplitt = false;
                binaryWriter = new BinaryWriter(new FileStream(filename, FileMode.Create));
            }
            this.recalcCC = recalcCC;
            this.recalcPTS = recalcPTS;
            this.exportedPIDs = exportedPIDs;
            pidContinuityCounter = new Dictionary<long, byte>();
            pidContinuityCounterOld = new Dictionary<long, short>();
            cutEndPTS = 0;
            cutEndDTS = 0;
            cutStartPTS = 0;
            cutStartDTS = 0;
            initPCR = 40;
            aktPCR = -1;

            initPTS = new Dictionary<long, long>();
            initDTS = new Dictionary<long, long>();
            aktPTS = new Dictionary<long, long>();
            aktDTS = new Dictionary<long, long>();
        }

        public void SetCutPTSandDTS(long startPTS, long startDTS, long endPTS, long endDTS)
        {
            cutStartPTS = startPTS;
            cutStartDTS = startDTS;
            cutEndPTS = endPTS;
            cutEndDTS = endDTS;
        }

        public void Write(TransportPacket.TransportPacket tsPacket, long addPTS, long addDTS)
        {
            // The offsets stay stored, so later calls to the one-argument Write keep applying the
            // last offsets passed here.
            this.addPTS = addPTS;
            this.addDTS = addDTS;
            Write(tsPacket);
        }

        public void Write(TransportPacket.TransportPacket tsPacket)
        {
            // A null list exports every PID. Packets of other PIDs are dropped but still reach the
            // split check below.
            if (exportedPIDs == null || exportedPIDs.Contains(tsPacket.PID))
            {
                if (recalcCC)
                {
                    SetContinuityCounter(tsPacket);
                }
                if (recalcPTS)
                {
                    SetPTSandDTS(tsPacket);
                }
                binaryWriter.Write(tsPacket.TsPacketArray);
                fileSizeAll += TransportPacket.TransportPacket.TSPacketLenght;
                fileSizeCurrent += TransportPacket.TransportPacket.TSPacketLenght;
            }
            // The check follows the write, so the packet that crosses the threshold is the last
            // one of the current part.
            if (doSplitt && (FileSizeCurrent > splittSize))
            {
                binaryWriter.Flush();
                binaryWriter.Close();
                splittNr++;
                binaryWriter = new BinaryWriter(new FileStream(Path.Combine(Path.GetDirectoryName(filename) ?? "", Path.GetFileNameWithoutExtension(filename) + "." + splittNr + Path.GetExtension(filename)), FileMode.Create));
                fileSizeCurrent = 0;
            }
        }

        public void SetInitToCurrent()
        {
            // The last rewritten values become the bases for the next segment. If a PID's last
            // written PTS was 500000 and the next segment's cutStartPTS equals its first PTS, with
            // addPTS 0, that packet is written with 500000 + PTS - PTS = 500000.
            initPTS.Clear();
            foreach (KeyValuePair<long, long> pidPTS in aktPTS)
            {
                initPTS.Add(pidPTS.Key, pidPTS.Value);
            }
            initDTS.Clear();
            foreach (KeyValuePair<long, long> pidDTS in aktDTS)
            {
                initDTS.Add(pidDTS.Key, pidDTS.Value);
            }
            initPCR = aktPCR;
            // With the input counters cleared, the next packet of each PID always advances its
            // output counter, even if it repeats the last input counter of the previous segment.
            pidContinuityCounterOld.Clear();
        }

        private bool SetPTSandDTS(TransportPacket.TransportPacket aktTP)
        {
            if (aktTP.HasPES)
            {
                if (aktTP.Pes.PTS_DTS_Flags >= 2)
                {
                    // 224 is the first MPEG video stream ID, and the mask test matches IDs 192
                    // through 255. Only these streams get their PTS rewritten. The DTS step below
                    // does not check the stream ID.
                    if ((aktTP.Pes.StreamID == 224) || (aktTP.Pes.StreamID == TransportPacket.StreamType.private_stream_1) || ((aktTP.Pes.StreamID & 192) == 192))
                    {
                        if (!initPTS.ContainsKey(aktTP.PID))
                        {
                            // Bases for a PID seen for the first time: 270000 for PTS, 100000 for
                            // DTS.
                            initPTS.Add(aktTP.PID, 270000);
                            initDTS.Add(aktTP.PID, 100000);
                        }
                        if (!aktPTS.ContainsKey(aktTP.PID))
                        {
                            aktPTS.Add(aktTP.PID, cutStartPTS);
                        }
                        // For a new PID with cutStartPTS 900000, addPTS 0 and incoming PTS 900000,
                        // the result is 270000 + 900000 - 900000 = 270000. Math.Abs turns a
                        // negative sum positive.
                        aktTP.Pes.setPTS(Math.Abs(initPTS[aktTP.PID] + aktTP.Pes.getPTS() + addPTS - cutStartPTS));
                        aktPTS[aktTP.PID] = aktTP.Pes.getPTS();
                    }
                }
                // Flags value 3 means both PTS and DTS are present. Packets with PTS only skip
                // this.
                if (aktTP.Pes.PTS_DTS_Flags == 3)
                {
                    if (!aktDTS.ContainsKey(aktTP.PID))
                    {
                        aktDTS.Add(aktTP.PID, cutStartDTS);
                    }
                    if (!initDTS.ContainsKey(aktTP.PID))
                    {
                        initDTS.Add(aktTP.PID, 100000);
                    }
                    aktTP.Pes.setDTS(initDTS[aktTP.PID] + aktTP.Pes.getDTS() + addDTS - cutStartDTS);
                    aktDTS[aktTP.PID] = aktTP.Pes.getDTS();
                }
            }

            if (aktTP.PCR_Flag)
            {
                // The PCR is shifted on the same base as the PTS of its PID, so that it keeps its
                // distance to that PTS across joins. A PID without PTS takes initPCR: 270000 until
                // the first PCR has been rewritten, after SetInitToCurrent the last PCR written.
                if (aktPCR == -1)
                {
                    initPCR = 270000;
                }
                aktTP.setPCR((initPTS.ContainsKey(aktTP.PID) ? initPTS[aktTP.PID] : initPCR) + aktTP.getPCR() + addPTS - cutStartPTS);
                // Stored after rewriting, so SetInitToCurrent takes the output value as the next
                // base.
                aktPCR = aktTP.getPCR();
            }

            return (true);
        }

        private void SetContinuityCounter(TransportPacket.TransportPacket aktTP)
        {
            // A packet that repeats the previous input counter of its PID keeps the same output
            // counter. For example, input counters 5, 5, 6 become 0, 0, 1.
            if (pidContinuityCounter.ContainsKey(aktTP.PID))
            {
                if ((!pidContinuityCounterOld.ContainsKey(aktTP.PID)) || (pidContinuityCounterOld[aktTP.PID] != aktTP.ContinuityCounter))
                {
                    pidContinuityCounter[aktTP.PID]++;
                }
                // Wraps to 0 once the counter exceeds the largest allowed value.
                if (pidContinuityCounter[aktTP.PID] > TransportPacket.TransportPacket.ContinuityCounterMaxValue)
                {
                    pidContinuityCounter[aktTP.PID] = 0;
                }
            }
            else
            {
                // The first packet of a PID gets counter 0, whatever its input value.
                pidContinuityCounter.Add(aktTP.PID, 0);
            }
            if (pidContinuityCounterOld.ContainsKey(aktTP.PID))
            {
                pidContinuityCounterOld[aktTP.PID] = aktTP.ContinuityCounter;
            }
            else
            {
                pidContinuityCounterOld.Add(aktTP.PID, aktTP.ContinuityCounter);
            }
            // Written into the packet bytes before Write sends them to the file.
            aktTP.setContinuityCounter(pidContinuityCounter[aktTP.PID]);
        }

        public void Flush()
        {
            binaryWriter.Flush();
        }

        public void Close()
        {
            binaryWriter.Flush();
            binaryWriter.Close();
            // The writer is null after Close, so Write or Flush cannot be called on this instance
            // afterwards.
            binaryWriter = null;
        }

    }
}
