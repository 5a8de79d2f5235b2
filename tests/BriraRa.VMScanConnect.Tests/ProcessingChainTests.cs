/*
 * Checks ProcessingChain storage: a three-step chain written to a buffer and to a temp file reads
 * back the same names, tasks, error treatments and arguments, including quotes, angle brackets and
 * ampersands. Content that is not a chain raises one fixed message, and an unknown version still
 * loads but has IsWellKnownVersion false.
 */
using System;
using System.IO;
using System.Text;
using BriraRa.VMScanConnect;
using SharpAccessory.Collections;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriraRa.VMScanConnect.Tests
{
	public class ProcessingChainTests
	{
		[Fact]
		public void StepsArgumentsAndErrorTreatmentsSurviveBufferAndFile()
		{
			ProcessingChain chain = ProcessingChain.Empty;
			ProcessingStep copy = new ProcessingStep("Copy to archive", "BriraRa.VMScanConnect.Tasks.Copy",
				new[] { new KeyValuePair("DestinationPath", "/archive/%year%"), new KeyValuePair("Note", "a \"quoted\" <value> & more") });
			copy.ErrorTreatment = ErrorTreatment.Ignore;
			ProcessingStep wait = new ProcessingStep("Wait", "BriraRa.VMScanConnect.Tasks.Timeout");
			wait.ErrorTreatment = ErrorTreatment.Cancel;
			chain.ProcessingSteps.Add(copy);
			chain.ProcessingSteps.Add(wait);
			chain.ProcessingSteps.Add(new ProcessingStep("Index", "BriraRa.VMScanConnect.Tasks.DssIndexing"));

			// The Guid keeps the file name unique; finally deletes the file even when an assertion
			// fails.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ProcessingChain.FileExtension);
			try
			{
				chain.SaveToFile(file);
				foreach (ProcessingChain loaded in new[] { ProcessingChain.FromBuffer(chain.SaveToBuffer()), ProcessingChain.FromFile(file) })
				{
					Assert.True(loaded.IsWellKnownVersion);
					Assert.Equal(3, loaded.ProcessingSteps.Count);
					Assert.Equal(new[] { "Copy to archive", "Wait", "Index" }, loaded.ProcessingSteps.ConvertAll(s => s.Name));
					Assert.Equal("BriraRa.VMScanConnect.Tasks.Timeout", loaded.ProcessingSteps[1].Task);
					// The third step's treatment was never set and reads back as Retry.
					Assert.Equal("Ignore Cancel Retry", string.Join(" ", loaded.ProcessingSteps.ConvertAll(s => s.ErrorTreatment)));
					Assert.Equal("/archive/%year%", loaded.ProcessingSteps[0].Arguments["DestinationPath"]);
					Assert.Equal("a \"quoted\" <value> & more", loaded.ProcessingSteps[0].Arguments["Note"]);
					Assert.Empty(loaded.ProcessingSteps[2].Arguments);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// The rows are not XML, XML with a different root element, and a step with no Task
		/// attribute; Assert.Throws requires the exact type Exception.
		/// </summary>
		[Theory]
		[InlineData("this is no XML")]
		[InlineData("<?xml version=\"1.0\"?><Something Version=\"1.0\"/>")]
		[InlineData("<?xml version=\"1.0\"?><BriraRa.ScanConnect.ProcessingChain Version=\"1.0\"><ProcessingStep Name=\"x\" ErrorTreatment=\"Ignore\"/></BriraRa.ScanConnect.ProcessingChain>")]
		public void WhatIsNotAChainIsReportedCorrupt(string content)
		{
			Exception e = Assert.Throws<Exception>(() => ProcessingChain.FromBuffer(Encoding.UTF8.GetBytes(content)));
			Assert.Equal("The processing chain is corrupt and cannot be read.", e.Message);
		}

		[Fact]
		public void UnknownVersionIsReadAndFlagged()
		{
			string xml = "<?xml version=\"1.0\"?><BriraRa.ScanConnect.ProcessingChain Version=\"2.3\"><ProcessingStep Name=\"Wait\" Task=\"T\" ErrorTreatment=\"Retry\"><Argument Name=\"Seconds\" Value=\"5\"/></ProcessingStep></BriraRa.ScanConnect.ProcessingChain>";
			ProcessingChain chain = ProcessingChain.FromBuffer(Encoding.UTF8.GetBytes(xml));
			Assert.False(chain.IsWellKnownVersion);
			Assert.Equal("5", chain.ProcessingSteps[0].Arguments["Seconds"]);
		}
	}
}
