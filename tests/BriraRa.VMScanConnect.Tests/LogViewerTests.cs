/*
 * Tests the log viewer through TestHost: listing entries, picking up an entry appended on another
 * thread, sorting by a column click, clearing, and keeping column width and sort order in a second
 * TestHost session.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class LogViewerTests : IDisposable
	{
		private readonly PluginFiles files = new PluginFiles();

		public void Dispose()
		{
			files.Dispose();
		}

		/// <summary>
		/// Column 1 holds the slide; the columns after it hold source, status and message.
		/// </summary>
		private static string[] Slides(ListView list)
		{
			return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
		}

		private static void ClickColumn(ListView list, int column)
		{
			// Calls the protected OnColumnClick through reflection to act like a click on the
			// column header.
			typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new ColumnClickEventArgs(column) });
		}

		[Fact]
		public void ShowsFollowsSortsAndClearsTheLogAndKeepsColumnsAndSortOrder()
		{
			using (TestHost host = new TestHost())
			{
				ScanConnectTests.Add(host, "Scanner");
				Application application = ScanConnectTests.Applications(host)[0];
				application.Log.Append("b.svs", "Copy", Log.Ok, "copied");
				application.Log.Append("a.svs", "Timeout", Log.Warning, "waited");
				host.Click("Show log");
				Assert.IsType<LogViewer>(host.Current);
				Assert.Equal("Scanner", host.Window.Text);
				ListView list = TestHost.Find<ListView>(host.Current.Control);
				Assert.Equal(new[] { "b.svs", "a.svs" }, Slides(list));
				Assert.Equal(new[] { "Copy", "Ok", "copied" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(2).Select(s => s.Text));

				// The viewer must show an entry appended on another thread; WaitFor polls until
				// the third row appears.
				Thread worker = new Thread(() => application.Log.Append("c.svs", "Copy", Log.Error, "failed"));
				worker.Start();
				TestHost.WaitFor(() => list.Items.Count == 3);
				// The first click sorts the slide column ascending, and a second click on the same
				// column reverses it.
				ClickColumn(list, 1);
				Assert.Equal(new[] { "a.svs", "b.svs", "c.svs" }, Slides(list));
				ClickColumn(list, 1);
				Assert.Equal(new[] { "c.svs", "b.svs", "a.svs" }, Slides(list));
				list.Columns[4].Width = 321;

				host.Click("Clear log");
				Assert.Empty(list.Items);
				Assert.Empty(application.Log.ToArray());
				host.Click("OK");
				Assert.IsType<ScanConnect>(host.Current);
			}
			// Entries appended as b, c, a show as c, b, a, so the descending sort and the 321
			// pixel width were restored.
			using (TestHost host = new TestHost())
			{
				Application application = ScanConnectTests.Applications(host)[0];
				foreach (string slide in new[] { "b.svs", "c.svs", "a.svs" })
					application.Log.Append(slide, "Copy", Log.Ok, "copied");
				host.List<ScanConnect>().SelectedIndex = 0;
				host.Click("Show log");
				ListView list = TestHost.Find<ListView>(host.Current.Control);
				Assert.Equal(new[] { "c.svs", "b.svs", "a.svs" }, Slides(list));
				Assert.Equal(321, list.Columns[4].Width);
			}
		}
	}
}
