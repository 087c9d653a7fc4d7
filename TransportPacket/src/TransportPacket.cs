/*
 * Wraps one 188-byte transport stream packet: the constructor checks the size and the sync byte,
 * then decodes the header, the adaptation field flags and the payload start. From that payload
 * offset it tries to build a PES header for any PID and a PAT for PID 0. For a PES with stream id
 * 0xE0 it scans the bytes for frame start patterns. The packet array is shared with the PES and
 * PAT objects, so the setters edit those same bytes in place. CreatePCRTS builds a packet that
 * carries only a PCR, and DeletePCRField removes a PCR from an existing packet.
 */
using System;
namespace TransportPacket
{
    /// <summary>
    /// Values of the two-bit adaptation field control in bits 5-4 of header byte 3.
    /// </summary>
    internal struct AdaptationField
    {
        public const int Reserved = 0;
        public const int payload_only = 1;
        public const int Adaptation_field_only = 2;
        public const int Adaptation_field_payload = 3;
    }

    /// <summary>
    /// Result of checkFrameType; it stays NoFrame when no pattern was found or when the scan did
    /// not run.
    /// </summary>
    public enum FrameType
    {
        NoFrame,
        B_Frame,
        P_Frame,
        I_Frame,
        IDR_Frame,
        IDRandIFrame
    }

    public class TransportPacket 
    {
        public const int TSPacketLenght = 188; //Byte
        public const byte SyncByte = 0x47;
        /// <summary>
        /// Largest four-bit continuity counter; CreatePCRTS rejects any larger value.
        /// </summary>
        public const byte ContinuityCounterMaxValue = 0x0F;

        /*-- Felder des TS_Packets --*/
        private byte[] TSPacketArray;

        private bool transportErrorIndicator;
        private bool payloadUnitStartIndicator;
        private bool transportPriority;
        private byte transportScramblingControl;
        private byte adaptationFieldControl;
        private short continuityCounter;

        public byte[] TsPacketArray
        {
            get { return TSPacketArray; }
        }

        /// <summary>
        /// It stays 0 when there is no payload, and in that case no PES or PAT parsing is
        /// attempted.
        /// </summary>
        private int payloadOffset;//Offset ab dem der Payload im TS-Packet beginnt (Anfang ggf. PES-Header)

        public int PayloadOffset
        {
            get { return payloadOffset; }
        }

        /* TS Felder */
        private byte adaptionFieldLenght; //Byte
        /// <summary>
        /// The flags are read from byte 5 only when the adaptation field length is above 0;
        /// otherwise all of them stay false.
        /// </summary>
        private bool pcr_flag;              
        private bool opcr_flag;             //Bit
        private bool splicing_point_flag;
        private bool transport_private_data_flag;
        private bool adaptation_field_extension_flag;

        public bool PCR_Flag
        {
            get { return pcr_flag; }
        }

        public bool OPCR_Flag
        {
            get { return opcr_flag; }
        }

        public bool Splicing_point_flag
        {
            get { return splicing_point_flag; }
        }

        public bool Transport_private_data_flag
        {
            get { return transport_private_data_flag; }
        }

        public bool Adaptation_field_extension_flag
        {
            get { return adaptation_field_extension_flag; }
        }

        /* Adaptions-Flags */
        private int adaptation_field_extension_length; //Byte         

        private bool ltw_flag;                         //Bit
        private bool piecewise_rate_flag;
        private bool seamless_splice_flag;

        /// <summary>
        /// These are set during parsing only; later setters do not update hasPAT or hasPES.
        /// </summary>
        private bool hasPAT; public bool HasPAT { get { return hasPAT; } }
        private bool hasPES; public bool HasPES { get { return hasPES; } }
        /// <summary>
        /// isIDR and frame are set only by checkFrameType, which runs for PES stream id 0xE0;
        /// otherwise they stay false and NoFrame.
        /// </summary>
        private bool isIDR; public bool IsIDR { get { return isIDR; } }
        private FrameType frame; public FrameType Frame { get { return frame; } }


        public short ContinuityCounter
        {
            get { return continuityCounter; }
        }

        private long lPID;
        public long PID
        {
            get { return lPID; }
        }

        /// <summary>
        /// Both stay null when parsing never reached them: pes when there is no payload, pat for
        /// any PID other than 0.
        /// </summary>
        private PES pes;
        private PAT pat;

        public PES Pes
        {
            get
            {
                return pes;
            }
        }

        public PAT Pat
        {
            get { return pat; }
        }

        private byte[] hexH264ParameterSet = { 0x00, 0x00, 0x00, 0x01, 0x67 };
        private byte[] hexH264PictureSet = { 0x00, 0x00, 0x00, 0x01, 0x68 };
        private byte[] hexIframe1 = { 0x00, 0x00, 0x00, 0x01, 0x65 };
        private byte[] hexIframe2 = { 0x00, 0x00, 0x00, 0x01, 0x25 };
        private byte[] hexIframe3 = { 0x00, 0x00, 0x00, 0x01, 0x33 };
        private byte[] hexIframe4 = {0x00, 0x00, 0x00, 0x01, 0x27};
        private byte[] hexIframe5 = {0x00, 0x00, 0x00, 0x01, 0x28};
        private byte[] hexIframe6 = {0x00, 0x00, 0x00, 0x01, 0x45 };

        private byte[] hexPframe = { 0x00, 0x00, 0x00, 0x01, 0x61 };
        private byte[] hexBframe = { 0x00, 0x00, 0x00, 0x01, 0x01 };

        /// need for PID Konvertierung
        private byte[] pid = new byte[2];

        /// <summary>
        /// Kontruktor eines Transport-Packet
        /// </summary>
        /// <param name="TSarray">TransportPacket</param>
        public TransportPacket(byte[] TSarray)
        {
            //Teste auf Packet != 0
            if (TSarray == null)
                throw new System.NullReferenceException("TSarray == NULL");
            //Teste TS-Packet Lenght
            if (TSarray.Length != TSPacketLenght)
                throw new System.ArgumentOutOfRangeException("TSarray != TSPacketLenght(" + TSPacketLenght + ")");
            //Teste TS-Packet-SyncByte
            if (TSarray[0] != SyncByte)
                throw new System.ArgumentException("TSarry[0] != SyncByte (" + TSarray[0] + ")");

            //Packet-Analyse
            this.TSPacketArray = TSarray;
            // Parsing runs only once, here; the array is kept by reference, so later changes by
            // the caller show in the packet bytes but not in the parsed fields.
            this.TSPacketAuswerten();
        }

        private void TSPacketAuswerten()
        {
            // Byte 1: bit 7 is the error indicator, bit 6 the payload unit start, bit 5 the
            // priority. Shifting left as a byte and back right isolates one bit.
            transportErrorIndicator = Convert.ToBoolean((byte)(TSPacketArray[1] >> 7));
            payloadUnitStartIndicator = Convert.ToBoolean((byte)((byte)(TSPacketArray[1] << 1) >> 7));
            transportPriority = Convert.ToBoolean((byte)((byte)(TSPacketArray[1] << 2) >> 7));

            pid[0] = (byte)(TSPacketArray[1] & 0x1F); //kein Einfluss auf Laenge
            pid[1] = TSPacketArray[2];        //kein Einfluss auf Laenge
            // The PID is 13 bits: the low five bits of byte 1 followed by byte 2; bytes 0x41 0x00
            // give 256.
            lPID = (((pid[0]) << 8) | pid[1]);

            transportScramblingControl = (byte)(TSPacketArray[3] >> 6);
            // Byte 3: bits 7-6 are scrambling, bits 5-4 the adaptation field control, bits 3-0 the
            // continuity counter; 0x35 gives control 3 and counter 5.
            adaptationFieldControl = (byte)((byte)(TSPacketArray[3] << 2) >> 6);
            continuityCounter = (byte)(TSPacketArray[3] & 0x0F);  //kein Einfluss auf Laenge

            // Control value 0 sets no offset, so payloadOffset stays 0 and no payload is parsed.
            if (adaptationFieldControl == AdaptationField.payload_only)
            {// 01b
                payloadOffset = 4;
            }

            if (adaptationFieldControl == AdaptationField.Adaptation_field_only || adaptationFieldControl == AdaptationField.Adaptation_field_payload)
            {// 10b oder 11b 
                adaptionFieldLenght = TSPacketArray[4];
                // The payload follows the 4-byte header, the length byte and the adaptation field;
                // length 7 puts it at 12.
                payloadOffset = 4 + adaptionFieldLenght + 1;	//1+1

                if(adaptationFieldControl == AdaptationField.Adaptation_field_only)
                {//10b = Stuffing
                    // An offset of 0 means no payload, which also skips the PES and PAT parsing
                    // below.
                    payloadOffset = 0;
                }

                if (adaptionFieldLenght > 0)
                {//len = 0x00, wenn 1 Byte gestuffed

                    //wertet Felder und Flags im Adaptions-Header aus

                    if ((byte)(TSPacketArray[5] & 0x10) == 0x10)
                    {
                        // Byte 5, right after the length byte, holds the flags. Bit 4 is the PCR
                        // flag, and setPCR and getPCR then expect the PCR at bytes 6-11.
                        pcr_flag = true;
                    }
                    if ((byte)(TSPacketArray[5] & 0x08) == 0x08)
                    {
                        opcr_flag = true;
                    }
                    if ((byte)(TSPacketArray[5] & 0x04) == 0x04)
                    {
                        splicing_point_flag = true;
                    }
                    if ((byte)(TSPacketArray[5] & 0x02) == 0x02)
                    {
                        transport_private_data_flag = true;
                    }
                    if ((byte)(TSPacketArray[5] & 0x01) == 0x01)
                    {
                        adaptation_field_extension_flag = true;
                        // Every packet with this flag prints its PID to the console.
                        Console.WriteLine("adaptation_field_extension_flag " + PID);
                    }

                    //testen auf PTS
                    if(Adaptation_field_extension_flag)
                    {
                       //jump over fields begining with adaptation_field_extension_length (per defintion 6 byte)
                       //avoid problems in transmitting audio streams with presentation_time_stamp (PTS) in section
                       //NOTE: transmitting_apparatus reduces the size of adaptation_field_extension_length by one byte
                       //check flags identify the presentation_time_stamp 
                        int offsetPTS = 6;

                        // offsetPTS starts at index 6, right after the flags byte. It skips 6
                        // bytes each for PCR and OPCR and 1 for splicing, so with PCR alone it
                        // reaches 12.
                        if(PCR_Flag)
                        {
                            offsetPTS += 6;
                        }
                        if(OPCR_Flag)
                        {
                            offsetPTS += 6;
                        }
                        if(Splicing_point_flag)
                        {
                            offsetPTS += 1;
                        }
                        if(Transport_private_data_flag) 
                        {
                            offsetPTS += 1;
                            // offsetPTS moves one byte forward and then by the value of the byte
                            // found there; the most it can reach before this read is 20, which
                            // stays inside the packet.
                            byte next = this.TsPacketArray[offsetPTS];
                            offsetPTS += next;
                        }
                        // The byte at offsetPTS is skipped and the one after it is read as the
                        // extension flags; the bound keeps flagsOffset inside the packet even
                        // after a large skip.
                        if (Adaptation_field_extension_flag && offsetPTS + 1 < TransportPacket.TSPacketLenght)
                        {
                            int flagsOffset = offsetPTS + 1;
                            int dtsOffset = flagsOffset;

                            // dtsOffset starts at the flags byte and moves 2 bytes when bit 7 is
                            // set and 3 bytes when bit 6 is set.
                            if ((TSPacketArray[flagsOffset] & 0x80) == 0x80) dtsOffset += 2;
                            if ((TSPacketArray[flagsOffset] & 0x40) == 0x40) dtsOffset += 3;
                            
                            if((TSPacketArray[flagsOffset] & 0x20) == 0x020)
                            {
                                // When bit 5 is set, the five bytes at dtsOffset are decoded as a
                                // timestamp that is only printed; getPTSfromBytes returns 0 if
                                // they would pass index 187.
                                long dts = PTS.getPTSfromBytes(TSPacketArray, dtsOffset, true);
                                Console.WriteLine("dts_next: " + dts);
                            }
                        }
                    }
                    
                    
                }
            }

            //Test auf PSI-Header (PAT: PID = 0x0000)
            //body: prefix 0x00, table_id 0x00
            
            if (payloadOffset != 0)
            { 
                // PES parsing is tried on every PID. The PES constructor clears IsPES on a missing
                // start code or a too-short array instead of throwing.
                pes = new PES(TSPacketArray, payloadOffset);
                if(pes != null && pes.IsPES)
                {
                    hasPES = true;
                }

                //PAT
                if(lPID == 0)
                {
                    // Only PID 0 is read as a PAT; if the offset lies past the array, PAT leaves
                    // isPAT false.
                    pat = new PAT(TSPacketArray, payloadOffset);
                    if(pat != null && pat.isPAT)
                    {
                        hasPAT = true;
                    }
                }

            }

            // HasPES is checked first, so Pes is not null when StreamID is read.
            if (this.HasPES)
            {
                // Frame detection runs only for PES stream id 0xE0.
                if (Pes.StreamID == 0xE0)
                {
                    checkFrameType();
                }
            }


        }
        
        /// <summary>
        /// Methoden für das Setzen und Lesen der PCR 33-Bit memory base value
        /// </summary>
        /// <param name="pcrBase">33-Bit</param>
        public void setPCR(long pcrBase)
        {
            // Nothing is written without the PCR flag. The PCR always sits at bytes 6-11 because
            // it is the first field after the flags byte.
            if(PCR_Flag)
            {
                PTS.setPCR(TSPacketArray, 6, pcrBase);
            }
        }

        public long getPCR()
        {
            if (PCR_Flag)
            {
                // The result is trimmed to 32 bits, so bit 32 of the value is dropped; without the
                // flag, 0 is returned.
                return PTS.getPCR(TsPacketArray, 6, true);
            }
            else
                return 0;
        }

        #region alle Setter TS

        /// <summary>
        /// Methoden für das Setzen und Lesen der fortlaufenden Continuity Counter
        /// </summary>
        /// <param name="newValue"></param>
        public void setContinuityCounter(byte newValue)
        {
            // The field keeps newValue as passed, while only its low four bits reach byte 3, whose
            // upper four bits are kept; for example, 0x13 stores 3 in the packet.
            continuityCounter = newValue;

            TSPacketArray[3] = (byte)(TSPacketArray[3] & 0xF0);  //loesche alten Counter
            TSPacketArray[3] = (byte)(TSPacketArray[3] | (newValue & 0x0F)); //set neuen Counter
        }
        
        /// <summary>
        /// Methoden für das Setzen und Abfragen der PID auf der Suche nach bestimmten PID
        /// </summary>
        /// <param name="pid"></param>
        public void setPID(long pid)
        {
            // Only the low 13 bits reach bytes 1-2, and the top three bits of byte 1 are kept;
            // lPID keeps the value as passed.
            lPID = pid;
            TSPacketArray[1] = (byte)(((pid >> 8) & 0x1F)|(TSPacketArray[1] & 0xE0)); //loesche alte PID, uebernehme Error_Indicator und Payload_Start-Indicator
            TSPacketArray[2] = (byte)(pid);
                                     
            // The pid bytes are refreshed from the packet so that ToString shows the new values.
            this.pid[0] = (byte)(this.TsPacketArray[1] & 0x1F);
            this.pid[1] = this.TsPacketArray[2];
        }
           
        #endregion

        /// <summary>
        /// Byte 3 of the PES header is overwritten and the PES is parsed again, so StreamID and the
        /// flags follow the change; hasPES, frame and isIDR keep their values from construction.
        /// </summary>
        public void setPesStreamID(byte streamID)
        {
            if (this.HasPES)
            {
                //Quelle streamID: pesStartCode       pesOffset+3
                this.TSPacketArray[this.PayloadOffset+3] = streamID;
                this.pes = new PES(this.TsPacketArray, this.PayloadOffset);
            }
        }

#region ToString-Ausgaben

        public override String ToString()
        {
            // The PID is printed twice: as its two raw bytes joined by a dash, and in decimal.
            String toString =  "TS-Packet\nTransportErrorIndicator    = " + transportErrorIndicator + "\npayloadUnitStartIndicator  = " + payloadUnitStartIndicator + "\ntransportPriority          = " +
                   transportPriority + "\nPID                        = " + pid[0] + "-" + pid[1] + "  " + this.PID + "(dec)" +
                   "\ntransportScramblingControl = " + transportScramblingControl + "\nadaptationFieldControl     = " + adaptationFieldControl +
                   "\ncontinuityCounter          = " + continuityCounter;
            // The first payload byte is printed only when an offset was found and it lies inside
            // the packet.
            if (payloadOffset > 0 && payloadOffset < TSPacketArray.Length){
                toString += "\n1. Payload Byte @" + payloadOffset + " = " + TSPacketArray[payloadOffset];	/*first payload-Byte*/
            }
            
            return toString;
            
        }

        public TransportPacket Clone()
        {
            // The byte array is copied and parsed from scratch, so changes made through the clone
            // do not reach this packet.
            return new TransportPacket((byte[])this.TsPacketArray.Clone());
        }

#endregion

        /// <summary>
        /// Scans the whole packet, header bytes included, and at each position tests the patterns
        /// in turn. The earliest match in the packet decides frame, and only the two set patterns
        /// also set isIDR. The last start position is index 183, so five bytes always fit.
        /// </summary>
        private void checkFrameType()
        {
            for (int i = 0; i <= this.TsPacketArray.Length - 5; i++)
            {
                if (TsPacketArray[i + 0] == hexH264ParameterSet[0] &&
                    TsPacketArray[i + 1] == hexH264ParameterSet[1] &&
                    TsPacketArray[i + 2] == hexH264ParameterSet[2] &&
                    TsPacketArray[i + 3] == hexH264ParameterSet[3] &&
                    TsPacketArray[i + 4] == hexH264ParameterSet[4]
                    )
                {
                    this.isIDR = true;
                    this.frame = FrameType.IDR_Frame;
                    return;
                }

                if (TsPacketArray[i + 0] == hexH264PictureSet[0] &&
                   TsPacketArray[i + 1] == hexH264PictureSet[1] &&
                   TsPacketArray[i + 2] == hexH264PictureSet[2] &&
                   TsPacketArray[i + 3] == hexH264PictureSet[3] &&
                   TsPacketArray[i + 4] == hexH264PictureSet[4]
                   )
                {
                    this.isIDR = true;
                    this.frame = FrameType.IDR_Frame;
                    return;

                }

                if (TsPacketArray[i + 0] == hexIframe1[0] &&
                    TsPacketArray[i + 1] == hexIframe1[1] &&
                    TsPacketArray[i + 2] == hexIframe1[2] &&
                    TsPacketArray[i + 3] == hexIframe1[3] &&
                    TsPacketArray[i + 4] == hexIframe1[4])
                {
                    this.frame = FrameType.I_Frame;
                    return;
                }

                if (TsPacketArray[i + 0] == hexIframe2[0] &&
                TsPacketArray[i + 1] == hexIframe2[1] &&
                TsPacketArray[i + 2] == hexIframe2[2] &&
                TsPacketArray[i + 3] == hexIframe2[3] &&
                TsPacketArray[i + 4] == hexIframe2[4])
                {
                    this.frame = FrameType.I_Frame;
                    return;
                }

                if (TsPacketArray[i + 0] == hexIframe3[0] &&
                TsPacketArray[i + 1] == hexIframe3[1] &&
                TsPacketArray[i + 2] == hexIframe3[2] &&
                TsPacketArray[i + 3] == hexIframe3[3] &&
                TsPacketArray[i + 4] == hexIframe3[4])
                {
                    this.frame = FrameType.I_Frame;
                    return;
                }

                if (TsPacketArray[i + 0] == hexIframe4[0] &&
                TsPacketArray[i + 1] == hexIframe4[1] &&
                TsPacketArray[i + 2] == hexIframe4[2] &&
                TsPacketArray[i + 3] == hexIframe4[3] &&
                TsPacketArray[i + 4] == hexIframe4[4])
                {
                    this.frame = FrameType.I_Frame;
                    return;
                }

                if (TsPacketArray[i + 0] == hexIframe5[0] &&
                TsPacketArray[i + 1] == hexIframe5[1] &&
                TsPacketArray[i + 2] == hexIframe5[2] &&
                TsPacketArray[i + 3] == hexIframe5[3] &&
                TsPacketArray[i + 4] == hexIframe5[4])
                {
                    this.frame = FrameType.I_Frame;
                    return;
                }

                if (TsPacketArray[i + 0] == hexIframe6[0] &&
                TsPacketArray[i + 1] == hexIframe6[1] &&
                TsPacketArray[i + 2] == hexIframe6[2] &&
                TsPacketArray[i + 3] == hexIframe6[3] &&
                TsPacketArray[i + 4] == hexIframe6[4])
                {
                    this.frame = FrameType.I_Frame;
                    return;
                }

                if (TsPacketArray[i + 0] == hexPframe[0] &&
                    TsPacketArray[i + 1] == hexPframe[1] &&
                    TsPacketArray[i + 2] == hexPframe[2] &&
                    TsPacketArray[i + 3] == hexPframe[3] &&
                    TsPacketArray[i + 4] == hexPframe[4])
                {
                    this.frame = FrameType.P_Frame;
                    return;
                }

                if (TsPacketArray[i + 0] == hexBframe[0] &&
                    TsPacketArray[i + 1] == hexBframe[1] &&
                    TsPacketArray[i + 2] == hexBframe[2] &&
                    TsPacketArray[i + 3] == hexBframe[3] &&
                    TsPacketArray[i + 4] == hexBframe[4])
                {
                    this.frame = FrameType.B_Frame;
                    return;
                }
            }
        }

        /// <summary>
        /// should be conduct for the task of creating fake pcr packets
        /// pcr-field of A/V-packets are sequentially , even if one of theses streams will
        /// be delete from final output tsStream. And this action causes confusing the player
        /// In addition, some streams don't have pcr_flag (audio streams)
        /// Therefore we delete pcr-field completly and create a nearby fake field e.g. on analysis pid
        /// </summary>
        public void DeletePCRField()
        {
            if(PCR_Flag)
            {
                // Shifts bytes 12 through 4 + adaptionFieldLenght down by 6, over the PCR at 6-11.
                // The length byte and payloadOffset stay the same, and the last six bytes of the
                // adaptation field keep their old contents. With length 7 the range is empty and
                // only the flag is cleared.
                MoveInArray(TsPacketArray, 12, 4+adaptionFieldLenght, 6, false);
                // Clears bit 4 of the flags byte so that a re-parse finds no PCR.
                TSPacketArray[5] &= (0xEF);
                pcr_flag = false;
            }
        }

        public static TransportPacket CreatePCRTS(long pid, short cc, long pcrTime)
        {
            // The continuity counter must fit in four bits.
            if (cc < 0 || cc > ContinuityCounterMaxValue)
                throw new ArgumentOutOfRangeException("CC is not between 0 and 15");
            

            byte[] tsPacket = new byte[TSPacketLenght];
            tsPacket[0] = SyncByte;
            // The PID is cut to 13 bits across bytes 1 and 2; the error, start and priority bits
            // stay 0.
            tsPacket[1] = (byte)((pid >> 8) & (0x1F));
            tsPacket[2] = (byte)(pid);
            // 0x20 sets the adaptation field control to 2, meaning adaptation field only, and the
            // counter goes into the low nibble.
            tsPacket[3] = (byte)(0x20 | cc);
            // A length of 0xB7 = 183 fills the whole packet: 4 + 1 + 183 = 188 bytes.
            tsPacket[4] = 0xB7;
            // The flags byte has only bit 4, the PCR flag, set.
            tsPacket[5] = 0x10;

            // Bytes 6-9 receive bits 32-1 of pcrTime; bytes 10 and 11 are then rebuilt below.
            PTS.setPCR(tsPacket, 6, pcrTime);

            tsPacket[10] = 0xFF;
            tsPacket[11] = 0xFF;

            // base_ and ext split pcrTime by 300; for example, 27000301 gives 90001 and 1.
            long base_ = pcrTime / 300;
            long ext = pcrTime % 300;

            // Byte 10 starts as 0xFF: bit 7 takes the parity of base_, bit 0 takes bit 8 of ext,
            // and bits 6-1 stay 1. For 27000301, byte 10 ends as 0xFE and byte 11 as 0x01.
            if (((base_ & 0x01)) == 0)
            {
                tsPacket[10] &= 0x7F;
            }

            if ((ext & 0x100) == 0)
            {
                tsPacket[10] &= 0xFE;
            }

            tsPacket[11] = (byte)(ext & 0xff);

            // The rest of the adaptation field, bytes 12-187, is filled with 0xFF.
            for (int i = 12; i < tsPacket.Length;i++ )
            {
                tsPacket[i] = 0xFF;
            }

            // The new packet goes through the normal constructor, so PCR_Flag reads true and the
            // payload offset is 0.
            return new TransportPacket(tsPacket);

        }

        /// <summary>
        /// Copies feld[start..end] inclusive to positions anzahlStellen lower, in ascending order;
        /// because the target lies below the source, no unread byte is overwritten. When suffing is
        /// true, positions end - anzahlStellen through end are then set to 0xFF.
        /// </summary>
        private static void MoveInArray(byte[] feld, int start, int end, int anzahlStellen, bool suffing)
        {
            if ((start-anzahlStellen) < 0 || end > feld.Length)
                new System.ArgumentOutOfRangeException();

            for(int i=start; i<= end; i++)
            {
                feld[i-anzahlStellen] = feld[i];
            }
            if(suffing)
            {
                for(int i = end-anzahlStellen; i <= end; i++)
                {
                    feld[i] = 0xFF;
                }
            }
        }

        /// <summary>
        /// Byte-pattern search that tests every start position where value fits; a value longer
        /// than the array gives false.
        /// </summary>
        private static bool isInArray(byte[] array, byte[] value)
        {
            for (int i = 0; i <= array.Length - value.Length; i++)
            {
                bool vorhanden = true;
                for (int j = 0; j < value.Length; j++)
                {
                    if (array[i + j] != value[j])
                    {
                        vorhanden = false;
                    }
                }

                if (vorhanden)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
