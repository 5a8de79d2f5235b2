/*
 * Tests the main ScanConnect screen and supplies helpers used by other test classes: Applications
 * reads the application list, Add creates an application through the menu and the name input, and
 * Browse answers the folder dialog. Each test edits in one TestHost and then opens a second to
 * check what was saved: names and order, watched folder, auto start, and that auto-start
 * applications are already watching after reopening.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharpAccessory.VisualComponents;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class ScanConnectTests : IDisposable
	{
		private readonly PluginFiles files = new PluginFiles();
		private readonly TempFolder temp = new TempFolder();

		public void Dispose()
		{
			files.Dispose();
			temp.Dispose();
		}

		internal static Application[] Applications(TestHost host)
		{
			return host.List<ScanConnect>().Items.Cast<Application>().ToArray();
		}

		internal static void Add(TestHost host, string name)
		{
			host.Menu("Add application");
			host.Input(name);
		}

		/// <summary>
		/// The current screen must be the folder browser when this is called.
		/// </summary>
		internal static void Browse(TestHost host, string folder)
		{
			Assert.Equal("FolderBrowserDialog", host.Current.GetType().Name);
			TestHost.Find<FolderBrowserBar>(host.Current.Control).SelectedPath = new DirectoryInfo(folder);
			host.Click("OK");
		}

		[Fact]
		public void OpensOnScanConnectWithItsTipThenListsSavedApplicationsAndStartsAutoStartOnes()
		{
			using (TestHost host = new TestHost())
			{
				Assert.IsType<ScanConnect>(host.Current);
				Assert.Equal("Scan Connect", host.Window.Text);
				ListBox list = host.List<ScanConnect>();
				Assert.Empty(list.Items);
				// The empty list is drawn to a bitmap, and at least one pixel of its middle row
				// must be light gray, which is taken as the tip being shown.
				using (Bitmap view = new Bitmap(list.Width, list.Height))
				{
					list.DrawToBitmap(view, new Rectangle(Point.Empty, list.Size));
					Assert.Contains(Enumerable.Range(0, view.Width), x => view.GetPixel(x, view.Height / 2).ToArgb() == Color.LightGray.ToArgb());
				}
				Add(host, "Manual");
				Add(host, "Auto");
				host.Menu("Change watched folder...");
				Browse(host, temp.Path);
				host.Menu("Start automatically");
			}
			using (TestHost host = new TestHost())
			{
				Application[] applications = Applications(host);
				Assert.Equal(new[] { "Manual", "Auto" }, applications.Select(a => a.Name));
				Assert.False(applications[0].Enabled);
				Assert.True(applications[1].Enabled);
				Assert.Equal(temp.Path, applications[1].WatchedPath);
				// The last log entry shows that the auto-start application began watching on load.
				Assert.Equal("Watching started.", applications[1].Log.ToArray().Last().Message);
			}
		}

		[Fact]
		public void AddedApplicationIsInsertedAfterTheSelectionAndSaved()
		{
			using (TestHost host = new TestHost())
			{
				Add(host, "A");
				Add(host, "B");
				// C is inserted after the selected A, at index 1, and becomes selected; its
				// watched folder defaults to the user's Personal folder.
				host.List<ScanConnect>().SelectedIndex = 0;
				Add(host, "C");
				Assert.IsType<ScanConnect>(host.Current);
				Assert.Equal(1, host.List<ScanConnect>().SelectedIndex);
				Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Applications(host)[1].WatchedPath);
			}
			using (TestHost host = new TestHost())
				Assert.Equal(new[] { "A", "C", "B" }, Applications(host).Select(a => a.Name));
		}

		[Fact]
		public void EditsAreSavedAndReadBackAndLockedWhileTheApplicationRuns()
		{
			using (TestHost host = new TestHost())
			{
				Add(host, "First");
				Add(host, "Second");
				Add(host, "Third");
				// Trace: after the three adds Third is selected; it is renamed Last, then Move up
				// gives First, Last, Second; Move down on index 0 gives Last, First, Second with
				// First selected, which gets the folder and auto start; Second is declined once
				// and then deleted, leaving Last, First.
				host.Menu("Rename...");
				Assert.Equal("Third", TestHost.Find<TextBox>(host.Current.Control).Text);
				host.Input("Last");
				host.Menu("Move up");
				host.List<ScanConnect>().SelectedIndex = 0;
				host.Menu("Move down");
				host.Menu("Change watched folder...");
				Browse(host, temp.Path);
				host.Menu("Start automatically");
				host.List<ScanConnect>().SelectedIndex = 2;
				host.Menu("Delete");
				Assert.Equal("Do you really want to delete the selected application?", TestHost.Find<Label>(host.Current.Control).Text);
				host.Click("No");
				Assert.Equal(3, Applications(host).Length);
				host.Menu("Delete");
				host.Click("Yes");
				Assert.IsType<ScanConnect>(host.Current);
			}
			using (TestHost host = new TestHost())
			{
				Application[] applications = Applications(host);
				Assert.Equal(new[] { "Last", "First" }, applications.Select(a => a.Name));
				Assert.Equal(temp.Path, applications[1].WatchedPath);
				Assert.True(applications[1].AutoStart);
				Assert.False(applications[0].AutoStart);
				host.List<ScanConnect>().SelectedIndex = 1;
				Assert.True(applications[1].Enabled);
				// While the application runs, a Delete key press leaves the list unchanged and
				// only "Add application" and "Move up" stay enabled; after Stop every item is
				// enabled except "Move down", since the application is last.
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.List<ScanConnect>(), new object[] { new KeyEventArgs(Keys.Delete) });
				Assert.IsType<ScanConnect>(host.Current);
				ToolStripItemCollection menu = host.List<ScanConnect>().ContextMenuStrip.Items;
				Assert.Equal(new[] { "Add application", "Move up" }, menu.OfType<ToolStripMenuItem>().Where(i => i.Enabled).Select(i => i.Text));
				host.Click("Stop");
				Assert.False(applications[1].Enabled);
				Assert.True(menu.OfType<ToolStripMenuItem>().All(i => i.Enabled || i.Text == "Move down"));
			}
		}
	}
}
