namespace Pelmerel.Connect.Product.Installer.Services
{
	/// <summary>
	/// This service is responsible to obtain values of placeholders used to resolve the placeholders of
	/// localized texts.
	/// </summary>
	public interface IPlaceholderService
	{
		/// <summary>
		/// Returns the value for a placeholder including its braces.
		/// </summary>
		string GetValue(string key);
	}
}
