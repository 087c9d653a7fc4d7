/*
 * Previews the area around each cut in a small tool window. The constructor turns the project's
 * cut points into short clip lists, one per combo entry. The play button writes the selected list
 * to a temporary TS file with CutTS and plays it in panel1. Playback uses one of two video
 * classes, chosen by Setting.Instanz.UseDsWrapper. Cancel and closing both dispose the video and
 * store the window position.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TSreader;
using TSwriter;
using TransportPacket;
using H264TS_Cutter.TS_v2;
using H264TS_Cutter.Share;
using System.IO;

namespace H264TS_Cutter
{
    public class frmPreview : Form
    {
        private H264TS_Cutter.From.IVideo video;
        private String filename;
        private frmMain parentFenster;
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox comboList;
        private System.Windows.Forms.Button butPlay;
        private System.Windows.Forms.Button butCancel;

        /// <summary>
        /// The key equals the combo index: 0 is the start, the last key is the end, and each key
        /// between them pairs the tail of one cut with the head of the next.
        /// </summary>
        private Dictionary<int, List<CutPoint>> previewCutPoints = new Dictionary<int, List<CutPoint>>();

        public frmPreview(ProjectCutPoints prjCutPoints, frmMain parent)
            : base()
        {
            InitializeComponent();

            if (Setting.Instanz.UseDsWrapper)
            {
                video = new DsWrapperVideo(panel1);
            }
            else
            {
                video = new H264TS_Cutter.From.DxVideo(panel1);
            }

            this.filename = prjCutPoints.Filename;
            this.parentFenster = parent;

            // With no cut points the combo gets no items, so nothing is selected.
            if (prjCutPoints.cutPoint.Count < 1)
            {
                return; //nothing to do
            }

            int i = 1; //counter
            List<CutPoint> part = new List<CutPoint>();
            // The first entry plays PreviewTime from the first cut's CutIn, and both frame
            // arguments are its CutInFrame.
            part.Add(new CutPoint(
                prjCutPoints.cutPoint[0].CutIn,
                prjCutPoints.cutPoint[0].CutIn + Setting.Instanz.PreviewTime,
                prjCutPoints.cutPoint[0].TsFilename,
                prjCutPoints.cutPoint[0].CutInFrame,
                prjCutPoints.cutPoint[0].CutInFrame,
                Setting.Instanz.CutOutOnIDRFrames
                ));

            this.previewCutPoints.Add(0, part);

            // The loop runs Count-1 times; with three cut points it adds keys 1 and 2, and the
            // last cut adds key 3, giving four entries.
            for (int j = 0; j < prjCutPoints.cutPoint.Count - 1; j++)
            {
                part = new List<CutPoint>();
                // The tail of cut j runs from PreviewTime before its CutOut up to CutOut.
                part.Add(new CutPoint(
                    prjCutPoints.cutPoint[j].CutOut - Setting.Instanz.PreviewTime,
                    prjCutPoints.cutPoint[j].CutOut, prjCutPoints.cutPoint[j].TsFilename,
                    prjCutPoints.cutPoint[j].CutOutFrame,
                    prjCutPoints.cutPoint[j].CutOutFrame,
                    prjCutPoints.cutPoint[j].CutInOnNextIDR
                    ));

                // The head of cut j+1 follows in the same list, so playing this entry shows the
                // join across the removed part.
                part.Add(new CutPoint(
                    prjCutPoints.cutPoint[j + 1].CutIn,
                    prjCutPoints.cutPoint[j + 1].CutIn + Setting.Instanz.PreviewTime,
                    prjCutPoints.cutPoint[j + 1].TsFilename, //tsFilename
                    prjCutPoints.cutPoint[j + 1].CutInFrame,
                    prjCutPoints.cutPoint[j + 1].CutInFrame,
                    Setting.Instanz.CutOutOnIDRFrames
                    ));

                this.previewCutPoints.Add(i, part);
                i++;
            }

            //last Cutpoint
            part = new List<CutPoint>();
            // The last entry holds only the tail of the final cut; with a single cut point the
            // loop is skipped and only keys 0 and 1 exist.
            part.Add(new CutPoint(
                prjCutPoints.cutPoint[prjCutPoints.cutPoint.Count - 1].CutOut - Setting.Instanz.PreviewTime,
                prjCutPoints.cutPoint[prjCutPoints.cutPoint.Count - 1].CutOut,
                prjCutPoints.cutPoint[prjCutPoints.cutPoint.Count - 1].TsFilename, //tsFilename
                prjCutPoints.cutPoint[prjCutPoints.cutPoint.Count - 1].CutOutFrame,
                prjCutPoints.cutPoint[prjCutPoints.cutPoint.Count - 1].CutOutFrame,
                prjCutPoints.cutPoint[prjCutPoints.cutPoint.Count - 1].CutInOnNextIDR
                ));

            this.previewCutPoints.Add(i, part);

            //finished, setup the combobox
            this.comboList.Items.Clear();
            // Labels follow the keys; for example, key 1 reads "Cutpoint #1-2".
            for (int j = 0; j < this.previewCutPoints.Count; j++)
            {
                if (j == 0)
                {
                    comboList.Items.Add("Start");
                }
                else if (j == (this.previewCutPoints.Count - 1))
                {
                    comboList.Items.Add("End");
                }
                else
                {
                    comboList.Items.Add("Cutpoint #" + j + "-" + (j + 1));
                }
            }
            this.comboList.SelectedIndex = 0;
        }

        /// <summary>
        /// Also run from Unload when the form closes; it disposes the video, then the form, then
        /// stores the location.
        /// </summary>
        private void butCancel_Click(object sender, EventArgs e)
        {
            if (this.video != null)
            {
                this.video.Dispose();
            }
            base.Dispose(); //remove from memory
            Setting.Instanz.PreviewPos = this.Location;
        }

        private void butPlay_Click(object sender, EventArgs e)
        {
            // Saved here so finally can restore it.
            bool prevSplittMode = Setting.Instanz.SplittOutput;
            try
            {
                // Disabled while the cut runs so a second click can't start another.
                this.butPlay.Enabled = false;
                ProjectCutPoints prjCutPoints = new ProjectCutPoints(this.filename);
                if (parentFenster.ExportedPIDs != null)
                {
                    // ArrayList.Clone is a shallow copy, so the preview gets its own list of the
                    // parent's PIDs.
                    prjCutPoints.exportedPIDs = (ArrayList)this.parentFenster.ExportedPIDs.Clone();
                }
                // The selected entry's list is assigned by reference, not copied.
                prjCutPoints.cutPoint = this.previewCutPoints[this.comboList.SelectedIndex];
                // The preview must come out as one file at the fixed temp path that is played
                // below; finally sets the split mode back, also after an error.
                Setting.Instanz.SplittOutput = false; //preview ignore this mode
                // The previous clip is released before the temp file is rewritten.
                this.video.CloseClip();
                // The CutTS instance is not kept; the same temp path is then given to the video.
                new CutTS(prjCutPoints, this.parentFenster, Path.Combine(Path.GetTempPath(), "h264ts_cutter_preview.ts"));
                this.video.SetTSFilename(Path.Combine(Path.GetTempPath(), "h264ts_cutter_preview.ts"));
                this.video.PlayPause();
            }
            catch (Exception ex)
            {
                // The stack trace is shown too; finally still restores the split mode and the
                // button.
                MessageBox.Show("Error Preview-Play!\n" + ex.Message + "\n" + ex.StackTrace, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Setting.Instanz.SplittOutput = prevSplittMode; //reset
                this.butPlay.Enabled = true;
            }
        }

        private void frmPreview_Load(object sender, EventArgs e)
        {
            // StartPosition is Manual in InitializeComponent, so this stored position takes
            // effect.
            this.Location = Setting.Instanz.PreviewPos;
        }

        /// <summary>
        /// Handles FormClosing and runs the same cleanup as Cancel.
        /// </summary>
        private void Unload(object sender, FormClosingEventArgs e)
        {
            butCancel_Click(null, null);
        }

        /// <summary>
        /// Bereinigt alle verwendeten Ressourcen.
        /// </summary>
        /// <param name="disposing">TRUE, wenn verwaltete Ressourcen gelöscht werden sollen, andernfalls FALSE.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            this.video.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// panel1 is the black 600x338 area given to the video class; the window is a fixed tool
        /// window kept out of the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboList = new System.Windows.Forms.ComboBox();
            this.butPlay = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(600, 338);
            this.panel1.TabIndex = 1;
            // 
            // comboList
            // 
            this.comboList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboList.FormattingEnabled = true;
            this.comboList.Location = new System.Drawing.Point(12, 366);
            this.comboList.Name = "comboList";
            this.comboList.Size = new System.Drawing.Size(121, 21);
            this.comboList.TabIndex = 2;
            // 
            // butPlay
            // 
            this.butPlay.Location = new System.Drawing.Point(139, 364);
            this.butPlay.Name = "butPlay";
            this.butPlay.Size = new System.Drawing.Size(75, 23);
            this.butPlay.TabIndex = 3;
            this.butPlay.Text = "Preview";
            this.butPlay.UseVisualStyleBackColor = true;
            this.butPlay.Click += new System.EventHandler(this.butPlay_Click);
            // 
            // butCancel
            // 
            this.butCancel.Location = new System.Drawing.Point(537, 364);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(75, 23);
            this.butCancel.TabIndex = 4;
            this.butCancel.Text = "Cancel";
            this.butCancel.UseVisualStyleBackColor = true;
            this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
            // 
            // frmPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(627, 394);
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butPlay);
            this.Controls.Add(this.comboList);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmPreview";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Preview";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Unload);
            this.Load += new System.EventHandler(this.frmPreview_Load);
            this.ResumeLayout(false);
        }
    }
}
