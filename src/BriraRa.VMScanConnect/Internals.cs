/*
 * Gives the assembly static access to its embedded resources and a localized string pack; the
 * static constructor loads the pack for the current language and reloads it whenever the language
 * changes.
 */
using System;
using System.Reflection;
using SharpAccessory;
using SharpAccessory.Globalization;
using SharpAccessory.Resources;
using BriraRa.VMScanConnect.Resources;

namespace BriraRa.VMScanConnect
{
	internal static class Internals
	{
		private const string RESOURCE_PATH = "Resources.InternalResources";

		private const string ASSEMBLY_ROOT = "BriraRa.VMScanConnect";

		private static EmbeddedResourceLoader resources;

		private static LanguagePack strings;

		internal static LanguagePack Strings {
			get {
				return strings;
			}
		}

		internal static EmbeddedResourceLoader Resources {
			get {
				return resources;
			}
		}

		static Internals()
		{
			resources = new EmbeddedResourceLoader(Assembly.GetExecutingAssembly(), ASSEMBLY_ROOT + "." + RESOURCE_PATH, typeof(InternalResource));
			strings = LoadLanguagePack(Accessory.Language);
			Accessory.LanguageChanged += delegate(object sender, EventArgs args)
			{
				strings = LoadLanguagePack(Accessory.Language);
			};
		}

		private static LanguagePack LoadLanguagePack(Language language)
		{
			byte[] buffer;
			// German selects the German pack; every other language falls back to English.
			if (language == Language.German)
			{
				buffer = Resources.Load(InternalResource.German);
			}
			else
			{
				buffer = Resources.Load(InternalResource.English);
			}
			return LanguagePack.FromBuffer(buffer);
		}
	}
}
