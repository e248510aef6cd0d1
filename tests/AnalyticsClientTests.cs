/*
 * Checks AnalyticsClient.SendAsync end to end against a local HttpListener. SendTo configures the
 * shared client, records a screen view and one event, captures the one request the client sends
 * and answers it with a chosen status. The success test reads the captured JSON body; the error
 * test expects a 500 reply to surface from SendAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Pelmerel.Connect.Product.Installer.Features.Analytics;
using Xunit;

namespace Pelmerel.Connect.Product.Installer.Tests
{
	/// <summary>
	/// AnalyticsClient is one process-wide instance, so all its tests stay in this class.
	/// </summary>
	public class AnalyticsClientTests
	{
		[Fact]
		public async Task SendAsync_PostsCollectedEventsAsJson()
		{
			(string contentType, string body) = await SendTo(HttpStatusCode.OK);

			Assert.Equal("application/json", contentType);
			using JsonDocument json = JsonDocument.Parse(body);
			// Member names are snake_case in the JSON, and the platform is written as lower-case
			// text.
			JsonElement metaInfo = json.RootElement.GetProperty("meta_info");
			Assert.Equal("key", metaInfo.GetProperty("app_key").GetString());
			Assert.Equal("Sample", metaInfo.GetProperty("app_name").GetString());
			Assert.Equal("1.2.3", metaInfo.GetProperty("app_version").GetString());
			// The options give no installation id, so only its format is checked.
			Assert.True(Guid.TryParse(metaInfo.GetProperty("app_installation_id").GetString(), out _));
			Assert.Equal("windows", metaInfo.GetProperty("platform").GetString());

			JsonElement events = json.RootElement.GetProperty("events");
			// BeginScreenView produces the screen.view event; the event added after it carries
			// that screen's name and the Params passed to Setup.
			Assert.Equal(2, events.GetArrayLength());
			Assert.Equal("screen.view", events[0].GetProperty("name").GetString());
			Assert.Equal("installer.start", events[0].GetProperty("screen_name").GetString());
			Assert.Equal("installer.initialized", events[1].GetProperty("name").GetString());
			Assert.Equal("installer.start", events[1].GetProperty("screen_name").GetString());
			Assert.Equal("42", events[1].GetProperty("params").GetProperty("productId").GetString());
		}

		[Fact]
		public async Task SendAsync_ServerError_Throws()
		{
			// The exception comes from awaiting sendTask inside SendTo, after the listener replied
			// with 500.
			await Assert.ThrowsAsync<HttpRequestException>(() => SendTo(HttpStatusCode.InternalServerError));
		}

		private static async Task<(string, string)> SendTo(HttpStatusCode status)
		{
			// Binding port 0 lets the system pick a free port; stopping the listener releases it
			// for HttpListener.
			var portFinder = new TcpListener(IPAddress.Loopback, 0);
			portFinder.Start();
			int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
			portFinder.Stop();

			var listener = new HttpListener();
			// HttpListener prefixes must end in "/", and the client's /events URL falls under this
			// one.
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			try
			{
				AnalyticsClient.Current.Setup(new AnalyticsOptions
				{
					AppKey = "key",
					AppName = "Sample",
					AppVersion = "1.2.3",
					Params = new Dictionary<string, object> { { "productId", "42" } },
					Url = $"http://127.0.0.1:{port}/events"
				});
				AnalyticsClient.Current.BeginScreenView("installer.start");
				AnalyticsClient.Current.AddEvent("installer.initialized");

				Task<HttpListenerContext> contextTask = listener.GetContextAsync();
				Task sendTask = AnalyticsClient.Current.SendAsync();
				// WaitAsync limits the wait to ten seconds, so a client that never sends fails the
				// test with TimeoutException instead of hanging it.
				HttpListenerContext context = await contextTask.WaitAsync(TimeSpan.FromSeconds(10));
				string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
				string contentType = context.Request.ContentType;
				// The status has to be set before Close, which sends the response and lets
				// SendAsync finish.
				context.Response.StatusCode = (int)status;
				context.Response.Close();

				// Awaiting only after replying rethrows any failure of SendAsync without blocking
				// the reply.
				await sendTask;
				return (contentType, body);
			}
			finally
			{
				// Closing in finally frees the port even when an assertion or timeout throws.
				listener.Close();
			}
		}
	}
}
