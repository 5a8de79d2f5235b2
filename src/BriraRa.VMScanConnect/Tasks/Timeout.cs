/*
 * Pauses a processing chain for a configured number of seconds, and provides an editor for that
 * number. Execute reads Seconds from the arguments and skips the wait for values outside 1–3600.
 * Otherwise it sleeps in 100 ms slices, so a cancellation request on the process ends the wait
 * within about a tenth of a second. OnShow loads the value into a spinner limited to 0–3600, and
 * AcceptGoBack writes it back as text before returning to the chain editor.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SharpAccessory;
using SharpAccessory.Collections;
using SharpAccessory.GenericBusinessClient.Plugging;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.IO;
using SharpAccessory.Resources;
using SharpAccessory.VisualComponents;

namespace BriraRa.VMScanConnect.Tasks
{
	public sealed class Timeout : Task
	{
		private const string DefaultText = nameof(Timeout) + "." + nameof(DefaultText);
		private const string Seconds = nameof(Timeout) + "." + nameof(Seconds);
		private const string Accept = nameof(Timeout) + "." + nameof(Accept);
		private const string Cancel = nameof(Timeout) + "." + nameof(Cancel);

		private NumericUpDown nudSeconds;

		#region ToolButtons
		private ToolButton tbAccept;
		private ToolButton tbCancel;
		#endregion

		private Label lblWatermark;

		private Label lblSeconds;
		private Panel pnlClient;

		/// <summary>
		/// Set only by OnShow, and written back by AcceptGoBack; it is null until OnShow receives a
		/// collection.
		/// </summary>
		private KeyValueCollection arguments;

		public Timeout()
		{
			Icon = TangoIconSet.LoadIcon(TangoIcon.AppointmentSoon);
			Name = Internals.Strings[DefaultText];
			Control.DockPadding.All = (int)(3 * VisualComponent.OptimalScalingFactor);

			#region ToolButtons
			tbCancel = new ToolButton();
			tbCancel.Image = SharpAccessoryIconSet.LoadIcon(
				SharpAccessoryIcon.Cancel);
			tbCancel.Text = Internals.Strings[Cancel];
			tbCancel.Click += (sender, e) =>
			{
				ShowPlugin("ChainEditor");
			};

			tbAccept = new ToolButton();
			tbAccept.Image = SharpAccessoryIconSet.LoadIcon(
				SharpAccessoryIcon.Accept);
			tbAccept.Text = Internals.Strings[Accept];
			tbAccept.Click += (sender, e) =>
			{
				AcceptGoBack();
			};
			#endregion

			pnlClient = new Panel();
			pnlClient.BorderStyle = BorderStyle.FixedSingle;
			pnlClient.BackColor = Color.White;
			pnlClient.Dock = DockStyle.Fill;
			pnlClient.Parent = Control;

			lblSeconds = new Label();
			lblSeconds.Text = Internals.Strings[Seconds];
			lblSeconds.SetBounds(18, 24, 152, 15);
			lblSeconds.Parent = pnlClient;

			nudSeconds = new NumericUpDown();
			nudSeconds.SetBounds(20, 40, 150, 20);
			nudSeconds.Parent = pnlClient;
			// Maximum is set before Value, because a NumericUpDown throws when Value falls outside
			// its range; the default 5 shows only until OnShow replaces it.
			nudSeconds.Maximum = 3600;
			nudSeconds.Minimum = 0;
			nudSeconds.Value = 5;

			lblWatermark = new Label();
			lblWatermark.Padding = new Padding((int)(10 *
				VisualComponent.OptimalScalingFactor));
			lblWatermark.Text = Internals.Strings[DefaultText];
			lblWatermark.Font = new Font("Microsoft Sans Serif", 36);
			lblWatermark.TextAlign = ContentAlignment.BottomRight;
			lblWatermark.ForeColor = Color.LightGray;
			lblWatermark.Dock = DockStyle.Fill;
			lblWatermark.Parent = pnlClient;
		}

		public override void EditArguments(ProcessingStep processingStep)
		{
			Text = processingStep.Name;
			ShowPlugin(GetType().FullName, processingStep.Arguments);
		}

		public override void Execute(TaskExecutionParams p)
		{
			// 0 is the fallback value, and the range check below treats it as no wait.
			int sec = p.Arguments.TryParseInt("Seconds", 0);

			// Values above 3600 are skipped entirely rather than clamped, and so are zero and
			// negative values.
			if ((sec > 0) && (sec <= 3600))
			{
				// For example, 5 seconds gives 50 slices of 100 ms each.
				int n = 10 * sec;

				for (int i = 0; i < n; i++)
				{
					// Cancellation is checked before every slice, and the loop ends quietly with
					// no log entry or exception.
					if (p.Process.IsCancellationPending)
						break;
					Thread.Sleep(100);
				}
			}
		}

		protected override void OnShow(ShowEventArgs e)
		{
			base.OnShow(e);

			if (e.Argument is KeyValueCollection)
			{
				arguments = (KeyValueCollection)e.Argument;
				try
				{
					// A value that is not an integer, or that lies outside 0–3600 and is refused
					// by the spinner, ends in the catch and shows 0 rather than the default 5.
					nudSeconds.Value = Int32.Parse(arguments["Seconds"]);
				}
				catch (Exception)
				{
					nudSeconds.Value = 0;
				}
			}
		}

		protected override ToolButton[] GetToolButtons()
		{	// return tool buttons
			return new ToolButton[]
			{
				tbCancel,
				tbAccept
			};
		}

		private void AcceptGoBack()
		{   // save arguments
			if (arguments != null)
			{
				// With no decimal places, the text is a plain integer such as "5", which Execute
				// and OnShow can parse back.
				arguments["Seconds"] = nudSeconds.Value.ToString();
			}
			ShowPlugin("ChainEditor");
		}
	}
}
