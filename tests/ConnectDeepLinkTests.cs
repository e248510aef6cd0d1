/*
 * Checks the links ConnectDeepLink opens by putting a fake xdg-open first on PATH and reading back
 * the argument it was given. The config comes from the embedded setup ini, so expected links are
 * built from its ProductId and ProductEdition.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Pelmerel.Connect.Product.Installer.Properties;
using Xunit;

namespace Pelmerel.Connect.Product.Installer.Tests
{
	/// <summary>
	/// On Linux, Process.Start with UseShellExecute hands the link to the first xdg-open on PATH;
	/// a script of that name in a temporary folder writes the link to a file.
	/// </summary>
	public class ConnectDeepLinkTests
	{
		private static readonly SetupConfig Config = new SetupConfig(Resources.SetupConfig);

		[Fact]
		public void StartProduct_WithKey_AddsEditionRefererAndKey()
		{
			string link = OpenDeepLink(() => ConnectDeepLink.StartProduct(Config, new Key("ABCD-1234")));

			// The referer is a URL-encoded installer link carrying editionId; the key follows as a
			// plain query parameter.
			Assert.Equal(
				$"com.pelmerel.connect://start/{Config.ProductId}?referer=com.pelmerel.connect%3A%2F%2Finstaller%3FeditionId%3D{Config.ProductEdition}&key=ABCD-1234",
				link);
		}

		[Fact]
		public void StartProduct_WithEmptyKey_LeavesKeyOut()
		{
			string link = OpenDeepLink(() => ConnectDeepLink.StartProduct(Config, Key.Empty));

			// With Key.Empty the link ends right after the referer.
			Assert.EndsWith($"editionId%3D{Config.ProductEdition}", link);
			Assert.DoesNotContain("&key=", link);
		}

		[Fact]
		public void InstallProduct_OpensInstallLink()
		{
			string link = OpenDeepLink(() => ConnectDeepLink.InstallProduct(Config));

			Assert.Equal($"com.pelmerel.connect://install/{Config.ProductId}", link);
		}

		private static string OpenDeepLink(Action open)
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			string script = Path.Combine(folder, "xdg-open");
			string output = Path.Combine(folder, "link");
			// The script writes a temporary file and then renames it, so the output file only
			// appears once complete and the polling below never reads half a link.
			File.WriteAllText(script, "#!/bin/sh\nprintf '%s' \"$1\" > \"$0.tmp\" && mv \"$0.tmp\" \"" + output + "\"\n");
			// Written files lack the execute bit; waiting for chmod makes the script runnable
			// before use.
			Process.Start("chmod", new[] { "+x", script }).WaitForExit();

			string path = Environment.GetEnvironmentVariable("PATH");
			// Putting the folder first makes its xdg-open win; ':' separates PATH entries on
			// Linux.
			Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
			try
			{
				open();
			}
			finally
			{
				// Restoring in finally keeps the original PATH for other tests even if open
				// throws.
				Environment.SetEnvironmentVariable("PATH", path);
			}

			// The script runs apart from the test, so this polls up to 100 times 100 ms, about ten
			// seconds; if no file appears, ReadAllText throws FileNotFoundException.
			for (int i = 0; i < 100 && !File.Exists(output); i++)
			{
				Thread.Sleep(100);
			}

			string link = File.ReadAllText(output);
			Directory.Delete(folder, true);
			return link;
		}
	}
}
