namespace lordeBex.Core
{
    public enum ProfileOrigin
    {
        // The active profile already existed, unchanged
        Existing,

        // No active profile yet, so one was taken over from the game ID in bgset.ini
        MigratedFromBgSetIni,

        // Neither an active profile nor a usable game ID existed,
        // so a fresh PlayerID was minted
        Generated
    }

    /// <summary>
    ///     First-run decision the launcher makes once at startup: reuse an existing profile,
    ///     recover one from the old file, or mint a fresh identity.
    /// </summary>
    public static class ProfileStartup
    {
        /// <summary>
        ///     Returns the profile for this install, creating and activating one when the launcher has
        ///     never run before, or when only its old file remains.
        /// </summary>
        public static PlayerProfile LoadOrCreate(ProfileStore store, BgSetIni legacy, out ProfileOrigin origin)
        {
            // An unusable active-profile record throws here rather than falling through to
            // migration or a new ID.
            PlayerProfile current = store.LoadCurrent();
            if (current != null)
            {
                origin = ProfileOrigin.Existing;
                return current;
            }

            var nickname = legacy.Nickname;
            var legacyGameId = legacy.GameId;

            PlayerProfile migrated;
            // The legacy GameId only has to be a positive integer. It need not lie in the
            // generated range.
            if (PlayerId.TryParse(legacyGameId, out int legacyId))
            {
                // A profile already stored under that ID is reused, not overwritten, and origin is
                // still MigratedFromBgSetIni.
                migrated = store.Load(legacyId);
                if (migrated == null)
                {
                    migrated = ProfileStore.NewProfile(legacyId, nickname, PlayerProfile.SourceBgSetIni);
                    migrated.LegacyGameId = legacyGameId;
                    store.Save(migrated);
                }

                origin = ProfileOrigin.MigratedFromBgSetIni;
            }
            else
            {
                // No old number to carry over—a fresh PlayerID
                migrated = store.CreateGenerated(nickname, legacyGameId);
                origin = ProfileOrigin.Generated;
            }

            // Set last, so if a save above throws, no active profile is recorded and the next
            // start runs this decision again.
            store.SetCurrent(migrated.PlayerId);
            return migrated;
        }
    }
}
