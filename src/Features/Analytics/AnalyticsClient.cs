/*
 * Collects analytics events in memory and posts them as one JSON document. The single shared
 * instance must first get Setup, which builds the payload and its metadata. BeginScreenView then
 * sets the screen name that AddEvent stamps on each later event. SendAsync serializes the whole
 * payload with the ToJson extension and posts it to the configured URL. Events only accumulate;
 * nothing in this class removes them after a send.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Pelmerel.Connect.Product.Installer.Features.Analytics
{
	internal sealed class AnalyticsClient
	{
		/// <summary>
		/// Random id made once per instance; the constructor is private and Current is the only
		/// instance created here, so it stays fixed for the process.
		/// </summary>
		private readonly Guid _appInstallationId = Guid.NewGuid();

		private readonly HttpClient _httpClient;
		private string _currentScreenName = string.Empty;

		private AnalyticsOptions _options;
		private AnalyticsPayload _payload;

		public static readonly AnalyticsClient Current = new AnalyticsClient();

		private AnalyticsClient()
		{
			_httpClient = new HttpClient();
		}

		public void Setup(AnalyticsOptions options)
		{
			_options = options;

			_payload = new AnalyticsPayload
			{
				MetaInfo = new MetaInfo
				{
					AppKey = _options.AppKey,
					AppName = _options.AppName,
					AppVersion = _options.AppVersion,
					AppInstallationId = _appInstallationId.ToString().Replace("{", string.Empty).Replace("}", string.Empty),
					PlatformVersion = GetPlatformVersion()
				}
			};
		}

		private string GetPlatformVersion()
		{
			var v = Environment.OSVersion.Version;
			// Major.Minor.Build only, so the Revision part is left out.
			return $"{v.Major}.{v.Minor}.{v.Build}";
		}

		public void BeginScreenView(string name)
		{
			if (_payload == null)
			{
				throw new InvalidOperationException("_payload can not be null. Call Setup prior to BeginScreenView");
			}

			// Screen views are stored as ordinary events named "screen.view". Every event gets the
			// same Params dictionary reference from the options.
			_payload.Events.Add(new Event { Name = "screen.view", ScreenName = name, Params = _options?.Params });
			_currentScreenName = name;
		}

		public void AddEvent(string name)
		{
			if (_payload == null)
			{
				throw new InvalidOperationException("_payload can not be null. Call Setup prior to AddEvent");
			}

			// Each event needs a screen name, so BeginScreenView must have run before any
			// AddEvent.
			if (string.IsNullOrWhiteSpace(_currentScreenName))
			{
				throw new InvalidOperationException(
					"_currentScreenName can not be empty. Call BeginScreenView prior to AddEvent");
			}

			_payload.Events.Add(new Event { Name = name, ScreenName = _currentScreenName, Params = _options?.Params });
		}

		public async Task SendAsync()
		{
			if (_options == null)
			{
				throw new InvalidOperationException("_options can not be null. Call Setup prior to SendAsync");
			}

			if (_payload == null)
			{
				throw new InvalidOperationException("_payload can not be null. Call Setup prior to SendAsync");
			}

			try
			{
				var stringContent = new StringContent(_payload.ToJson(), Encoding.UTF8, "application/json");
				// Clearing the charset drops "; charset=utf-8" from the Content-Type header,
				// leaving plain application/json; the body is still UTF-8 encoded.
				stringContent.Headers.ContentType.CharSet = null;

				var response = await _httpClient.PostAsync(_options.Url, stringContent);
				response.EnsureSuccessStatusCode();
			}
			catch (Exception ex)
			{
				// In case something went wrong, just log it
				Console.WriteLine(ex);

				// A bare throw keeps the original stack trace, so callers still see the failure
				// after it is written to the console.
				throw;
			}
		}
	}
}
