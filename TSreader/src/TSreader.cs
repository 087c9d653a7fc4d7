using System.IO;

namespace TSreader
{
    public class TSreader
    {
        private BinaryReader binaryReader; // FileHandle of input file

        public TSreader(string filename)
        {
            binaryReader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        /// <summary>
        /// Byte offset of the next packet; set it to a multiple of 188 to read from there.
        /// </summary>
        public long Position
        {
            get
            {
                return binaryReader.BaseStream.Position;
            }
            set
            {
                binaryReader.BaseStream.Position = value;
            }
        }

        public long Length
        {
            get
            {
                return binaryReader.BaseStream.Length;
            }
        }

        /// <summary>
        /// Reads the next 188-byte packet; null at the end of the file.
        /// </summary>
        public TransportPacket.TransportPacket Read()
        {
            byte[] tsArray = binaryReader.ReadBytes(TransportPacket.TransportPacket.TSPacketLenght);
            if (tsArray.Length < TransportPacket.TransportPacket.TSPacketLenght)
            {
                return null;
            }
            return new TransportPacket.TransportPacket(tsArray);
        }

        public void Close()
        {
            binaryReader.Close();
            binaryReader = null;
        }

    }
}
