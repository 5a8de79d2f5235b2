// Stand-in for the default plugins the Generic Business Client brings: message, text input and folder
// dialogs shown in the window like any plugin (answered by tool buttons), and product activation.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpAccessory.GenericBusinessClient.Plugging;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.VisualComponents;

namespace SharpAccessory.GenericBusinessClient.DefaultPlugins
{
	public delegate void DialogFollowUp(DialogResult result, object data, object userState);

	[Flags]
	public enum DialogButtons
	{
		OK = 1,
		Yes = 2,
		No = 4,
		YesNo = Yes | No
	}

	public class DialogParameters
	{
		public string Text { get; set; }

		public DialogButtons Buttons { get; set; }

		/// <summary>Called with the answer; the dialog plugin does not go back by itself.</summary>
		public DialogFollowUp FollowUp { get; set; }
	}

	public class MessageDialogParameters : DialogParameters
	{
		public string Message { get; set; }

		public static MessageDialogParameters Default
		{
			get { return new MessageDialogParameters { Buttons = DialogButtons.OK }; }
		}
	}

	public class StringInputDialogParameters : DialogParameters
	{
		public string Label { get; set; }

		public string Input { get; set; }

		public static StringInputDialogParameters Default
		{
			get { return new StringInputDialogParameters { Input = "" }; }
		}
	}

	public class FolderBrowserDialogParameters : DialogParameters
	{
		public DirectoryInfo SelectedPath { get; set; }

		public static FolderBrowserDialogParameters Default
		{
			get { return new FolderBrowserDialogParameters(); }
		}
	}

	/// <summary>Shows its parameters and a tool button per answer; an answer calls the parameters' FollowUp.</summary>
	public abstract class DialogPlugin : Plugin
	{
		private ToolButton[] buttons = new ToolButton[0];

		protected internal override void OnShow(ShowEventArgs e)
		{
			base.OnShow(e);
			DialogParameters parameters = (DialogParameters)e.Argument;
			Text = parameters.Text;
			Show(parameters);
			buttons = GetAnswers(parameters).Select(result =>
			{
				ToolButton button = new ToolButton { Text = result.ToString() };
				button.Click += delegate { parameters.FollowUp(result, result == DialogResult.OK ? GetData() : null, null); };
				return button;
			}).ToArray();
		}

		protected internal override ToolButton[] GetToolButtons()
		{
			return buttons;
		}

		protected abstract void Show(DialogParameters parameters);

		protected virtual DialogResult[] GetAnswers(DialogParameters parameters)
		{
			return new[] { DialogResult.OK, DialogResult.Cancel };
		}

		protected virtual object GetData()
		{
			return null;
		}
	}

	public sealed class MessageDialog : DialogPlugin
	{
		private readonly Label lblMessage = new Label { Dock = DockStyle.Fill, Padding = new Padding(20), Font = new Font(FontFamily.GenericSansSerif, 11) };

		public MessageDialog()
		{
			lblMessage.Parent = Control;
		}

		protected override void Show(DialogParameters parameters)
		{
			lblMessage.Text = ((MessageDialogParameters)parameters).Message;
		}

		protected override DialogResult[] GetAnswers(DialogParameters parameters)
		{
			return new[] { DialogButtons.OK, DialogButtons.Yes, DialogButtons.No }
				.Where(b => (parameters.Buttons & b) != 0)
				.Select(b => (DialogResult)Enum.Parse(typeof(DialogResult), b.ToString())).ToArray();
		}
	}

	public sealed class StringInputDialog : DialogPlugin
	{
		private readonly Label lblInput = new Label { Dock = DockStyle.Top };
		private readonly TextBox tbInput = new TextBox { Dock = DockStyle.Top };

		public StringInputDialog()
		{
			Control.Padding = new Padding(20);
			tbInput.Parent = Control;
			lblInput.Parent = Control;
		}

		protected override void Show(DialogParameters parameters)
		{
			lblInput.Text = ((StringInputDialogParameters)parameters).Label;
			tbInput.Text = ((StringInputDialogParameters)parameters).Input;
		}

		protected override object GetData()
		{
			return tbInput.Text;
		}
	}

	public sealed class FolderBrowserDialog : DialogPlugin
	{
		private readonly FolderBrowserBar fbbPath = new FolderBrowserBar { Dock = DockStyle.Top };

		public FolderBrowserDialog()
		{
			Control.Padding = new Padding(20);
			fbbPath.Parent = Control;
		}

		protected override void Show(DialogParameters parameters)
		{
			fbbPath.SelectedPath = ((FolderBrowserDialogParameters)parameters).SelectedPath;
		}

		protected override object GetData()
		{
			if (fbbPath.IsTextBoxVisible)
				fbbPath.HideTextBox(false);
			return fbbPath.SelectedPath;
		}
	}

	/// <summary>Says that the product (the argument) is not licensed; it offers no way to license it and goes back.</summary>
	public sealed class ProductActivation : Plugin
	{
		private readonly Label lblMessage = new Label { Dock = DockStyle.Fill, Padding = new Padding(20), Font = new Font(FontFamily.GenericSansSerif, 11) };
		private readonly ToolButton tbBack = new ToolButton { Text = "Back" };
		private string previous;

		public ProductActivation()
		{
			Text = "Product Activation";
			lblMessage.Parent = Control;
			tbBack.Click += delegate { ShowPlugin(previous); };
		}

		protected internal override void OnShow(ShowEventArgs e)
		{
			base.OnShow(e);
			if (e.PreviousPlugin != GetType().FullName)
				previous = e.PreviousPlugin;
			lblMessage.Text = e.Argument + " is not licensed. This copy cannot be activated here.";
		}

		protected internal override ToolButton[] GetToolButtons()
		{
			return new[] { tbBack };
		}
	}
}
