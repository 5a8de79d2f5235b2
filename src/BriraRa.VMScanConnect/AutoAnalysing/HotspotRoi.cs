/*
 * Candidate rectangle on the slide, together with the rating state that RateRois and the subclass
 * rating fill in.
 */
using System.Drawing;

namespace BriraRa.VMScanConnect.AutoAnalysing
{
    public class HotspotRoi
    {
        public Rectangle AbsArea
        {
            get;
            private set;
        }
        public Rectangle Area
        {
            get;
            private set;
        }

        public double Zoom
        {
            get;
            private set;
        }
        /// <summary>
        /// Starts at -1 for not yet rated; Ki67Analyser counts pixels only for candidates still
        /// below 0, and GetHotspots skips those rated exactly 0.
        /// </summary>
        public double HotspotRate
        {
            get;
            set;
        }
        public bool HasBorderStain
        {
            get;
            set;
        }
        public bool IsBorderRoi
        {
            get;
            set;
        }
        public int PxBorderStain
        {
            get;
            set; 
        }

        public string Info
        {
            get;
            set;
        }

        public HotspotRoi(Rectangle area, Rectangle absArea, double zoom)
        {
            this.Area = area;
            this.AbsArea = absArea;
            this.Zoom = zoom;
            this.HotspotRate = -1;
            this.HasBorderStain = false;
            this.IsBorderRoi = false;
            this.PxBorderStain = 0;
        }

        /// <summary>
        /// Takes slide-pixel coordinates, so callers must first map image positions back to slide
        /// pixels.
        /// </summary>
        public bool ContainsPoint(int x, int y)
        {
            return this.AbsArea.Contains(x, y);
        }
    }
}
