/*
 * Static helpers encode and decode a 33-bit timestamp, both in the 5-byte PES PTS/DTS layout and
 * in the 6-byte PCR layout. DoubleTransportPacket joins the payloads of two transport packets into
 * one buffer and searches it for two H264 byte patterns, so that a pattern split across the packet
 * boundary is still found.
 */
using System;

namespace TransportPacket
{
    public class PTS
    {
        /// <summary>
        ///  Wertet die mit dem Offset markierten 5-Byte im Array aus.
        /// </summary>
        /// <param name="array">ByteArray</param>
        /// <param name="offset">Offset im Array</param>
        /// <param name="trim">true: gibt die ersten 32-Bit der PTS zurueck, false: gibt die PTS als 36-Bit zurueck</param>
        /// <returns></returns>
        public static long getPTSfromBytes(byte[] array, int offset, bool trim)
        {
            // Five bytes are read, so offset + 4 must not pass 187, the last index of a 188-byte
            // packet; otherwise 0 is returned, whatever the array length.
            if (offset + 4 > 187)
                return 0;

            // Byte 0 bits 3-1 give bits 32-30, byte 1 gives bits 29-22, byte 2 bits 7-1 give bits
            // 21-15, byte 3 gives bits 14-7, and byte 4 bits 7-1 give bits 6-0. The remaining
            // prefix and marker bits are ignored. Bytes 21 00 05 BF 21 decode to 65536 + 24448 +
            // 16 = 90000.
            long pts = (((long)(0x0e & array[offset]) << 29) | ((long)(0xff & array[offset + 1]) << 22) 
                | ((long)(0xfe & array[offset + 2]) << 14) | ((long)(0xff & array[offset + 3]) << 7) | ((long)(0xfe & array[offset + 4]) >> 1));

            if (trim)
                pts &= 0x00000000ffffffff;

            return pts;
        }

        public static void setPES_PTSField(byte[] array, int offset, long _value)
        {
            // The cast to UInt64 makes the right shifts below logical.
            UInt64 value = (UInt64)_value;
            // This is the inverse of getPTSfromBytes: the marker bits are set to 1 and the top
            // nibble of byte 0 to 2. Writing 90000 produces 21 00 05 BF 21.
            array[offset] = (byte)(0x21 | 0x0e & (value >> 29));
            array[1 + offset] = (byte)(0xff & (value >> 22));
            array[2 + offset] = (byte)(0x01 | 0xfe & (value >> 14));
            array[3 + offset] = (byte)(0xff & (value >> 7));
            array[4 + offset] = (byte)(0x01 | 0xfe & (value << 1));
        }

        public static void setPCR(byte[] array, int offset, long pcr)
        {
            // Bytes 4 and 5 are zeroed first. Afterwards byte 4 holds only bit 0 of the value, in
            // its bit 7, byte 5 stays 0, and bytes 0-3 hold bits 32-1.
            array[4+offset] = 0x00;
            array[5+offset] = 0x00;

            UInt64 value = (UInt64)pcr;

            // Example: a value of 2 gives bytes 00 00 00 01 00 00.
            array[0 + offset] = (byte)(0xff & (value >> 25));
            array[1 + offset] = (byte)(0xff & (value >> 17));
            array[2 + offset] = (byte)(0xff & (value >> 9));
            array[3 + offset] = (byte)(0xff & (value >> 1));
            array[4 + offset] = (byte)(((1 & value)) << 7);
        }

        public static long getPCR(byte[] array, int offset, bool trim)
        {
            if (offset + 4 > 187)
                return 0;

            // This is the inverse of setPCR; with trim true the result loses bit 32.
            long pcr = (((long)(0xff & array[offset]) << 25) | ((long)(0xff & array[offset + 1]) << 17)
                | ((long)(0xff & array[offset + 2]) << 9) | ((long)(0xff & array[offset + 3]) << 1) | ((long)(0x80 & array[offset + 4]) >> 7));

            if (trim)
                pcr &= 0x00000000ffffffff;

            return pcr;
        }
    }

    /// <summary>
    /// Wertet einen DoubleTS_Packet aus. Der IDR-Wert gibt an ob es sich um 
    /// einen IDR-Frame handelt.
    /// </summary>
    public class DoubleTransportPacket
    {
        private byte[] tsDataArray;
        private bool isIDR;

        public bool IsIDR
        {
            get { return isIDR; }
        }

        public byte[] TSArray
        {
            get { return tsDataArray; }
        }

        /// <summary>
        /// Analysiert zwei Transport-Pakete auf einen IDR-Frame.
        /// </summary>
        /// <param name="packet1">erstes Transport-Paket</param>
        /// <param name="packet2">zweites Transport-Paket</param>
        public DoubleTransportPacket(TransportPacket packet1, TransportPacket packet2)
        {
            // The buffer size is the sum of both payload lengths; for example, payload offsets 4
            // and 12 give 184 + 176 = 360 bytes. A payload offset of 0 copies the whole packet,
            // header included.
            tsDataArray = new byte[(TransportPacket.TSPacketLenght - packet1.PayloadOffset) +  (TransportPacket.TSPacketLenght - packet2.PayloadOffset)];

            int k=0;
            for (int i = packet1.PayloadOffset; i < TransportPacket.TSPacketLenght; i++)
            {
                tsDataArray[k] = packet1.TsPacketArray[i];
                k++;
            }

            for (int i = packet2.PayloadOffset; i < TransportPacket.TSPacketLenght; i++)
            {
                tsDataArray[k] = packet2.TsPacketArray[i];
                k++;
            }

            byte[] arrayH264ParameterSet = {0x00,0x00,0x00,0x01, (byte)0x67};
            byte[] arrayH264PictureSet = { 0x00, 0x00, 0x00, 0x01, 0x27 };

            // IsIDR is true when either pattern occurs anywhere in the joined bytes, including
            // across the seam between the two payloads.
            if(isInArray(TSArray, arrayH264ParameterSet) || isInArray(TSArray, arrayH264PictureSet))
            {
                isIDR = true;
            }
            else
            {
                isIDR = false;
            }
        }

        /// <summary>
        /// prüft, ob eine Bytefolge innerhalb einer Bytefolge vorhanden ist.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool isInArray(byte[] array, byte[] value)
        {
            // Every start position where value still fits is tried; when value is longer than
            // array, the loop never runs and the result is false.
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
