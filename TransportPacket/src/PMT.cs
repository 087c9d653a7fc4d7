/*
 * Parses a PMT section from one transport packet buffer. The constructor skips the pointer field,
 * checks the packet length and table id, then reads the section length, program number, PCR PID
 * and program info length. It then walks the elementary-stream loop into a dictionary keyed by
 * PID. PCR_Pid, Program_info and Streams expose the results read-only, and parsing stops at the
 * section end or near the end of the packet.
 */
using System;

/// <summary>
/// Das Packet wertet PES und PAT Header voellstaendig aus. Stream-Packets, welche aus mehreren 188-Byte Chunks stammen
/// werden als einzelne TransportPackets bearbeitet und ausgewertet. Die Stream-Informationen sind nicht in diesem Packet enthalten,
/// die PID aber schon. Um also aus einzelnen TransportPacket-Objekten ganze Streamdaten zu erhalten wird eine RAWStreamReader Klasse benoetigt,
/// die voll Transport-Paket kompatibel ist.
/// </summary>
namespace TransportPacket
{
    /// <summary>
    /// One entry of the stream loop; ES_info_length counts the descriptor bytes that follow the
    /// entry's five fixed bytes.
    /// </summary>
    public struct PMT_Stream
    {
        public int stream_type;
        public int elementary_PID; //13 Bit
        public int ES_info_length; //12 bit
        public Descriptor descriptor; //0-xFF Bytes
    }

    public class PMT
    {        
        private const int PMT_TABLE_ID = 0x02;

        /*-- Felder des PMT--*/
        private int table_id;
        private bool section_syntax_indicator; //> 0
        private int section_length; //<= 0x03fd !
        private int program_number; //elemenatry packets assoziert mit PMT-Daten

        public long PCR_Pid
        {
            get { return PCR_PID; }
        }
        
        private long PCR_PID; //13-Bit Primary reference clock for program --> Referenz MPEG-2 System 2.4.4.8 

        private int program_info_length; //12-Bit

        public Descriptor Program_info
        {
            get { return program_info; }
        }
        
        private Descriptor program_info;

        public System.Collections.Generic.Dictionary<long, PMT_Stream> Streams
        {
            get { return streams; }
        }
        
        private System.Collections.Generic.Dictionary<long, PMT_Stream> streams;


        /// <summary>
        /// tp must be a whole TS packet and offset must point at the pointer field; positions
        /// outside the buffer throw ArgumentException.
        /// </summary>
        public PMT(byte[] tp, int offset)
        {
            if(offset < 0 || offset >= tp.Length)
            {
                throw new System.ArgumentException("PMT Offset >");
            }

            // The pointer field gives how many bytes precede the section, e.g. tp[offset]=0 moves
            // offset one byte on, straight to the table id.
            int point=tp[offset];
            offset += point+1;
            
            if(tp.Length != TransportPacket.TSPacketLenght)
            {
                throw new System.ArgumentException("PMT TS-Paket != Paket-Lenght");
            }

            if(offset >= tp.Length)
            {
                throw new System.ArgumentException("PMT Offset >");
            }

            table_id = tp[offset];
            // For any other table id, PCR_PID becomes 99999 and streams holds one default entry
            // under key 1, so Streams is not null after this path.
            if(table_id != PMT_TABLE_ID)
            {
                PCR_PID = 99999;

                streams = new System.Collections.Generic.Dictionary<long, PMT_Stream>();
                streams.Add(0x0001, new PMT_Stream());

                return;
            }

            // The fixed header reaches offset+11, the last byte of program_info_length.
            if(offset + 11 >= tp.Length)
            {
                throw new System.ArgumentException("PMT Offset >");
            }

            // Only the low 12 bits count: bytes 0xB0 0x17 give 0x017 = 23.
            section_length = (byte)((tp[offset + 1] & 0x0F))   << 8;
            section_length |= tp[offset + 2];

            program_number = tp[offset + 3] << 8;
            program_number |= tp[offset + 4];

            PCR_PID =   (byte)(tp[offset+8] & 0x1F)<<8;
            PCR_PID |= tp[offset+9];
            
            program_info_length = (byte)(tp[offset + 10] & 0x0F)<<8;
            program_info_length |= tp[offset + 11];

            if(program_info_length > 0)
            {
                program_info = new Descriptor(tp, (offset+12));
            }

            streams = new System.Collections.Generic.Dictionary<long, PMT_Stream>();
            
            // section_length counts bytes from offset+3, so the section's last byte is
            // offset+2+section_length; n stops four bytes earlier, leaving out the trailing
            // CRC_32.
            int n = offset + section_length -1;
            int m = offset + 12 + program_info_length;
            while(m < n)
            {
                // Entries starting past byte 183 are not read, and the rest of the loop is
                // dropped.
                if(m > 183)
                    return;

                int stream_type = tp[m];
                m++;

                // The PID takes 13 bits, e.g. bytes 0xE1 0x00 give 0x100.
                int elementary_PID = (byte)(tp[m] & 0x1F) <<8 | tp[m+1];
                m += 2;

                int ES_info_length = (byte)(tp[m] & 0x0F)<<8 | tp[m+1];
                m += 2;

                // With ES_info_length of zero the stream keeps a null descriptor and m does not
                // move.
                Descriptor des = null;
                if(ES_info_length > 0)
                {
                    des = new Descriptor(tp, m, ES_info_length);
                    m += ES_info_length;
                }
                
                PMT_Stream data = new PMT_Stream();
                data.stream_type = stream_type;
                data.elementary_PID = elementary_PID;
                data.ES_info_length = ES_info_length;
                data.descriptor = des;
                // If a PID repeats, the first entry is kept.
                if(!streams.ContainsKey(elementary_PID))
                    streams.Add(elementary_PID, data);
                
            }
             
            
        }
    }
}
