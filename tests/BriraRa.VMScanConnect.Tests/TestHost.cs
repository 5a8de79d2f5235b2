using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SharpAccessory.GenericBusinessClient;
using SharpAccessory.GenericBusinessClient.Plugging;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	/// <summary>The host stand-in opened with the plug-in's assembly, driven as a user would: tool buttons, context menus, dialogs.</summary>
	internal sealed class TestHost : IDisposable
	{
		/// <summary>
		/// Opening the host with ScanConnect's assembly loads the plug-ins under test.
		/// </summary>
		public readonly HostWindow Window = new HostWindow(typeof(ScanConnect).Assembly);

		static TestHost()
		{	// the host's plugin configurations go to a folder of the tests' own
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "VMScanConnectTests"));
		}

		public TestHost()
		{
			Window.Show();
			// The window's show and load messages are handled before a test drives it.
			Pump();
		}

		public Plugin Current
		{
			get { return Window.CurrentPlugin; }
		}

		public T Plugin<T>() where T : Plugin
		{
			return (T)Window.FindPlugin(typeof(T).FullName);
		}

		/// <summary>The controls of a type under a parent, depth first in the order they were added.</summary>
		public static T[] All<T>(Control parent) where T : Control
		{
			return parent.Controls.Cast<Control>().SelectMany(c => (c is T ? new[] { (T)c } : new T[0]).Concat(All<T>(c))).ToArray();
		}

		/// <summary>The first control of a type among the parent's own controls, else deeper.</summary>
		public static T Find<T>(Control parent) where T : Control
		{
			return parent.Controls.OfType<T>().FirstOrDefault() ?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
		}

		public ToolStripItem ToolButton(string text)
		{
			// Single fails when the tool strip or the button is missing or found twice, so a
			// renamed button stops the test at once.
			return Window.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == text);
		}

		public void Click(string toolButton)
		{
			ToolButton(toolButton).PerformClick();
		}

		/// <summary>Clicks a context menu item of the current plugin's list, by its text, in sub menus too.</summary>
		public void Menu(params string[] path)
		{
			ToolStripItemCollection items = Find<ListBox>(Current.Control).ContextMenuStrip.Items;
			ToolStripMenuItem item = null;
			foreach (string text in path)
			{
				item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
				items = item.DropDownItems;
			}
			// PerformClick does nothing on a disabled item, so without this check a click could be
			// skipped silently.
			Assert.True(item.Enabled, path.Last() + " is disabled");
			item.PerformClick();
		}

		/// <summary>Answers the StringInputDialog shown with OK.</summary>
		public void Input(string text)
		{
			Assert.Equal("StringInputDialog", Current.GetType().Name);
			Find<TextBox>(Current.Control).Text = text;
			Click("OK");
		}

		public static void Pump()
		{
			// Several rounds are run, because handling one message can post more.
			for (int i = 0; i < 5; i++)
				System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Checks every 20 ms and pumps messages in between, so that calls marshalled to the UI
		/// thread complete. Fails after 15 s by default.
		/// </summary>
		public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
				Pump();
				Thread.Sleep(20);
			}
		}

		public ListBox List<T>() where T : Plugin
		{
			return Find<ListBox>(Plugin<T>().Control);
		}

		public void Dispose()
		{
			// Running applications are stopped before the window closes so their watching does not
			// carry over into the next test.
			foreach (Application application in List<ScanConnect>().Items)
				application.Stop();
			Window.Close();
			Window.Dispose();
		}
	}

	/// <summary>Moves the plug-in's own files under CommonApplicationData (config.dat, queues, logs) aside for a test and back after it.</summary>
	internal sealed class PluginFiles : IDisposable
	{
		private static readonly string Root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		/// <summary>
		/// A unique folder per instance, so nested or repeated uses never share a backup.
		/// </summary>
		private readonly string backup = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public PluginFiles()
		{
			Directory.CreateDirectory(backup);
			// Each test starts without the saved applications, queues or logs of earlier runs or
			// of a real installation.
			foreach (string file in Own())
				File.Move(file, Path.Combine(backup, Path.GetFileName(file)));
		}

		public static string Config
		{
			get { return Root + "\\BriraRa\\VM Scan Connect\\config.dat"; }
		}

		private static string[] Own()
		{	// the plug-in's Windows-style paths name files in the parent folder of CommonApplicationData here
			return Directory.GetFiles(Path.GetDirectoryName(Config)).Where(f => f.StartsWith(Root + "\\BriraRa\\VM Scan Connect\\") || f.StartsWith(Root + "\\VMscope\\VM Scan Connect\\")).ToArray();
		}

		public void Dispose()
		{
			// The test's files are deleted first, because File.Move throws when the destination
			// already exists.
			foreach (string file in Own())
				File.Delete(file);
			foreach (string file in Directory.GetFiles(backup))
				File.Move(file, Path.Combine(Path.GetDirectoryName(Config), Path.GetFileName(file)));
			Directory.Delete(backup);
		}
	}
}
