/*
 * Tests NexusRequestStain against a LabService test server fed from stains.txt, where each line
 * maps an ID to a stain with a semicolon. Execute takes the file name up to the first dot as the
 * ID, inserts the stain after it and renames all of the slide's files. Each test instance owns its
 * TempFolder and LabService, which Dispose releases.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BriraRa.VMScanConnect.Tasks;
using Servers;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class NexusRequestStainTests : IDisposable
	{
		private readonly TempFolder temp = new TempFolder();
		private readonly LabService lab;

		public NexusRequestStainTests()
		{
			// Maps B-17 to Ki-67 and B-18 to HE/PAS.
			string stains = TestSlides.File(temp.Path, "stains.txt", "B-17;Ki-67\nB-18;HE/PAS\n");
			lab = new LabService(Server.FreePort(), stains);
		}

		public void Dispose()
		{
			lab.Dispose();
			temp.Dispose();
		}

		[Fact]
		public void EditorStoresTheLabServiceAndExecuteAddsTheStainOfTheIdBeforeTheFirstDotToTheName()
		{
			using (TestHost host = new TestHost())
			{
				ProcessingStep step = TestSlides.Edit<NexusRequestStain>(host, "LabService", "http://old/");
				TextBox url = TestHost.Find<TextBox>(host.Current.Control);
				Assert.Equal("http://old/", url.Text);
				url.Text = lab.Url;
				TestSlides.Accept(host);
				Assert.Equal(lab.Url, step.Arguments["LabService"]);

				string scans = temp.Folder("scans");
				ProcessHandle process = TestSlides.Process(TestSlides.File(scans, "B-17.2.svs"));
				host.Plugin<NexusRequestStain>().Execute(new TaskExecutionParams(process, step.Arguments.ToArray(), step.Name));
				// Trace: "B-17.2.svs" gives the ID "B-17", and its stain is inserted after a
				// space, giving "B-17 Ki-67.2.svs".
				Assert.Equal(new[] { "B-17 Ki-67.2.svs" }, TestSlides.Files(scans));
				Assert.Equal(Path.Combine(scans, "B-17 Ki-67.2.svs"), process.Wsi);
				Assert.Equal(new[] { "Ok: Staining added to the slide name; 1 file(s) renamed." }, process.Log.ToArray().Select(e => e.Status + ": " + e.Message));
			}
		}

		[Fact]
		public void AMiraxSlideHasItsDataFilesRenamedTooAndTheEmptiedFolderRemoved()
		{
			string scans = temp.Folder("scans");
			ProcessHandle process = TestSlides.Process(TestSlides.Mirax(scans, "B-18"));
			TestSlides.Execute(new NexusRequestStain(), process, TestSlides.Args("LabService", lab.Url));
			// The slash in "HE/PAS" becomes an underscore in the file names; the .mrxs file and
			// its data folder are both renamed, and no "B-18" folder remains.
			Assert.Equal(new[] { "B-18 HE_PAS.mrxs", "B-18 HE_PAS/Data0000.dat", "B-18 HE_PAS/Slidedat.ini" }, TestSlides.Files(scans));
			Assert.Equal(new[] { "B-18 HE_PAS" }, Directory.GetDirectories(scans).Select(Path.GetFileName));
			Assert.Equal(Path.Combine(scans, "B-18 HE_PAS.mrxs"), process.Wsi);
		}

		[Fact]
		public void AnIdTheLabServiceDoesNotKnowIsLoggedAndThrown()
		{
			string scans = temp.Folder("scans");
			string wsi = TestSlides.File(scans, "X-1.svs");
			ProcessHandle process = TestSlides.Process(wsi);
			// X-1 is not in the stain list, so the exception text is also logged as the one error
			// entry, and the file and Wsi are left unchanged.
			Exception e = Assert.ThrowsAny<Exception>(() => TestSlides.Execute(new NexusRequestStain(), process, TestSlides.Args("LabService", lab.Url)));
			Assert.Equal("The lab system does not know the slide ID \"X-1\".", e.Message);
			Log.Entry entry = Assert.Single(process.Log.ToArray());
			Assert.Equal(new[] { Log.Error, e.Message }, new[] { entry.Status, entry.Message });
			Assert.Equal(new[] { "X-1.svs" }, TestSlides.Files(scans));
			Assert.Equal(wsi, process.Wsi);
		}
	}
}
