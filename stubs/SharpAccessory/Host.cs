// Plain stand-in for SharpAccessory's Generic Business Client, the host program that loads the plug-in:
// a window that creates every plugin of the plug-in's assembly (and its own default plugins), shows one
// at a time with its tool buttons, and keeps each plugin's configuration in a file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SharpAccessory.Data.Tables;
using SharpAccessory.GenericBusinessClient.Plugging;

namespace SharpAccessory.GenericBusinessClient
{
	public class HostWindow : Form
	{
		private readonly List<Plugin> plugins;
		private readonly ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top, ImageScalingSize = new Size(24, 24) };
		private readonly Panel view = new Panel { Dock = DockStyle.Fill };

		public Plugin CurrentPlugin { get; private set; }

		public object CurrentArgument { get; private set; }

		public HostWindow(Assembly pluginAssembly)
		{
			Text = "Generic Business Client";
			Size = new Size(900, 650);
			KeyPreview = true;
			Controls.Add(view);
			Controls.Add(toolStrip);
			plugins = pluginAssembly.GetTypes().Concat(typeof(HostWindow).Assembly.GetTypes())
				.Where(t => typeof(Plugin).IsAssignableFrom(t) && !t.IsAbstract)
				.Select(t => (Plugin)Activator.CreateInstance(t)).ToList();
			foreach (Plugin plugin in plugins)
				plugin.Host = this;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (Plugin plugin in plugins)
			{
				string file = GetConfigurationFile(plugin);
				if (File.Exists(file))
					foreach (DataField field in DataTable.FromFile(file, DataTableFormatInfo.Default).DataSets.SelectMany(ds => ds.DataFields))
						plugin.Configuration.SetValue(field.Name, field.Text);
			}
			foreach (Plugin plugin in plugins)
				plugin.OnLoad(EventArgs.Empty);
			foreach (Plugin plugin in plugins)
				plugin.OnReady(EventArgs.Empty);
			Plugin home = plugins.Where(p => p.GetHomepageInfo() != null).OrderBy(p => p.GetHomepageInfo().Index).First();
			ShowPlugin(home.GetType().FullName, null);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			foreach (Plugin plugin in plugins)
				plugin.OnProgramClosing(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			foreach (Plugin plugin in plugins)
			{
				plugin.OnRelease(EventArgs.Empty);
				DataTable table = DataTable.Empty;
				DataSet ds = new DataSet(table);
				foreach (KeyValuePair<string, string> value in plugin.Configuration.Values)
					ds.DataFields.Add(new DataField(ds, value.Key, value.Value));
				table.DataSets.Add(ds);
				table.SaveToFile(GetConfigurationFile(plugin), DataTableFormatInfo.Default);
			}
			base.OnFormClosed(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (CurrentPlugin != null)
				CurrentPlugin.OnPreviewCmdKey(e);
			if (!e.Handled)
				base.OnKeyDown(e);
		}

		/// <summary>Shows the plugin named by its full or bare type name; called off the UI thread, it is done on it.</summary>
		public void ShowPlugin(string name, object argument)
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() => ShowPlugin(name, argument)));
				return;
			}
			Plugin next = FindPlugin(name);
			string previous = null;
			if (CurrentPlugin != null)
			{
				previous = CurrentPlugin.GetType().FullName;
				CurrentPlugin.OnHide(new HideEventArgs());
			}
			view.Controls.Clear();
			next.Control.Dock = DockStyle.Fill;
			view.Controls.Add(next.Control);
			CurrentPlugin = next;
			CurrentArgument = argument;
			next.OnShow(new ShowEventArgs(argument, previous));
			toolStrip.Items.Clear();
			toolStrip.Items.AddRange(next.GetToolButtons());
			Text = next.Text;
		}

		public Plugin FindPlugin(string name)
		{
			Plugin plugin = plugins.FirstOrDefault(p => p.GetType().FullName == name || p.GetType().Name == name);
			if (plugin == null)
				throw new PluginNotFoundException(name);
			return plugin;
		}

		public Plugin[] FindPlugins(Type type)
		{
			return plugins.Where(type.IsInstanceOfType).ToArray();
		}

		private static string GetConfigurationFile(Plugin plugin)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GenericBusinessClient", plugin.GetType().FullName + ".config");
		}
	}
}
