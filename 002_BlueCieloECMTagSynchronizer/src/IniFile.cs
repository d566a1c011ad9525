using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BlueCieloECM.TagSynchronizer
{
	/// <summary>
	/// Reads and writes "[Section]" / "Key=Value" settings files; section and key names are matched
	/// without regard to case. Protected values go through SecurityHelper.
	/// </summary>
	internal class IniFile
	{
		private readonly string _fileName;

		public IniFile(string fileName)
		{
			_fileName = fileName;
		}

		/// <summary>
		/// Returns "" for an absent key.
		/// </summary>
		public string ReadValue(string section, string key)
		{
			return ReadValue(section, key, "");
		}

		public string ReadValue(string section, string key, string defaultValue)
		{
			var lines = ReadLines();
			var index = FindKey(lines, section, key);
			return index < 0 ? defaultValue : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// With acceptPlain, a stored value that is not protected is returned as it is; without it,
		/// such a value reads as "".
		/// </summary>
		public string ReadSecuredValue(string section, string key, bool acceptPlain)
		{
			var value = ReadValue(section, key);
			if (value.Length == 0) return value;
			try
			{
				return SecurityHelper.RestoreProtectedText(value);
			}
			catch (Exception)
			{
				return acceptPlain ? value : "";
			}
		}

		/// <summary>
		/// Updates the key in place, or adds it at the end of its section, keeping the rest of the
		/// file; null is written as "".
		/// </summary>
		public void WriteValue(string section, string key, string value)
		{
			var lines = ReadLines();
			var entry = key + "=" + (value ?? "");
			var index = FindKey(lines, section, key);
			if (index >= 0)
			{
				lines[index] = entry;
			}
			else
			{
				var start = lines.FindIndex(l => IsSection(l, section));
				if (start < 0)
				{
					lines.Add("[" + section + "]");
					lines.Add(entry);
				}
				else
				{
					var end = lines.FindIndex(start + 1, l => l.TrimStart().StartsWith("["));
					if (end < 0) end = lines.Count;
					while (end > start + 1 && lines[end - 1].Trim().Length == 0) end--;
					lines.Insert(end, entry);
				}
			}
			File.WriteAllLines(_fileName, lines);
		}

		public void WriteSecuredValue(string section, string key, string value)
		{
			WriteValue(section, key, SecurityHelper.ProtectText(value));
		}

		private List<string> ReadLines()
		{
			return File.Exists(_fileName) ? File.ReadAllLines(_fileName).ToList() : new List<string>();
		}

		private static bool IsSection(string line, string section)
		{
			return string.Equals(line.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase);
		}

		private static int FindKey(List<string> lines, string section, string key)
		{
			var inSection = false;
			for (var i = 0; i < lines.Count; i++)
			{
				var line = lines[i].Trim();
				if (line.StartsWith("["))
					inSection = IsSection(line, section);
				else if (inSection && line.Contains("=") && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}
	}
}
