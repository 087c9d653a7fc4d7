namespace H264TS_Cutter
{
    /// <summary>
    /// One kept part of a transport stream: CutIn and CutOut in milliseconds from the file's first
    /// frame, and the slider frames where they were set. Saved in the .hcp project file.
    /// </summary>
    public class CutPoint
    {
        private long cutIn;
        private long cutOut;
        private string tsFilename;
        private int cutInFrame;
        private int cutOutFrame;
        private bool cutInOnNextIDR;

        public long CutIn
        {
            get { return cutIn; }
            set { cutIn = value; }
        }
        public long CutOut
        {
            get { return cutOut; }
            set { cutOut = value; }
        }
        public string TsFilename
        {
            get { return tsFilename; }
            set { tsFilename = value; }
        }
        public int CutInFrame
        {
            get { return cutInFrame; }
            set { cutInFrame = value; }
        }
        public int CutOutFrame
        {
            get { return cutOutFrame; }
            set { cutOutFrame = value; }
        }
        public bool CutInOnNextIDR
        {
            get { return cutInOnNextIDR; }
            set { cutInOnNextIDR = value; }
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor.
        /// </summary>
        public CutPoint() { }
        public CutPoint(long cutIn, long cutOut, string tsFilename, int cutInFrame, int cutOutFrame, bool cutInOnNextIDR)
        {
            this.cutIn = cutIn;
            this.cutOut = cutOut;
            this.tsFilename = tsFilename;
            this.cutInFrame = cutInFrame;
            this.cutOutFrame = cutOutFrame;
            this.cutInOnNextIDR = cutInOnNextIDR;
        }
    }
}
