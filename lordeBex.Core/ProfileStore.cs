using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace lordeBex.Core
{
    /// <summary>
    ///     A profile store could not be read or written. The launcher reports this instead of silently
    ///     falling back to another identity.
    /// </summary>
    public sealed class ProfileStoreException : Exception
    {
        public ProfileStoreException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>
    ///     Launcher profiles on disk: one directory per profile named by its PlayerID,
    ///     plus a small file recording which one is active.
    ///     Writes go through JsonFile. A file that exists but can't be read, has the wrong schema
    ///     or records another PlayerID is reported as ProfileStoreException, never answered by
    ///     quietly adopting a fresh identity.
    /// </summary>
    public sealed class ProfileStore
    {
        private const string ProfileFileName = "profile.json";
        private const string CurrentProfileFileName = "current-profile";

        /// <summary>
        /// Nothing is created here. Save and SetCurrent create directories when needed.
        /// </summary>
        public ProfileStore(string root)
        {
            Root = root;
        }

        /// <summary>Under the local (not roaming) application data folder, since a machine keeps its own profiles.</summary>
        public static string DefaultRoot =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "caltaVo");

        // The directory given in ctor
        public string Root { get; }

        public string ProfilesDirectory => Path.Combine(Root, "profiles");

        private string CurrentProfilePath => Path.Combine(Root, CurrentProfileFileName);

        public string GetProfileDirectory(int playerId)
        {
            // Invariant formatting keeps directory names as plain digits, e.g.
            // profiles\2050000001\profile.json.
            return Path.Combine(ProfilesDirectory, playerId.ToString(CultureInfo.InvariantCulture));
        }

        public string GetProfilePath(int playerId)
        {
            return Path.Combine(GetProfileDirectory(playerId), ProfileFileName);
        }

        /// <summary>
        ///     The active profile, null only when the launcher has never chosen one.
        ///     ProfileStoreException when the record exists but is unusable.
        /// </summary>
        public PlayerProfile LoadCurrent()
        {
            string raw;
            try
            {
                if (!File.Exists(CurrentProfilePath))
                    return null;

                raw = File.ReadAllText(CurrentProfilePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ProfileStoreException("Can't read " + CurrentProfilePath + ": " + ex.Message, ex);
            }

            // TryParse trims, so a trailing newline in the file is accepted. Zero, a sign or other
            // text throws.
            if (!PlayerId.TryParse(raw, out int playerId))
                throw new ProfileStoreException(CurrentProfilePath + " doesn't contain a valid PlayerID.");

            PlayerProfile profile = Load(playerId);
            if (profile == null)
                throw new ProfileStoreException(
                    "The active profile " + playerId + " is missing: " + GetProfilePath(playerId));

            return profile;
        }

        /// <summary>
        ///     The stored profile for this ID, null only when no profile.json exists for it. Null means
        ///     "never seen this one", it does not mean "silently create a replacement", hence <see cref="SwitchTo" />.
        ///     ProfileStoreException when a file exists but is unreadable, of the wrong schema, or records a different PlayerID than its directory.
        /// </summary>
        public PlayerProfile Load(int playerId)
        {
            var path = GetProfilePath(playerId);

            PlayerProfile profile;
            try
            {
                // Existence check and read are separate. A file removed in between gives
                // ProfileStoreException rather than null.
                if (!File.Exists(path))
                    return null;

                profile = JsonFile.Read<PlayerProfile>(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException ||
                                       ex is SerializationException)
            {
                throw new ProfileStoreException("Can't read the profile " + path + ": " + ex.Message, ex);
            }

            // A schemaVersion below the current one, 0 included, counts as invalid and is not
            // upgraded.
            if (profile == null || profile.SchemaVersion < PlayerProfile.CurrentSchemaVersion)
                throw new ProfileStoreException("The profile " + path + " is invalid.");

            if (profile.SchemaVersion > PlayerProfile.CurrentSchemaVersion)
                throw new ProfileStoreException("The profile " + path + " was written by a newer caltaVo version.");

            // The ID inside the file must equal the directory name. A mismatch is an error, not a
            // rename.
            if (profile.PlayerId != playerId)
                throw new ProfileStoreException("The profile " + path + " contains PlayerID " + profile.PlayerId +
                                                " instead of " + playerId + ".");

            return profile;
        }

        /// <summary>
        /// Overwrites any existing profile.json for this ID. Only IO and access errors are wrapped.
        /// </summary>
        public void Save(PlayerProfile profile)
        {
            var path = GetProfilePath(profile.PlayerId);
            try
            {
                Directory.CreateDirectory(GetProfileDirectory(profile.PlayerId));
                JsonFile.Write(path, profile);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ProfileStoreException("Can't save the profile " + path + ": " + ex.Message, ex);
            }
        }

        public void SetCurrent(int playerId)
        {
            try
            {
                // Root may not exist yet when the first profile is activated.
                Directory.CreateDirectory(Root);
                // The file holds only the digits, e.g. "2050000001", without a newline.
                // LoadCurrent reads it back through PlayerId.TryParse.
                JsonFile.WriteAtomically(CurrentProfilePath,
                                         System.Text.Encoding.ASCII.GetBytes(playerId.ToString(
                                             CultureInfo.InvariantCulture)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ProfileStoreException("Can't save " + CurrentProfilePath + ": " + ex.Message, ex);
            }
        }

        /// <summary>Every profile that has a directory here, unreadable ones included so a caller can steer around them.</summary>
        public List<int> ListProfileIds()
        {
            var ids = new List<int>();
            try
            {
                // A missing profiles directory gives an empty list. Subdirectories whose names
                // aren't positive integers are skipped, and files are ignored.
                if (Directory.Exists(ProfilesDirectory))
                {
                    foreach (string directory in Directory.GetDirectories(ProfilesDirectory))
                    {
                        if (PlayerId.TryParse(Path.GetFileName(directory), out int playerId))
                            ids.Add(playerId);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ProfileStoreException("Can't list " + ProfilesDirectory + ": " + ex.Message, ex);
            }

            return ids;
        }

        /// <summary>
        ///     Creates and saves a new profile for a nickname, choosing a random PlayerID, checking availability is
        ///     a separate step.
        /// </summary>
        public PlayerProfile CreateGenerated(string nickname, string legacyGameId = null, RandomNumberGenerator rng = null)
        {
            // Only IDs with a local directory count as taken. Whether a host knows the ID is not
            // checked here.
            HashSet<int> taken = new HashSet<int>(ListProfileIds());
            int playerId;

            // A passed-in generator is used but not disposed. Only one created here is disposed,
            // and using accepts the null.
            using (RandomNumberGenerator owned = rng == null ? RandomNumberGenerator.Create() : null)
            {
                do
                {
                    playerId = PlayerId.Generate(rng ?? owned);
                } while (taken.Contains(playerId));
            }

            var profile = NewProfile(playerId, nickname, PlayerProfile.SourceGenerated);
            // An empty legacy ID becomes null, so EmitDefaultValue leaves the field out of the
            // JSON.
            profile.LegacyGameId = string.IsNullOrEmpty(legacyGameId) ? null : legacyGameId;
            Save(profile);

            return profile;
        }

        /// <summary>
        ///     Makes a PlayerID the active profile, reusing its stored profile if there is one and
        ///     creating a new one with the given nickname otherwise.
        /// </summary>
        public PlayerProfile SwitchTo(int playerId, string nickname)
        {
            // An existing profile keeps its stored nickname, and the argument only names a new
            // one. An unreadable file throws, so nothing is created over it.
            PlayerProfile profile = Load(playerId);
            if (profile == null)
            {
                profile = NewProfile(playerId, nickname, PlayerProfile.SourceManual);
                Save(profile);
            }

            SetCurrent(playerId);
            return profile;
        }

        public static PlayerProfile NewProfile(int playerId, string nickname, string source)
        {
            // Not saved here. A null nickname is stored as empty.
            return new PlayerProfile
            {
                PlayerId = playerId,
                Nickname = nickname ?? "",
                CreatedAtUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                Source = source
            };
        }
    }
}
