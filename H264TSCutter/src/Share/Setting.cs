/*
 * Keeps the program's saved options in one shared instance, Instanz, whose defaults come from the
 * field initializers. LoadSettings reads an XML file named by Konstanten.ConfigFile, located in
 * the executable's directory, through XmlSerializer. If the stored version matches, it replaces
 * Instanz and hands the saved directory to frmMain.DefaultFilePath. SaveSettings works the other
 * way: it first copies frmMain.DefaultFilePath into the instance, then rewrites the whole file.
 * LoadSettings must run before other code reads Instanz, or that code sees only the defaults.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using TransportPacket;

namespace H264TS_Cutter.Share
{
    public class Setting
    {
        /// <summary>
        /// This value is written on every save, and LoadSettings accepts a file only when it reads
        /// back the program's version, Konstanten.H264Cutter_Version (111).
        /// </summary>
        private int version = Konstanten.H264Cutter_Version;
        /// <summary>
        /// These initial values apply whenever no usable file is loaded. A newly constructed object
        /// gets them before deserialization sets anything, so an element missing from the file also
        /// keeps its value from here.
        /// </summary>
        private Size windowSize = new Size(800, 520);
        private Point windowPos = new Point(0, 0);
        private Point previewPos = new Point(10, 10);
        private bool useCutOutVideo = true;
        private int splitterPos = 200;
        private string directory;
        private bool cutOutOnIDRFrames;
        private int previewTime = 5000;
        private bool syncAVdelay = true;
        private bool recalcPTS = true;
        private bool resetCC = true;
        private bool useDsWrapper = true;
        private bool splittOutput;
        private int splittSize = 4300;
        private bool dropBFrames = true;
        private FrameType cutInFrameType = FrameType.IDRandIFrame;
        private FrameType cutOutFrameType = FrameType.IDRandIFrame;

        /// <summary>
        /// Each XmlElement name is the tag used in the file. Renaming a tag makes an existing
        /// file's value for it unreadable, so that value falls back to its default.
        /// </summary>
        [XmlElement("H264TS_CutterVersion")]
        public int Version
        {
            get { return version; }
            set { version = value; }
        }
        [XmlElement("WindowSize")]
        public Size WindowSize
        {
            get { return windowSize; }
            set { windowSize = value; }
        }
        [XmlElement("WindowPos")]
        public Point WindowPos
        {
            get { return windowPos; }
            set { windowPos = value; }
        }
        [XmlElement("PreviewPos")]
        public Point PreviewPos
        {
            get { return previewPos; }
            set { previewPos = value; }
        }
        [XmlElement("UseCutOutVideo")]
        public bool UseCutOutVideo
        {
            get { return useCutOutVideo; }
            set { useCutOutVideo = value; }
        }
        [XmlElement("SplitterPos")]
        public int SplitterPos
        {
            get { return splitterPos; }
            set { splitterPos = value; }
        }
        [XmlElement("LastDirectory")]
        public string Directory
        {
            get { return directory; }
            set { directory = value; }
        }
        [XmlElement("CutOutOnIDRFrames")]
        public bool CutOutOnIDRFrames
        {
            get { return cutOutOnIDRFrames; }
            set { cutOutOnIDRFrames = value; }
        }
        [XmlElement("PreviewTime")]
        public int PreviewTime
        {
            get { return previewTime; }
            set { previewTime = value; }
        }
        [XmlElement("SyncAudioVideoDelay")]
        public bool SyncAVdelay
        {
            get { return syncAVdelay; }
            set { syncAVdelay = value; }
        }
        [XmlElement("RecalculatePTS")]
        public bool RecalcPTS
        {
            get { return recalcPTS; }
            set { recalcPTS = value; }
        }
        [XmlElement("SetContinuityCounter")]
        public bool ResetCC
        {
            get { return resetCC; }
            set { resetCC = value;}
        }
        [XmlElement("UseDirectShowLib")]
        public bool UseDsWrapper
        {
            get { return useDsWrapper; }
            set { useDsWrapper = value; }
        }
        [XmlElement("SplittOutputTS")]
        public bool SplittOutput
        {
            get { return splittOutput; }
            set { splittOutput = value; }
        }
        [XmlElement("SplittSize")]
        public int SplittSize
        {
            get { return splittSize; }
            set { splittSize = value; }
        }
        [XmlElement("DropBFrames")]
        public bool DropBFrames
        {
            get { return dropBFrames; }
            set { dropBFrames = value; }
        }
        [XmlElement("CutInFrameType")]
        public FrameType CutInFrameType
        {
            get { return cutInFrameType; }
            set { cutInFrameType = value; }
        }
        [XmlElement("CutOutFrameType")]
        public FrameType CutOutFrameType
        {
            get { return cutOutFrameType; }
            set { cutOutFrameType = value; }
        }

        /// <summary>
        /// LoadSettings replaces this reference with a new object, so code that kept the earlier
        /// reference does not see the loaded values.
        /// </summary>
        public static Setting Instanz = new Setting();

        /// <summary>
        /// The private constructor stops other code from creating its own instances, leaving
        /// Instanz as the shared copy.
        /// </summary>
        private Setting() { }

        public void LoadSettings()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Setting));
                Setting setting;

                //アプリケーションがあるディレクトリに設定ファイルを置く
                String dir = Application.ExecutablePath;
                dir = Path.GetDirectoryName(dir);
                String file = Path.Combine(dir, Konstanten.ConfigFile);
                // FileMode.Open throws when the file does not exist. That exception, like any read
                // or deserialization error, lands in the empty catch below, so the defaults stay
                // in effect without any message.
                using (FileStream fs = new FileStream(file, FileMode.Open))
                {
                    //読み込んで逆シリアル化する
                    setting = (Setting)serializer.Deserialize(fs);
                }
                // A file whose stored version is not the program's is ignored entirely, so the
                // defaults stay in effect.
                if (setting.Version == Konstanten.H264Cutter_Version)
                {
                    // The new object replaces the shared instance as a whole, rather than having
                    // its values copied into the old one.
                    Instanz = setting;

                    // The saved directory goes back to the main form. If the file had no
                    // LastDirectory element, the value passed here is null.
                    frmMain.DefaultFilePath = Instanz.Directory;
                    // A stored size below 1 is raised to 1; for example, 0 or -5 both become 1.
                    // Values of 1 or more are left unchanged.
                    if(Instanz.SplittSize < 1)
                        Instanz.SplittSize = 1;
                }
            }
            catch (Exception)
            {
            }
        }

        public void SaveSettings()
        {
            // The form's current path is copied into the field before serializing, so it is
            // written out as LastDirectory.
            directory = frmMain.DefaultFilePath;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Setting));
                FileStream fs;

                //アプリケーションがあるディレクトリに設定ファイルを置く
                String dir = Application.ExecutablePath;
                dir = Path.GetDirectoryName(dir);
                String file = Path.Combine(dir, Konstanten.ConfigFile);
                // FileMode.Create makes a new file or truncates an existing one, so the XML always
                // replaces the previous contents entirely.
                fs = new FileStream(file, FileMode.Create);
                serializer.Serialize(fs, this);
                fs.Close();
            }
            catch(Exception exc)
            {
                // Save failures are reported to the user, unlike load failures, which are silently
                // ignored.
                MessageBox.Show("SaveSettings\n"+exc.Message);
            }
        }
    }
}
