/*
 * Data record for one accepted hotspot, filled by Analyser.CreateHotspot and written to
 * hotspots.vmh and a JPEG.
 */
using System.Drawing;
using SharpAccessory.Imaging.Automation;

namespace BriraRa.VMScanConnect.AutoAnalysing
{
    public class Hotspot
    {
        /// <summary>
        /// Area uses zoomed coordinates; AbsArea is the same region in slide pixels.
        /// </summary>
        public Rectangle Area
        {
            get;
            set;
        }

        public Rectangle AbsArea
        {
            get;
            set;
        }

        public string Wsi
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public ProcessResult Result
        {
            get;
            set;
        }

        public double Zoom
        {
            get;
            set;
        }

        public int AnnotationID
        {
            get;
            set;
        }

        public int ID
        {
            get;
            set;
        }
    }
}
