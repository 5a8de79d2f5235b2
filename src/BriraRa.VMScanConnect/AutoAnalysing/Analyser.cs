/*
 * Finds candidate hotspot regions on a whole-slide image and writes the best ones to disk. Run
 * validates the task arguments and stops early unless the slide path contains one of the
 * configured identifiers. It then opens the slide and tiles it into half-overlapping candidate
 * rectangles. It drops candidates that lie over light background, and lets the subclass rate the
 * rest in parallel over large image blocks. Finally it removes border-stained candidates and saves
 * the highest-rated ones that are not adjacent to each other. Each candidate carries AbsArea in
 * slide pixels and Area scaled by zoom; the steps share per-run state through instance fields, so
 * they must run in the order Run calls them.
 */
using SharpAccessory.CognitionMaster.WholeSlideImageSupport.BriraRa;
using SharpAccessory.Imaging.Automation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using BriraRa.InteropCore.ImageStreaming;
using BriraRa.InteropCore.VirtualMicroscopy;

namespace BriraRa.VMScanConnect.AutoAnalysing
{
    /// <summary>
    /// Subclasses supply the colour rating of candidates and the result outputs; tiling, filtering,
    /// selection and saving happen here.
    /// </summary>
    public abstract class Analyser
    {
        /// <summary>
        /// Key into Internals.Strings for the format text of comment.txt, which receives the found
        /// and requested hotspot counts.
        /// </summary>
        private const string HotspotsFound = "Analyser.HotspotsFound";
        /// <summary>
        /// Longer side, in pixels, of the overview image RemoveBackground reads from the slide.
        /// </summary>
        private const int MaxBitMapSize = 10000;
        private const int minRGBDiff = 15;

        private static object threadLock = new object();
        private TaskExecutionParams p;
        private string wsi;
        private int count;
        /// <summary>
        /// Requested hotspot size from HotspotWidth and HotspotHeight, in zoomed Area coordinates.
        /// </summary>
        private Size roiSize;
        private bool analyse;
        private bool imageResult;
        private bool objectResult;
        private int backColorThreshold = -1;
        private Size slideSize;
        /// <summary>
        /// Either 0.5 or 1; Area coordinates equal slide pixel coordinates times this value.
        /// </summary>
        private double zoom;
        private IVirtualSlide slide;
        /// <summary>
        /// roiSize divided by zoom, so the same hotspot measured in slide pixels.
        /// </summary>
        private Size absRoiSize;
        /// <summary>
        /// Output folder, set only by SaveHotspots; CreateCommentFile and the result writers rely
        /// on it having run first.
        /// </summary>
        private string savePath;
        public int MinRGBDiff
        {
            get
            {
                return minRGBDiff;
            }
        }
        /// <summary>
        /// Average-brightness cut-off below which a pixel is not background; it is read from
        /// parallel rating threads, and the first read fixes it at 210 under the shared lock.
        /// </summary>
        protected int BackColorThreshold
        {
            get
            {
                lock (threadLock)
                {
                    if (backColorThreshold == -1)
                        backColorThreshold = 210;
                }
                return backColorThreshold;
            }
            private set
            {

            }
        }

        public void Run(TaskExecutionParams p)
        {
            Stopwatch watch = new Stopwatch();
            watch.Reset();
            this.p = p;
            watch.Start();

            // Must come first, because IsSlideToAnalyse reads the wsi field that CheckArguments
            // sets.
            this.CheckArguments();
            if (this.IsSlideToAnalyse())
            {
                this.ReadSlideInfos();
                try
                {
                    List<HotspotRoi> rois = this.CreateHotspotRois();

                    List<HotspotRoi> result = this.RateRois(rois, watch);

                    // Descending order lets GetHotspots take the best candidates greedily.
                    List<Hotspot> hotspots = this.GetHotspots(result.OrderByDescending(roi => roi.HotspotRate).ToList());

                    // SaveHotspots sets savePath, which CreateCommentFile needs, so it has to run
                    // before it.
                    this.SaveHotspots(hotspots);

                    if (hotspots.Count < count)
                        this.CreateCommentFile(hotspots.Count);

                    watch.Stop();

                    TimeSpan ts = watch.Elapsed;
                    this.p.Process.Log.Append(wsi, this.GetType().Name, "Success", "Anlasing ready " + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2") + ":" + ts.Milliseconds.ToString("D3"));
                }
                finally
                {
                    slide.Dispose();
                }
            }
        }

        /// <summary>
        /// Any missing or unparsable argument throws ArgumentException before the slide is opened;
        /// fields are assigned only after every check has passed.
        /// </summary>
        private void CheckArguments()
        {
            if (String.IsNullOrWhiteSpace(this.p.Process.Wsi))
                throw new ArgumentException("Wsi not declared.");

            int count;
            if ((!this.p.Arguments.ContainsKey("HotspotCount")) || !int.TryParse(this.p.Arguments["HotspotCount"], out count))
                throw new ArgumentException("Hotspot count is not declared or is not a number.");

            int hotspotWidth;
            if ((!this.p.Arguments.ContainsKey("HotspotWidth")) || !int.TryParse(this.p.Arguments["HotspotWidth"], out hotspotWidth))
                throw new ArgumentException("Hotspot width is not declared or is not a number.");

            int hotspotHeight;
            if ((!this.p.Arguments.ContainsKey("HotspotHeight")) || !int.TryParse(this.p.Arguments["HotspotHeight"], out hotspotHeight))
                throw new ArgumentException("Hotspot height is not declared or is not a number.");

            bool analyse = false;
            if ((!this.p.Arguments.ContainsKey("Analyse")) || !bool.TryParse(this.p.Arguments["Analyse"], out analyse))
                throw new ArgumentException("Can not read argument analyse.");

            bool imageResult = false;
            if ((!this.p.Arguments.ContainsKey("ImageResult")) || !bool.TryParse(this.p.Arguments["ImageResult"], out imageResult))
                throw new ArgumentException("Can not read argument image result.");

            bool objectResult = false;
            if ((!this.p.Arguments.ContainsKey("ObjectResult")) || !bool.TryParse(this.p.Arguments["ObjectResult"], out objectResult))
                throw new ArgumentException("Can not read argument image result.");

            this.wsi = this.p.Process.Wsi;
            this.count = count;
            this.roiSize = new Size(hotspotWidth, hotspotHeight);
            this.analyse = analyse;
            this.imageResult = imageResult;
            this.objectResult = objectResult;
        }

        /// <summary>
        /// Without an Identifiers argument nothing is analysed. Entries are split on commas,
        /// trimmed, lower-cased and de-duplicated, then matched as substrings of the lower-cased
        /// path, e.g. "Ki67, Ki-67" selects "case_KI-67_01".
        /// </summary>
        private bool IsSlideToAnalyse()
        {
            if (this.p.Arguments.ContainsKey("Identifiers"))
            {
                List<String> identifiers = new List<string>();

                foreach (String identifier in this.p.Arguments["Identifiers"].Split(','))
                {
                    string i = identifier.Trim().ToLower();

                    if (!identifiers.Contains(i))
                        identifiers.Add(i);
                }

                if (identifiers.Count > 0)
                    return identifiers.Any(i => this.wsi.ToLower().Contains(i));
            }
            return false;
        }

        private void ReadSlideInfos()
        {
            this.slide = new WholeSlideImageFile(wsi).Slide;

            this.slideSize = this.slide.Size;

            this.zoom = this.slide.SourceLens != 20 || this.slide.Dpi.X >= 65000 ? 0.5 : 1;

            // Example: a 1000x800 hotspot at zoom 0.5 covers 2000x1600 slide pixels.
            this.absRoiSize = new Size((int)(roiSize.Width / zoom), (int)(roiSize.Height / zoom));
        }

        /// <summary>
        /// Lays a grid of whole tiles, dropping any partial strip at the right or bottom through
        /// integer division. For each tile it adds copies shifted half a tile right, down and
        /// diagonally when the copy ends strictly inside the slide, which puts candidates on a
        /// half-tile stride.
        /// </summary>
        private List<HotspotRoi> CreateHotspotRois()
        {
            List<HotspotRoi> rois = new List<HotspotRoi>();

            int cols = slideSize.Width / absRoiSize.Width;
            int rows = slideSize.Height / absRoiSize.Height;

            Size offsetSizePreview = new Size(roiSize.Width / 2, roiSize.Height / 2);
            Size offsetSizeAbs = new Size(absRoiSize.Width / 2, absRoiSize.Height / 2);

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    Rectangle roiPreview = new Rectangle(new Point((col) * roiSize.Width, (row) * roiSize.Height), roiSize);
                    Rectangle roiAbs = new Rectangle(new Point((col) * absRoiSize.Width, (row) * absRoiSize.Height), absRoiSize);

                    rois.Add(new HotspotRoi(roiPreview, roiAbs, zoom));

                    // Example: slide width 10000 and tile width 2000 give 5 columns. The tile at
                    // 6000 gets a copy at 7000, because 9000 is below 10000, but the tile at 8000
                    // does not.
                    if (roiAbs.X + offsetSizeAbs.Width + absRoiSize.Width < slideSize.Width)
                    {
                        Point location = new Point(roiPreview.X + offsetSizePreview.Width, roiPreview.Y);
                        Point absLocation = new Point(roiAbs.X + offsetSizeAbs.Width, roiAbs.Y);
                        rois.Add(new HotspotRoi(new Rectangle(location, roiSize), new Rectangle(absLocation, absRoiSize), zoom));
                    }

                    if (roiAbs.Y + offsetSizeAbs.Height + absRoiSize.Height < slideSize.Height)
                    {
                        Point location = new Point(roiPreview.X, roiPreview.Y + offsetSizePreview.Height);
                        Point absLocation = new Point(roiAbs.X, roiAbs.Y + offsetSizeAbs.Height);
                        rois.Add(new HotspotRoi(new Rectangle(location, roiSize), new Rectangle(absLocation, absRoiSize), zoom));
                    }

                    if (roiAbs.X + offsetSizeAbs.Width + absRoiSize.Width < slideSize.Width && roiAbs.Y + offsetSizeAbs.Height + absRoiSize.Height < slideSize.Height)
                    {
                        Point location = new Point(roiPreview.X + offsetSizePreview.Width, roiPreview.Y + offsetSizePreview.Height);
                        Point absLocation = new Point(roiAbs.X + offsetSizeAbs.Width, roiAbs.Y + offsetSizeAbs.Height);
                        rois.Add(new HotspotRoi(new Rectangle(location, roiSize), new Rectangle(absLocation, absRoiSize), zoom));
                    }
                }
            }

            return rois;
        }

        /// <summary>
        /// Splits the slide into blocks five tiles plus one pixel wide and high. Each block is read
        /// at a quarter of the zoomed scale, and only background-filtered candidates lying wholly
        /// inside it are rated.
        /// </summary>
        private List<HotspotRoi> RateRois(List<HotspotRoi> rois, Stopwatch watch)
        {
            // Example at zoom 0.5: blocks are streamed at 0.125 of slide size, and image
            // coordinates are multiplied by 8 to get back to slide pixels.
            double absToPreviewFactor = 0.25 * zoom;
            double previewToAbsFactor = 1 / absToPreviewFactor;

            int offsetX = absRoiSize.Width / 2;
            int offsetY = absRoiSize.Height / 2;
            Size overlapRoiSize = new Size((absRoiSize.Width * 5) + 1, (absRoiSize.Height * 5) + 1);

            List<ISRect> isRois = new List<ISRect>();

            List<HotspotRoi> roisToRate = this.RemoveBackground(rois);

            // The step is about 4.5 tiles, so neighbouring blocks overlap by roughly half a tile
            // and a candidate cut by one block's edge can fit inside the next; the last blocks are
            // trimmed to the slide.
            for (int y = 0; y < slideSize.Height; y += overlapRoiSize.Height - offsetY - 1)
            {
                for (int x = 0; x < slideSize.Width; x += overlapRoiSize.Width - offsetX - 1)
                {
                    int width = x + overlapRoiSize.Width > slideSize.Width ? slideSize.Width - x : overlapRoiSize.Width;
                    int height = y + overlapRoiSize.Height > slideSize.Height ? slideSize.Height - y : overlapRoiSize.Height;
                    int streamWidth = (int)(width * absToPreviewFactor);
                    int streamHeight = (int)(height * absToPreviewFactor);

                    isRois.Add(new ISRect(x, y, width, height, streamWidth, streamHeight));
                }
            }

            try
            {
                // Blocks are rated concurrently; a candidate inside two overlapping blocks is
                // handed to RateHotspotRoi by both.
                System.Threading.Tasks.Parallel.ForEach(isRois, iR =>
                {
                    RateRoi(iR, roisToRate, previewToAbsFactor);
                });
            }
            catch (AggregateException e)
            {
                // Only the first inner exception is rethrown, so callers see the rating code's own
                // exception type.
                throw e.InnerException;
            }

            int pxBorderStain = 0;

            foreach (HotspotRoi roi in roisToRate.Where(r => r.PxBorderStain != 0))
                pxBorderStain += roi.PxBorderStain;

            // RemoveAll is the left operand and always runs, so every border-stained candidate is
            // dropped. Only when more than 10 were dropped and the summed border-stain pixels
            // exceed 1500 are survivors at the edge of the remaining tissue removed as well.
            if (roisToRate.RemoveAll(roi => roi.HasBorderStain) > 10 && pxBorderStain > 1500)
            {
                this.CheckIsBorderRoi(roisToRate);

                roisToRate.RemoveAll(roi => roi.IsBorderRoi);
            }

            return roisToRate;
        }

        /// <summary>
        /// Reads the whole slide as one image and samples every fifth pixel. It keeps each
        /// candidate that contains at least one sample darker than BackColorThreshold, in order of
        /// first dark hit rather than input order.
        /// </summary>
        private List<HotspotRoi> RemoveBackground(List<HotspotRoi> rois)
        {
            double rel = slideSize.Width < slideSize.Height ? (double)slideSize.Width / slideSize.Height : (double)slideSize.Height / slideSize.Width;
            Size size = slideSize.Width < slideSize.Height ? new Size((int)(MaxBitMapSize * rel), MaxBitMapSize) : new Size(MaxBitMapSize, (int)(MaxBitMapSize * rel));
            // Example: a 40000x30000 slide gives a 10000x7500 image and factor 4, so sample (5,10)
            // maps to slide pixel (20,40).
            double factor = slideSize.Width < slideSize.Height ? (double)slideSize.Height / MaxBitMapSize : (double)slideSize.Width / MaxBitMapSize;

            ISRect iR = new ISRect(0, 0, slideSize.Width, slideSize.Height, size.Width, size.Height);

            List<HotspotRoi> newRois = new List<HotspotRoi>();

            using (Bitmap image = slide.GetImagePart(iR))
            {
                for (int y = 0; y < image.Height; y += 5)
                {
                    for (int x = 0; x < image.Width; x += 5)
                    {
                        int absPosX = (int)(x * factor);
                        int absPosY = (int)(y * factor);

                        Color px = image.GetPixel(x, y);

                        int brightness = (px.R + px.G + px.B) / 3;

                        if (brightness < BackColorThreshold)
                        {
                            // The Contains check adds each candidate at most once, although many
                            // samples fall inside it.
                            newRois.AddRange(rois.Where(r => r.ContainsPoint(absPosX, absPosY) && !newRois.Contains(r)));
                        }
                    }
                }
            }

            return newRois;
        }


        /// <summary>
        /// Marks a candidate as border when any of eight probe points around it is covered by no
        /// candidate's Area. The probes sit 2.5 tile widths sideways and 1.5 tile heights up or
        /// down from a point half a tile in from Area's corner. Example: with 1000x800 tiles and
        /// Area at (4000,4000), probes lie at x 2000/4500/7000 and y 3200/4400/5600. Find tests
        /// Area, not the flag, so marking one candidate does not change the result for its
        /// neighbours.
        /// </summary>
        private void CheckIsBorderRoi(List<HotspotRoi> rois)
        {
            int offsetWidth = roiSize.Width / 2;
            int offsetHeight = roiSize.Height / 2;
            int borderWidth = (roiSize.Width * 2) + offsetWidth;
            int borderHeight = roiSize.Height + offsetHeight;

            foreach (HotspotRoi roi in rois)
            {
                Point p = new Point(roi.Area.X + offsetWidth, roi.Area.Y + offsetHeight);

                Point nOne = new Point(p.X - borderWidth, p.Y - borderHeight);
                Point nTwo = new Point(p.X, p.Y - borderHeight);
                Point nThree = new Point(p.X + borderWidth, p.Y - borderHeight);

                Point nFour = new Point(p.X - borderWidth, p.Y);
                Point nFive = new Point(p.X + borderWidth, p.Y);

                Point nSix = new Point(p.X - borderWidth, p.Y + borderHeight);
                Point nSeven = new Point(p.X, p.Y + borderHeight);
                Point nEight = new Point(p.X + borderWidth, p.Y + borderHeight);

                roi.IsBorderRoi = rois.Find(r => r.Area.Contains(nOne)) == null || rois.Find(r => r.Area.Contains(nTwo)) == null || rois.Find(r => r.Area.Contains(nThree)) == null || rois.Find(r => r.Area.Contains(nFour)) == null || rois.Find(r => r.Area.Contains(nFive)) == null || rois.Find(r => r.Area.Contains(nSix)) == null || rois.Find(r => r.Area.Contains(nSeven)) == null || rois.Find(r => r.Area.Contains(nEight)) == null;
            }
        }

        /// <summary>
        /// The block image is read only if at least one candidate's slide rectangle lies wholly
        /// inside the block; the block's corner becomes the offset for mapping pixels back.
        /// </summary>
        private void RateRoi(ISRect iR, List<HotspotRoi> rois, double previewToAbsFactor)
        {
            List<HotspotRoi> roisToRate = rois.Where(r => r.AbsArea.X >= iR.X && r.AbsArea.Y >= iR.Y && r.AbsArea.Bottom <= iR.Bottom && r.AbsArea.Right <= iR.Right).ToList();

            if (roisToRate.Count > 0)
            {
                using (Bitmap image = this.slide.GetImagePart(iR))
                {
                    RateHotspotRoi(roisToRate, image, new Point(iR.X, iR.Y), previewToAbsFactor);
                }
            }
        }

        /// <summary>
        /// Accepts a candidate when its rate is not 0 and it is not next to an already accepted
        /// hotspot. IDs run 1, 2, 3 in acceptance order, and the walk stops once count hotspots are
        /// accepted; a null list yields an empty result.
        /// </summary>
        private List<Hotspot> GetHotspots(List<HotspotRoi> rois)
        {
            List<Hotspot> hotspots = new List<Hotspot>();

            int id = 1;

            if (rois != null)
            {
                foreach (HotspotRoi roi in rois)
                {
                    if (!this.IsNeighbour(roi, hotspots) && roi.HotspotRate != 0)
                    {
                        hotspots.Add(this.CreateHotspot(roi, id));
                        id++;
                    }

                    if (hotspots.Count == count)
                        return hotspots;
                }
            }
            return hotspots;
        }

        private void CreateCommentFile(int hotspotCount)
        {
            string path = System.IO.Path.Combine(this.savePath, "comment.txt");
            string comment = String.Format(Internals.Strings[HotspotsFound], hotspotCount, this.count);
            System.IO.File.WriteAllText(path, comment);
        }

        private Hotspot CreateHotspot(HotspotRoi roi, int id)
        {
            return new Hotspot()
            {
                AnnotationID = -1,
                ID = id,
                Name = String.Format("hotspot_{0}", id),
                Area = roi.Area,
                AbsArea = roi.AbsArea,
                Wsi = this.wsi,
                Zoom = zoom,
            };
        }

        /// <summary>
        /// Grows the candidate's Area by half its size on every side and reports a neighbour when
        /// any accepted hotspot's Area touches that box. Example: Area (1000,1000,1000,800) gives x
        /// 500–2500; a hotspot ending at x 500 counts, one starting at 2500 does not.
        /// </summary>
        private bool IsNeighbour(HotspotRoi roi, List<Hotspot> hotspots)
        {
            int x = roi.Area.X - (roi.Area.Width / 2);
            int y = roi.Area.Y - (roi.Area.Height / 2);
            int width = roi.Area.Width * 2;
            int height = roi.Area.Height * 2;

            return hotspots.Any(h => h.Area.Location.X + h.Area.Size.Width >= x && h.Area.Location.X < x + width && h.Area.Location.Y + h.Area.Size.Height >= y && y + height > h.Area.Location.Y);
        }

        /// <summary>
        /// Creates the folder "&lt;wsi&gt;_Hotspots" beside the slide and writes one line per
        /// hotspot to hotspots.vmh. Each line holds ID;Name;AbsArea X;AbsArea Y;Area width;Area
        /// height;AnnotationID;Zoom, and zoom uses invariant culture, so its decimal separator is a
        /// point.
        /// </summary>
        private void SaveHotspots(List<Hotspot> hotspots)
        {
            this.savePath = this.wsi + "_Hotspots";
            string filePath = System.IO.Path.Combine(savePath, "hotspots.vmh");
            System.Text.StringBuilder hotspotInfos = new System.Text.StringBuilder();

            System.IO.Directory.CreateDirectory(savePath);

            for (int i = 0; i < hotspots.Count; i++)
            {
                hotspotInfos.Append(String.Format("{0};", hotspots[i].ID));
                hotspotInfos.Append(hotspots[i].Name + ";");
                hotspotInfos.Append(String.Format("{0};", hotspots[i].AbsArea.X));
                hotspotInfos.Append(String.Format("{0};", hotspots[i].AbsArea.Y));
                hotspotInfos.Append(String.Format("{0};", hotspots[i].Area.Width));
                hotspotInfos.Append(String.Format("{0};", hotspots[i].Area.Height));
                hotspotInfos.Append(String.Format("{0};", hotspots[i].AnnotationID));
                hotspotInfos.Append(hotspots[i].Zoom.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n");
            }

            System.IO.File.WriteAllText(filePath, hotspotInfos.ToString());
            this.SaveImages(hotspots);
        }

        /// <summary>
        /// Opens its own slide instance and reads each hotspot's slide rectangle scaled down to its
        /// Area size, saving it as hotspot_{ID}.jpg.
        /// </summary>
        private void SaveImages(List<Hotspot> hotspots)
        {
            using (IVirtualSlide slide = new WholeSlideImageFile(this.wsi).Slide)
            {
                foreach (Hotspot hotspot in hotspots)
                {
                    ISRect isRoi = new ISRect(hotspot.AbsArea.X, hotspot.AbsArea.Y, hotspot.AbsArea.Width, hotspot.AbsArea.Height, hotspot.Area.Width, hotspot.Area.Height);

                    using (Bitmap hotspotImage = slide.GetImagePart(isRoi))
                    {
                        string imagePath = System.IO.Path.Combine(this.savePath, String.Format("hotspot_{0}.jpg", hotspot.ID));

                        hotspotImage.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing happens unless Analyse is true and at least one result flag is set; all hotspots
        /// are processed before the result files are written.
        /// </summary>
        private void AnalyseHotspots(List<Hotspot> hotspots)
        {
            if (this.analyse)
            {
                if (this.imageResult || this.objectResult)
                {
                    System.Threading.Tasks.Parallel.ForEach(hotspots, hotspot =>
                    {
                        this.AnalyseHotspot(hotspot);
                    });

                    if (this.imageResult)
                        this.SaveImageResult(hotspots);

                    if (this.objectResult)
                        this.SaveObjectResult(hotspots);
                }
            }
        }

        private void AnalyseHotspot(Hotspot hotspot)
        {
        }


        /// <summary>
        /// Called per block: image pixel (x,y) maps to slide pixel
        /// x*previewToAbsFactor+absOffset.X, and likewise for y. Implementations set HotspotRate (0
        /// excludes a candidate), HasBorderStain and PxBorderStain, which RateRois reads
        /// afterwards.
        /// </summary>
        protected abstract void RateHotspotRoi(List<HotspotRoi> rois, Bitmap image, Point absOffset, double previewToAbsFactor);

        protected abstract string GetScript();

        protected abstract Bitmap GetReportImage(List<Hotspot> hotspots);

        protected abstract string GetObjectResultText(List<Hotspot> hotspots);

        private void SaveImageResult(List<Hotspot> hotspots)
        {
            Bitmap image = GetReportImage(hotspots);
            string imagePath = System.IO.Path.Combine(this.savePath, "ImageResult.jpg");

            image.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
        }

        private void SaveObjectResult(List<Hotspot> hotspots)
        {
            string text = GetObjectResultText(hotspots);

            System.IO.File.WriteAllText(System.IO.Path.Combine(this.savePath, "ObjectResult.json"), text);
        }
    }
}

namespace BriraRa.VMScanConnect
{
    public enum ErrorTreatment
    {
        Cancel = 0,
        Ignore = 1,
        Retry = 2
    }

    public delegate void TaskResolveEventHandler(object sender, TaskResolveEventArgs e);
}
