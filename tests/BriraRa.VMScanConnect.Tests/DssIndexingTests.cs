/*
 * Tests the DssIndexing task against a local Dss test server, which records indexed paths and
 * accepts the token "secret", and against the nested Unavailable server. The editor test stores
 * the URL and token from two text boxes and checks that Execute sends the slide's full path with
 * no log entry. The refusal test checks that a wrong token and an unavailable server each produce
 * one error log entry and index nothing.
 */
using System.Linq;
using System.Net;
using System.Windows.Forms;
using BriraRa.VMScanConnect.Tasks;
using Servers;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class DssIndexingTests
	{
		/// <summary>
		/// Answers every request it handles with status 503 and an empty body; the base class gets
		/// a free port and "POST".
		/// </summary>
		private sealed class Unavailable : Server
		{
			public Unavailable() : base(FreePort(), "POST") { }

			protected override string Handle(HttpListenerRequest request, HttpListenerResponse response)
			{
				response.StatusCode = 503;
				return "";
			}
		}

		[Fact]
		public void EditorStoresUrlAndTokenAndExecutePostsTheSlidesPathToTheDss()
		{
			using (TempFolder temp = new TempFolder())
			using (Dss dss = new Dss(Server.FreePort(), "secret"))
			using (TestHost host = new TestHost())
			{
				ProcessingStep step = TestSlides.Edit<DssIndexing>(host, "DssUrl", "http://old/", "DssToken", "old");
				TextBox[] boxes = TestHost.All<TextBox>(host.Current.Control);
				Assert.Equal(new[] { "http://old/", "old" }, boxes.Select(b => b.Text));
				boxes[0].Text = dss.Url + "index?source=scanconnect";
				boxes[1].Text = "secret";
				TestSlides.Accept(host);
				Assert.Equal(dss.Url + "index?source=scanconnect", step.Arguments["DssUrl"]);
				Assert.Equal("secret", step.Arguments["DssToken"]);

				string wsi = TestSlides.File(temp.Path, "case1.svs");
				ProcessHandle process = TestSlides.Process(wsi);
				host.Plugin<DssIndexing>().Execute(new TaskExecutionParams(process, step.Arguments.ToArray(), step.Name));
				Assert.Equal(new[] { wsi }, dss.Index);
				Assert.Empty(process.Log.ToArray());
			}
		}

		[Fact]
		public void ARefusalIsLoggedAsFailed()
		{
			using (TempFolder temp = new TempFolder())
			using (Dss dss = new Dss(Server.FreePort(), "secret"))
			using (Unavailable unavailable = new Unavailable())
			{
				string wsi = TestSlides.File(temp.Path, "case1.svs");
				ProcessHandle process = TestSlides.Process(wsi);
				TestSlides.Execute(new DssIndexing(), process, TestSlides.Args("DssUrl", dss.Url + "index?source=scanconnect", "DssToken", "wrong"), "Index");
				TestSlides.Execute(new DssIndexing(), process, TestSlides.Args("DssUrl", unavailable.Url + "index?source=scanconnect", "DssToken", "secret"), "Index");
				Assert.Empty(dss.Index);
				// Both failures log the same fields; Source is the step name "Index" passed to
				// Execute.
				Assert.Equal(2, process.Log.ToArray().Length);
				foreach (Log.Entry entry in process.Log.ToArray())
					Assert.Equal(new[] { wsi, "Index", Log.Error, "The slide could not be indexed in the DSS." }, new[] { entry.Wsi, entry.Source, entry.Status, entry.Message });
			}
		}
	}
}
