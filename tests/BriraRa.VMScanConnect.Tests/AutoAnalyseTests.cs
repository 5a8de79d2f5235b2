/*
 * Tests the AutoAnalyse task, both its settings editor and its Execute on small TIFF slides.
 * Ki67Slide paints squares of blue tissue dotted with brown at a chosen density, so each square's
 * brown share is known in advance. The editor test shows the step's eight arguments, saves the
 * edited values back into it, and then runs them on a slide. The run is checked for the
 * hotspots.vmh lines, the JPEG hotspots and comment.txt written into a folder named after the
 * slide with "_Hotspots". Other tests cover a slide whose name lacks every identifier (left alone,
 * nothing logged) and a missing argument (one error entry, no output).
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BriraRa.VMScanConnect.Tasks;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class AutoAnalyseTests
	{
		/// <summary>
		/// The complete argument set as alternating key and value. The theory below removes one key
		/// at a time from it.
		/// </summary>
		private static readonly string[] Complete = { "HotspotWidth", "600", "HotspotHeight", "600", "HotspotCount", "3", "Quantifier", "Ki67",
			"Identifiers", "Ki67", "Analyse", "True", "ImageResult", "True", "ObjectResult", "True" };

		/// <summary>
		///     1200-pixel squares (600 µm hotspots at zoom 0.5) of blue tissue, white between them, each region { x, y, side of the
		///     brown dots every 100 pixels }: a side of 40 is 16 % brown, 28 is 8 %, 60 is 36 % (too much brown to be a hotspot).
		/// </summary>
		private static string Ki67Slide(string file, int width, int height, params int[][] regions)
		{
			// The dots start at 15 and repeat every 100 pixels, giving 12 per row and 144 per
			// square. Even a 60-pixel dot at 1115 ends at 1175, inside the 1200 square, so each
			// 100-pixel cell holds exactly one dot.
			Color tissue = Color.FromArgb(60, 80, 180), target = Color.FromArgb(150, 60, 30);
			return TestSlides.Tiff(file, width, height, g =>
			{
				foreach (int[] region in regions)
				{
					using (Brush brush = new SolidBrush(tissue))
						g.FillRectangle(brush, region[0], region[1], 1200, 1200);
					using (Brush brush = new SolidBrush(target))
						for (int y = 15; y < 1200; y += 100)
							for (int x = 15; x < 1200; x += 100)
								g.FillRectangle(brush, region[0] + x, region[1] + y, region[2], region[2]);
				}
			});
		}

		[Fact]
		public void EditorStoresTheSettingsAndExecuteSavesTheKi67HotspotsFound()
		{
			using (TempFolder temp = new TempFolder())
			using (TestHost host = new TestHost())
			{
				// The editor opens preset with non-default values and all three options off. The
				// asserts check that every control shows its argument.
				ProcessingStep step = TestSlides.Edit<AutoAnalyse>(host, "HotspotWidth", "800", "HotspotHeight", "900", "HotspotCount", "5", "Quantifier", "Ki67",
					"Identifiers", "HER2", "Analyse", "False", "ImageResult", "False", "ObjectResult", "False");
				Control editor = host.Current.Control;
				NumericUpDown[] numbers = TestHost.All<NumericUpDown>(editor);
				TextBox identifiers = TestHost.Find<TextBox>(editor);
				CheckBox[] options = TestHost.All<CheckBox>(editor);
				Assert.Equal(new decimal[] { 800, 900, 5 }, numbers.Select(n => n.Value));
				Assert.Equal("HER2", identifiers.Text);
				Assert.Equal("Ki67", TestHost.Find<ComboBox>(editor).Text);
				Assert.DoesNotContain(options, o => o.Checked);

				numbers[0].Value = 600;
				numbers[1].Value = 600;
				numbers[2].Value = 3;
				identifiers.Text = "Ki-67, KI67";
				// Turning on the first option (Analyse) also turns on the two result options,
				// which the next assert checks. ObjectResult is then switched off again, so the
				// saved values come out True, True, False.
				options[0].Checked = true;
				Assert.True(options[1].Checked && options[2].Checked);
				options[2].Checked = false;
				TestSlides.Accept(host);
				// Accept writes the controls back into the step's arguments, and the identifier
				// text is kept exactly as typed.
				Assert.Equal(new[] { "600", "600", "3", "Ki67", "Ki-67, KI67", "True", "True", "False" },
					new[] { "HotspotWidth", "HotspotHeight", "HotspotCount", "Quantifier", "Identifiers", "Analyse", "ImageResult", "ObjectResult" }.Select(k => step.Arguments[k]));

				// Three squares at x 0, 2400 and 4800 with brown shares of 16 %, 8 % and 36 %. The
				// last is too brown, so only two of the three requested hotspots are found.
				// Neither identifier as typed occurs literally in "case1_Ki67.tif", yet the slide
				// is processed.
				string wsi = Ki67Slide(Path.Combine(temp.Path, "case1_Ki67.tif"), 6000, 1200, new[] { 0, 0, 40 }, new[] { 2400, 0, 28 }, new[] { 4800, 0, 60 });
				ProcessHandle process = TestSlides.Process(wsi);
				host.Plugin<AutoAnalyse>().Execute(new TaskExecutionParams(process, step.Arguments.ToArray(), step.Name));
				Assert.Equal(new[] { "Success" }, process.Log.ToArray().Select(e => e.Status));
				string hotspots = wsi + "_Hotspots";
				Assert.Equal(new[] { "comment.txt", "hotspot_1.jpg", "hotspot_2.jpg", "hotspots.vmh" }, TestSlides.Files(hotspots));
				// The hotspots are listed best first: the 16 % square at x 0, then the 8 % square
				// at x 2400.
				Assert.Equal("1;hotspot_1;0;0;600;600;-1;0.5\n2;hotspot_2;2400;0;600;600;-1;0.5\n", File.ReadAllText(Path.Combine(hotspots, "hotspots.vmh")));
				Assert.Equal("2 of 3 requested hotspots found.", File.ReadAllText(Path.Combine(hotspots, "comment.txt")));
				// A 1200-pixel square taken at zoom 0.5 gives a 600 by 600 image.
				using (Image image = Image.FromFile(Path.Combine(hotspots, "hotspot_1.jpg")))
					Assert.Equal(new Size(600, 600), image.Size);
			}
		}

		[Fact]
		public void NoHotspotIsTakenThatOverlapsOrTouchesABetterOneAbove()
		{
			using (TempFolder temp = new TempFolder())
			{	// the best hotspot is the lower square; the region half a square above it and the square above are rated lower
				// The top square spans y 0 to 1200 and the best one starts at y 1200, so they
				// share an edge. That makes it one candidate the test expects to be skipped even
				// though it does not overlap.
				string wsi = Ki67Slide(Path.Combine(temp.Path, "case2_Ki67.tif"), 1200, 2400, new[] { 0, 0, 28 }, new[] { 0, 1200, 40 });
				TestSlides.Execute(new AutoAnalyse(), TestSlides.Process(wsi), TestSlides.Args(Complete));
				Assert.Equal("1;hotspot_1;0;1200;600;600;-1;0.5\n", File.ReadAllText(Path.Combine(wsi + "_Hotspots", "hotspots.vmh")));
			}
		}

		[Fact]
		public void ASlideWhoseNameHoldsNoIdentifierIsLeftAlone()
		{
			using (TempFolder temp = new TempFolder())
			{
				string wsi = TestSlides.File(temp.Path, "case1_HER2.svs");
				ProcessHandle process = TestSlides.Process(wsi);
				TestSlides.Execute(new AutoAnalyse(), process, TestSlides.Args(Complete));
				// No log entry and no new file: a slide whose name lacks the identifier is skipped
				// without any output.
				Assert.Empty(process.Log.ToArray());
				Assert.Equal(new[] { "case1_HER2.svs" }, TestSlides.Files(temp.Path));
			}
		}

		/// <summary>
		/// Each missing argument must give exactly one error entry whose message starts with the
		/// given text. Because only the start is compared, the ObjectResult case accepts any
		/// message that begins "Can not read argument".
		/// </summary>
		[Theory]
		[InlineData("HotspotCount", "Hotspot count")]
		[InlineData("HotspotWidth", "Hotspot width")]
		[InlineData("HotspotHeight", "Hotspot height")]
		[InlineData("Analyse", "Can not read argument analyse")]
		[InlineData("ImageResult", "Can not read argument image result")]
		[InlineData("ObjectResult", "Can not read argument")]
		[InlineData("Quantifier", "Kein Quantifier")]
		public void AMissingArgumentIsLoggedAsError(string missing, string message)
		{
			using (TempFolder temp = new TempFolder())
			{
				string wsi = TestSlides.File(temp.Path, "case1_Ki67.svs");
				ProcessHandle process = TestSlides.Process(wsi);
				TestSlides.Execute(new AutoAnalyse(), process, TestSlides.Args(Complete).Where(a => a.Key != missing));
				Log.Entry entry = Assert.Single(process.Log.ToArray());
				Assert.Equal(Log.Error, entry.Status);
				Assert.StartsWith(message, entry.Message);
				// Only the slide remains, so no _Hotspots folder is written when an argument is
				// missing.
				Assert.Equal(new[] { "case1_Ki67.svs" }, TestSlides.Files(temp.Path));
			}
		}
	}
}
