/*
 * Checks the Timeout task two ways: through the host, where its editor loads and rewrites the
 * step's Seconds argument before Execute runs with it, and directly, where raising the slide's
 * cancellation flag from another thread cuts a long wait short.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Timeout = BriraRa.VMScanConnect.Tasks.Timeout;

namespace BriraRa.VMScanConnect.Tests
{
	public class TimeoutTests
	{
		[Fact]
		public void EditorStoresTheSecondsAndExecuteWaitsThatLong()
		{
			using (TestHost host = new TestHost())
			{
				ProcessingStep step = TestSlides.Edit<Timeout>(host, "Seconds", "3");
				NumericUpDown seconds = TestHost.Find<NumericUpDown>(host.Current.Control);
				Assert.Equal(3, seconds.Value);
				// Changing 3 to 1 proves that Accept stores the editor's value, not the step's
				// original argument.
				seconds.Value = 1;
				TestSlides.Accept(host);
				Assert.Equal("1", step.Arguments["Seconds"]);

				Stopwatch watch = Stopwatch.StartNew();
				host.Plugin<Timeout>().Execute(new TaskExecutionParams(TestSlides.Process("/scans/case1.svs"), step.Arguments.ToArray(), step.Name));
				// One second with about 10 ms of timer slack below and generous headroom above.
				Assert.InRange(watch.ElapsedMilliseconds, 990, 2500);
			}
		}

		[Fact]
		public void CancellingTheSlideEndsTheWaitEarly()
		{
			ProcessHandle process = TestSlides.Process("/scans/case1.svs");
			new System.Threading.Thread(() =>
			{
				System.Threading.Thread.Sleep(300);
				process.IsCancellationPending = true;
			}).Start();
			Stopwatch watch = Stopwatch.StartNew();
			TestSlides.Execute(new Timeout(), process, TestSlides.Args("Seconds", "60"));
			// The flag is raised after 300 ms, so the wait must end well before the requested 60
			// seconds.
			Assert.InRange(watch.ElapsedMilliseconds, 290, 2000);
		}
	}
}
