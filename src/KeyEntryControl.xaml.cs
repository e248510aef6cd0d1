/*
 * Collects an optional product key and reports it through the callback given to the constructor.
 * Continue is enabled only while the box holds non-whitespace text, and it submits a Key built
 * from that text. The other button submits Key.Empty, for which ConnectDeepLink adds no key to the
 * start link.
 */
using Pelmerel.Connect.Product.Installer.Services;
using System.Windows;
using System.Windows.Controls;

namespace Pelmerel.Connect.Product.Installer {
    /// <summary>
    /// Interaction logic for KeyEntryControl.xaml
    /// </summary>
    public partial class KeyEntryControl : UserControl {
        private readonly KeySubmittedEvent _onKeySubmitted;

        public KeyEntryControl( KeySubmittedEvent onKeySubmitted, ILocalizationService localizationService ) {
            _onKeySubmitted = onKeySubmitted;
            InitializeComponent();

            WelcomeTextBlock.Text = localizationService.GetString( "KeyEntry.Welcome" );
            ContinueWithoutKeyButton.Content = localizationService.GetString( "Button.ContinueWithoutKey" );
            ContinueButton.Content = localizationService.GetString( "Button.Continue" );
            HintTextBlock.Text = localizationService.GetString( "KeyEntry.Hint" );

            ContinueButton.IsEnabled = false;
            ContinueButton.Click += ContinueButtonClick;
            ContinueWithoutKeyButton.Click += ContinueWithoutKeyButtonClick;
            KeyInputTextBox.TextChanged += KeyInputTextBoxTextChanged;
        }

        private void KeyInputTextBoxTextChanged( object sender, TextChangedEventArgs e ) {
            // The text is not trimmed, so surrounding spaces go into the Key.
            ContinueButton.IsEnabled = !string.IsNullOrWhiteSpace( KeyInputTextBox.Text );
        }

        private void ContinueWithoutKeyButtonClick( object sender, RoutedEventArgs e ) {
            // Nothing happens if no callback was given.
            _onKeySubmitted?.Invoke( Key.Empty );
        }

        private void ContinueButtonClick( object sender, RoutedEventArgs e ) {
            var key = new Key( KeyInputTextBox.Text );
            _onKeySubmitted?.Invoke( key );
        }
    }
}
