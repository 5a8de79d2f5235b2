/*
 * Holds an ordered list of processing steps and stores it as an XML file with the .scc extension.
 * Loading runs FromFile, FromBuffer, FromStream, FromXmlDoc, ParseXml and then ReadContent10, and
 * any load or parse failure becomes an Exception with the localized corrupt-file message.
 * SaveToBuffer writes a root element named FormatName with a Version attribute. It holds one
 * ProcessingStep element per step, with Name, Task and ErrorTreatment attributes and nested
 * Argument elements carrying Name and Value.
 */
using System;
using System.IO;
using System.Xml;
using SharpAccessory;
using SharpAccessory.Collections;
using SharpAccessory.IO;

namespace BriraRa.VMScanConnect
{
	public sealed class ProcessingChain : XmlFileBase
	{
		/// <summary>
		/// Supplies both the format's Version attribute and the version in the XML declaration, so
		/// changing it alters both.
		/// </summary>
		private const string WRITING_FILE_VERSION = "1.0";
		
		private ProcessingStepCollection processingSteps;
		/// <summary>
		/// True for new chains. After loading, it is true only when the file's Version equals
		/// WRITING_FILE_VERSION, and other versions are still read with the 1.0 reader.
		/// </summary>
		private bool isWellKnownVersion;
		private const string FileCorrupt = "ProcessingChain.FileCorrupt";
		
		public ProcessingStepCollection ProcessingSteps
		{
			get
			{
				return this.processingSteps;
			}
		}
		
		public bool IsWellKnownVersion
		{
			get { return this.isWellKnownVersion; }
		}

		public static string FormatName
		{
			get { return "BriraRa.ScanConnect.ProcessingChain"; }
		}
		
		public static string FileExtension
		{
			get { return ".scc"; }
		}

		public ProcessingChain()
		{
			this.processingSteps = new ProcessingStepCollection();
			this.isWellKnownVersion = true;
		}
		
		/// <summary>
		/// Returns a new instance on every access, so callers never share one chain.
		/// </summary>
		public static ProcessingChain Empty
		{
			get { return new ProcessingChain(); }
		}

		public static ProcessingChain FromFile (string filename)
		{
			return FromBuffer (System.IO.File.ReadAllBytes (filename));
		}
		
		public static ProcessingChain FromBuffer (byte[] buffer)
		{
			ProcessingChain result;
			MemoryStream stream = new MemoryStream (buffer);
			
			try
			{
				result = FromStream (stream);
			}
			finally
			{
				stream.Close ();
				stream.Dispose ();
			}
			
			return result;
		}

		public static ProcessingChain FromStream (Stream s)
		{
			XmlDocument document = new XmlDocument ();
			// Stops the loader from resolving external resources, such as DTDs, that the document
			// references.
			document.XmlResolver = null;

			try
			{
				document.Load (s);
			}
			catch (Exception)
			{
				// Malformed XML or any other load failure gets the same localized corrupt-file
				// message.
				throw new Exception (Internals.Strings[FileCorrupt]);
			}

			return FromXmlDoc (document);
		}

		public static ProcessingChain FromXmlDoc (XmlDocument document)
		{
			ProcessingChain result = Empty;

			try
			{
				// Parse failures are reported the same way, for example an ErrorTreatment value
				// that does not parse as the enum.
				ParseXml (document, result);
			}
			catch (Exception)
			{
				throw new Exception (Internals.Strings[FileCorrupt]);
			}

			return result;
		}

		public void SaveToFile (string filename)
		{
			System.IO.File.WriteAllBytes (filename, this.SaveToBuffer ());
		}
		
		public byte[] SaveToBuffer ()
		{
			XmlDocument document;
			XmlNode root;
			XmlNode element;
			XmlNode argumentElement;
			string etString;
			KeyValuePair pair;
			ProcessingStep processingStep;
			
			document = new XmlDocument ();
			document.AppendChild (document.CreateXmlDeclaration (ProcessingChain.WRITING_FILE_VERSION, "", "yes"));
			root = XmlFileBase.CreateNode (ProcessingChain.FormatName, document);
			XmlFileBase.CreateAttribute ("Version", WRITING_FILE_VERSION, document, root);

			// Steps and arguments are written in collection order, and ReadContent10 adds them
			// back in document order, so a save and reload keeps the order.
			for (int i = 0; i < this.processingSteps.Count; i++)
			{
				processingStep = this.processingSteps[i];
				etString = ProcessingChain.EtToString (processingStep.ErrorTreatment);
				element = XmlFileBase.CreateNode ("ProcessingStep", document, root);
				XmlFileBase.CreateAttribute ("Name", processingStep.Name, document, element);
				XmlFileBase.CreateAttribute ("Task", processingStep.Task, document, element);
				XmlFileBase.CreateAttribute ("ErrorTreatment", etString, document, element);

				for (int j = 0; j < processingStep.Arguments.Count; j++)
				{
					pair = processingStep.Arguments[j];
					argumentElement = XmlFileBase.CreateNode ("Argument", document, element);
					XmlFileBase.CreateAttribute ("Name", pair.Key, document, argumentElement);
					XmlFileBase.CreateAttribute ("Value", pair.Value, document, argumentElement);
				}
			}
			
			MemoryStream stream = new MemoryStream();
			document.Save (stream);
			byte[] result = stream.ToArray();
			stream.Close();
			stream.Dispose();
			return result;
		}

		private static void ParseXml (XmlDocument document, ProcessingChain destination)
		{
			// The root element must be named exactly as FormatName.
			XmlNode root = document.SelectSingleNode (ProcessingChain.FormatName);
			string version = XmlFileBase.ReadAttribute ("Version", root);
			destination.isWellKnownVersion = ProcessingChain.GetIsWellKnownVersion (version);
			ProcessingChain.ReadContent10 (root, destination);
		}

		private static void ReadContent10 (XmlNode root, ProcessingChain destination)
		{
			XmlNodeList steps;
			XmlNodeList arguments;
			XmlNode step;
			XmlNode argument;
			KeyValuePair pair;
			ProcessingStep processingStep;

			steps = root.SelectNodes ("ProcessingStep");

			for (int i = 0; i < steps.Count; i++)
			{
				step = steps[i];
				// Empty creates a new step for each element, with its own empty argument list and
				// Retry until the attribute overwrites it.
				processingStep = ProcessingStep.Empty;
				processingStep.Name = XmlFileBase.ReadAttribute ("Name", step);
				processingStep.Task = XmlFileBase.ReadAttribute ("Task", step);
				processingStep.ErrorTreatment = ProcessingChain.StringToEt (XmlFileBase.ReadAttribute ("ErrorTreatment", step));
				arguments = step.SelectNodes ("Argument");

				for (int j = 0; j < arguments.Count; j++)
				{
					argument = arguments[j];
					pair = KeyValuePair.Empty;
					pair.Value = XmlFileBase.ReadAttribute ("Value", argument);
					pair.Key = XmlFileBase.ReadAttribute ("Name", argument);
					processingStep.Arguments.Add (pair);
				}

				destination.processingSteps.Add (processingStep);
			}
		}

		private static string EtToString (ErrorTreatment et)
		{
			return et.ToString();
		}

		private static ErrorTreatment StringToEt (string s)
		{
			// Case-sensitive. It accepts the member names EtToString writes and numeric strings,
			// and throws for anything else.
			return (ErrorTreatment) Enum.Parse (typeof (ErrorTreatment), s);
		}
		
		private static bool GetIsWellKnownVersion (string version)
		{
			if (version == ProcessingChain.WRITING_FILE_VERSION)
			{
				return true;
			}
			
			return false;
		}
	}
}
