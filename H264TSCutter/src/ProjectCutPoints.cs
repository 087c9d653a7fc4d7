/*
 * Holds the cut list for one transport stream input: the input path, a project path derived from
 * it, an optional list of exported PIDs and the ordered cut points that callers append with
 * setCutPoint.
 */
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;


namespace H264TS_Cutter
{
    public class ProjectCutPoints
    {
        public string filename;
        public string projectFilename;
        public ArrayList exportedPIDs;
        public List<CutPoint> cutPoint = new List<CutPoint>();

        public ProjectCutPoints() { }
        public ProjectCutPoints(string inputFile)
        {
            this.filename = inputFile;
            // The project path keeps the input's folder and base name with the extension swapped;
            // for example, C:\rec\show.ts gives C:\rec\show.hcp.
            this.projectFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.Filename),System.IO.Path.GetFileNameWithoutExtension(this.Filename) + ".hcp");
        }

        public void setCutPoint(CutPoint cut)
        {
            this.cutPoint.Add(cut);
        }

        public string Filename
        {
            get { return filename; }
        }

        public string ProjectFilename
        {
            get { return projectFilename; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ArrayList ExportedPIDs
        {
            get { return exportedPIDs; }
        }
    }
}
