/*
 * Tests the watched-folder Application of Scan Connect, driven through a TestHost and given fresh
 * "watched" and "elsewhere" folders for each test. AddWatching adds an application and points it
 * at the watched folder through the same menu and browse steps a user takes, then hands it to the
 * test. One test drops slides into the watched folder and checks that, because the licence is
 * refused, no processing step runs and the activation screen appears. Another checks that the
 * queue and log of an application survive a restart under the same id. A third checks that
 * stopping or closing over queued slides is confirmed or refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BriraRa.VMScanConnect.Tasks;
using SharpAccessory.Collections;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class ApplicationTests : IDisposable
	{
		private readonly PluginFiles files = new PluginFiles();
		private readonly TempFolder temp = new TempFolder();
		/// <summary>
		/// xUnit builds a new instance of this class for every test, so each test gets its own pair
		/// of folders.
		/// </summary>
		private readonly string watched, elsewhere;

		public ApplicationTests()
		{
			watched = temp.Folder("watched");
			elsewhere = temp.Folder("elsewhere");
		}

		/// <summary>
		/// xUnit calls this after every test, so plugin files and temp folders never carry over
		/// into the next test.
		/// </summary>
		public void Dispose()
		{
			files.Dispose();
			temp.Dispose();
		}

		/// <summary>
		/// The application is added via the "Scanner" entry and its folder is set to watched. The
		/// first listed application is returned, which assumes the host holds no other one.
		/// </summary>
		private Application AddWatching(TestHost host)
		{
			ScanConnectTests.Add(host, "Scanner");
			host.Menu("Change watched folder...");
			ScanConnectTests.Browse(host, watched);
			return ScanConnectTests.Applications(host)[0];
		}

		[Fact]
		public void NewSlidesAndFoldersHoldingThemAreQueuedThenDroppedUnprocessedWhenTheLicenceIsRefused()
		{
			using (TestHost host = new TestHost())
			{
				Application application = AddWatching(host);
				// A Copy step into elsewhere that keeps the source files. If any step ran,
				// elsewhere would not be empty afterwards, so Assert.Empty there shows that
				// nothing was processed.
				application.Chain.ProcessingSteps.Add(new ProcessingStep("Copy", typeof(Copy).FullName, new[]
				{
					new KeyValuePair("DestinationPath", elsewhere), new KeyValuePair("DeleteSourceFiles", "False"), new KeyValuePair("ContinueWithCopy", "False"),
					new KeyValuePair("CopyOption", "Overwrite"), new KeyValuePair("RenameString", "")
				}));
				// The counter is changed atomically because the handler may run on a thread other
				// than the test thread.
				int changes = 0;
				application.QueueChanged += delegate { Interlocked.Increment(ref changes); };
				host.Click("Start");
				Assert.True(application.Enabled);

				// Only the two slide extensions count: a.svs arrives directly and b.ndpi inside a
				// folder, while notes.txt must not be queued.
				File.WriteAllText(Path.Combine(watched, "a.svs"), "slide");
				// The folder is filled in elsewhere and then moved in whole, so the watcher sees a
				// folder that already holds a slide. Elsewhere is empty again after the move.
				string folder = Directory.CreateDirectory(Path.Combine(elsewhere, "case")).FullName;
				File.WriteAllText(Path.Combine(folder, "b.ndpi"), "slide");
				File.WriteAllText(Path.Combine(folder, "notes.txt"), "no slide");
				Directory.Move(folder, Path.Combine(watched, "case"));

				// two slides: each raises QueueChanged once when queued and once when it leaves the queue
				TestHost.WaitFor(() => changes == 4 && application.NumProcesses == 0);
				// A refused licence leads to the ProductActivation screen, with the product name
				// "Scan Connect" as its argument.
				Assert.Equal("ProductActivation", host.Current.GetType().Name);
				Assert.Equal("Scan Connect", host.Window.CurrentArgument);
				Assert.Empty(Directory.GetFileSystemEntries(elsewhere));
				// Waiting and pumping once more lets any late event arrive. A slide detected twice
				// would push the count above 4.
				Thread.Sleep(1500);
				TestHost.Pump();
				Assert.Equal(4, changes);
				// Back returns from the activation screen to the Scan Connect screen.
				host.Click("Back");
				Assert.IsType<ScanConnect>(host.Current);
			}
		}

		[Fact]
		public void QueueAndLogComeBackForTheSameId()
		{
			// A new Guid keeps state saved by other runs out of this application.
			string id = Guid.NewGuid().ToString();
			Application application = new Application(ProcessingChain.Empty, id);
			application.WatchedPath = watched;
			application.Enqueue(Path.Combine(watched, "a.svs"));
			// The message holds a tab, a newline and a backslash, so reading it back unchanged
			// shows the stored log escapes and restores all three.
			application.Log.Append("a.svs", "Test", Log.Warning, "line\twith tab\nand \\ newline");

			// A second Application with the same id must read back the queued slide and the log
			// entry, with the timestamp unchanged.
			Application restarted = new Application(ProcessingChain.Empty, id);
			Assert.Equal(1, restarted.NumProcesses);
			Log.Entry entry = restarted.Log.ToArray().Single();
			Assert.Equal(new[] { "a.svs", "Test", "Warning", "line\twith tab\nand \\ newline" }, new[] { entry.Wsi, entry.Source, entry.Status, entry.Message });
			Assert.Equal(application.Log.ToArray()[0].Timestamp, entry.Timestamp);
			// A fresh id starts with an empty queue, so the saved state is kept per id and not
			// shared.
			Assert.Equal(0, new Application(ProcessingChain.Empty, Guid.NewGuid().ToString()).NumProcesses);
		}

		[Fact]
		public void StoppingABusyApplicationAsksAndTheProgramDoesNotCloseOverQueuedSlides()
		{
			using (TestHost host = new TestHost())
			{
				Application application = AddWatching(host);
				host.Click("Start");
				// queued on the UI thread: the worker cannot drop it before this thread pumps messages again
				application.Enqueue(Path.Combine(watched, "a.svs"));
				// Closing is refused while a slide is queued: the window is not disposed and the
				// Scan Connect screen stays.
				host.Window.Close();
				Assert.False(host.Window.IsDisposed);
				Assert.IsType<ScanConnect>(host.Current);

				// Stop asks first and names the queued count. No leaves watching on, and Yes turns
				// it off but keeps the slide queued, so the count stays 1.
				host.Click("Stop");
				Assert.Equal("1 slide(s) are still waiting to be processed. Do you really want to stop?", TestHost.Find<System.Windows.Forms.Label>(host.Current.Control).Text);
				host.Click("No");
				Assert.True(application.Enabled);
				host.Click("Stop");
				host.Click("Yes");
				Assert.False(application.Enabled);
				Assert.Equal(1, application.NumProcesses);
				Assert.Equal("Watching stopped.", application.Log.ToArray().Last().Message);
			}
		}
	}
}
