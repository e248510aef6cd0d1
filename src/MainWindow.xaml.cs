using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelmerel.Connect.Product.Installer.Features.Analytics;
using Pelmerel.Connect.Product.Installer.Services;
using Pelmerel.Connect.Product.Installer.Properties;

namespace Pelmerel.Connect.Product.Installer
{
	public partial class MainWindow
	{
		private readonly SetupConfig _setupConfig;
		private readonly ILocalizationService _localizationService;

		public MainWindow()
		{
			// The setup config must exist before analytics, because the analytics options read the
			// product name, version and ids from it.
			_setupConfig = new SetupConfig(Properties.Resources.SetupConfig);

			// Setup analytics
			var analyticsOptions = CreateAnalyticsOptions(_setupConfig);
			// Setup must run first and BeginScreenView must precede AddEvent, or AnalyticsClient
			// throws InvalidOperationException.
			AnalyticsClient.Current.Setup(analyticsOptions);
			AnalyticsClient.Current.BeginScreenView("installer.start");
			AnalyticsClient.Current.AddEvent("installer.initialized");

			// Start if already installed; the shutdown only takes effect later, so stop building the window
			if (ProcessWithConnectIfInstalled(_setupConfig))
			{
				return;
			}

			// Configure localization
			_localizationService =
				new LocalizationService(Application.ResourceAssembly, new PlaceholderService(_setupConfig));
			// This runs before InitializeComponent, so a language chosen in the dialog is already
			// in effect when the window texts are fetched.
			ConfigureLanguage(_localizationService);

			InitializeComponent();

			// Set fields
			PrivacyPolicyLabel.Content = _localizationService.GetString("Install.PrivacyPolicy");

			Title = _setupConfig.ProductName;
			TitleText.Text = _setupConfig.ProductName;

			ContentControl.Content = GetMainControl();
		}

		private AnalyticsOptions CreateAnalyticsOptions(SetupConfig setupConfig)
		{
			// Fill setup options for analytics
			var options = new AnalyticsOptions
			{
				AppKey = "YOUR_ANALYTICS_APP_KEY",
				AppName = setupConfig.ProductName,
				AppVersion = setupConfig.DownloaderVersion,
				Params = new Dictionary<string, object>
				{
					{ "productId", setupConfig.ProductId }
				}
			};

			// The edition parameter is only added when the config has a non-blank edition, so
			// events may carry one or two params.
			if (!string.IsNullOrWhiteSpace(setupConfig.ProductEdition))
			{
				options.Params.Add("editionId", setupConfig.ProductEdition);
			}

			return options;
		}

		private static void ConfigureLanguage(ILocalizationService localizationService)
		{
			if (!localizationService.ShouldShowLanguageSelection)
			{
				// Skip because the current culture is already supported
				return;
			}

			var languageSelection = new LanguageSelection(localizationService);
			languageSelection.ShowDialog();
		}

		/// <summary>
		/// When the companion app is installed and current, this starts the product through it and
		/// shuts the application down and returns true; otherwise it only records why and returns false.
		/// </summary>
		private static bool ProcessWithConnectIfInstalled(SetupConfig setupConfig)
		{
			if (ConnectUtility.IsConnectInstalled == false)
			{
				AnalyticsClient.Current.AddEvent("installer.connectNotInstalled");
				return false;
			}

			AnalyticsClient.Current.AddEvent("installer.connectAlreadyInstalled");

			// An outdated client is treated like a missing one, so the normal install flow
			// continues.
			if (ConnectUtility.IsClientOutdated(setupConfig))
			{
				AnalyticsClient.Current.AddEvent("installer.connectVersionOutdated");
				return false;
			}

			AnalyticsClient.Current.BeginScreenView("installer.end");
			AnalyticsClient.Current.AddEvent("installer.successful");

			// Product already downloaded through Connect, we just need to add the license
			ConnectDeepLink.StartProduct(setupConfig, Key.Empty);

			// Stop the setup so the user don't see the setup, because this setup is done
			Application.Current.Shutdown();
			return true;
		}

		private object GetMainControl()
		{
			// With key entry, the install control is shown only after a key is submitted; without
			// it, it is shown at once with an empty key.
			if (_setupConfig.HasKeyEntry)
			{
				return new KeyEntryControl(OnKeySubmitted, _localizationService);
			}

			return new ConnectIsNotInstalledControl(_setupConfig, Key.Empty, _localizationService);
		}

		private void AppBarCloseButton_Click(object sender, RoutedEventArgs e)
		{
			AnalyticsClient.Current.BeginScreenView("installer.end");
			AnalyticsClient.Current.AddEvent("installer.aborted");
			Application.Current.Shutdown();
		}

		/// <summary>
		/// The window has no system chrome, so dragging the custom app bar with the left button is
		/// the only way to move it.
		/// </summary>
		private void AppBar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		private void PrivacyPolicyLabel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			var startInfo = new ProcessStartInfo
			{
				FileName = "https://linktarget.vendor.example/linktarget?product=&target=privacypolicy&edition=eid=0",
				UseShellExecute = true
			};

			// Open without waiting
			Process.Start(startInfo);
		}

		/// <summary>
		/// Replaces the key entry view with the install view, passing along the key the user
		/// entered.
		/// </summary>
		private void OnKeySubmitted(Key key)
		{
			ContentControl.Content = new ConnectIsNotInstalledControl(_setupConfig, key, _localizationService);
		}
	}
}
