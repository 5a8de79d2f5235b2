// Stand-in for SharpAccessory.Collections: lists and key/value collections.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SharpAccessory.Collections
{
	public class Collection<T> : List<T>
	{
	}

	public class KeyValuePair
	{
		public string Key { get; set; }

		public string Value { get; set; }

		public KeyValuePair(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public static KeyValuePair Empty
		{
			get { return new KeyValuePair("", ""); }
		}
	}

	public class KeyValueCollection : Collection<KeyValuePair>
	{
		public bool ContainsKey(string key)
		{
			return Find(key) != null;
		}

		public string this[string key]
		{
			get
			{
				KeyValuePair pair = Find(key);
				if (pair == null)
					throw new KeyNotFoundException(key);
				return pair.Value;
			}
			set
			{
				KeyValuePair pair = Find(key);
				if (pair == null)
					Add(new KeyValuePair(key, value));
				else
					pair.Value = value;
			}
		}

		public bool Remove(string key)
		{
			return RemoveAll(p => p.Key == key) > 0;
		}

		public int TryParseInt(string key, int defaultValue)
		{
			int value;
			return ContainsKey(key) && int.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public bool TryParseBool(string key, bool defaultValue)
		{
			bool value;
			return ContainsKey(key) && bool.TryParse(this[key], out value) ? value : defaultValue;
		}

		private KeyValuePair Find(string key)
		{
			return base.Find(p => p.Key == key);
		}
	}

	public class KeyNotFoundException : Exception
	{
		public KeyNotFoundException(string key)
			: base("The key '" + key + "' was not found.")
		{
		}
	}
}
