/*
 * Builds links in the com.pelmerel.connect scheme and hands them to the shell, which opens
 * whatever program is registered for that scheme. InstallProduct and StartProduct each put the
 * product id in the path, and StartProduct also adds a query from CreateQuery.
 */
using System.Diagnostics;
using System.Text;

namespace Pelmerel.Connect.Product.Installer {
    internal static class ConnectDeepLink {
        private const string BaseUrl = "com.pelmerel.connect://";

        public static void InstallProduct( SetupConfig setupConfig ) {
            ExecuteDeepLink( $"{BaseUrl}install/{setupConfig.ProductId}" );
        }

        public static void StartProduct( SetupConfig setupConfig, Key key ) {
            string queryParams = CreateQuery(setupConfig, key);

            ExecuteDeepLink( $"{BaseUrl}start/{setupConfig.ProductId}{queryParams}" );

        }

        private static string CreateQuery( SetupConfig setupConfig, Key key ) {
            // The edition is appended in encoded form, so "?editionId=..." becomes part of the
            // referer value rather than a parameter of its own.
            var queryBuilder = new StringBuilder( "?referer=com.pelmerel.connect%3A%2F%2Finstaller" );

            if ( !string.IsNullOrWhiteSpace( setupConfig.ProductEdition ) ) {
                queryBuilder.Append( "%3FeditionId%3D" + setupConfig.ProductEdition );
            }

            if ( key != Key.Empty ) {
                queryBuilder.Append( "&key=" + key.Value );
            }

            return queryBuilder.ToString();
        }

        private static void ExecuteDeepLink( string deepLink ) {
            Process.Start( new ProcessStartInfo( deepLink ) { UseShellExecute = true } );
        }
    }
}
