/*
 * Pins IniFileReader.Read's rules: section names prefix lower-cased keys, values keep their case,
 * lines starting with ';' or '#' are skipped, and a line with two '=' throws.
 */
using System;
using System.Collections.Generic;
using Pelmerel.Connect.Product.Installer.Services;
using Xunit;

namespace Pelmerel.Connect.Product.Installer.Tests
{
	public class IniFileReaderTests
	{
		[Fact]
		public void Read_PrefixesSectionsLowercasesKeysAndSkipsComments()
		{
			IDictionary<string, string> values = IniFileReader.Read(
				"; comment\nTop = 1\n\n[Install]\n# another comment\nPreparation = Getting {Product.Name} ready\n");

			Assert.Equal(
				new Dictionary<string, string> { { "top", "1" }, { "install.preparation", "Getting {Product.Name} ready" } },
				values);
		}

		[Fact]
		public void Read_LineWithTwoEquals_ThrowsWithItsNumberAmongNonBlankLines()
		{
			var exception = Assert.Throws<Exception>(() => IniFileReader.Read("[A]\n\nB = 1\n\nC = 2 = 3\n"));

			// Blank lines are not counted: "C = 2 = 3" is the fifth line but the third non-blank
			// one.
			Assert.Equal("Too many '=' found in line 3", exception.Message);
		}
	}
}
