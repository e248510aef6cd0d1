/*
 * Looks up localized strings by key and exposes the current culture and the list of supported
 * cultures.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Pelmerel.Connect.Product.Installer.Services
{
	public interface ILocalizationService
	{
		string GetString(string key);


		bool ShouldShowLanguageSelection { get; }

		CultureInfo CurrentCulture { get; set; }

		IEnumerable<CultureInfo> SupportedCultureInfos { get; }
	}
}
