/*
 * Supplies the colour rating for Analyser. Within each block image it samples every third pixel,
 * maps it to slide pixels and tallies it for every candidate containing it. Dark red-dominant
 * pixels count as target unless they fall into a border-stain colour band, which counts as tissue
 * and flags the candidate. Dark blue-dominant pixels count as tissue. A candidate's rate is its
 * target pixel count, or 0 when the counts fail the ratio tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using BriraRa.VMScanConnect.AutoAnalysing;

namespace BriraRa.VMScanConnect.AutoAnalysing
{
    public class Ki67Analyser : Analyser
    {
        /// <summary>
        /// Per-candidate counters for one call; pxAll counts every sample inside the candidate,
        /// light or dark.
        /// </summary>
        class Ki67Rate
        {
            public int pxAll { get; set; }
            public int pxTissue { get; set; }
            public int pxTarget { get; set; }
            public int pxBorderStain { get; set; }

            public Ki67Rate()
            {
                this.pxAll = 0;
                this.pxTissue = 0;
                this.pxTarget = 0;
                this.pxBorderStain = 0;
            }
        }

        protected override void RateHotspotRoi(List<HotspotRoi> rois, Bitmap image, Point absOffset, double previewToAbsFactor)
        {
            Dictionary<HotspotRoi, Ki67Rate> rating = new Dictionary<HotspotRoi, Ki67Rate>();

            foreach (HotspotRoi roi in rois)
            {
                rating.Add(roi, new Ki67Rate());
            }

            for (int y = 0; y < image.Height; y += 3)
            {
                for (int x = 0; x < image.Width; x += 3)
                {
                    int absPosX = (int)(x * previewToAbsFactor) + absOffset.X;
                    int absPosY = (int)(y * previewToAbsFactor) + absOffset.Y;

                    Color px = image.GetPixel(x, y);

                    int brightness = (px.R + px.G + px.B) / 3;

                    // Candidates already rated by a block that finished earlier are not counted
                    // again; dictionary keys are the HotspotRoi references.
                    foreach (var rp in rating.Where(k => k.Key.ContainsPoint(absPosX, absPosY) && k.Key.HotspotRate < 0))
                    {
                        Ki67Rate r = rp.Value;

                        r.pxAll++;

                        if (brightness < BackColorThreshold)
                        {
                            // Example: (200,120,60) has brightness 126 and passes both 1.5× tests.
                            // It misses both bands below (R−G is 80, R−B 140) and fails R ≥ G+100,
                            // so it counts as target.
                            if ((px.R >= (int)(px.B * 1.5)) && (px.R >= (int)(px.G * 1.5)))
                            {
                                // Brown
                                if (((px.R - px.G <= 70 && px.R - px.B >= 120 && px.G - px.B >= 70) || (px.R - px.G <= 110 && px.R - px.B >= 200 && px.G - px.B >= 150)))
                                {
                                    r.pxTissue++;
                                    rp.Key.HasBorderStain = true;
                                    r.pxBorderStain++;
                                }
                                else if (px.R >= px.G + 100 && px.R >= px.B + 60 && px.B >= px.G + 30)
                                {
                                    r.pxTissue++;
                                    rp.Key.HasBorderStain = true;
                                    r.pxBorderStain++;
                                }
                                else
                                    r.pxTarget++;
                            }
                            else if (px.B > px.R)
                            {
                                r.pxTissue++;
                            }
                        }
                    }
                }
            }

            foreach (HotspotRoi roi in rois)
            {
                double targetToAll = (rating[roi].pxTarget * 100.0d) / rating[roi].pxAll;
                // Integer division happens before the assignment, so this ratio is a whole
                // percentage.
                double targetToNoTarget = (rating[roi].pxTarget + rating[roi].pxTissue) == 0 ? 0 : (rating[roi].pxTarget * 100) / (rating[roi].pxTarget + rating[roi].pxTissue);
                double tissueTargetToAll = ((rating[roi].pxTarget + rating[roi].pxTissue) * 100) / rating[roi].pxAll;

                roi.Info = "Target: " + rating[roi].pxTarget + "; Tissue: " + rating[roi].pxTissue + "; All: " + rating[roi].pxAll + "; TargetToAll: " + targetToAll + "; targetToNoTarget: " + targetToNoTarget + "; tissueTargetToAll: " + tissueTargetToAll;
                // RateRois later sums these values to decide whether to run the border check.
                roi.PxBorderStain = rating[roi].pxBorderStain;

                // Example: 40 target and 200 tissue give 4000/240 = 16, so the rate is 40. With
                // 100 target and 200 tissue the ratio is 33, at least 25, so the rate is 0.
                if (rating[roi].pxTarget == 0 || rating[roi].pxTissue == 0 || rating[roi].pxTissue < rating[roi].pxTarget || targetToNoTarget >= 25)
                    roi.HotspotRate = 0;
                else
                    roi.HotspotRate = rating[roi].pxTarget;
            }
        }

        private void Rate(Ki67Rate rate, Color px, int brightness)
        {
        }

        protected override string GetScript()
        {
            return null;
        }

        protected override Bitmap GetReportImage(List<Hotspot> hotspots)
        {
            return null;
        }

        protected override string GetObjectResultText(List<Hotspot> hotspots)
        {
            return null;
        }
    }
}
