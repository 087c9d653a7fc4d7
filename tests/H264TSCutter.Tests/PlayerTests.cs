/*
 * Runs the same open, seek, play and close sequence against both IVideo players on a 30-frame
 * stream. Each player's private backend is read by reflection to see whether it is running.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using H264TS_Cutter;
using H264TS_Cutter.From;
using Xunit;

namespace H264TSCutter.Tests
{
    public class PlayerTests
    {
        private static bool Playing(IVideo video)
        {
            // DxVideo keeps its player in the field video and the other wrapper in mediaControl;
            // only a Running filter state counts as playing.
            object player = video.GetType().GetField(video is DxVideo ? "video" : "mediaControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(video);
            if (player is Microsoft.DirectX.AudioVideoPlayback.Video)
            {
                return ((Microsoft.DirectX.AudioVideoPlayback.Video)player).Playing;
            }
            DirectShowLib.FilterState state;
            ((DirectShowLib.IMediaControl)player).GetState(0, out state);
            return state == DirectShowLib.FilterState.Running;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PlayerOpensSeeksPlaysAndCloses(bool useDsWrapper)
        {
            string ts = TsBuilder.WriteStream(TsBuilder.NewFolder(), 30);
            using (Panel panel = new Panel { Size = new Size(320, 180) })
            {
                IVideo video = useDsWrapper ? (IVideo)new DsWrapperVideo(panel) : new DxVideo(panel);
                video.SetTSFilename(ts);
                // 30 frames at 0.04 s each give 1.2 s, and seeking to frame 10 gives 0.4 s.
                Assert.Equal(1.2, video.GetDuration(), 6);
                Assert.Equal(0.04, video.TimePerFrame, 6);
                // The width follows the 320-pixel panel.
                Assert.Equal(320, video.Width);
                TrackBar bar = new TrackBar();
                video.SetTrackbar(bar);
                Assert.Equal(30, bar.Maximum);
                video.SeekTo(10);
                Assert.Equal(0.4, video.GetPosition(), 6);
                Assert.False(Playing(video));
                video.PlayPause();
                Assert.True(Playing(video));
                video.PlayPause();
                Assert.False(Playing(video));

                // Closing zeroes the duration, position and height but keeps the frame time.
                video.CloseClip();
                Assert.Equal(0, video.GetDuration());
                Assert.Equal(0, video.GetPosition());
                Assert.Equal(0, video.Height);
                Assert.Equal(0.04, video.TimePerFrame);
            }
        }
    }
}
