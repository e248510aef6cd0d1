/*
 * Top-level analytics document: metadata plus an event list that starts empty.
 */
using System.Collections.Generic;

namespace Pelmerel.Connect.Product.Installer.Features.Analytics
{
	internal sealed class AnalyticsPayload
	{
		public MetaInfo MetaInfo { get; set; }
		public IList<Event> Events { get; set; } = new List<Event>();
	}
}
