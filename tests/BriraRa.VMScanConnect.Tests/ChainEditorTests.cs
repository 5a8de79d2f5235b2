/*
 * Drives the chain editor through TestHost menus and clicks on an application added with
 * ScanConnectTests.Add, then opens a second TestHost to read back what was persisted. The first
 * session edits a step's settings, adds, renames, reorders and deletes steps and accepts, then
 * makes more edits and cancels them. The second session checks that only the accepted state was
 * saved.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BriraRa.VMScanConnect.Tasks;
using SharpAccessory.Collections;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class ChainEditorTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so these plugin files live for one test and
		/// are disposed in Dispose after it.
		/// </summary>
		private readonly PluginFiles files = new PluginFiles();

		public void Dispose()
		{
			files.Dispose();
		}

		/// <summary>
		/// The cast assumes every list item is a ProcessingStep; names come back in list order.
		/// </summary>
		private static string[] Names(ListBox steps)
		{
			return steps.Items.Cast<ProcessingStep>().Select(s => s.Name).ToArray();
		}

		[Fact]
		public void EditsTheStepsWhichAcceptWritesIntoTheChainAndScanConnectSaves()
		{
			using (TestHost host = new TestHost())
			{
				ScanConnectTests.Add(host, "Scanner");
				Application application = ScanConnectTests.Applications(host)[0];
				application.Chain.ProcessingSteps.Add(new ProcessingStep("Existing", typeof(Timeout).FullName, new[] { new KeyValuePair("Seconds", "3") }));
				host.Menu("Edit processing chain...");
				Assert.IsType<ChainEditor>(host.Current);
				Assert.Equal("Scanner", host.Window.Text);
				ListBox steps = host.List<ChainEditor>();
				Assert.Equal(new[] { "Existing" }, Names(steps));
				ToolStripMenuItem add = steps.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Add step");
				// The assertion expects exactly these six task names in this order in the Add step
				// submenu.
				Assert.Equal(new[] { "Auto analysis", "Copy", "DSS indexing", "Nexus staining", "Notify Centraxx", "Wait" }, add.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

				steps.SelectedIndex = 0;
				host.Menu("Edit settings...");
				Assert.IsType<Timeout>(host.Current);
				NumericUpDown seconds = TestHost.Find<NumericUpDown>(host.Current.Control);
				Assert.Equal(3, seconds.Value);
				seconds.Value = 7;
				host.Click("Accept");
				Assert.IsType<ChainEditor>(host.Current);
				host.Menu("On error", "Cancel");

				host.Menu("Add step", "Copy");
				Assert.Equal(new[] { "Existing", "Copy" }, Names(steps));
				Assert.Equal(1, steps.SelectedIndex);
				host.Menu("Rename...");
				host.Input("Archive");
				host.Menu("On error", "Ignore");
				// Trace: after renaming the added Copy step the list is Existing, Archive with
				// Archive selected; Move up gives Archive, Existing; Add step inserts Wait after
				// the selection, giving Archive, Wait, Existing; declining the delete keeps all
				// three and confirming removes Wait.
				host.Menu("Move up");
				host.Menu("Add step", "Wait");
				host.Menu("Delete");
				host.Click("No");
				Assert.Equal(new[] { "Archive", "Wait", "Existing" }, Names(steps));
				host.Menu("Delete");
				host.Click("Yes");
				Assert.Equal(new[] { "Archive", "Existing" }, Names(steps));
				host.Click("Accept");
				Assert.IsType<ScanConnect>(host.Current);
				// Accept writes the edited steps into the application's chain, so the count
				// becomes two.
				Assert.Equal(2, application.Chain.ProcessingSteps.Count);

				host.Menu("Edit processing chain...");
				host.Menu("Add step", "Wait");
				steps.SelectedIndex = 0;
				host.Menu("Rename...");
				host.Input("Renamed");
				steps.SelectedIndex = Array.IndexOf(Names(steps), "Existing");
				host.Menu("Edit settings...");
				TestHost.Find<NumericUpDown>(host.Current.Control).Value = 9;
				host.Click("Accept");
				// Cancel discards the added Wait step, the rename and the new Seconds value of 9,
				// so the chain still holds two steps.
				host.Click("Cancel");
				Assert.IsType<ScanConnect>(host.Current);
				Assert.Equal(2, application.Chain.ProcessingSteps.Count);
			}
			// The second host reloads the saved state: Archive keeps the Copy task and Ignore, and
			// Existing keeps Timeout, Cancel and Seconds 7 from the first, accepted session.
			using (TestHost host = new TestHost())
			{
				ProcessingStepCollection chain = ScanConnectTests.Applications(host)[0].Chain.ProcessingSteps;
				Assert.Equal("Archive Existing", string.Join(" ", chain.ConvertAll(s => s.Name)));
				Assert.Equal(typeof(Copy).FullName + " " + typeof(Timeout).FullName, string.Join(" ", chain.ConvertAll(s => s.Task)));
				Assert.Equal("Ignore Cancel", string.Join(" ", chain.ConvertAll(s => s.ErrorTreatment)));
				Assert.Equal("7", chain[1].Arguments["Seconds"]);
			}
		}
	}
}
