using System.Collections.Generic;

namespace lordeBex.Core
{
	/// <summary>
	/// The compatibility bridge with the original bgSet.ini: the active profile is mirrored into its keys
	/// (Host, Nickname, GameID), so the legacy game and launcher see the same identity.
	/// </summary>
	public static class LegacyBridge
	{
		/// <summary>
		/// Keys are written in order and writing stops at the first failure, so earlier keys may
		/// already be changed; failedKey and win32Error name the one that failed. A null host or
		/// nickname is written as empty.
		/// </summary>
		public static bool TryWrite(BgSetIni ini, string host, PlayerProfile profile, out string failedKey, out int win32Error)
		{
			var values = new[]
			{
				new KeyValuePair<string, string>("Host", host ?? ""),
				new KeyValuePair<string, string>("Nickname", profile.Nickname ?? ""),
				new KeyValuePair<string, string>("GameID", profile.PlayerId.ToString())
			};
			foreach (var value in values)
			{
				if (!ini.TryWrite(value.Key, value.Value, out win32Error))
				{
					failedKey = value.Key;
					return false;
				}
			}
			failedKey = null;
			win32Error = 0;
			return true;
		}
	}
}
