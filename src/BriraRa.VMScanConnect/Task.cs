using System.Drawing;
using SharpAccessory.GenericBusinessClient.Plugging;

namespace BriraRa.VMScanConnect
{
	/// <summary>
	///     A step type of the processing chain: the host creates one of each, ChainEditor offers them,
	///     the application executes them by their full type name.
	/// </summary>
	public abstract class Task : Plugin
	{
		/// <summary>
		///     The icon shown beside the step in the chain editor.
		/// </summary>
		public Image Icon { get; set; }

		/// <summary>
		///     The task's display name, also the default name of a new step.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		///     Processes the slide of <paramref name="p" />; called from the application's worker thread.
		/// </summary>
		public abstract void Execute(TaskExecutionParams p);

		/// <summary>
		///     Shows the task's editor for the arguments of <paramref name="processingStep" />.
		/// </summary>
		public abstract void EditArguments(ProcessingStep processingStep);
	}
}
