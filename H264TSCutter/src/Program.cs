using System;
using System.Windows.Forms;
using H264TS_Cutter.Share;

namespace H264TS_Cutter
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // LoadSettings replaces Setting.Instanz, so it runs before the window reads it.
            Setting.Instanz.LoadSettings();
            Application.Run(new frmMain());
        }
    }
}
