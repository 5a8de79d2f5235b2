/*
 * Static pixel helpers over a Bitmap that use the average of R, G and B as brightness.
 */
using System;
using System.Drawing;

namespace BriraRa.VMScanConnect.AutoAnalysing
{
    public static class ImageAnalysing
    {
        /// <summary>
        /// Counts horizontally adjacent pixel pairs whose brightness differs by more than 85 and
        /// returns their share as a whole percentage. maxRow and maxColumn are exclusive end
        /// coordinates, not sizes; e.g. 12 jumps in 400 pairs gives 3.
        /// </summary>
        public static int NoiseIntensity(HotspotRoi roi, Point location ,Bitmap image, int maxRow, int maxColumn)
        {
            int count = 0;
            int stained = 0;

            for (int row = location.Y; row < maxRow; row++)
            {
                for (int col = location.X + 1; col < maxColumn; col++)
                {
                    Color px1 = image.GetPixel(col - 1, row);
                    Color px2 = image.GetPixel(col, row);
                    
                    int brightness1 = (px1.R + px1.G + px1.B) / 3;
                    int brightness2 = (px2.R + px2.G + px2.B) / 3;

                    if (Math.Abs(brightness1 - brightness2) > 85)
                    {
                        stained++;
                    }

                    count++;
                }
            }

            return stained * 100 / count;

        }

        /// <summary>
        /// Samples every fifth pixel and returns false at the first one brighter than the
        /// threshold, so it is true only when no sample exceeds it, including for an empty area.
        /// </summary>
        public static bool IsBackground(Rectangle area, Bitmap image, int backColorThreshold)
        {
            for (int y = area.Y; y < area.Y + area.Height; y += 5)
            {
                for (int x = area.X; x < area.X + area.Width; x += 5)
                {
                    Color px = image.GetPixel(x, y);

                    int brightness = (px.R + px.G + px.B) / 3;

                    if (brightness > backColorThreshold)
                        return false;
                }
            }
            return true;
        }
    }
}
