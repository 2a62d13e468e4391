/*
 * Finds a game install folder by trying possible folders in a fixed order and taking the first one
 * that holds the multiplayer executable or one of its legacy names. Resolve walks Candidates
 * lazily. It tries the launcher's folder first, then the saved folder, then each Steam library's
 * common folder, then InstallLocation values from the registry's uninstall entries. FirstOrDefault
 * stops at the first match, so the Steam and installed-program searches run only when the first
 * two folders fail. Access and I/O errors are caught, so a failing source just contributes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace lordeBex.Core
{
	public static class GameLocator
	{
		public const string SteamFolderName = "Call of Duty Modern Warfare 2";

		/// <summary>
		/// Blank or null input returns false before any path is built. An ArgumentException from
		/// Path.Combine, such as one for illegal path characters, also counts as not a game folder.
		/// </summary>
		public static bool IsGameDirectory(string directory)
		{
			try
			{
				return !string.IsNullOrWhiteSpace(directory)
					&& (File.Exists(Path.Combine(directory, GameStart.MultiplayerExe))
						|| GameExecutable.LegacyNames(GameExeKind.Multiplayer).Any(
							name => File.Exists(Path.Combine(directory, name))));
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		public static string Resolve(string launcherDirectory, string savedDirectory)
		{
			// Null or blank folders are still yielded, but IsGameDirectory rejects them and the
			// search moves on. The result is null when no source matches.
			return Candidates(launcherDirectory, savedDirectory).FirstOrDefault(IsGameDirectory);
		}

		static IEnumerable<string> Candidates(string launcherDirectory, string savedDirectory)
		{
			yield return launcherDirectory;
			yield return savedDirectory;
			foreach (var directory in FindInSteam())
				yield return directory;
			foreach (var directory in FindInInstalledPrograms())
				yield return directory;
		}

		/// <summary>
		/// Unlike Resolve, this list is built eagerly and can hold several installs, one per
		/// library that has the game.
		/// </summary>
		public static IEnumerable<string> FindInSteam()
		{
			var result = new List<string>();
			foreach (var root in SteamInstallations())
			{
				var libraries = new List<string> { root };
				var libraryFolders = Path.Combine(root, "steamapps", "libraryfolders.vdf");
				try
				{
					if (File.Exists(libraryFolders))
						libraries.AddRange(ParseLibraryFolders(File.ReadAllText(libraryFolders)));
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					// An unreadable library list still leaves the default library to check.
				}
				// A root may also be listed as a library, so duplicates are dropped ignoring case.
				foreach (var library in libraries.Distinct(StringComparer.OrdinalIgnoreCase))
				{
					var candidate = Path.Combine(library, "steamapps", "common", SteamFolderName);
					if (IsGameDirectory(candidate))
						result.Add(candidate);
				}
			}
			return result;
		}

		internal static List<string> ParseLibraryFolders(string vdf)
		{
			var folders = new List<string>();
			// The key must be "path" or a number. The value must start with a drive letter and
			// colon or with two backslashes, so other values are skipped.
			var pattern = new Regex(@"^\s*""(?:path|\d+)""\s+""((?:[A-Za-z]:|\\\\)[^""]*)""", RegexOptions.Multiline);
			foreach (Match match in pattern.Matches(vdf))
				folders.Add(match.Groups[1].Value.Replace(@"\\", @"\"));
			return folders;
		}

		static IEnumerable<string> SteamInstallations()
		{
			// Reads the per-user SteamPath and the machine-wide InstallPath from both registry
			// views. Values that are missing or unreadable come back null and are dropped.
			var roots = new List<string>
			{
				ReadRegistry(RegistryHive.CurrentUser, RegistryView.Default, @"Software\Valve\Steam", "SteamPath"),
				ReadRegistry(RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Valve\Steam", "InstallPath"),
				ReadRegistry(RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Valve\Steam", "InstallPath")
			}.Where(path => !string.IsNullOrEmpty(path));
			// Slashes are normalised before removing duplicates, so C:/Steam and C:\Steam collapse
			// into one root.
			return roots
				.Select(path => path.Replace('/', '\\'))
				.Distinct(StringComparer.OrdinalIgnoreCase);
		}

		static IEnumerable<string> FindInInstalledPrograms()
		{
			var result = new List<string>();
			var hives = new[]
			{
				RegistryHive.LocalMachine, RegistryHive.CurrentUser
			};
			var views = new[] { RegistryView.Registry32, RegistryView.Registry64 };
			foreach (var hive in hives)
			{
				foreach (var view in views)
				{
					try
					{
						using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
						using (var uninstall = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
						{
							// A missing uninstall key skips only this hive and view.
							if (uninstall == null)
								continue;
							foreach (var name in uninstall.GetSubKeyNames())
							{
								using (var entry = uninstall.OpenSubKey(name))
								{
									// The trailing backslash is trimmed so that the same folder
									// listed in several hives or views is removed by the final
									// Distinct.
									if (entry?.GetValue("InstallLocation") is string location && IsGameDirectory(location))
										result.Add(location.TrimEnd('\\'));
								}
							}
						}
					}
					catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is IOException)
					{
					}
				}
			}
			return result.Distinct(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns null when the key or value is missing, when the value isn't a string, or when
		/// access fails.
		/// </summary>
		static string ReadRegistry(RegistryHive hive, RegistryView view, string key, string value)
		{
			try
			{
				using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
				using (var subKey = baseKey.OpenSubKey(key))
					return subKey?.GetValue(value) as string;
			}
			catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is IOException)
			{
				return null;
			}
		}
	}
}
