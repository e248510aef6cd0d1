/*
 * Lets the user pick an install folder, then downloads the setup program to a temporary file while
 * showing progress, renames it to .exe and runs it silently with the chosen language and folder.
 * Button_Click drives this through DownloadSetup, MoveSetup and RunSetup in that order, and
 * RunSetup reads the _setupFileName that MoveSetup sets. When the setup exits with code 0, the
 * product is started through ConnectDeepLink with the stored config and key, and in every case the
 * application then shuts down. A failure before the setup starts is shown in a message box and
 * brings the settings view back.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Pelmerel.Connect.Product.Installer.Features.Analytics;
using Pelmerel.Connect.Product.Installer.Services;
using Path = System.IO.Path;

namespace Pelmerel.Connect.Product.Installer
{
    /// <summary>
    ///     Interaction logic for ConnectIsNotInstalledControl.xaml
    /// </summary>
    public partial class ConnectIsNotInstalledControl
    {
        private readonly SetupConfig _setupConfig;
        private readonly Key _key;
        /// <summary>
        /// Turns the current culture tag into lower case with underscores for the setup's /Lang
        /// argument, so "en-US" becomes "en_us".
        /// </summary>
        private readonly string _language = CultureInfo.CurrentCulture.IetfLanguageTag.ToLower().Replace("-", "_");
        private string _setupFileName = string.Empty;

        public ConnectIsNotInstalledControl(SetupConfig setupConfig, Key key, ILocalizationService localizationService)
        {
            _setupConfig = setupConfig;
            _key = key;
            InitializeComponent();

            PreparationTextBlock.Text = localizationService.GetString("Install.Preparation");
            TermsOfUseTextLabel.Content = localizationService.GetString("Install.TermsOfUseText");
            TermsOfUseLabel.Content = localizationService.GetString("Install.TermsOfUse");
            InstallButton.Content = localizationService.GetString("Button.Install");

            DownloadProgress.Value = 0;
            // Default target folder, e.g. C:\Program Files\Pelmerel\Pelmerel App. The label
            // content is later read by the browse dialog and by GetSetupArguments.
            InstallFolder.Content = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Pelmerel", "Pelmerel App");
        }

        private async void  Button_Click( object sender, RoutedEventArgs e )
        {
            AnalyticsClient.Current.BeginScreenView("installer.installing");
            InstallPanel.Visibility = Visibility.Visible;
            SettingsPanel.Visibility = Visibility.Hidden;
            // The inputs stay disabled during the download and after the setup has started, so the
            // folder cannot change under a running install. Only the catch block enables them
            // again.
            InstallButton.IsEnabled = false;
            InstallFolder.IsEnabled = false;
            BrowseButton.IsEnabled = false;
            try {
                await DownloadSetup();
            }
            catch ( Exception ex ) {
                // Show why the download or the setup's start failed and let the user try again
                MessageBox.Show( ex.Message );
                InstallPanel.Visibility = Visibility.Hidden;
                SettingsPanel.Visibility = Visibility.Visible;
                InstallButton.IsEnabled = true;
                InstallFolder.IsEnabled = true;
                BrowseButton.IsEnabled = true;
            }
        }

        private async Task DownloadSetup()
        {
            AnalyticsClient.Current.AddEvent("installer.downloadSetup");
            using ( var client = new HttpClient() ) {
                using ( HttpResponseMessage response = await client.GetAsync( "https://www.vendor.example/vendor_connect_sm.exe", HttpCompletionOption.ResponseHeadersRead ) ) {
                    response.EnsureSuccessStatusCode();
                    long contentLength = response.Content.Headers.ContentLength ?? 0;
                    // Without a Content-Length the share received is unknown, so the bar only shows activity
                    DownloadProgress.IsIndeterminate = contentLength == 0;
                    // GetTempFileName creates an empty .tmp file, which File.Open with
                    // FileMode.Create then overwrites.
                    string fileToWriteTo = Path.GetTempFileName();

                    using ( Stream streamToWriteTo = File.Open( fileToWriteTo, FileMode.Create ) ) {
                        using ( Stream streamToReadFrom = await response.Content.ReadAsStreamAsync() ) {
                            var buffer = new byte[81920];
                            int totalBytesReceived = 0;
                            int bytesRead;
                            while ( ( bytesRead = await streamToReadFrom.ReadAsync( buffer, 0, buffer.Length ) ) > 0 ) {
                                totalBytesReceived += bytesRead;
                                // Scales the received bytes to the bar's pixel width. With a width
                                // of 300 and 1,000,000 bytes in total, the first 81,920-byte read
                                // gives 24.
                                var progressValue = (int)( totalBytesReceived * 1d * DownloadProgress.ActualWidth / contentLength );

                                // The value is used only when the length is known, and it is
                                // written only when it moves by more than 1, which cuts down on UI
                                // updates.
                                if ( contentLength > 0 && Math.Abs(DownloadProgress.Value - progressValue) > 1) {
                                    DownloadProgress.Value = progressValue;
                                }

                                await streamToWriteTo.WriteAsync( buffer, 0, bytesRead );
                            }

                            await streamToWriteTo.FlushAsync();
                        }
                    }

                    // The using blocks above have already closed the written file before it is
                    // renamed and started.
                    MoveSetup( fileToWriteTo );
                    RunSetup();
                }
            }
        }

        private void MoveSetup( string fileToWriteTo )
        {
            DownloadProgress.IsIndeterminate = true;
            // The .exe extension lets the shell start the downloaded file as a program.
            _setupFileName = fileToWriteTo + ".exe";
            File.Move( fileToWriteTo, _setupFileName );
        }

        private void RunSetup()
        {
            AnalyticsClient.Current.AddEvent("installer.runSetup");
            DownloadProgress.IsIndeterminate = true;

            // EnableRaisingEvents must be true, or Exited is never raised.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = _setupFileName,
                    Arguments = GetSetupArguments(),
                    UseShellExecute = true
                },
                EnableRaisingEvents = true
            };

            process.Exited += ProcessOnExited;
            process.Start();
        }

        private void ProcessOnExited( object sender, EventArgs e )
        {
            if ( sender is Process process && process.ExitCode == 0 ) {
                AnalyticsClient.Current.AddEvent("installer.finished");
                AnalyticsClient.Current.BeginScreenView("installer.end");
                AnalyticsClient.Current.AddEvent("installer.successful");
                ConnectDeepLink.StartProduct( _setupConfig, _key );
            }

            // Exited is raised on a thread-pool thread, so the shutdown is marshalled to the UI
            // thread. It runs whether or not the setup succeeded.
            Dispatcher.Invoke( () => { Application.Current.Shutdown(); } );
        }

        private string GetSetupArguments()
        {
            // Produces e.g. /VERYSILENT /supersilent /Lang=en_us /Dir="C:\Program
            // Files\Pelmerel\Pelmerel App". The quotes keep a folder with spaces as one argument.
            return string.Join( " ",
                                "/VERYSILENT",
                                "/supersilent",
                                "/Lang=" + _language,
                                "/Dir=\"" + InstallFolder.Content + "\"" );
        }

        private void browseButton_Click( object sender, RoutedEventArgs e )
        {
            // The dialog opens at the folder currently shown, and cancelling leaves that folder
            // unchanged.
            using ( var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = InstallFolder.Content.ToString(), ShowNewFolderButton = true } ) {
                if ( folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ) {
                    AnalyticsClient.Current.AddEvent("installer.pathChanged");
                    InstallFolder.Content = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void TermsOfUseLabel_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            // Opens the terms-of-use page in the default browser through the shell.
            Process.Start( new ProcessStartInfo { FileName = "https://linktarget.vendor.example/linktarget?product=&target=termsofuse&edition=eid=0", UseShellExecute = true } );
        }
    }
}
