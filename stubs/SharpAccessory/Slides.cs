// Stand-in for the slide reading of SharpAccessory.CognitionMaster.WholeSlideImageSupport and BriraRa.InteropCore: whole-slide images read through OpenSlide (libopenslide0).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BriraRa.InteropCore.ImageStreaming
{
	public struct ISRect
	{
		public ISRect(int x, int y, int width, int height, int streamWidth, int streamHeight)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
			StreamWidth = streamWidth;
			StreamHeight = streamHeight;
		}

		public int X { get; }
		public int Y { get; }
		public int Width { get; }
		public int Height { get; }
		public int Right { get { return X + Width; } }
		public int Bottom { get { return Y + Height; } }
		public int StreamWidth { get; }
		public int StreamHeight { get; }
	}
}

namespace BriraRa.InteropCore.VirtualMicroscopy
{
	using BriraRa.InteropCore.ImageStreaming;

	public interface IVirtualSlide : IDisposable
	{
		Size Size { get; }
		double SourceLens { get; }
		PointF Dpi { get; }
		Bitmap GetImagePart(ISRect rect);
	}
}

namespace SharpAccessory.CognitionMaster.WholeSlideImageSupport
{
	public struct WsiRect
	{
		public WsiRect(int level, Rectangle region, Size size)
		{
			Level = level;
			Region = region;
			Size = size;
		}

		public int Level { get; }
		public Rectangle Region { get; }
		public Size Size { get; }
	}
}

namespace SharpAccessory.CognitionMaster.WholeSlideImageSupport.BriraRa
{
	using global::BriraRa.InteropCore.ImageStreaming;
	using global::BriraRa.InteropCore.VirtualMicroscopy;

	public sealed class WholeSlideImageFile : IVirtualSlide
	{
		private const string Lib = "libopenslide.so.0";
		private static readonly string[] Extensions = { ".svs", ".tif", ".tiff", ".ndpi", ".vms", ".vmu", ".scn", ".mrxs", ".svslide", ".bif" };

		[DllImport(Lib)] private static extern IntPtr openslide_open(string filename);
		[DllImport(Lib)] private static extern void openslide_close(IntPtr osr);
		[DllImport(Lib)] private static extern IntPtr openslide_get_error(IntPtr osr);
		[DllImport(Lib)] private static extern void openslide_get_level0_dimensions(IntPtr osr, out long w, out long h);
		[DllImport(Lib)] private static extern int openslide_get_best_level_for_downsample(IntPtr osr, double downsample);
		[DllImport(Lib)] private static extern double openslide_get_level_downsample(IntPtr osr, int level);
		[DllImport(Lib)] private static extern void openslide_read_region(IntPtr osr, [Out] int[] dest, long x, long y, int level, long w, long h);
		[DllImport(Lib)] private static extern IntPtr openslide_get_property_value(IntPtr osr, string name);

		private IntPtr handle;

		public static bool IsWsi(string path)
		{
			return Extensions.Contains(Path.GetExtension(path).ToLowerInvariant());
		}

		public WholeSlideImageFile(string path)
		{
			handle = openslide_open(path);
			if (handle == IntPtr.Zero)
				throw new IOException("Not a readable slide: " + path);
			string error = Error();
			if (error != null)
			{
				Dispose();
				throw new IOException("Cannot open slide " + path + ": " + error);
			}
			long w, h;
			openslide_get_level0_dimensions(handle, out w, out h);
			Size = new Size((int)w, (int)h);
			SourceLens = Number("openslide.objective-power");
			double mppX = Number("openslide.mpp-x"), mppY = Number("openslide.mpp-y");
			Dpi = new PointF(mppX > 0 ? (float)(25400 / mppX) : 0, mppY > 0 ? (float)(25400 / mppY) : 0);
		}

		public Size Size { get; }
		public double SourceLens { get; }
		public PointF Dpi { get; }
		public IVirtualSlide Slide { get { return this; } }

		public Bitmap GetImagePart(WsiRect r)
		{
			return Read(r.Region, r.Size);
		}

		public Bitmap GetImagePart(ISRect r)
		{
			return Read(new Rectangle(r.X, r.Y, r.Width, r.Height), new Size(r.StreamWidth, r.StreamHeight));
		}

		public void Dispose()
		{
			if (handle == IntPtr.Zero)
				return;
			openslide_close(handle);
			handle = IntPtr.Zero;
		}

		private string Error()
		{
			return Marshal.PtrToStringAnsi(openslide_get_error(handle));
		}

		private double Number(string property)
		{
			double value;
			string text = Marshal.PtrToStringAnsi(openslide_get_property_value(handle, property));
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		private Bitmap Read(Rectangle region, Size size)
		{
			int level = openslide_get_best_level_for_downsample(handle, Math.Max((double)region.Width / size.Width, (double)region.Height / size.Height));
			double downsample = openslide_get_level_downsample(handle, level);
			int margin = (int)Math.Ceiling(downsample);
			int w = (int)Math.Ceiling((region.Width + 2 * margin) / downsample);
			int h = (int)Math.Ceiling((region.Height + 2 * margin) / downsample);
			using (Bitmap source = new Bitmap(w, h, PixelFormat.Format32bppPArgb))
			{
				BitmapData data = source.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
				int[] pixels = new int[w * h];
				openslide_read_region(handle, pixels, region.X - margin, region.Y - margin, level, w, h);
				for (int y = 0; y < h; y++)
					Marshal.Copy(pixels, y * w, data.Scan0 + y * data.Stride, w);
				source.UnlockBits(data);
				string error = Error();
				if (error != null)
					throw new IOException("Cannot read slide region: " + error);
				Bitmap result = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
				using (Graphics g = Graphics.FromImage(result))
				{
					g.Clear(Color.White);
					g.InterpolationMode = InterpolationMode.HighQualityBilinear;
					g.PixelOffsetMode = PixelOffsetMode.Half;
					g.DrawImage(source, new Rectangle(0, 0, size.Width, size.Height), (float)(margin / downsample), (float)(margin / downsample), (float)(region.Width / downsample), (float)(region.Height / downsample), GraphicsUnit.Pixel);
				}
				return result;
			}
		}
	}
}

namespace SharpAccessory.Imaging.Automation
{
	public class ProcessResult
	{
	}
}
