// Stand-in for SharpAccessory's Accessory class and SharpAccessory.Globalization (language packs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SharpAccessory.Globalization;

namespace SharpAccessory
{
	public static class Accessory
	{
		private static Language language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? Language.German : Language.English;

		public static event EventHandler LanguageChanged;

		public static Language Language
		{
			get { return language; }
			set
			{
				language = value;
				if (LanguageChanged != null)
					LanguageChanged(null, EventArgs.Empty);
			}
		}

		public static void EnsureNotNull(string name, object value)
		{
			if (value == null)
				throw new ArgumentNullException(name);
		}

		public static void CheckArgument(string name, int value, int min, int max)
		{
			if (value < min || value > max)
				throw new ArgumentOutOfRangeException(name, value, "Expected " + min + " to " + max + ".");
		}
	}
}

namespace SharpAccessory.Globalization
{
	public enum Language
	{
		English,
		German
	}

	/// <summary>Texts by key, read from UTF-8 lines of the form Key=Value.</summary>
	public sealed class LanguagePack
	{
		private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public string this[string key]
		{
			get
			{
				string text;
				return texts.TryGetValue(key, out text) ? text : key;
			}
		}

		public string this[string key, params object[] args]
		{
			get { return string.Format(this[key], args); }
		}

		public static LanguagePack FromBuffer(byte[] buffer)
		{
			LanguagePack pack = new LanguagePack();
			foreach (string line in Encoding.UTF8.GetString(buffer).Split('\n'))
			{
				int i = line.IndexOf('=');
				if (i > 0)
					pack.texts[line.Substring(0, i).Trim().TrimStart('\uFEFF')] = line.Substring(i + 1).TrimEnd('\r');
			}
			return pack;
		}
	}
}
