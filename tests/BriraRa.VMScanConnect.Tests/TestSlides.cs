using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SharpAccessory.Collections;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	/// <summary>A folder of its own under the temp path, removed with everything in it on Dispose.</summary>
	internal sealed class TempFolder : IDisposable
	{
		/// <summary>
		/// The GUID in the name gives each instance its own folder, so tests that run in parallel
		/// never share files.
		/// </summary>
		public readonly string Path = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "VMScanConnectTask-" + Guid.NewGuid().ToString("N"))).FullName;

		public string Folder(string name)
		{
			return Directory.CreateDirectory(System.IO.Path.Combine(Path, name)).FullName;
		}

		public void Dispose()
		{
			// The check lets Dispose run twice, or after the folder is gone, without throwing.
			if (Directory.Exists(Path))
				Directory.Delete(Path, true);
		}
	}

	/// <summary>Slide files for the tasks, the task editors as ChainEditor opens them, and Execute as the application calls it.</summary>
	internal static class TestSlides
	{
		/// <summary>A one-file slide (e.g. .svs); its content is only read back by the tests.</summary>
		public static string File(string folder, string name, string content = "new")
		{
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, name);
			System.IO.File.WriteAllText(file, content);
			return file;
		}

		/// <summary>A MIRAX slide: &lt;id&gt;.mrxs with its data folder &lt;id&gt; beside it.</summary>
		public static string Mirax(string folder, string id, string content = "new")
		{
			// The data folder and its files are written before the .mrxs, and all three get the
			// same content so a test can tell a copied slide from a fresh one.
			File(Path.Combine(folder, id), "Slidedat.ini", content);
			File(Path.Combine(folder, id), "Data0000.dat", content);
			return File(folder, id + ".mrxs", content);
		}

		/// <summary>A tiled TIFF slide that OpenSlide reads (no objective power: the tasks see zoom 0.5).</summary>
		public static string Tiff(string file, int width, int height, Action<Graphics> draw)
		{
			// System.Drawing saves the bitmap untiled; tiffcp then rewrites it into the target
			// file as 256×256 tiles.
			string untiled = file + ".untiled.tif";
			using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					draw(g);
				}
				bitmap.Save(untiled, ImageFormat.Tiff);
			}
			using (System.Diagnostics.Process tiffcp = System.Diagnostics.Process.Start(new ProcessStartInfo("tiffcp", "-t -w 256 -l 256 \"" + untiled + "\" \"" + file + "\"") { UseShellExecute = false }))
			{
				// Waits for tiffcp to finish before its exit code is read and its source is
				// deleted.
				tiffcp.WaitForExit();
				Assert.Equal(0, tiffcp.ExitCode);
			}
			// Only the tiled file is kept, so Files lists no extra entry.
			System.IO.File.Delete(untiled);
			return file;
		}

		/// <summary>The files under a folder, relative to it with '/', sorted.</summary>
		public static string[] Files(string folder)
		{
			// The path must have no trailing separator: "/t/a/b.dat" under "/t" becomes "a/b.dat".
			// Ordinal sorting keeps the order independent of culture.
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal).ToArray();
		}

		public static KeyValuePair[] Args(params string[] keysAndValues)
		{
			// A trailing key without a value is dropped: five strings give two pairs.
			return Enumerable.Range(0, keysAndValues.Length / 2).Select(i => new KeyValuePair(keysAndValues[2 * i], keysAndValues[2 * i + 1])).ToArray();
		}

		public static ProcessHandle Process(string wsi)
		{
			return new ProcessHandle(new Log(), Path.GetDirectoryName(wsi), wsi);
		}

		/// <summary>Runs the task as the application does, with the step's arguments and name.</summary>
		public static void Execute(Task task, ProcessHandle process, IEnumerable<KeyValuePair> arguments, string step = "Step")
		{
			task.Execute(new TaskExecutionParams(process, arguments.ToArray(), step));
		}

		/// <summary>Opens the task's editor for a new step as ChainEditor does.</summary>
		public static ProcessingStep Edit<T>(TestHost host, params string[] keysAndValues) where T : Task
		{
			ProcessingStep step = new ProcessingStep("Edited step", typeof(T).FullName, Args(keysAndValues));
			host.Plugin<T>().EditArguments(step);
			// Lets the editor window open before it is checked.
			TestHost.Pump();
			Assert.Same(host.Plugin<T>(), host.Current);
			Assert.Equal("Edited step", host.Window.Text);
			return step;
		}

		public static void Accept(TestHost host)
		{
			host.Click("Accept");
			TestHost.Pump();
			Assert.IsType<ChainEditor>(host.Current);
		}
	}
}
