namespace Pelmerel.Connect.Product.Installer.Features.Analytics
{
	/// <summary>
	/// Serialized as "meta_info"; every member needs a value, because ToJson can not write null.
	/// </summary>
	internal sealed class MetaInfo
	{
		public string AppKey { get; set; }
		public string AppName { get; set; }
		public string AppVersion { get; set; }
		public string AppInstallationId { get; set; }
		public string PlatformVersion { get; set; }
		public Platform Platform { get; set; } = Platform.Windows;
	}
}
