using System.Windows.Forms;
using DirectShowLib;

namespace H264TS_Cutter.From
{
    interface IVideo
    {
        void SetTSFilename(string tsFilename);
        void SetTrackbar(TrackBar bar);
        void SetScrollbar(ScrollBar bar);
        /// <summary>
        /// Position is a frame index, as on the slider that SetTrackbar sets; the player turns it
        /// into seconds with TimePerFrame.
        /// </summary>
        void SeekTo(double seekPosition); // Frame-Index
        double GetPosition(); // in Sekunden
        /// <summary>
        /// At 25 frames per second this is 0.04 seconds.
        /// </summary>
        double TimePerFrame { get; }// Zeit eines Frames in Sekunden

        int Width { get; }     // width of the video in pixels
        int Height { get; }    // height of the video in pixels

        void PlayPause();
        void Dispose();
        void CloseClip();
        /// <summary>
        /// Returned in seconds like the position.
        /// </summary>
        double GetDuration();
        void RefreshVideoSize();
    }

}
