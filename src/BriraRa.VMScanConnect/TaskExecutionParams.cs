using SharpAccessory.Collections;

namespace BriraRa.VMScanConnect
{
	/// <summary>
	///     What a task's execution gets: the slide's process, the step's arguments and the step's name.
	/// </summary>
	public sealed class TaskExecutionParams
	{
		private readonly KeyValueCollection arguments;

		private readonly ProcessHandle process;

		private readonly string name;

		public TaskExecutionParams(ProcessHandle process, KeyValuePair[] arguments, string name)
		{
			this.process = process;
			// Arguments is a collection of its own, so keys added or removed through it never
			// change the passed array.
			this.arguments = new KeyValueCollection();
			this.arguments.AddRange(arguments);
			this.name = name;
		}

		public ProcessHandle Process
		{
			get { return this.process; }
		}

		public KeyValueCollection Arguments
		{
			get { return this.arguments; }
		}

		public string Name
		{
			get { return this.name; }
		}
	}
}
