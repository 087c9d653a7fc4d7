/*
 * Parses one descriptor into a tag byte, a data length and a copied data block, and derives a
 * three-letter language string for a few tags. Each constructor sets tag and length and then calls
 * GetData, which copies the data bytes that start two bytes after the tag and fills Lang. When a
 * constructor returns early, tag and length stay 0, data stays null and Lang stays empty.
 */
namespace TransportPacket
{
    /// <summary>
    /// Das Tag_Descriptors Feld kann mehrere Tag_Descriptor-Tabellen wider spiegeln. 
    /// Jeder Deskriptor hat einen 8-Bit (Tag-Wert), identifiziert den Descriptor.
    /// 8-Bit Length gibt die Laenge in Bytes des Datenteils des Descriptors an.
    /// Tag-Value und Length sind von durch ITU-T Recommendation H.222.0 festgelegt.
    /// </summary>
    public class Descriptor
    {
        private int tag;    //8-Bit
        private long length;//8-Bit
        private byte[] data;//Länge 0 - 0xFF Bytes

        public string Lang
        {
            get
            {
                return lang;
            }
        }

        /// <summary>
        /// Stays empty unless GetData finds a language for tag 0x52, 0x6A or 0x0E; callers read it
        /// through Lang.
        /// </summary>
        private string lang = "";

        /// <summary>
        /// identifiziert 
        /// </summary>
        /// <param name="feld">TransportPacket</param>
        /// <param name="offset">Start des Descriptors</param>
        public Descriptor(byte[] feld, int offset)
        {
            // If fewer than two bytes are left for the tag and the length, the descriptor stays
            // empty.
            if (offset + 2 > feld.Length)
                return;

            tag = feld[offset];
            length = feld[offset + 1];

            GetData(feld, offset);
        }

        /// <summary>
        /// indentifiziert 
        /// </summary>
        /// <param name="feld">Contains one or more descriptors.</param>
        /// <param name="offset">start of the descriptor data. </param>
        /// <param name="length">data len</param>
        public Descriptor(byte[] feld, int offset, long length)
        {
            // In this overload, length counts the two header bytes as well, so a value below 2, or
            // a block that runs past the array, is refused; for example, length 7 leaves 5 data
            // bytes.
            if (offset + 1 > feld.Length || offset + length > feld.Length || length < 2)
                return;

            tag = feld[offset];
            this.length = length-2;

            GetData(feld, offset);
             
        }

        private void GetData(byte[] feld, int offset)
        {
            data = new byte[length];

            char[] char_data = new char[data.Length];
            for (int i = 0; i < length; i++)
            {
                // Data is read from offset + 2 onward; any byte that would lie past the end of
                // feld stays 0 in both data and char_data.
                if (offset + 2 + i < feld.Length)
                {
                    data[i] = feld[offset + 2 + i];
                    // Each byte becomes the char with the same code, so three data bytes form the
                    // language string directly.
                    char_data[i] = (char)data[i];
                }
            }

            // For tag 0x52, chars 3 to 5 of the data become the language, provided there are at
            // least six data bytes.
            if (tag == 0x52 && char_data.Length > 5)    //Component Tag
            {
                lang = new string(char_data, 3, 3);
            }

            if (tag == 0x6A || tag == 0x0E)             //AC-3 Tag & Maximum
            {
                //native signaling of language in the AC-3_descriptor -- overwrites the component language
                //element stream does not contain a language code, the language shall be signalled through the AC-3 descriptor

                for (int i = 0; i < (data.Length - 4); i++)
                {
                    // The loop stops four bytes before the end, so the three chars after a 0x0A
                    // 0x04 pair always lie inside data. For data {0x0A, 0x04, 'a', 'b', 'c'}, the
                    // match is at i = 0 and Lang becomes "abc", replacing any earlier value.
                    if (data[i] == 0x0A && data[i + 1] == 0x04) //ISO_639_language_code
                    {
                        lang = new string(char_data, (i + 2), 3);
                        break;
                    }
                }
            }

            // For tag 0x0E, a second search for the pair 0x56 0x05 runs after the first one, so a
            // match here wins over a 0x0A 0x04 match.
            if(tag == 0x0E)             //Maximum Bitrate 
            {
                
                for (int i = 0; i < (data.Length - 4); i++)
                {
                    if (data[i] == 0x56 && data[i + 1] == 0x05)
                    {
                        lang = new string(char_data, (i + 2), 3);
                        break;
                    }
                }
                
            }
        }
    }
}
