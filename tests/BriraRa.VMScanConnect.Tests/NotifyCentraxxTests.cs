/*
 * Tests NotifyCentraxx against a SlideServer test server over the slides folder and a Centraxx
 * test server that checks user and password and writes each accepted message into the inbox
 * folder. The fixture draws a 300×200 TIFF whose left half is red. The editor test stores four
 * text-box values as arguments, then checks the XML message fields and its JPEG thumbnail. The
 * wrong-password test expects a 401 WebException that is logged, with nothing written to the
 * inbox.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using BriraRa.VMScanConnect.Tasks;
using Servers;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class NotifyCentraxxTests : IDisposable
	{
		private readonly TempFolder temp = new TempFolder();
		private readonly string slides, inbox, wsi;
		private readonly SlideServer slideServer;
		private readonly Centraxx centraxx;

		public NotifyCentraxxTests()
		{
			slides = temp.Folder("slides");
			inbox = temp.Folder("inbox");
			// The red rectangle covers x 0 to 150, which is exactly the left half of the 300 pixel
			// width.
			wsi = TestSlides.Tiff(Path.Combine(slides, "S-5.tif"), 300, 200, g => g.FillRectangle(Brushes.Red, 0, 0, 150, 200));
			slideServer = new SlideServer(Server.FreePort(), slides);
			centraxx = new Centraxx(Server.FreePort(), "user", "password", inbox);
		}

		public void Dispose()
		{
			slideServer.Dispose();
			centraxx.Dispose();
			temp.Dispose();
		}

		[Fact]
		public void EditorStoresServersAndCredentialsAndExecutePostsTheNewSlideWithItsThumbnail()
		{
			using (TestHost host = new TestHost())
			{
				ProcessingStep step = TestSlides.Edit<NotifyCentraxx>(host, "Centraxx", "http://old/", "Username", "someone");
				TextBox[] boxes = TestHost.All<TextBox>(host.Current.Control);
				Assert.Equal(new[] { "http://old/", "", "someone", "" }, boxes.Select(b => b.Text));
				// Trace of the SlideServer template: %wsi% becomes the file name "S-5.tif" and
				// %year% becomes the year of the process timestamp.
				string[] values = { centraxx.Url, slideServer.Url + "slide?wsi=%wsi%&year=%year%", "user", "password" };
				for (int i = 0; i < values.Length; i++)
					boxes[i].Text = values[i];
				TestSlides.Accept(host);
				Assert.Equal(values, new[] { "Centraxx", "SlideServer", "Username", "Password" }.Select(k => step.Arguments[k]));

				ProcessHandle process = TestSlides.Process(wsi);
				host.Plugin<NotifyCentraxx>().Execute(new TaskExecutionParams(process, step.Arguments.ToArray(), step.Name));
				Assert.Equal(new[] { "Ok: Centraxx was notified of the new virtual slide." }, process.Log.ToArray().Select(e => e.Status + ": " + e.Message));
				XmlDocument message = new XmlDocument();
				message.Load(Directory.GetFiles(inbox).Single());
				string slideUrl = slideServer.Url + "slide?wsi=S-5.tif&year=" + process.Timestamp.Year;
				// SampleId is the file name without its extension, and MicroscopeUrl is built from
				// the slide server base plus "viewer?slide=".
				Assert.Equal(new[] { "S-5", slideUrl, slideServer.Url + "viewer?slide=S-5.tif" },
					new[] { "SampleId", "SlideUrl", "MicroscopeUrl" }.Select(n => message.SelectSingleNode("//VirtualSlide/" + n).InnerText));

				byte[] jpeg = Convert.FromBase64String(message.SelectSingleNode("//VirtualSlide/Thumbnail").InnerText);
				// FF D8 is the JPEG start-of-image marker.
				Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
				using (Bitmap thumbnail = new Bitmap(new MemoryStream(jpeg)))
				{
					Assert.Equal(100, thumbnail.Width);
					// Scaled to width 100 with the aspect ratio kept, the height is 200 × 100 /
					// 300 ≈ 66.7, which becomes 66 or 67 depending on rounding.
					Assert.InRange(thumbnail.Height, 66, 67);
					// x = 20 lies in the left half (below 50) and x = 80 in the right half.
					Assert.True(thumbnail.GetPixel(20, 33).R > 200 && thumbnail.GetPixel(20, 33).G < 60, "the left half is red");
					Assert.True(thumbnail.GetPixel(80, 33).G > 200, "the right half is white");
				}
			}
		}

		[Fact]
		public void AWrongPasswordIsLoggedAndThrown()
		{
			ProcessHandle process = TestSlides.Process(wsi);
			WebException e = Assert.Throws<WebException>(() => TestSlides.Execute(new NotifyCentraxx(), process,
				TestSlides.Args("Centraxx", centraxx.Url, "SlideServer", slideServer.Url + "slide?wsi=%wsi%", "Username", "user", "Password", "wrong")));
			Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)e.Response).StatusCode);
			Log.Entry entry = Assert.Single(process.Log.ToArray());
			// The log entry's Wsi holds only the file name, not the full path.
			Assert.Equal(new[] { "S-5.tif", Log.Error, e.Message }, new[] { entry.Wsi, entry.Status, entry.Message });
			Assert.Empty(Directory.GetFiles(inbox));
		}
	}
}
