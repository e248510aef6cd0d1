/*
 * Detects whether the Connect client is installed and whether its installed version is out of
 * date. The client counts as installed only when an uninstall entry for its GUID exists in the
 * 32-bit or 64-bit registry view and the com.pelmerel.connect URL handler's command points to an
 * existing file. The outdated check reads DisplayVersion from the same uninstall entry and asks
 * the gateway's check-version endpoint.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Pelmerel.Connect.Product.Installer {
    internal static class ConnectUtility {
        private const string ConnectGuid = "{0A11EA01-B15F-9302-5F72-7806A500577A}";

        public static bool IsConnectInstalled {
            get {
                return UninstallKeyExists() && DeepLinkExists();
            }
        }

        private static bool UninstallKeyExists() {
            return UninstallKeyExists( RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry32 ) ) || UninstallKeyExists( RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 ) );
        }

        private static bool UninstallKeyExists( RegistryKey baseKey ) {
            // The base key passed in is disposed here, so each caller opens a fresh one.
            using ( baseKey )
            using ( RegistryKey uninstallKey = baseKey.OpenSubKey(
                $"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{ConnectGuid}_is1" ) ) {
                return uninstallKey != null;
            }
        }

        private static string GetServiceVersion() {
            // The 32-bit view is read first. If neither view has a version, the result is empty,
            // which IsClientOutdated treats as not outdated.
            return GetServiceVersion( RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry32 ) ) ??
                   GetServiceVersion( RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 ) ) ??
                   string.Empty;
        }

        private static string GetServiceVersion( RegistryKey baseKey ) {
            using ( baseKey )
            using ( RegistryKey uninstallKey = baseKey.OpenSubKey( $"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{ConnectGuid}_is1" ) ) {
                return uninstallKey?.GetValue( "DisplayVersion" )?.ToString();
            }
        }

        private static bool DeepLinkExists() {
            // Get the path of the installed service    
            string path;
            using ( RegistryKey commandKey = Registry.ClassesRoot.OpenSubKey(@"com.pelmerel.connect\shell\open\command") ) {
                path = commandKey?.GetValue("") as string;
            }

            if ( path == null ) {
                return false;
            }

            if ( string.IsNullOrWhiteSpace( path ) ) {
                return false;
            }

            // Normalize the path    
            path = path.Replace( "\"", "" );
            // Strips the argument placeholder. For example, "C:\App\connect.exe" "%1" becomes
            // C:\App\connect.exe %1 after quote removal and then C:\App\connect.exe.
            path = Regex.Replace(path, @" %\d", "");

            return File.Exists( path );
        }

        public static bool IsClientOutdated( SetupConfig config ) {
            string version = GetServiceVersion();

            if ( string.IsNullOrWhiteSpace( version ) ) {
                return false;
            }

            using ( var client = new HttpClient() ) {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri( config.GatewayUrl + "/service/check-version?Version=" + version ),
                };

                try {
                    // Blocks until the response arrives, because the method is synchronous.
                    var response = client.SendAsync( request ).GetAwaiter().GetResult();
                    response.EnsureSuccessStatusCode();
                    // Only 200 OK counts as outdated. Another success code returns false, and an
                    // error code or any exception also returns false.
                    return response.StatusCode == HttpStatusCode.OK;
                }
                catch ( Exception ) {
                    return false;
                }
            }
        }
    }
}
