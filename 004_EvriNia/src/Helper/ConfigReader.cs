using alroVel;
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;

namespace EvriNia.Helper
{
	/// <summary>
	/// Read key-values config file
	///
	/// = or ; is not allowed in key or value
	/// 
	/// Each key can be defined max once. If dupliate exists, then last key wins.
	/// </summary>
	public class ConfigReader
	{
		private static readonly ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

		private string _filePath;

		/// <summary>
		/// StringDictionary keys are case-insensitive, so "Port" and "port" name the same entry.
		/// </summary>
		private StringDictionary values = new StringDictionary();

		public ConfigReader(string path, bool resource = false)
		{
			_filePath = path;

			if (resource)
				ParseResource();
			else
				ParseFile();
		}

		private void ParseFile()
		{
			var f = new FileInfo(_filePath);
			// A missing file is not an error: nothing is loaded and GetValue returns the default
			// for every key.
			if (!f.Exists)
				return;

			using (StreamReader reader = new StreamReader(_filePath, Encoding.UTF8))
				Parse(reader);
		}

		private void ParseResource()
		{
			// Unlike a missing file, an unknown resource name gives a null stream, and
			// StreamReader throws from the constructor.
			using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(_filePath))
			using (StreamReader reader = new StreamReader(resource))
				Parse(reader);
		}

		private void Parse(StreamReader reader)
		{
			try
			{
				string line;
				int lineNum = 0;

				//read each line, ending with last line (marked by null value)
				while ((line = reader.ReadLine()) != null)
				{
					lineNum++;

					//EMPTY LINES/COMMENTS
					if (string.IsNullOrWhiteSpace(line))
						continue;

					// A line is a comment only if ';' or '#' is the very first character; leading
					// whitespace makes it a key line.
					if (line.StartsWith(";"))
						continue;

					if (line.StartsWith("#"))
						continue;


					// get index of = char (indexof is zero indexed)
					int delimiterIndex = line.IndexOf("=");

					// -1 (no '=') and 0 (line starts with '=') are both skipped. The split is at
					// the first '=', so "a=b=c" gives key "a" and value "b=c".
					if (delimiterIndex <= 0)
					{
						log.Warn("config line has no = char, file=" + _filePath + ":" + lineNum);
						continue;
					}

					//get key - from first char up to delimiter
					string key = line.Substring(0, delimiterIndex).Trim();

					//get value - from char after delimiter to end of string
					string value = line.Substring(delimiterIndex + 1).Trim();

					//VALIDATION
					if (string.IsNullOrWhiteSpace(key))
					{
						log.Warn("config line has empty key, file=" + _filePath + ":" + lineNum);
						continue;
					}

					// The indexer overwrites, so the last duplicate wins.
					values[key] = value;
				}
			}
			catch (Exception e)
			{
				// Read errors are logged and swallowed; keys parsed before the failure stay
				// available.
				log.Error("Error parsing file=" + _filePath, e);
			}
		}

		public string GetValue(string key, string defaultValue = null)
		{
			if ( ! values.ContainsKey(key))
				return defaultValue;

			return values[key];
		}
	}
}
