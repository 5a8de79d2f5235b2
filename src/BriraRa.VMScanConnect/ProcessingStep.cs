/*
 * Describes one step of a chain: a name, a task string, an ordered list of named arguments, and an
 * error treatment that is Retry unless set otherwise. The argument list is created by the
 * constructor and has no setter, so callers change it in place. The constructor copies the passed
 * pairs into it.
 */
using SharpAccessory.Collections;

namespace BriraRa.VMScanConnect
{
	public class ProcessingStep
	{
		private ErrorTreatment errorTreatment;
		private KeyValueCollection arguments;
		private string name;
		private string task;
		
		public ErrorTreatment ErrorTreatment
		{
			get
			{
				return this.errorTreatment;
			}
			set
			{
				this.errorTreatment = value;
			}
		}
		
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public virtual string Task
		{
			get { return this.task; }
			set { this.task = value; }
		}
		
		public virtual KeyValueCollection Arguments
		{
			get
			{
				return this.arguments;
			}
		}

		public ProcessingStep (string name, string task)
			: this (name, task, new KeyValuePair[0])
		{
		}
		
		public ProcessingStep (string name, string task, KeyValuePair[] arguments)
		{
			this.name = name;
			this.task = task;
			this.arguments = new KeyValueCollection ();
			this.arguments.AddRange (arguments);
			this.errorTreatment = ErrorTreatment.Retry;
		}
		
		public static ProcessingStep Empty
		{
			get { return new ProcessingStep ("", ""); }
		}
	}
}
