// Stand-in for SharpAccessory.Data.Tables: tables of named fields kept in plain text files,
// a line per data set, tab-separated name=value fields (tab, newline and backslash escaped).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using SharpAccessory.Collections;

namespace SharpAccessory.Data.Tables
{
	public sealed class DataTableFormatInfo
	{
		public NumberFormatInfo NumberFormatInfo { get; set; }

		public Encoding Encoding { get; set; }

		public static DataTableFormatInfo Default
		{
			get { return new DataTableFormatInfo { NumberFormatInfo = new NumberFormatInfo(), Encoding = Encoding.UTF8 }; }
		}
	}

	public sealed class DataTable
	{
		private readonly Collection<DataSet> dataSets = new Collection<DataSet>();

		internal DataTableFormatInfo FormatInfo { get; private set; }

		public Collection<DataSet> DataSets
		{
			get { return dataSets; }
		}

		public static DataTable Empty
		{
			get { return new DataTable { FormatInfo = DataTableFormatInfo.Default }; }
		}

		public static DataTable FromFile(string file, DataTableFormatInfo info)
		{
			DataTable table = new DataTable { FormatInfo = info };
			foreach (string line in File.ReadAllLines(file, info.Encoding))
			{
				if (line.Length == 0)
					continue;
				DataSet ds = new DataSet(table);
				foreach (string field in line.Split('\t'))
				{
					int i = field.IndexOf('=');
					ds.DataFields.Add(new DataField(ds, Unescape(field.Substring(0, i)), Unescape(field.Substring(i + 1))));
				}
				table.dataSets.Add(ds);
			}
			return table;
		}

		public void SaveToFile(string file, DataTableFormatInfo info)
		{
			StringBuilder text = new StringBuilder();
			foreach (DataSet ds in dataSets)
			{
				for (int i = 0; i < ds.DataFields.Count; i++)
				{
					DataField field = ds.DataFields[i];
					text.Append(i == 0 ? "" : "\t").Append(Escape(field.Name)).Append('=').Append(Escape(field.Format(info.NumberFormatInfo)));
				}
				text.Append('\n');
			}
			string folder = Path.GetDirectoryName(Path.GetFullPath(file));
			Directory.CreateDirectory(folder);
			File.WriteAllText(file, text.ToString(), info.Encoding);
		}

		private static string Escape(string s)
		{
			return (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string s)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				result.Append(c);
			}
			return result.ToString();
		}
	}

	public sealed class DataSet
	{
		private readonly DataFieldCollection dataFields = new DataFieldCollection();

		internal DataTable Table { get; private set; }

		public DataFieldCollection DataFields
		{
			get { return dataFields; }
		}

		public DataSet(DataTable table)
		{
			Table = table;
		}
	}

	public sealed class DataFieldCollection : Collection<DataField>
	{
		public DataField this[string name]
		{
			get
			{
				DataField field = Find(f => f.Name == name);
				if (field == null)
					throw new KeyNotFoundException(name);
				return field;
			}
		}

		public bool Contains(string name)
		{
			return Exists(f => f.Name == name);
		}
	}

	/// <summary>A named value; a field read from a file holds its text until it is read as a type.</summary>
	public sealed class DataField
	{
		private readonly DataSet dataSet;
		private readonly object value;

		public string Name { get; private set; }

		public DataField(DataSet dataSet, string name, string value) : this(dataSet, name, (object)value) { }

		public DataField(DataSet dataSet, string name, bool value) : this(dataSet, name, (object)value) { }

		public DataField(DataSet dataSet, string name, int value) : this(dataSet, name, (object)value) { }

		public DataField(DataSet dataSet, string name, DateTime value) : this(dataSet, name, (object)value) { }

		private DataField(DataSet dataSet, string name, object value)
		{
			this.dataSet = dataSet;
			this.Name = name;
			this.value = value;
		}

		public string Text
		{
			get { return value as string ?? Format(NumberFormat); }
		}

		public bool Boolean
		{
			get { return value is bool ? (bool)value : bool.Parse(Text); }
		}

		public double Number
		{
			get { return value is int ? (int)value : double.Parse(Text, NumberFormat); }
		}

		public DateTime DateTime
		{
			get { return value is DateTime ? (DateTime)value : DateTime.Parse(Text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
		}

		public override string ToString()
		{
			return Text;
		}

		private NumberFormatInfo NumberFormat
		{
			get { return dataSet.Table.FormatInfo.NumberFormatInfo; }
		}

		internal string Format(NumberFormatInfo numberFormat)
		{
			if (value is DateTime)
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			if (value is int)
				return ((int)value).ToString(numberFormat);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
