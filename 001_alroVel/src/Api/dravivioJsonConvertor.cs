using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using alroVel.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace alroVel.Api
{
	/// <summary>
	/// Reads values from API JSON and formats values for API parameters.
	/// A null key reads the token itself; a missing or null value gives the default.
	/// </summary>
	public static class dravivioJsonConvertor
	{
		private static JToken Value(JToken json, string key)
		{
			// A keyed read needs an object; on an array or a plain value it gives the default.
			JToken token = key == null ? json : (json as JObject)?[key];
			// JSON null counts as missing.
			return token == null || token.Type == JTokenType.Null ? null : token;
		}

		public static string GetString(this JToken json, string key, string defaultValue = null)
		{
			JToken token = Value(json, key);
			return token == null ? defaultValue : (string)token;
		}

		public static int GetInt(this JToken json, string key, int defaultValue = 0)
		{
			JToken token = Value(json, key);
			// A value that cannot be converted throws instead of giving the default.
			return token == null ? defaultValue : (int)token;
		}

		public static long GetLong(this JToken json, string key, long defaultValue = 0)
		{
			JToken token = Value(json, key);
			return token == null ? defaultValue : (long)token;
		}

		public static float GetFloat(this JToken json, string key, float defaultValue = 0)
		{
			JToken token = Value(json, key);
			return token == null ? defaultValue : (float)token;
		}

		public static double GetDouble(this JToken json, string key, double defaultValue = 0)
		{
			JToken token = Value(json, key);
			return token == null ? defaultValue : (double)token;
		}

		public static bool GetBool(this JToken json, string key, bool defaultValue = false)
		{
			JToken token = Value(json, key);
			if (token == null)
				return defaultValue;
			// A string is true only for "1" or "true" in any case; "0", "yes" and all others are
			// false.
			if (token.Type == JTokenType.String)
				return (string)token == "1" || "true".Equals((string)token, StringComparison.OrdinalIgnoreCase);
			return (bool)token;
		}

		/// <summary>A date ("yyyy-MM-dd").</summary>
		public static DateTime GetDate(this JToken json, string key, DateTime defaultValue = default(DateTime))
		{
			// Keeps only the date part of the time parsed as UTC.
			return GetDateTime(json, key, defaultValue, false).Date;
		}

		/// <summary>A time the server gives in UTC, as UTC or converted to local time.</summary>
		public static DateTime GetDateTime(this JToken json, string key, DateTime defaultValue = default(DateTime), bool toLocal = false)
		{
			string text = GetString(json, key);
			if (string.IsNullOrEmpty(text))
				return defaultValue;
			// Text without an offset is taken as UTC; the result always has Kind Utc.
			DateTime time = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			return toLocal ? time.ToLocalTime() : time;
		}

		/// <summary>A time the server gives as the user's local time.</summary>
		public static DateTime GetDateTimeLocal(this JToken json, string key, DateTime defaultValue = default(DateTime))
		{
			string text = GetString(json, key);
			if (string.IsNullOrEmpty(text))
				return defaultValue;
			// Text without an offset is kept as local time; text with one is converted to local.
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
		}

		public static int ParseInt(string text, int fromBase)
		{
			// E.g. ParseInt("ff", 16) is 255; fromBase must be 2, 8, 10 or 16.
			return Convert.ToInt32(text, fromBase);
		}

		/// <summary>The items of an array of objects; an empty list for no array.</summary>
		public static List<T> ParseList<T>(this JArray json, Func<JObject, T> parse)
		{
			// Items that are not objects are skipped, unlike ParseListToken, which passes every
			// item.
			return json == null ? new List<T>() : json.OfType<JObject>().Select(parse).ToList();
		}

		public static List<T> ParseListToken<T>(this JArray json, Func<JToken, T> parse)
		{
			return json == null ? new List<T>() : json.Select(parse).ToList();
		}

		/// <summary>The values of an object used as a list ({"1": {...}, "2": {...}}).</summary>
		public static List<T> ParseDictLikeList<T>(this JObject json, Func<JObject, T> parse)
		{
			// Property names are dropped; values keep document order, and those that are not
			// objects are skipped.
			return json == null ? new List<T>() : json.Properties().Select(p => p.Value).OfType<JObject>().Select(parse).ToList();
		}

		/// <summary>Parses JSON text, keeping dates as the strings the server sent.</summary>
		public static JToken Parse(TextReader reader)
		{
			// DateParseHandling.None lets GetDateTime apply its own UTC rules to the text.
			using (var jsonReader = new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None })
			{
				return JToken.ReadFrom(jsonReader);
			}
		}

		/// <summary>JSON sent as a base64 string of its compressed text.</summary>
		public static JToken ParseEncodedJson(string text)
		{
			// Null or empty text gives null, not a parse error.
			if (string.IsNullOrEmpty(text))
				return null;
			return Parse(new StringReader(dravivioEncoder.FromBase64CompressedString(text)));
		}

		public static JToken ParseJsonFromReaderFile(string filePath)
		{
			// The file is closed when the JsonTextReader is disposed.
			return Parse(File.OpenText(filePath));
		}

		public static string Format(IFormattable value)
		{
			// Invariant culture keeps "." as the decimal point in any locale, e.g. 1.5 stays
			// "1.5".
			return value.ToString(null, CultureInfo.InvariantCulture);
		}

		public static string Format(string value)
		{
			return value;
		}

		public static string FormatArray<T>(IEnumerable<T> values) where T : IFormattable
		{
			// E.g. 1, 2 and 3 give "1,2,3".
			return string.Join(",", values.Select(v => Format(v)));
		}
	}
}
