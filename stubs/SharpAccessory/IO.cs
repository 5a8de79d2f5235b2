// Stand-in for SharpAccessory.IO: XML file helpers, path helpers, slide file sets and the
// flat JSON reader used for the lab service's answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml;
using SharpAccessory.Collections;

namespace SharpAccessory.IO
{
	public abstract class XmlFileBase
	{
		public static XmlNode CreateNode(string name, XmlDocument doc)
		{
			return doc.AppendChild(doc.CreateElement(name));
		}

		public static XmlNode CreateNode(string name, XmlDocument doc, XmlNode parent)
		{
			return parent.AppendChild(doc.CreateElement(name));
		}

		public static void CreateAttribute(string name, string value, XmlDocument doc, XmlNode node)
		{
			XmlAttribute attribute = doc.CreateAttribute(name);
			attribute.Value = value;
			node.Attributes.Append(attribute);
		}

		public static string ReadAttribute(string name, XmlNode node)
		{
			XmlAttribute attribute = node.Attributes[name];
			if (attribute == null)
				throw new XmlException("Missing attribute " + name + " in " + node.Name + ".");
			return attribute.Value;
		}
	}

	public static class Io
	{
		private static readonly char[] Separators = { '\\', '/' };

		public static bool EndsWithPathSeparator(string path)
		{
			return path.Length > 0 && Separators.Contains(path[path.Length - 1]);
		}

		public static bool StartsWithPathSeparator(string path)
		{
			return path.Length > 0 && Separators.Contains(path[0]);
		}

		public static string MakeStringSafeForFilename(string s, char replacement)
		{
			char[] invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToArray();
			return new string(s.Select(c => invalid.Contains(c) || c < ' ' ? replacement : c).ToArray());
		}

		public static string GetNameFromFilename(string filename)
		{
			return Path.GetFileNameWithoutExtension(filename);
		}
	}

	/// <summary>The files and folders a whole-slide image consists of (MIRAX keeps its data in a folder beside the .mrxs file).</summary>
	public static class WsiIo
	{
		public static string GetParentPath(string wsi)
		{
			return Path.GetDirectoryName(wsi);
		}

		public static string[] GetConnectedFiles(string wsi)
		{
			List<string> files = new List<string> { wsi };
			string data = GetDataFolder(wsi);
			if (data != null)
				files.AddRange(Directory.GetFiles(data, "*", SearchOption.AllDirectories));
			return files.ToArray();
		}

		public static string[] GetConnectedDirectories(string wsi)
		{
			string data = GetDataFolder(wsi);
			if (data == null)
				return new string[0];
			return new[] { data }.Concat(Directory.GetDirectories(data, "*", SearchOption.AllDirectories)).ToArray();
		}

		private static string GetDataFolder(string wsi)
		{
			if (!wsi.EndsWith(".mrxs", StringComparison.OrdinalIgnoreCase))
				return null;
			string data = Path.Combine(GetParentPath(wsi), Path.GetFileNameWithoutExtension(wsi));
			return Directory.Exists(data) ? data : null;
		}
	}

	/// <summary>Reads a flat JSON object into key/value pairs; JSON null becomes "null".</summary>
	public sealed class KeyValueParser
	{
		public KeyValuePair[] Parse(string json)
		{
			var values = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json);
			return values.Select(v => new KeyValuePair(v.Key, v.Value == null ? "null" : Convert.ToString(v.Value, CultureInfo.InvariantCulture))).ToArray();
		}
	}
}
