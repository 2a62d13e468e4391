namespace lordeBex.Core
{
    // Rules for the name the game shows for this install.
    public static class Nickname
    {
        public const int MinLength = 3;
        public const int MaxLength = 16;

        /// <summary>
        ///     Whether the nickname can be used,
        ///     null when it can, otherwise the reason as a message.
        /// </summary>
        public static string Validate(string nickname)
        {
            // Both bounds are inclusive, 3 to 16 characters. Null and empty get the too-short
            // message.
            if (string.IsNullOrEmpty(nickname) || nickname.Length < MinLength)
                return "The nickname must be at least " + MinLength + " characters long.";

            if (nickname.Length > MaxLength)
                return "The nickname can be at most " + MaxLength + " characters long.";

            // Only 0x20 to 0x7E pass, so after this loop every character is a single ASCII byte.
            foreach (var c in nickname)
            {
                // Printable ASCII only
                if (c < 0x20 || c > 0x7E)
                    return "The nickname can only contain letters A-Z, digits, spaces and the usual punctuation (no umlauts or other special characters).";
            }

            // No spaces at either end
            if (nickname.Trim() != nickname)
                return "The nickname can't start or end with a space.";

            return null;
        }
    }
}
