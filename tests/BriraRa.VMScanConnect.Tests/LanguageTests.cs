/*
 * Sets Accessory.Language to German, checks two window titles and the Log.Error text, and restores
 * English in finally so later tests see English again.
 */
using BriraRa.VMScanConnect;
using SharpAccessory;
using SharpAccessory.Globalization;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class LanguageTests
	{
		[Fact]
		public void GermanLanguageGivesGermanScreensAndLog()
		{
			try
			{
				Accessory.Language = Language.German;
				Assert.Equal("Protokoll", new LogViewer().Text);
				Assert.Equal("Verarbeitungskette", new ChainEditor().Text);
				Assert.Equal("Fehler", Log.Error);
			}
			finally
			{
				Accessory.Language = Language.English;
			}
			Assert.Equal("Error", Log.Error);
		}
	}
}
