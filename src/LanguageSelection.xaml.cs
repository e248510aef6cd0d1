/*
 * Window that lists the localization service's supported cultures by native name and, on OK, makes
 * the chosen one the service's current culture. Cancel closes without any change.
 */
using Pelmerel.Connect.Product.Installer.Services;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Pelmerel.Connect.Product.Installer {
    /// <summary>
    /// Interaction logic for LanguageSelection.xaml
    /// </summary>
    public partial class LanguageSelection : Window {
        private readonly IList<CultureInfo> _cultureInfos;
        private readonly ILocalizationService _localizationService;

        public LanguageSelection( ILocalizationService localizationService ) {
            _localizationService = localizationService;
            // Copied to a list so that a combo box index can be used to look up the culture. Items
            // are added in the same order.
            _cultureInfos = _localizationService.SupportedCultureInfos.ToList();

            InitializeComponent();

            OkButton.Content = _localizationService.GetString( "Button.Ok" );
            CancelButton.Content = _localizationService.GetString( "Button.Cancel" );

            foreach ( var cultureInfo in _cultureInfos ) {
                int index = CultureInfoComboBox.Items.Add( cultureInfo.NativeName );
                // If several cultures match, the last match stays selected.
                if ( CultureInfoMatches( cultureInfo ) ) {
                    CultureInfoComboBox.SelectedIndex = index;
                }
            }
        }

        private bool CultureInfoMatches( CultureInfo cultureInfo ) {
            // A neutral entry such as "de" also matches a current culture of "de-DE".
            return cultureInfo.IetfLanguageTag == _localizationService.CurrentCulture.IetfLanguageTag
                || cultureInfo.IetfLanguageTag == _localizationService.CurrentCulture.TwoLetterISOLanguageName;
        }

        private void CancelButton_Click( object sender, RoutedEventArgs e ) {
            Close();
        }



        private void OkButton_Click( object sender, RoutedEventArgs e ) {
            // With nothing selected, the culture stays as it is.
            if ( CultureInfoComboBox.SelectedIndex >= 0 ) {
                _localizationService.CurrentCulture = _cultureInfos[CultureInfoComboBox.SelectedIndex];
            }
            Close();
        }
    }
}
