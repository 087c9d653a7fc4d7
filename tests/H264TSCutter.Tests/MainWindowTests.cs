/*
 * Drives the main and preview windows on a 30-frame stream written fresh for each test, clicking
 * buttons and menu items as a user would and reading private fields by reflection. Cut points go
 * from the track bar into a project that is saved, cleared on close and reloaded on the next open.
 * The preview joins cut points into a temp file and plays it. Tests share Setting.Instanz and the
 * static DefaultFilePath, so the constructor resets the settings and the settings test deletes its
 * file afterwards.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using H264TS_Cutter;
using H264TS_Cutter.Share;
using Xunit;

namespace H264TSCutter.Tests
{
    public class MainWindowTests
    {
        private readonly string ts;

        public MainWindowTests()
        {
            TsBuilder.DefaultSettings();
            ts = TsBuilder.WriteStream(TsBuilder.NewFolder(), 30);
        }

        /// <summary>
        /// Searches the dropdown items of every top menu by Name and clicks the first match; First
        /// throws if nothing matches.
        /// </summary>
        private static void Menu(frmMain main, string name)
        {
            main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).First(i => i.Name == name).PerformClick();
        }

        private static void CutAt(frmMain main, int cutInFrame, int cutOutFrame)
        {
            // Cut-in and cut-out use the frame under the track bar, so each value is set before
            // its button is clicked.
            main.trackBar.Value = cutInFrame;
            main.butCutIn.PerformClick();
            main.trackBar.Value = cutOutFrame;
            main.butCutOut.PerformClick();
        }

        private static object Field(object owner, string name)
        {
            // Reads a private instance field; an unknown name makes GetField return null, and the
            // call then throws.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void OpenTSCutPointsSavedAndBroughtBack()
        {
            using (frmMain main = new frmMain())
            {
                main.Show();
                main.OpenTS(ts);
                // The exported PID list holds the PAT PID 0 as a long, then the PMT, video and
                // audio PIDs; the data PID is left out.
                Assert.Equal(new object[] { 0L, TsBuilder.PmtPID, TsBuilder.VideoPID, TsBuilder.AudioPID }, main.ExportedPIDs.ToArray());
                Assert.Equal(30, main.trackBar.Maximum);
                Assert.Equal(Path.GetDirectoryName(ts), frmMain.DefaultFilePath);

                CutAt(main, 7, 13);
                CutAt(main, 21, 26);
                Menu(main, "saveProjectToolStripMenuItem");
                Menu(main, "closeTSToolStripMenuItem");
                Assert.Empty(main.listCutPoints.Items);
                Assert.False(main.trackBar.Enabled);

                main.OpenTS(ts);
                Assert.Equal(new[] { "Frame 7 - 13", "Frame 21 - 26" }, main.listCutPoints.Items.Cast<string>());
                ProjectCutPoints project = (ProjectCutPoints)Field(main, "project");
                // CutIn is stored as frame × 40, so frame 7 gives 280; the range also accepts 279.
                Assert.InRange(project.cutPoint[0].CutIn, 279, 280);
                Assert.Equal(ts, project.cutPoint[1].TsFilename);
            }
        }

        [Fact]
        public void CutOutWithoutCutInBeforeIsRefused()
        {
            using (frmMain main = new frmMain())
            {
                main.Show();
                main.OpenTS(ts);
                main.trackBar.Value = 13;
                // A cut-out with no cut-in before it, and a cut-out at the same frame as the
                // cut-in, each raise one message box and add nothing.
                Assert.Equal(1, TsBuilder.CountMessageBoxes(() => main.butCutOut.PerformClick()));
                Assert.Equal(1, TsBuilder.CountMessageBoxes(() => CutAt(main, 13, 13)));
                Assert.Empty(main.listCutPoints.Items);
            }
        }

        [Fact]
        public void PreviewListsJoinsAndPlaysTheCut()
        {
            ProjectCutPoints project = new ProjectCutPoints(ts);
            project.cutPoint.Add(new CutPoint(280, 520, ts, 7, 13, false));
            project.cutPoint.Add(new CutPoint(840, 1040, ts, 21, 26, false));
            string preview = Path.Combine(Path.GetTempPath(), "h264ts_cutter_preview.ts");
            // The old preview is deleted so that the count below reads only this run's output.
            File.Delete(preview);
            using (frmMain main = new frmMain())
            using (frmPreview form = new frmPreview(project, main))
            {
                main.OpenTS(ts);
                form.Show();
                ComboBox combo = (ComboBox)Field(form, "comboList");
                // Two cut points give one join entry between Start and End; index 1 selects it.
                Assert.Equal(new[] { "Start", "Cutpoint #1-2", "End" }, combo.Items.Cast<string>());
                combo.SelectedIndex = 1;
                Assert.Equal(0, TsBuilder.CountMessageBoxes(() => ((Button)Field(form, "butPlay")).PerformClick()));

                // the join: from the file's start (5 s before the first cut out) to frame 12, then frame 20 to the end
                Assert.Equal(10 + 13 - 2 - 2, TsBuilder.ReadAll(preview).Count(p => p.HasPES && p.Pes.StreamID == 0xE0));
                object video = Field(form, "video");
                DirectShowLib.FilterState state;
                ((DirectShowLib.IMediaControl)Field(video, "mediaControl")).GetState(0, out state);
                Assert.Equal(DirectShowLib.FilterState.Running, state);

                // a preview that fails on a moved stream leaves the split mode for the real cut
                project.cutPoint[0].TsFilename = ts + ".moved";
                // Turning it on first lets the check after the failed play catch any change left
                // behind.
                Setting.Instanz.SplittOutput = true;
                using (frmPreview failing = new frmPreview(project, main))
                {
                    failing.Show();
                    Assert.Equal(1, TsBuilder.CountMessageBoxes(() => ((Button)Field(failing, "butPlay")).PerformClick()));
                }
                Assert.True(Setting.Instanz.SplittOutput);
            }
        }

        [Fact]
        public void SettingsSavedOnCloseComeBackOnLoad()
        {
            string file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "setting.xml");
            try
            {
                Setting.Instanz.SplittSize = 0;
                frmMain main = new frmMain();
                main.Show();
                main.OpenTS(ts);
                main.Size = new System.Drawing.Size(700, 500);
                main.Close();

                TsBuilder.DefaultSettings();
                // Clearing the path proves that the value below comes from the loaded file.
                frmMain.DefaultFilePath = null;
                Setting.Instanz.LoadSettings();
                Assert.Equal(new System.Drawing.Size(700, 500), Setting.Instanz.WindowSize);
                Assert.Equal(Path.GetDirectoryName(ts), frmMain.DefaultFilePath);
                // A size of 0 comes back as 1 after saving and loading.
                Assert.Equal(1, Setting.Instanz.SplittSize);

                // Altering the stored text makes loading fall back to 800 by 520 instead of the
                // saved size.
                File.WriteAllText(file, File.ReadAllText(file).Replace(">111<", ">110<"));
                TsBuilder.DefaultSettings();
                Setting.Instanz.LoadSettings();
                Assert.Equal(new System.Drawing.Size(800, 520), Setting.Instanz.WindowSize);
            }
            finally
            {
                File.Delete(file);
                TsBuilder.DefaultSettings();
            }
        }
    }
}
