/*
 * Resolves placeholder tokens in localized text. Keys arrive with their braces, for example
 * "{Product.Name}", and any unknown token is returned unchanged, so it stays visible in the text.
 */
namespace Pelmerel.Connect.Product.Installer.Services
{
	internal sealed class PlaceholderService : IPlaceholderService
	{
		private readonly SetupConfig _setupConfig;

		public PlaceholderService(SetupConfig setupConfig)
		{
			_setupConfig = setupConfig;
		}

		public string GetValue(string key)
		{
			switch (key)
			{
				case "{Product.Id}":
					return _setupConfig.ProductId;

				case "{Product.Name}":
					return _setupConfig.ProductName;

				case "{Connect.Name}":
					return "Pelmerel® App";

				default:
					return key;
			}
		}
	}
}
