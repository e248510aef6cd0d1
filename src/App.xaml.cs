using System;
using System.Threading.Tasks;
using System.Windows;
using Pelmerel.Connect.Product.Installer.Features.Analytics;

namespace Pelmerel.Connect.Product.Installer
{
	public partial class App
	{
		/// <summary>
		/// Every path ends in Shutdown, so the collected events are sent once here.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			try
			{
				// SendAsync awaits on the captured context, so it runs on the thread pool while
				// the UI thread waits.
				Task.Run(() => AnalyticsClient.Current.SendAsync()).Wait();
			}
			catch (AggregateException)
			{
				// SendAsync has logged the failure; the installer exits all the same.
			}

			base.OnExit(e);
		}
	}
}
