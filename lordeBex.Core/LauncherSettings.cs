using System;
using System.IO;
using System.Runtime.Serialization;

namespace lordeBex.Core
{
	[DataContract]
	public sealed class LauncherSettings
	{
		/// <summary>
		/// Load accepts versions 1 through this value; a file from a newer schema falls back to the
		/// legacy host.
		/// </summary>
		public const int CurrentSchemaVersion = 1;

		[DataMember(Name = "schemaVersion", Order = 1)]
		public int SchemaVersion { get; set; } = CurrentSchemaVersion;

		[DataMember(Name = "host", Order = 2)]
		public string Host { get; set; }

		/// <summary>The MW2 install folder; blank until it is found or the user browses for it.</summary>
		[DataMember(Name = "gameDirectory", Order = 3, EmitDefaultValue = false)]
		public string GameDirectory { get; set; }

		/// <summary>The IP of the network an online game is played over: blank means any network the PC is on.</summary>
		[DataMember(Name = "playNetwork", Order = 4, EmitDefaultValue = false)]
		public string PlayNetwork { get; set; }

		/// <summary>
		/// Whether the launcher asks for a newer release: false once the user refused; see <see cref="UpdateCheckEnabled"/>.
		/// </summary>
		[DataMember(Name = "updateCheck", Order = 6, EmitDefaultValue = false)]
		public bool? UpdateCheck { get; set; }

		/// <summary>
		/// Whether an update is wanted.
		/// Unanswered counts as yes: nobody has refused.
		/// </summary>
		public bool UpdateCheckEnabled => UpdateCheck != false;

		/// <summary>When the newest release was last asked for, in UTC, ISO-8601.</summary>
		[DataMember(Name = "updateCheckedAt", Order = 7, EmitDefaultValue = false)]
		public string UpdateCheckedAt { get; set; }

		/// <summary>The release the last check found.</summary>
		[DataMember(Name = "latestVersion", Order = 8, EmitDefaultValue = false)]
		public string LatestVersion { get; set; }
	}

	/// <summary>Reads the lordeBex settings file, falling back to the host from the legacy bgSet.ini.</summary>
	public sealed class LauncherSettingsStore
	{
		public LauncherSettingsStore(string root)
		{
			Path = System.IO.Path.Combine(root, "settings.json");
		}

		public string Path { get; }

		/// <summary>
		/// A read failure, a null result or an out-of-range schema drops every saved value except
		/// the host, taken from the legacy file. legacy must not be null.
		/// </summary>
		public LauncherSettings Load(BgSetIni legacy)
		{
			try
			{
				if (File.Exists(Path))
				{
					var settings = JsonFile.Read<LauncherSettings>(Path);
					if (settings != null && settings.SchemaVersion >= 1 && settings.SchemaVersion <= LauncherSettings.CurrentSchemaVersion)
						return settings;
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SerializationException)
			{
				// A malformed settings file: the legacy values remain usable.
			}
			return new LauncherSettings { Host = legacy.Host };
		}

		public void Save(LauncherSettings settings)
		{
			try
			{
				// Creates the folder on first save.
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
				JsonFile.Write(Path, settings);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				// Wrapped so callers handle one exception type for a failed save.
				throw new ProfileStoreException("Can't save " + Path + ": " + e.Message, e);
			}
		}
	}
}
