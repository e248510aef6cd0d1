using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Pelmerel.Connect.Product.Installer.Services
{
	/// <summary>
	/// This class provides a very narrow ini file reader for key/value assignments only.
	/// It supports selection format [Section] and comments with ; and # at the start of a line.
	/// No line breaking or complex string types are supported.
	/// </summary>
	public static class IniFileReader
	{
		/// <summary>
		/// Keys come back lowercased and prefixed with their section, e.g. "Name = X" under
		/// "[Install]" becomes "install.name".
		/// </summary>
		public static IDictionary<string, string> Read(string input)
		{
			return Read(new StringReader(input));
		}

		public static IDictionary<string, string> Read(Stream input)
		{
			return Read(new StreamReader(input, Encoding.UTF8));
		}

		/// <summary>
		/// A line with no '=' that is not a section or comment makes split[1] throw; a repeated key
		/// makes Add throw.
		/// </summary>
		private static IDictionary<string, string> Read(TextReader input)
		{
			var result = new Dictionary<string, string>();
			var current = string.Empty;
			var lineNumber = 0;

			while (true)
			{
				var line = input.ReadLine();
				if (line == null) break;

				if (string.IsNullOrWhiteSpace(line)) continue;

				// The counter skips blank lines, so the number in the error message counts only
				// non-blank lines.
				lineNumber++;

				if (line.StartsWith(";") || line.StartsWith("#")) continue;

				if (line.StartsWith("["))
				{
					current = line
						.Replace("[", "")
						.Replace("]", "")
						.Trim();

					// The trailing dot joins the section name to each following key; before any
					// section the prefix stays empty.
					current += ".";
				}
				else
				{
					var split = line.Split('=');
					if (split.Length > 2)
					{
						throw new System.Exception($"Too many '=' found in line {lineNumber}");
					}

					// We need to lower all
					var key = (current + split[0].Trim()).ToLowerInvariant();

					result.Add(key, split[1].Trim());
				}
			}

			return result;
		}
	}
}
