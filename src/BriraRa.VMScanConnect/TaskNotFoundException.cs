using System;

namespace BriraRa.VMScanConnect
{
	/// <summary>
	///     Exception for a task type that no loaded task has.
	/// </summary>
	[Serializable]
	public class TaskNotFoundException : Exception
	{
		/// <summary>
		/// The name is appended as given; a null name leaves only the prefix text.
		/// </summary>
		public TaskNotFoundException(string name) : base("Task not found: " + name)
		{
		}
	}
}
