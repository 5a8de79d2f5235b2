// The start: opens the Generic Business Client stand-in with the VM Scan Connect plug-in.
using System;
using System.Windows.Forms;
using BriraRa.VMScanConnect;
using SharpAccessory.GenericBusinessClient;

static class Program
{
	[STAThread]
	static void Main()
	{
		System.Windows.Forms.Application.Run(new HostWindow(typeof(ScanConnect).Assembly));
	}
}
