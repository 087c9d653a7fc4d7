/*
 * Holds one cut segment as read-only values: byte offsets, PTS and DTS at the cut-in and cut-out
 * points, the next PTS and DTS after the segment, and the source file name. Only the constructor
 * sets them, and it fills in a missing cut-in DTS.
 */
namespace H264TS_Cutter.TS_v2
{
  class OffsetCutPoint
  {
    private long cutInOffset;
    private long cutInDTS;
    private long cutInPTS;
    private long cutOutOffset;
    private long cutOutDTS;
    private long cutOutPTS;
    private long nextPTS;
        private long nextDTS;

    public long CutInOffset
    {
      get { return cutInOffset; }
    }

    public long CutInDTS
    {
      get { return cutInDTS; }
    }

    public long CutInPTS
    {
      get { return cutInPTS; }
    }

    public long CutOutOffset
    {
      get { return cutOutOffset; }
    }

    public long CutOutDTS
    {
      get { return cutOutDTS; }
    }

    public long CutOutPTS
    {
      get { return cutOutPTS; }
    }

    public long NextPTS
    {
      get { return nextPTS; }
    }

        public long NextDTS
        {
            get { return nextDTS; }
        }

        /// <summary>
        /// Starts empty and is always replaced by the constructor's argument.
        /// </summary>
        private string tsFilename = "";
        public string TsFilename
        {
          get { return tsFilename; }
        }
        public OffsetCutPoint(long cutInOffset, long cutInPTS, long cutInDTS, long cutOutOffset, long cutOutPTS, long cutOutDTS, long nextPTS, long nextDTS, string tsFilename)
    {
      this.cutInOffset = cutInOffset;
      this.cutInPTS = cutInPTS;
      this.cutInDTS = cutInDTS;
      // The check reads the DTS just stored. A DTS of zero counts as missing and is set 3000 below
      // the cut-in PTS; for example, PTS 90000 gives DTS 87000.
      if (this.CutInDTS == 0) 
      {
        this.cutInDTS = this.CutInPTS - 3000;
      }
      this.cutOutOffset = cutOutOffset;
      this.cutOutPTS = cutOutPTS;
      this.cutOutDTS = cutOutDTS;
      this.nextPTS = nextPTS;
      this.nextDTS = nextDTS;
      this.tsFilename = tsFilename;
    }
  }
}
