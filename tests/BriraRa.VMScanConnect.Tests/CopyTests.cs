/*
 * Tests the Copy task: its editor, which stores a default destination, numbered
 * Condition_n/DestinationPath_n pairs, a copy option, a rename pattern and two flags as step
 * arguments, and its Execute, which copies or moves a slide into the first destination whose
 * condition matches. Slide builds slides in three layouts, Arguments builds the argument list, and
 * Contents turns a folder into "relative path=text" lines so that file names and contents are
 * compared at once. Each test works in its own TempFolder, and the editor tests also use a
 * TestHost.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BriraRa.VMScanConnect.Tasks;
using SharpAccessory.Collections;
using SharpAccessory.VisualComponents;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class CopyTests
	{
		/// <summary>"dir": &lt;id&gt;/&lt;id&gt;.svs in a folder of its own; "svs": a loose &lt;id&gt;.svs; "mrxs": a loose &lt;id&gt;.mrxs with its data folder.</summary>
		private static string Slide(string folder, string layout, string id, string content = "new")
		{
			if (layout == "dir")
				return TestSlides.File(Path.Combine(folder, id), id + ".svs", content);
			if (layout == "svs")
				return TestSlides.File(folder, id + ".svs", content);
			// Any layout other than "dir" and "svs" falls through to the MIRAX case.
			return TestSlides.Mirax(folder, id, content);
		}

		/// <summary>
		/// The keys and values alternate in one flat array for TestSlides.Args, and conditions are
		/// appended in the same form; the flags are stored as "True" or "False" through ToString,
		/// so Arguments(archive, "Nothing") yields five pairs with RenameString "" and both flags
		/// "False".
		/// </summary>
		private static KeyValuePair[] Arguments(string destination, string option, bool deleteSource = false, bool continueWithCopy = false, string renameString = "", params string[] conditions)
		{
			return TestSlides.Args(new[] { "DestinationPath", destination, "CopyOption", option, "RenameString", renameString,
				"DeleteSourceFiles", deleteSource.ToString(), "ContinueWithCopy", continueWithCopy.ToString() }.Concat(conditions).ToArray());
		}

		/// <summary>
		/// Each entry is a path relative to the folder joined to the file's text, e.g.
		/// "case1/case1.svs=new".
		/// </summary>
		private static string[] Contents(string folder)
		{
			return TestSlides.Files(folder).Select(f => f + "=" + File.ReadAllText(Path.Combine(folder, f))).ToArray();
		}

		[Fact]
		public void EditorStoresDestinationsAndOptionsAndExecuteMovesTheSlideToTheFirstMatchingDestination()
		{
			using (TempFolder temp = new TempFolder())
			using (TestHost host = new TestHost())
			{
				string scans = temp.Folder("scans"), archive = temp.Folder("archive"), her2 = temp.Folder("her2"), numbered = temp.Folder("numbered");
				// The unsuffixed DestinationPath fills the first folder bar and the _1 pair fills
				// the second bar and its condition box.
				ProcessingStep step = TestSlides.Edit<Copy>(host, "DestinationPath", scans, "Condition_1", "HER2", "DestinationPath_1", her2, "CopyOption", "Nothing");
				Copy copy = host.Plugin<Copy>();
				FolderBrowserBar[] bars = TestHost.All<FolderBrowserBar>(copy.Control);
				Assert.Equal(new[] { scans, her2 }, bars.Select(b => b.SelectedPath.FullName));
				Assert.Equal("HER2", bars[1].Parent.Controls.OfType<TextBox>().Single().Text);
				RadioButton[] options = TestHost.All<RadioButton>(copy.Control);
				Assert.True(options.Single(o => o.Text == "Do not copy").Checked);

				bars[0].SelectedPath = new DirectoryInfo(archive);
				TestHost.All<Button>(copy.Control).Single(b => b.Text == "Add conditional destination").PerformClick();
				bars = TestHost.All<FolderBrowserBar>(copy.Control);
				bars[2].SelectedPath = new DirectoryInfo(numbered);
				bars[2].Parent.Controls.OfType<TextBox>().Single().Text = @"^case\d+\.svs$";
				CheckBox[] checks = TestHost.All<CheckBox>(copy.Control);
				checks.Single(c => c.Text == "Delete the original files after copying").Checked = true;
				// ContinueWithCopy was not among the preset arguments, yet its box is checked, so
				// the editor defaults it to checked.
				Assert.True(checks.Single(c => c.Text == "Continue processing with the copy").Checked);
				options.Single(o => o.Text == "Overwrite").Checked = true;
				TestSlides.Accept(host);

				// The added row is stored under index 2, and the two flags are stored as "True".
				Assert.Equal(new[] { archive, "HER2", her2, @"^case\d+\.svs$", numbered, "True", "True", "Overwrite" },
					new[] { "DestinationPath", "Condition_1", "DestinationPath_1", "Condition_2", "DestinationPath_2", "DeleteSourceFiles", "ContinueWithCopy", "CopyOption" }.Select(k => step.Arguments[k]));

				// Trace: "case7.svs" does not contain "HER2" but matches ^case\d+\.svs$, so the
				// slide goes to numbered rather than the default archive; with delete set scans
				// ends empty, and with continue set Wsi points into numbered.
				string wsi = Slide(scans, "dir", "case7");
				ProcessHandle process = TestSlides.Process(wsi);
				copy.Execute(new TaskExecutionParams(process, step.Arguments.ToArray(), step.Name));
				Assert.Equal(new[] { "case7/case7.svs=new" }, Contents(numbered));
				Assert.Empty(Directory.GetFileSystemEntries(scans));
				Assert.Equal(Path.Combine(numbered, "case7", "case7.svs"), process.Wsi);
				Assert.Empty(process.Log.ToArray());
			}
		}

		[Fact]
		public void EditorRefusesRenameWithoutPlaceholder()
		{
			using (TestHost host = new TestHost())
			{
				TestSlides.Edit<Copy>(host, "CopyOption", "Rename", "RenameString", " (copy)");
				// A modal message box would block Accept, so a timer looks every 50 ms for forms
				// other than the main window, records their titles and closes them; Pump then lets
				// the timer's ticks run.
				string[] messageBoxes = new string[0];
				using (Timer timer = new Timer { Interval = 50 })
				{
					timer.Tick += delegate
					{
						foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f != host.Window).ToArray())
						{
							messageBoxes = messageBoxes.Concat(new[] { box.Text }).ToArray();
							box.Close();
						}
					};
					timer.Start();
					host.Click("Accept");
					TestHost.Pump();
				}
				// Exactly one box titled "Error" appears and the editor stays open, because "
				// (copy)" contains no placeholder.
				Assert.Equal(new[] { "Error" }, messageBoxes);
				Assert.IsType<Copy>(host.Current);
			}
		}

		/// <summary>
		/// Each row copies the slide's full file set; the source is removed only with deleteSource,
		/// and Wsi moves to the copy only with continueWithCopy.
		/// </summary>
		[Theory]
		[InlineData("dir", false, true)]
		[InlineData("dir", true, true)]
		[InlineData("svs", false, false)]
		[InlineData("mrxs", false, false)]
		[InlineData("mrxs", true, true)]
		public void CopiesOrMovesTheSlideWithAllItsFiles(string layout, bool deleteSource, bool continueWithCopy)
		{
			using (TempFolder temp = new TempFolder())
			{
				string scans = temp.Folder("scans"), archive = temp.Folder("archive");
				string wsi = Slide(scans, layout, "case1");
				string[] files = Contents(scans);
				ProcessHandle process = TestSlides.Process(wsi);
				TestSlides.Execute(new Copy(), process, Arguments(archive, "Nothing", deleteSource, continueWithCopy));
				Assert.Equal(files, Contents(archive));
				Assert.Equal(deleteSource ? new string[0] : files, Contents(scans));
				// Counting top-level entries checks that a MIRAX slide brings both its .mrxs file
				// and its data folder along.
				Assert.Equal(deleteSource ? 0 : Directory.GetFileSystemEntries(archive).Length, Directory.GetFileSystemEntries(scans).Length);
				// Example: scans/case1/case1.svs becomes archive/case1/case1.svs, since the part
				// after the scans prefix is kept.
				Assert.Equal(continueWithCopy ? archive + wsi.Substring(scans.Length) : wsi, process.Wsi);
				Assert.Empty(process.Log.ToArray());
			}
		}

		[Fact]
		public void TheFirstDestinationWhoseConditionMatchesTakesTheSlideByRegexOrByTextInTheName()
		{
			using (TempFolder temp = new TempFolder())
			{
				string scans = temp.Folder("scans"), archive = temp.Folder("archive"), regex = temp.Folder("regex"), text = temp.Folder("text");
				// Condition_3 "HE" has no DestinationPath_3 entry, and A12_HE still lands in the
				// default archive.
				KeyValuePair[] arguments = Arguments(archive, "Nothing", conditions: new[] { "Condition_1", @"^A\d+_HER2\.svs$", "DestinationPath_1", regex, "Condition_2", "her2", "DestinationPath_2", text, "Condition_3", "HE" });
				foreach (string id in new[] { "A12_HER2", "a12_HER2", "A12_HE" })
					TestSlides.Execute(new Copy(), TestSlides.Process(Slide(scans, "svs", id)), arguments);
				// "a12_HER2" fails the regex because of its lowercase a but contains "her2", so
				// the text match ignores case; A12_HER2 already matched the regex, and the first
				// match wins.
				Assert.Equal(new[] { "A12_HER2.svs" }, TestSlides.Files(regex));
				Assert.Equal(new[] { "a12_HER2.svs" }, TestSlides.Files(text));
				Assert.Equal(new[] { "A12_HE.svs" }, TestSlides.Files(archive));
			}
		}

		[Fact]
		public void OnANameClashNothingLeavesTheSlideWhereItIsAndRenameGivesTheNextFreeSuffix()
		{
			using (TempFolder temp = new TempFolder())
			{
				string scans = temp.Folder("scans"), archive = temp.Folder("archive");
				// case1 and case1_1 already exist in the destination with the text "old".
				Slide(archive, "dir", "case1", "old");
				Slide(archive, "dir", "case1_1", "old");
				string wsi = Slide(scans, "dir", "case1");
				string[] before = Contents(archive);

				ProcessHandle process = TestSlides.Process(wsi);
				// With "Nothing" on a clash the slide is not copied, so the delete and continue
				// flags have no effect: the source stays, Wsi is unchanged and one warning is
				// logged.
				TestSlides.Execute(new Copy(), process, Arguments(archive, "Nothing", true, true));
				Assert.Equal(before, Contents(archive));
				Assert.Equal(new[] { "case1/case1.svs=new" }, Contents(scans));
				Assert.Equal(wsi, process.Wsi);
				Assert.Equal(new[] { "Warning: The slide already exists in the destination folder and was not copied." }, process.Log.ToArray().Select(e => e.Status + ": " + e.Message));

				process = TestSlides.Process(wsi);
				// Trace for "_%i%": case1 and case1_1 are taken, so case1_2 is used, and the
				// source folder and file in scans are renamed to the same name, even though
				// DeleteSourceFiles is false.
				TestSlides.Execute(new Copy(), process, Arguments(archive, "Rename", false, false, "_%i%"));
				Assert.Equal(before.Concat(new[] { "case1_2/case1_2.svs=new" }), Contents(archive));
				string renamed = Path.Combine(scans, "case1_2", "case1_2.svs");
				Assert.Equal(new[] { "case1_2/case1_2.svs=new" }, Contents(scans));
				Assert.Equal(renamed, process.Wsi);
				Assert.Equal(new[] { "Ok: Slide renamed to: " + renamed }, process.Log.ToArray().Select(e => e.Status + ": " + e.Message));

				// "_copy" has no placeholder and case1_2_copy already exists, so the result is
				// "case1_2 (1)"; the call runs on a task with a 10 second wait so that a call that
				// never returns fails the assertion instead of hanging the run.
				Slide(archive, "dir", "case1_2_copy", "old");
				Copy copy = new Copy();
				Assert.True(System.Threading.Tasks.Task.Run(() => TestSlides.Execute(copy, TestSlides.Process(renamed), Arguments(archive, "Rename", false, false, "_copy"))).Wait(10000));
				Assert.Contains("case1_2 (1)/case1_2 (1).svs=new", Contents(archive));
			}
		}

		/// <summary>
		/// For each layout Overwrite leaves exactly the new files in the destination with no trace
		/// of the old content, removes the source only with deleteSource and logs nothing.
		/// </summary>
		[Theory]
		[InlineData("dir", false)]
		[InlineData("dir", true)]
		[InlineData("svs", false)]
		[InlineData("mrxs", true)]
		public void OnANameClashOverwriteReplacesTheExistingSlide(string layout, bool deleteSource)
		{
			using (TempFolder temp = new TempFolder())
			{
				string scans = temp.Folder("scans"), archive = temp.Folder("archive");
				Slide(archive, layout, "case1", "old");
				string wsi = Slide(scans, layout, "case1");
				string[] files = Contents(scans);
				ProcessHandle process = TestSlides.Process(wsi);
				TestSlides.Execute(new Copy(), process, Arguments(archive, "Overwrite", deleteSource, true));
				Assert.Equal(files, Contents(archive));
				Assert.Equal(deleteSource ? new string[0] : files, Contents(scans));
				Assert.Empty(process.Log.ToArray());
			}
		}
	}
}
