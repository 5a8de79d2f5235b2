using System;

namespace BriraRa.VMScanConnect
{
	/// <summary>
	///     Asks for the task of a full type name; the handler sets <see cref="Task" />.
	/// </summary>
	public class TaskResolveEventArgs : EventArgs
	{
		public TaskResolveEventArgs(string name)
		{
			this.Name = name;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Stays null until a handler sets it; Name is fixed at construction.
		/// </summary>
		public Task Task { get; set; }
	}
}
