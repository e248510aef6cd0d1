/*
 * Reads the product's ini text once, through IniFileReader.Read, into get-only properties; entries
 * are looked up as section.key in lower case, as the reader writes them.
 */
using System.Collections.Generic;
using Pelmerel.Connect.Product.Installer.Services;

namespace Pelmerel.Connect.Product.Installer
{
	/// <summary>
	/// The product's setup config, read from its ini text.
	/// </summary>
	public sealed class SetupConfig
	{
		public SetupConfig(string ini)
		{
			IDictionary<string, string> values = IniFileReader.Read(ini);

			// A missing entry makes the indexer throw KeyNotFoundException, so construction fails.
			ProductId = values["product.id"];
			ProductName = values["product.name"];
			ProductEdition = values["product.edition"];
			DownloaderVersion = values["downloader.version"];
			GatewayUrl = values["connect.gatewayurl"];
			// bool.Parse throws FormatException unless the text is true or false.
			HasKeyEntry = bool.Parse(values["setup.haskeyentry"]);
		}

		public string ProductId { get; }

		public string ProductName { get; }

		/// <summary>
		/// May be blank.
		/// </summary>
		public string ProductEdition { get; }

		public string DownloaderVersion { get; }

		public string GatewayUrl { get; }

		public bool HasKeyEntry { get; }
	}
}
