/*
 * JsonExtensions writes these values as their lowercase name, for example Windows becomes
 * "windows".
 */
namespace Pelmerel.Connect.Product.Installer.Features.Analytics
{
	internal enum Platform
	{
		Windows
	}
}
