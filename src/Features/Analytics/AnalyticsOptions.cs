using System.Collections.Generic;

namespace Pelmerel.Connect.Product.Installer.Features.Analytics
{
	/// <summary>
	/// What AnalyticsClient.Setup takes; Params are attached to every event.
	/// </summary>
	internal sealed class AnalyticsOptions
	{
		public string AppKey { get; set; }
		public string AppName { get; set; }
		public string AppVersion { get; set; }
		public IDictionary<string, object> Params { get; set; }
		public string Url { get; set; } = "https://analytics.vendor.example/events";
	}
}
