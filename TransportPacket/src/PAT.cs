/*
 * Reads a PAT section from the payload of one transport packet and records, for each program with
 * a non-zero number, the PID that carries its program map. The constructor skips the byte at the
 * given offset plus as many bytes as that byte names, then calls auswerten once. The results land
 * in isPAT and in Programm_map_PID, which is keyed by PID with the program number as value.
 */
using System;
using System.Collections.Generic;

namespace TransportPacket
{
    public class PAT
    {
        public const byte PAT_ID = 0x00;

        private byte[] TSarray;
        private int patOffset;
        public bool isPAT;

        public Dictionary<int, int> Programm_map_PID
        {
            get { return programm_map_PID; }
        }

        /*-- Felder des PAT --*/
        private byte tabelID;
        private int section_length;     //12-Bit Feld

        private Dictionary<int, int> programm_map_PID = new Dictionary<int, int>();

        /// <summary>
        /// Konstruktor einer PAT.
        /// </summary>
        /// <param name="array">byte[] TS-Packet</param>
        /// <param name="offset">int AdaptationField + Payload</param>
        public PAT(byte[] array, int offset)
        {
            if (offset < 0 || offset >= array.Length)
            {
                isPAT = false;
                return;
            }

            TSarray = array;
            // The byte at offset gives how many bytes to skip before the table; a value of 0 puts
            // the table at offset + 1.
            patOffset = offset + TSarray[offset] +1;

            isPAT = auswerten();
        }

        /// <summary>
        /// wertet das PAT aus, und speichert Program_Map_PID-Zuordnung im Dictonary
        /// </summary>
        /// <returns>true: auswerten erfolgreich, false: Parsing-Fehler oder kein PAT-Packet</returns>
        private bool auswerten()
        {
            if (patOffset >= TSarray.Length)
                return false;

            tabelID = TSarray[patOffset];

            if (tabelID == PAT_ID)
            {
                try
                {
                    section_length = 0;
                    // section_length is 12 bits wide: the low nibble of the second byte followed
                    // by all eight bits of the third.
                    section_length = (TSarray[patOffset + 1] & 0x0f) << 8;
                    section_length |= (TSarray[patOffset + 2]);

                    int programStart = patOffset + 7;
                    // Entries are four bytes long and start at patOffset + 8. With section_length
                    // 13 only i = 1 runs, reading one entry; with 17 the loop reads two.
                    for (int i = 1; i < section_length - 8; i += 4)
                    {
                        int program_number = TSarray[programStart + i] << 8;
                        program_number |= TSarray[programStart + i + 1];
                        if (program_number != 0)
                        {
                            // The PID is 13 bits: the low five bits of the third entry byte
                            // followed by the fourth byte.
                            int program_map_PId = (TSarray[programStart + i + 2] & 0x1f) << 8;
                            program_map_PId |= (TSarray[programStart + i + 3]);

                            // A PID that appears twice keeps the program number it was first
                            // stored with.
                            if (!programm_map_PID.ContainsKey(program_map_PId))
                                programm_map_PID.Add(program_map_PId, program_number);
                        }
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    // Entries added before the read ran past the array stay in the dictionary even
                    // though false is returned.
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
