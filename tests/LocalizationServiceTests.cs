/*
 * Tests LocalizationService over the app assembly's embedded language files and a
 * PlaceholderService built from the embedded setup config, creating each service with a chosen
 * culture through CreateService. The tests cover filling placeholders, the fallback to English
 * when a culture fits no supported language, switching CurrentCulture later, and that every
 * supported culture's file holds all English keys.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Pelmerel.Connect.Product.Installer.Properties;
using Pelmerel.Connect.Product.Installer.Services;
using Xunit;

namespace Pelmerel.Connect.Product.Installer.Tests
{
	/// <summary>
	/// Runs over the app's own assembly and its embedded language files, joined as MainWindow
	/// joins them.
	/// </summary>
	public class LocalizationServiceTests
	{
		private static readonly SetupConfig Config = new SetupConfig(Resources.SetupConfig);
		private static readonly Assembly App = typeof(SetupConfig).Assembly;

		[Fact]
		public void GetString_FillsPlaceholdersAndReturnsUnknownKeyAsItIs()
		{
			LocalizationService service = CreateService("en-US");

			string preparation = service.GetString("Install.Preparation");

			// The English text must contain both a config value and fixed text, with no brace left
			// after filling.
			Assert.Contains(Config.ProductName, preparation);
			Assert.Contains("Pelmerel® App", preparation);
			Assert.DoesNotContain("{", preparation);
			// An unknown key comes back unchanged rather than throwing.
			Assert.Equal("Install.Unknown", service.GetString("Install.Unknown"));
		}

		[Fact]
		public void CultureThatFitsSupportedLanguage_NeedsNoSelectionAndGivesItsTexts()
		{
			// de-AT counts as a fit for a supported language, so German text is used without
			// asking.
			LocalizationService service = CreateService("de-AT");

			Assert.False(service.ShouldShowLanguageSelection);
			Assert.Equal("Abbrechen", service.GetString("Button.Cancel"));
		}

		[Fact]
		public void UnsupportedCulture_NeedsSelectionFallsBackToEnglishAndSwitchesWhenChosen()
		{
			LocalizationService service = CreateService("ja-JP");

			// ja-JP fits none, so the selection is asked for and English is used until a culture
			// is set.
			Assert.True(service.ShouldShowLanguageSelection);
			Assert.Equal("Cancel", service.GetString("Button.Cancel"));

			// Setting CurrentCulture after construction switches the texts at once.
			service.CurrentCulture = CultureInfo.GetCultureInfo("fr");

			Assert.Equal("Annuler", service.GetString("Button.Cancel"));
		}

		[Fact]
		public void EverySupportedCulture_HasItsFileWithEveryEnglishKey()
		{
			var englishKeys = ReadLanguageFile("en").Keys;

			// Only the English keys are required; extra keys in another file still pass.
			foreach (CultureInfo culture in CreateService("en").SupportedCultureInfos)
			{
				var keys = ReadLanguageFile(culture.IetfLanguageTag).Keys;
				Assert.All(englishKeys, key => Assert.Contains(key, keys));
			}
		}

		private static LocalizationService CreateService(string culture)
		{
			// The object initializer sets the culture right after the constructor runs.
			return new LocalizationService(App, new PlaceholderService(Config))
			{
				CurrentCulture = CultureInfo.GetCultureInfo(culture)
			};
		}

		private static IDictionary<string, string> ReadLanguageFile(string tag)
		{
			using Stream stream = App.GetManifestResourceStream($"{App.GetName().Name}.Resources.Localization.{tag}.ini");
			// GetManifestResourceStream gives null for a missing resource; this assert names the
			// tag instead of failing later on null.
			Assert.True(stream != null, $"No embedded language file for {tag}");
			return IniFileReader.Read(stream);
		}
	}
}
