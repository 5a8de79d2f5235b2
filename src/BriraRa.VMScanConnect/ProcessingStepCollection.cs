/*
 * Ordered, typed list that holds the steps of a ProcessingChain.
 */
using SharpAccessory.Collections;

namespace BriraRa.VMScanConnect
{
	public sealed class ProcessingStepCollection : Collection <ProcessingStep>
	{
		public ProcessingStepCollection ()
		{
		}
	}
}
