using System.Collections.Generic;
using System.Globalization;
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Pelmerel.Connect.Product.Installer.Services
{
	/// <summary>
	/// Loads localized strings from embedded ini resources lazily and replaces placeholders in
	/// them.
	/// </summary>
	internal sealed class LocalizationService : ILocalizationService
	{
		private IDictionary<string, string> _values;
		private readonly Assembly _assembly;
		private readonly IPlaceholderService _placeholderService;
		private CultureInfo _currentCultureInfo = CultureInfo.CurrentCulture;

		public LocalizationService(Assembly assembly, IPlaceholderService placeholderService)
		{
			_assembly = assembly;
			_placeholderService = placeholderService;
		}

		/// <summary>
		/// Lookup is case-insensitive because the ini keys are stored lowercased.
		/// </summary>
		public string GetString(string key)
		{
			Load();

			if (_values == null)
			{
				throw new System.Exception("Localization values are not loaded correctly.");
			}

			// We want to support non existing key and just return the key for this case
			if (_values.TryGetValue(key.ToLowerInvariant(), out var value) == false)
			{
				return key;
			}			

			return ProcessPlaceholder(value);
		}

		/// <summary>
		/// Language selection is only needed when no supported language fits the current culture.
		/// </summary>
		public bool ShouldShowLanguageSelection => SupportedCultureInfos.FirstOrDefault(SupportedCultureInfoFits) ==
												 null;

		/// <summary>
		/// A culture fits when it equals the current one or its IETF tag equals the current
		/// two-letter language, e.g. current "de-AT" fits "de".
		/// </summary>
		private bool SupportedCultureInfoFits(CultureInfo cultureInfo)
		{
			// Both cultures are equal
			if (Equals(_currentCultureInfo, cultureInfo))
			{
				return true;
			}


			/*
			 * As we can't be sure that the language code has the same values as the culture itself,
			 * we additionally check the TwoLetterISOLanguageName because this is a stable value that we can use.
			 */
			if (_currentCultureInfo.TwoLetterISOLanguageName == cultureInfo.IetfLanguageTag)
			{
				return true;
			}

			// This is no fitting culture.
			return false;
		}

		private string ProcessPlaceholder(string input)
		{
			// Only dotted names match, e.g. "{Product.Name}"; a single word such as "{Name}" is
			// left as it is.
			var pattern = new Regex("\\{\\w+(\\.\\w+)+\\}");

			return pattern.Replace(input, m =>
			{
				// Get the placeholder including its brackets
				var innerKey = m.Value;

				return _placeholderService.GetValue(innerKey);
			});
		}

		public CultureInfo CurrentCulture
		{
			get => _currentCultureInfo;
			// Setting the same culture is a no-op; a different one drops the cached strings and
			// reloads immediately.
			set
			{
				if (Equals(value, _currentCultureInfo))
				{
					return;
				}

				_currentCultureInfo = value;

				Reload();
			}
		}

		public IEnumerable<CultureInfo> SupportedCultureInfos
		{
			get
			{
				// INFO This must be in sync with the files in Resources/Localization
				
				yield return CultureInfo.GetCultureInfo("da-DK");
				yield return CultureInfo.GetCultureInfo("de");
				yield return CultureInfo.GetCultureInfo("el-GR");
				yield return CultureInfo.GetCultureInfo("en");
				yield return CultureInfo.GetCultureInfo("es");
				yield return CultureInfo.GetCultureInfo("fr");
				yield return CultureInfo.GetCultureInfo("hu");
				yield return CultureInfo.GetCultureInfo("it");
				yield return CultureInfo.GetCultureInfo("nl");
				yield return CultureInfo.GetCultureInfo("nn-NO");
				yield return CultureInfo.GetCultureInfo("pl");
				yield return CultureInfo.GetCultureInfo("pt-BR");
				yield return CultureInfo.GetCultureInfo("pt-PT");
				yield return CultureInfo.GetCultureInfo("ru");
				yield return CultureInfo.GetCultureInfo("sv-SE");
				yield return CultureInfo.GetCultureInfo("tr");
				yield return CultureInfo.GetCultureInfo("zh-Hans");
				yield return CultureInfo.GetCultureInfo("zh-Hant");
			}
		}

		private void Reload()
		{
			_values = null;

			Load();
		}

		/// <summary>
		/// Tries the full tag, then the language, then English, e.g. "fr-CA", "fr", "en"; the first
		/// embedded file found wins.
		/// </summary>
		private void Load()
		{
			if (_values != null)
			{
				// INFO For our use cases, it is sufficient to load only from the system culture or english fallback.

				return;
			}

			// Build the fallback chain
			var fallback = new string[]
			{
				_currentCultureInfo.IetfLanguageTag,
				_currentCultureInfo.TwoLetterISOLanguageName,				
				"en"
			};

			// Load 
			InternalLoad(fallback);
		}

		/// <summary>
		/// A missing resource is skipped; if none of the languages has a file, loading throws.
		/// </summary>
		private void InternalLoad(IEnumerable<string> languages)
		{
			foreach (var language in languages)
			{
				var location = _assembly.GetName().Name + $".Resources.Localization.{language}.ini";

				using (var stream = _assembly.GetManifestResourceStream(location))
				{
					if (stream == null)
					{
						continue;
					}

					_values = IniFileReader.Read(stream);

					if (_values != null)
					{
						return;
					}
				}
			}

			throw new System.Exception("Not able to load a fitting languages file");
		}
	}
}
