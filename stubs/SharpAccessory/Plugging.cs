// Stand-in for SharpAccessory.GenericBusinessClient.Plugging: the plugin base of the Generic Business Client
// and what the host hands its plugins (configuration, show/hide arguments, homepage entry).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SharpAccessory.GenericBusinessClient;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.VisualComponents;

namespace SharpAccessory.GenericBusinessClient.Plugging
{
	/// <summary>A screen of the host: its view is Control, the host shows one plugin at a time.</summary>
	public abstract class Plugin : VisualComponent
	{
		private readonly Panel control = new Panel();
		private string text;

		internal HostWindow Host { get; set; }

		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				if (Host != null && Host.CurrentPlugin == this)
					Host.Text = value;
			}
		}

		public Panel Control
		{
			get { return control; }
		}

		public Configuration Configuration { get; } = new Configuration();

		protected void ShowPlugin(string name)
		{
			ShowPlugin(name, null);
		}

		protected void ShowPlugin(string name, object argument)
		{
			Host.ShowPlugin(name, argument);
		}

		protected Plugin FindPlugin(string name)
		{
			return Host.FindPlugin(name);
		}

		protected Plugin[] FindPlugins(Type type)
		{
			return Host.FindPlugins(type);
		}

		protected internal virtual void OnLoad(EventArgs e) { }

		protected internal virtual void OnReady(EventArgs e) { }

		protected internal virtual void OnShow(ShowEventArgs e) { }

		protected internal virtual void OnHide(HideEventArgs e) { }

		protected internal virtual void OnRelease(EventArgs e) { }

		protected internal virtual void OnProgramClosing(CancelEventArgs e) { }

		protected internal virtual void OnPreviewCmdKey(KeyEventArgs e) { }

		protected internal virtual ToolButton[] GetToolButtons()
		{
			return new ToolButton[0];
		}

		protected internal virtual HomepageInfo GetHomepageInfo()
		{
			return null;
		}
	}

	/// <summary>A plugin's settings; the host loads them before OnLoad and saves them after OnRelease.</summary>
	public sealed class Configuration
	{
		internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

		public string this[string key]
		{
			get
			{
				string value;
				return Values.TryGetValue(key, out value) ? value : null;
			}
		}

		public int TryParseInt(string key, int defaultValue)
		{
			int value;
			return int.TryParse(this[key], out value) ? value : defaultValue;
		}

		public void SetValue(string key, string value)
		{
			Values[key] = value;
		}
	}

	public sealed class ShowEventArgs : EventArgs
	{
		public object Argument { get; private set; }

		/// <summary>The full type name of the plugin shown before, or null.</summary>
		public string PreviousPlugin { get; private set; }

		public ShowEventArgs(object argument, string previousPlugin)
		{
			Argument = argument;
			PreviousPlugin = previousPlugin;
		}
	}

	public sealed class HideEventArgs : EventArgs
	{
	}

	/// <summary>A plugin's entry on the host's homepage.</summary>
	public sealed class HomepageInfo
	{
		public string Name { get; set; }

		public string ToolTipText { get; set; }

		public int Index { get; set; }

		public static HomepageInfo Empty
		{
			get { return new HomepageInfo(); }
		}
	}

	public sealed class PluginNotFoundException : Exception
	{
		public PluginNotFoundException(string name)
			: base("Plugin not found: " + name)
		{
		}
	}
}
