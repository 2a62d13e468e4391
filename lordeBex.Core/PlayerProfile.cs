using System.Runtime.Serialization;

namespace lordeBex.Core
{
    /// <summary>
    ///     One launcher profile, i.e. one identity the game knows itself by.
    ///     Field order matches the JSON file on disk.
    /// </summary>
    [DataContract]
    public sealed class PlayerProfile
    {
        /// <summary>
        /// Load rejects a file whose schemaVersion is lower or higher than this.
        /// </summary>
        public const int CurrentSchemaVersion = 1;

        /// <summary>
        /// These strings are stored in profile files, so renaming one leaves existing files holding
        /// the old value.
        /// </summary>
        public const string SourceGenerated = "generated";
        public const string SourceBgSetIni = "bgset.ini";
        public const string SourceManual = "manual";
        public const string SourceImport = "import";

        [DataMember(Name = "schemaVersion", Order = 1)]
        public int SchemaVersion { get; set; } = CurrentSchemaVersion;

        [DataMember(Name = "playerId", Order = 2)]
        public int PlayerId { get; set; }

        [DataMember(Name = "nickname", Order = 3)]
        public string Nickname { get; set; }

        /// <summary>
        /// Kept as text, written by NewProfile as whole seconds in UTC with a Z suffix.
        /// </summary>
        [DataMember(Name = "createdAtUtc", Order = 4)]
        public string CreatedAtUtc { get; set; }

        // How this profile came to exist, one of the Source* constants
        [DataMember(Name = "source", Order = 5)]
        public string Source { get; set; }

        // The game ID from bgset.ini this profile was created from, kept for the record
        [DataMember(Name = "legacyGameId", Order = 6, EmitDefaultValue = false)]
        public string LegacyGameId { get; set; }
    }
}
