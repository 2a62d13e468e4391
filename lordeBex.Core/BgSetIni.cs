using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lordeBex.Core
{
	/// <summary>
	/// The legacy launcher's bgSet.ini: Key=Value lines, keys matched without regard to case as in
	/// Windows INI files. A missing file or key reads as null.
	/// </summary>
	public sealed class BgSetIni
	{
		readonly string path;

		public BgSetIni(string path)
		{
			this.path = path;
		}

		public string Host => Read("Host");
		public string Nickname => Read("Nickname");
		public string GameId => Read("GameID");

		string Read(string key)
		{
			try
			{
				if (!File.Exists(path))
					return null;
				var line = File.ReadAllLines(path).FirstOrDefault(l => IsKey(l, key));
				return line?.Substring(line.IndexOf('=') + 1).Trim();
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return null;
			}
		}

		/// <summary>
		/// Replaces the key's line or adds one, creating the file if it isn't there. On failure
		/// win32Error is the Win32 code carried in the exception's HResult, e.g. 5 for access denied.
		/// </summary>
		public bool TryWrite(string key, string value, out int win32Error)
		{
			try
			{
				var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
				var index = lines.FindIndex(l => IsKey(l, key));
				if (index < 0)
					lines.Add(key + "=" + value);
				else
					lines[index] = key + "=" + value;
				File.WriteAllLines(path, lines);
				win32Error = 0;
				return true;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				win32Error = e.HResult & 0xFFFF;
				return false;
			}
		}

		static bool IsKey(string line, string key)
		{
			var split = line.IndexOf('=');
			return split > 0 && string.Equals(line.Substring(0, split).Trim(), key, StringComparison.OrdinalIgnoreCase);
		}
	}
}
