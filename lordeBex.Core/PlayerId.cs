using System;
using System.Globalization;
using System.Security.Cryptography;

namespace lordeBex.Core
{
    // The 10-digit number the game records a player's identity under.
    public static class PlayerId
    {
        /// <summary>
        ///     Lowest PlayerID the launcher ever hands out.
        /// </summary>
        public const int NewIdMin = 2000000000;

        /// <summary>Exclusive upper bound of the range <see cref="NewIdMin" /> opens.</summary>
        public const int NewIdMaxExclusive = 2099999999;

        /// <summary>Generates a fresh PlayerID within the launcher's own range.</summary>
        public static int Generate()
        {
            // A generator is created and disposed for each call.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                return Generate(rng);
            }
        }

        /// <summary>Generates a fresh PlayerID from the given source, mainly to keep the test deterministic.</summary>
        public static int Generate(RandomNumberGenerator rng)
        {
            byte[] bytes = new byte[4];
            uint rawValue;
            do
            {
                // About 2.2% of 32-bit draws fall at or above the limit, so the loop rarely
                // repeats.
                rng.GetBytes(bytes);
                rawValue = BitConverter.ToUInt32(bytes, 0);
                // Drop values at or above the largest multiple of the range (4199999958)
                // so every ID is equally likely.
            } while (rawValue >= ((uint)NewIdMaxExclusive - NewIdMin) * 42);

            // The range size is 99999999, so IDs run from 2000000000 to 2099999998. Example: raw
            // 150000000 gives 2000000000 + 50000001 = 2050000001.
            return NewIdMin + (int)(rawValue % (NewIdMaxExclusive - NewIdMin));
        }

        /// <summary>
        ///     Reads a PlayerID from a string, trimmed, no signs accepted (negative numbers are not meaningful),
        ///     true if it's a positive integer, <c>false</c> with <paramref name="id" /> zeroed otherwise.
        /// </summary>
        public static bool TryParse(string text, out int id)
        {
            // Surrounding whitespace is trimmed. NumberStyles.None then rejects signs and
            // separators. Zero and values above int.MaxValue give false, while "007" reads as 7.
            id = 0;
            if (text == null || !
                int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int value) || value <= 0)
            {
                return false;
            }

            id = value;
            return true;
        }
    }
}
