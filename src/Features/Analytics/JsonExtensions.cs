/*
 * Hand-written JSON serializer for the analytics payload. ToJson enters ValueToJson, which
 * dispatches on the runtime type and recurses through objects, lists and string-keyed
 * dictionaries, appending to one shared StringBuilder. Object property names become snake_case,
 * while dictionary keys only get their first letter lowered. Every scalar, including numbers and
 * booleans, is written as a quoted string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Pelmerel.Connect.Product.Installer.Features.Analytics
{
	internal static class JsonExtensions
	{
		internal static string ToJson(this object obj)
		{
			StringBuilder stringBuilder = new StringBuilder();
			ValueToJson(stringBuilder, obj);
			return stringBuilder.ToString();
		}

		private static void ObjectToJson(StringBuilder stringBuilder, object obj)
		{
			stringBuilder.Append("{");

			// Every public property is written, and commas go between entries by index, so no
			// trailing comma appears.
			var properties = obj.GetType().GetProperties();
			for (int i = 0; i < properties.Length; i++)
			{
				PropertyInfo prop = properties[i];

				stringBuilder.Append("\"" + prop.Name.PascalCaseToSnakeCase() + "\": ");
				object value = prop.GetValue(obj);
				ValueToJson(stringBuilder, value);

				if (i < properties.Length - 1)
				{
					stringBuilder.Append(",");
				}
			}

			stringBuilder.Append("}");
		}

		private static void ValueToJson(StringBuilder stringBuilder, object obj)
		{
			// Platform and DateTime are value types, so they must be tested before the general
			// ValueType branch or they would fall into it.
			if (obj is Platform platform)
			{
				StringToJson(stringBuilder, platform.ToString().ToLower());
			}
			else if (obj is DateTime dt)
			{
				// UTC values keep milliseconds and end in Z through the K specifier; other kinds
				// are written with no fraction and no offset.
				StringToJson(stringBuilder,
					dt.Kind == DateTimeKind.Utc ? dt.ToString("yyyy-MM-ddTHH:mm:ss.fffK") : dt.ToString("yyyy-MM-ddTHH:mm:ss"));
			}
			else if (obj is ValueType || obj is string)
			{
				// Numbers and booleans are written as quoted strings, for example 3 becomes "3"
				// and true becomes "True".
				StringToJson(stringBuilder, obj.ToString());
			}
			else if (obj is IList list)
			{
				ListToJson(stringBuilder, list);
			}
			else if (obj is IDictionary<string, object> dict)
			{
				DictionaryToJson(stringBuilder, dict);
			}
			else
			{
				ObjectToJson(stringBuilder, obj);
			}
		}

		private static void DictionaryToJson(StringBuilder stringBuilder, IDictionary<string, object> dict)
		{
			stringBuilder.Append("{");

			// Copying the pairs into a list gives them indexes, so the comma logic matches the one
			// used for lists.
			var list = dict.ToList();
			for (int i = 0; i < list.Count; i++)
			{
				var kv = list[i];
				// Only the first letter is lowered, so "productId" stays "productId" and
				// "ProductId" also becomes "productId".
				stringBuilder.Append("\"" + kv.Key.PascalCaseToCamelCase() + "\": ");

				ValueToJson(stringBuilder, kv.Value);

				if (i < list.Count - 1)
				{
					stringBuilder.Append(",");
				}
			}

			stringBuilder.Append("}");
		}

		private static void ListToJson(StringBuilder stringBuilder, IList list)
		{
			stringBuilder.Append("[");

			for (int i = 0; i < list.Count; i++)
			{
				ValueToJson(stringBuilder, list[i]);

				if (i < list.Count - 1)
				{
					stringBuilder.Append(",");
				}
			}

			stringBuilder.Append("]");
		}

		private static void StringToJson(StringBuilder stringBuilder, string value)
		{
			stringBuilder.Append("\"" + value.ToJsonStringEncode() + "\"");
		}

		/// <summary>
		/// converts a pascal cased string into a snake cased string
		/// example MyWordIsAwesome  -> my_word_is_awesome
		/// </summary>
		private static string PascalCaseToSnakeCase(this string input)
		{
			var stringBuilder = new StringBuilder();
			for (int i = 0; i < input.Length; i++)
			{
				var c = input[i];
				// Every capital after the first gets an underscore, for example MetaInfo becomes
				// meta_info and AppID becomes app_i_d.
				if (i > 0 && char.IsUpper(c)) stringBuilder.Append('_');
				stringBuilder.Append(char.ToLower(c));
			}

			return stringBuilder.ToString();
		}

		private static string PascalCaseToCamelCase(this string input)
		{
			var sb=new StringBuilder();
			for (int i = 0; i < input.Length; i++)
			{
				var c = input[i];
				sb.Append(i == 0 ? char.ToLower(c) : c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Callers here pass no second argument, so the result has no quotes and StringToJson adds
		/// them. Empty input returns an empty string, which is written as "".
		/// </summary>
		private static string ToJsonStringEncode(this string value, bool addDoubleQuotes = false)
		{
			if (string.IsNullOrEmpty(value))
			{
				if (addDoubleQuotes)
				{
					return "\"\"";
				}

				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();

			if (addDoubleQuotes)
			{
				sb.Append('"');
			}

			for (int i = 0; i < value.Length; i += 1)
			{
				char c = value[i];
				switch (c)
				{
					case '\\':
					case '"':
						sb.Append('\\');
						sb.Append(c);
						break;
					case '\b':
						sb.Append("\\b");
						break;
					case '\t':
						sb.Append("\\t");
						break;
					case '\n':
						sb.Append("\\n");
						break;
					case '\f':
						sb.Append("\\f");
						break;
					case '\r':
						sb.Append("\\r");
						break;
					default:
						if (char.IsControl(c))
						{
							sb.AppendFormat("\\u{0:x4}", (int)c);
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}

			if (addDoubleQuotes)
			{
				sb.Append('"');
			}

			return sb.ToString();
		}
	}
}
