/*
 * Holds constants shared across the program, such as the title, version number, settings file
 * name, TS packet length and an error text, plus the menu states.
 */
namespace H264TS_Cutter
{
    class Konstanten
    {
        public const string H264Cutter_TitleString = "H.264 TS Cutter";
        public const int H264Cutter_Version = 111; // 1.11 derzeitige Programmversion
        public const string ConfigFile = "setting.xml";
        /// <summary>
        /// Each MPEG transport stream packet is 188 bytes long.
        /// </summary>
        public const int TsPacketSize = 188;

        public const string Fehler1PTSgrosserLettzer = "The current version of H.264 TS Cutter " +
                                       "can't cut this TS because the first PTS is bigger " +
                                       "than the last PTS";
    }

    enum MenuState
    {
        TSloaded = 1, TSclosed = 2, TScutting = 3
    }

}
