/*
 * One analytics event; its timestamp is taken in UTC when the object is created, not when it is
 * sent.
 */
using System;
using System.Collections.Generic;

namespace Pelmerel.Connect.Product.Installer.Features.Analytics
{
	internal sealed class Event
	{
		public IDictionary<string, object> Params { get; set; }
		public string ScreenName { get; set; }
		public DateTime Timestamp { get; set; } = DateTime.UtcNow;
		public string Name { get; set; } = string.Empty;
	}
}
