// Stand-in for SharpAccessory.VisualComponents: drawing helpers and the WinForms controls the screens use.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SharpAccessory.VisualComponents
{
	public class VisualComponent
	{
		private static readonly float optimalScalingFactor = GetOptimalScalingFactor();

		public static float OptimalScalingFactor
		{
			get { return optimalScalingFactor; }
		}

		private static float GetOptimalScalingFactor()
		{
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bitmap))
				return Math.Max(1f, g.DpiX / 96f);
		}

		public static Size GetImageScalingSize(Size size)
		{
			return new Size((int)(size.Width * OptimalScalingFactor), (int)(size.Height * OptimalScalingFactor));
		}

		public static Rectangle MeasureStringExact(string text, Font font)
		{
			return MeasureStringExact(text, font, 32767);
		}

		/// <summary>The bounding box of the pixels the text sets when drawn at 0,0 within the width.</summary>
		public static Rectangle MeasureStringExact(string text, Font font, int width)
		{
			Size size;
			using (Bitmap probe = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(probe))
				size = Size.Ceiling(g.MeasureString(text, font, width));
			if (size.Width == 0 || size.Height == 0)
				return Rectangle.Empty;
			using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					g.DrawString(text, font, Brushes.Black, new RectangleF(0, 0, width, 32767));
				}
				int left = size.Width, top = size.Height, right = -1, bottom = -1;
				for (int y = 0; y < size.Height; y++)
					for (int x = 0; x < size.Width; x++)
						if (bitmap.GetPixel(x, y).R < 255)
						{
							left = Math.Min(left, x);
							right = Math.Max(right, x);
							top = Math.Min(top, y);
							bottom = Math.Max(bottom, y);
						}
				return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
			}
		}

		/// <summary>The largest rectangle of the image's aspect ratio centred in the box.</summary>
		public static Rectangle GetOptimalImageLayout(Size imageSize, Size boxSize)
		{
			double scale = Math.Min((double)boxSize.Width / imageSize.Width, (double)boxSize.Height / imageSize.Height);
			int width = (int)(imageSize.Width * scale);
			int height = (int)(imageSize.Height * scale);
			return new Rectangle((boxSize.Width - width) / 2, (boxSize.Height - height) / 2, width, height);
		}

		public static byte[] ImageToJpeg(Image image, int quality)
		{
			ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
			EncoderParameters parameters = new EncoderParameters(1);
			parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, codec, parameters);
				return stream.ToArray();
			}
		}
	}

	public class ListBoxEx : ListBox
	{
		public new void SetStyle(ControlStyles flag, bool value)
		{
			base.SetStyle(flag, value);
		}
	}

	public class ContextMenuStripEx : ContextMenuStrip
	{
	}

	public class ListViewEx : ListView
	{
	}

	/// <summary>Sorts list view items by a column: by the sub item's Tag when set and UseTags is on, else by its text.</summary>
	public class ListViewItemSorter : IComparer
	{
		public SortOrder SortOrder { get; set; }

		public int Column { get; set; }

		public bool UseTags { get; set; }

		public int Compare(object x, object y)
		{
			ListViewItem.ListViewSubItem a = ((ListViewItem)x).SubItems[Column];
			ListViewItem.ListViewSubItem b = ((ListViewItem)y).SubItems[Column];
			int result = UseTags && a.Tag is IComparable && b.Tag != null
				? ((IComparable)a.Tag).CompareTo(b.Tag)
				: string.Compare(a.Text, b.Text, StringComparison.CurrentCulture);
			return SortOrder == SortOrder.Descending ? -result : result;
		}
	}

	/// <summary>A horizontal 2-pixel separator line.</summary>
	public class HSeparator : Control
	{
		public HSeparator()
		{
			Height = 2;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ControlPaint.DrawBorder3D(e.Graphics, 0, 0, Width, 2, Border3DStyle.Etched, Border3DSide.Top);
		}
	}

	/// <summary>Shows the chosen folder; the button opens a folder browser, a click on the path lets the user type it.</summary>
	public class FolderBrowserBar : UserControl
	{
		private readonly Label lblPath;
		private readonly TextBox tbPath;
		private DirectoryInfo selectedPath;

		public FolderBrowserBar()
		{
			Height = 24;
			Button btnBrowse = new Button { Text = "...", Dock = DockStyle.Right, Width = 30, Parent = this };
			btnBrowse.Click += delegate { Browse(); };
			lblPath = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Parent = this };
			lblPath.Click += delegate { ShowTextBox(); };
			tbPath = new TextBox { Dock = DockStyle.Fill, Visible = false, Parent = this };
			tbPath.BringToFront();
		}

		public DirectoryInfo SelectedPath
		{
			get { return selectedPath; }
			set
			{
				selectedPath = value;
				lblPath.Text = value == null ? "" : value.FullName;
			}
		}

		public bool IsTextBoxVisible
		{
			get { return tbPath.Visible; }
		}

		public void HideTextBox(bool cancel)
		{
			if (!cancel)
				SelectedPath = string.IsNullOrWhiteSpace(tbPath.Text) ? null : new DirectoryInfo(tbPath.Text);
			tbPath.Visible = false;
		}

		private void ShowTextBox()
		{
			tbPath.Text = lblPath.Text;
			tbPath.Visible = true;
			tbPath.Focus();
		}

		private void Browse()
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				if (selectedPath != null)
					dialog.SelectedPath = selectedPath.FullName;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					SelectedPath = new DirectoryInfo(dialog.SelectedPath);
			}
		}
	}

	/// <summary>Maps an image onto a client area; Goto(0) shows the whole image centred at the largest scale that fits.</summary>
	public class ImageBoxNavigator
	{
		public Size ImageSize { get; set; }

		public Size ClientSize { get; set; }

		public RectangleF SrcRectangle { get; private set; }

		public RectangleF DstRectangle { get; private set; }

		public void Goto(int level)
		{
			SrcRectangle = new RectangleF(PointF.Empty, ImageSize);
			DstRectangle = VisualComponent.GetOptimalImageLayout(ImageSize, ClientSize);
		}
	}
}

namespace SharpAccessory.GenericBusinessClient.VisualComponents
{
	public class ToolButton : ToolStripButton
	{
	}
}
