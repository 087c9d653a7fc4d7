/*
 * Checks whether a PES header starts at a given offset of a packet buffer, and reads its stream
 * id, PTS/DTS flags and CRC flag. PES keeps the array it was given together with a start offset.
 * getPTS, getDTS, setPTS and setDTS read and write the 5-byte timestamp fields in that same array
 * through the PTS helpers, so writes change the caller's packet bytes. Each accessor returns 0, or
 * does nothing, when the header was not recognised or when the flags announce no matching field.
 */
using System;

namespace TransportPacket
{
    /// <summary>
    /// Stream id values that pesHeaderVerarbeiten compares against byte 3 of the PES header.
    /// </summary>
    public struct StreamType
    {
        /// <summary>
        /// program stream map
        /// </summary>
        public const byte program_stream_map = 0xBC;
        /// <summary>
        /// Private stream 1
        /// </summary>
        public const byte private_stream_1 = 0xBD;
        /// <summary>
        /// padding stream
        /// </summary>
        public const byte padding_stream = 0xBE;
        /// <summary>
        /// private stream 2
        /// </summary>
        public const byte private_stream_2 = 0xBF;
        /// <summary>
        /// ECM stream
        /// </summary>
        public const byte ECM_stream = 0xF0;
        /// <summary>
        /// EMM stream
        /// </summary>
        public const byte EMM_stream = 0xF1;
        /// <summary>
        /// DSMCC stream
        /// </summary>
        public const byte DSMCC_stream = 0xF2;
        /// <summary>
        /// ITU-T Rec. H.222.1 type E stream
        /// </summary>
        public const byte ITU_T_Rec_H_222_1_type_E = 0xF8;
        /// <summary>
        /// program stream directory
        /// </summary>
        public const byte program_stream_directory = 0xFF;

        public const byte blu_ray_audio_stream = 0xFD;
    }

    /// <summary>
    /// Values of the two-bit field read from bits 7-6 of PES header byte 7.
    /// </summary>
    struct PTS_DTS_flag
    {
        /// <summary>
        /// no PTS or DTS fields should be present in the PES header
        /// </summary>
        public const int no_PTS_or_DTS = 0;
        /// <summary>
        /// only the PTS field should be present in the PES header
        /// </summary>
        public const int PTS = 2;
        /// <summary>
        /// both the PTS field and the DTS field should be present in the PES header
        /// </summary>
        public const int PTS_and_DTS = 3;
        /// <summary>
        /// illegal value
        /// </summary>
        public const int PTS_DTS_flag_forbidden = 1;
    }

    public class PES
    {
        private bool isPES;

        public bool IsPES
        {
            get { return isPES; }
        }

        private byte[] TSarray;
        private int pesOffset;

        /// <summary>
        /// The three bytes that must open a PES header at pesOffset.
        /// </summary>
        private byte[] PacketStartCode = { 0x00, 0x00, 0x01 };  //24 Bit
        private byte streamID;                                  //8 Bit

        public byte StreamID
        {
            get { return streamID; }
        }

        private int packetLenght;

        private short PTS_DTS_flags;

        public short PTS_DTS_Flags
        {
            get { return PTS_DTS_flags; }
        }
        
        private bool pes_crc;
     
        public bool PES_CRC
        {
            get { return pes_crc; }
        }

        public PES(byte[] feld, int offset)
        {
            // An offset equal to the length passes this check; reading the start code then throws,
            // and the catch below clears isPES.
            if(feld.Length < offset)
            {
                isPES = false;
                return;
            }

            try
            {
                TSarray = feld;
                pesOffset = offset;

                if(TSarray[offset] == PacketStartCode[0] && TSarray[offset+1] == PacketStartCode[1] && TSarray[offset+2] == PacketStartCode[2])
                {
                    isPES = true;
                    pesHeaderVerarbeiten();
                }
                else
                {
                    isPES = false;
                    return;
                }
            }catch(IndexOutOfRangeException)
            {
                isPES = false;
            }catch(ArgumentOutOfRangeException)
            {
                isPES = false;
            }
        }

        private void pesHeaderVerarbeiten()
        {
            // The byte right after the three start-code bytes is the stream id.
            streamID = TSarray[pesOffset + 3];

            // For these stream ids no optional header is parsed: isPES stays true, and
            // PTS_DTS_flags and pes_crc keep their defaults of 0 and false.
            if (streamID == StreamType.program_stream_map ||
               streamID == StreamType.padding_stream ||
               streamID == StreamType.private_stream_2 ||
               streamID == StreamType.ECM_stream ||
               streamID == StreamType.EMM_stream ||
               streamID == StreamType.program_stream_directory ||
               streamID == StreamType.DSMCC_stream ||
               streamID == StreamType.ITU_T_Rec_H_222_1_type_E
               )
            {
                return; 
            }

            // Byte 6 must have its top two bits equal to 10; otherwise the header is rejected.
            if ((byte)(TSarray[pesOffset + 6] & 0xC0) != 0x80)
            {
                isPES = false;
                return;
            }

            // In byte 7, bits 7-6 give the PTS/DTS flags and bit 1 the CRC flag; for example, 0xC2
            // gives flags 3 and pes_crc true.
            PTS_DTS_flags = (short)((byte)(TSarray[pesOffset + 7] & 0xC0) >> 6);
            if ((byte)(TSarray[pesOffset + 7] & 0x02) == 0x02)
            {
                pes_crc = true;
            }

            if(PTS_DTS_flags == PTS_DTS_flag.PTS || PTS_DTS_flags == PTS_DTS_flag.PTS_and_DTS)
            {
                // The timestamp field starts at pesOffset + 9, directly after byte 8 of the
                // header.
                PTS.getPTSfromBytes(TSarray, (pesOffset+9), true);

                if(PTS_DTS_flags == PTS_DTS_flag.PTS_and_DTS)
                {
                    // The first field must carry prefix nibble 3, and the second field, five bytes
                    // later at pesOffset + 14, must carry prefix nibble 1; otherwise the header is
                    // rejected.
                    if((TSarray[pesOffset+9] & 0xF0) == 0x30 && (byte)(TSarray[pesOffset+14] & 0xF0) == 0x10)
                    {//PTS_DTS
                        PTS.getPTSfromBytes(TSarray, (pesOffset+14), true);
                    }else
                    {
                        isPES = false;
                        return;
                    }
                }else
                {//pts only
                    // With PTS only, the field at pesOffset + 9 must carry prefix nibble 2.
                    if((byte)(TSarray[pesOffset+9] & 0xF0) != 0x20)
                    {
                        isPES = false;
                        return;
                    }
                }
            }
        }


        public long getPTS()
        {
            if (!isPES)
                return 0;
            // A stored timestamp of 0 also returns 0, so a result of 0 alone does not show that no
            // PTS exists.
            if (PTS_DTS_flags == PTS_DTS_flag.no_PTS_or_DTS || PTS_DTS_flags == PTS_DTS_flag.PTS_DTS_flag_forbidden)
                return 0;

            // The field is read untrimmed, so all 33 bits of the timestamp come back.
            return PTS.getPTSfromBytes(TSarray, pesOffset + 9, false);//36-Bit
        }

        public void setPTS(long pts)
        {
            if (!isPES)
                return;
            if (PTS_DTS_flags == PTS_DTS_flag.no_PTS_or_DTS || PTS_DTS_flags == PTS_DTS_flag.PTS_DTS_flag_forbidden)
                return;

            // setPES_PTSField always writes prefix nibble 2. The lines below set the nibble to 2
            // or 3 to match the flags again, so a later re-parse still passes the checks in
            // pesHeaderVerarbeiten.
            PTS.setPES_PTSField(TSarray, pesOffset + 9, pts);
            
            if(PTS_DTS_flags == PTS_DTS_flag.PTS)
            {
                TSarray[pesOffset + 9] = (byte)(TSarray[pesOffset + 9] & 0x0F);
                TSarray[pesOffset + 9] = (byte)(TSarray[pesOffset + 9] | 0x20);
            }else
            {
                TSarray[pesOffset+9] = (byte)(TSarray[pesOffset + 9] & 0x0F);
                TSarray[pesOffset + 9] = (byte)(TSarray[pesOffset + 9] | 0x30);
            }
        }

        public long getDTS()
        {
            if (!isPES)
                return 0;
            // A DTS exists only when the flags equal 3.
            if (PTS_DTS_flags == PTS_DTS_flag.PTS || PTS_DTS_flags == PTS_DTS_flag.no_PTS_or_DTS ||
                PTS_DTS_flags == PTS_DTS_flag.PTS_DTS_flag_forbidden)
                return 0;

            // The DTS is trimmed to its low 32 bits, unlike getPTS.
            return PTS.getPTSfromBytes(TSarray, pesOffset + 14, true);//32-Bit
        }

        public void setDTS(long dts)
        {
            if (!isPES)
                return;
            if (PTS_DTS_flags == PTS_DTS_flag.PTS || PTS_DTS_flags == PTS_DTS_flag.no_PTS_or_DTS ||
                PTS_DTS_flags == PTS_DTS_flag.PTS_DTS_flag_forbidden)
                return;
            // The DTS field gets prefix nibble 1 in place of the 2 written by setPES_PTSField.
            PTS.setPES_PTSField(TSarray, pesOffset + 14, dts);
            TSarray[pesOffset + 14] = (byte)(TSarray[pesOffset + 14] & 0x0F);
            TSarray[pesOffset + 14] = (byte)(TSarray[pesOffset + 14] | 0x10);
        }
    }
}
