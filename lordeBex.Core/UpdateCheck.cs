using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Globalization;

namespace lordeBex.Core
{
    /// <summary>
    ///     What the published feed says. Latest is null when it names no release at all,
    ///     as opposed to failing to answer, which reads as no feed.
    /// </summary>
    public sealed class UpdateFeed
    {
        public UpdateFeed(Version latest)
        {
            Latest = latest;
        }

        public Version Latest { get; }
    }

    /// <summary>
    ///     Version check against the published JSON feed.
    ///     Notification only; versions compare numerically per component.
    /// </summary>
    public static class UpdateCheck
    {
        public const string FeedUrl = "https://launcher.example/updates/iw4.json";
        public const string ProjectPage = "https://launcher.example/projects/iw4/";

        // Anything larger is not a feed
        private const int MaxFeedBytes = 64 * 1024;

        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);

        // How long after a check no further check is started
        public static readonly TimeSpan Interval = TimeSpan.FromDays(1);

        /// <summary>
        ///     Fetches the feed.
        ///     Null on any failure—a launcher should not nag about a check it could not make,
        ///     offline is the normal case for a game, not an error.
        /// </summary>
        public static async Task<UpdateFeed> FetchAsync(string url, Version current, TimeSpan timeout)
        {
            try
            {
                // A malformed or unsupported URL throws UriFormatException or
                // NotSupportedException here, and both end as null.
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                // A null current version gives "lordeBex/unknown".
                request.UserAgent = "lordeBex/" + (current?.ToString() ?? "unknown");
                request.Accept = "application/json";
                // HttpWebRequest.Timeout does not apply to GetResponseAsync, so the WhenAny below
                // enforces the wait. ReadWriteTimeout still bounds each body read.
                request.Timeout = (int)timeout.TotalMilliseconds;
                request.ReadWriteTimeout = (int)timeout.TotalMilliseconds;

                // Only the feed URL itself counts; a redirect elsewhere is not the feed
                request.AllowAutoRedirect = false;

                Task<WebResponse> pending = request.GetResponseAsync();
                if (await Task.WhenAny(pending, Task.Delay(timeout)).ConfigureAwait(false) != pending)
                {
                    // Timed out: abort the request and observe the fault the pending task ends with,
                    // so it doesn't surface later as an unobserved task exception.
                    request.Abort();
                    pending.ContinueWith(t => t.Exception,
                                         TaskContinuationOptions.OnlyOnFaulted);
                    return null;
                }

                using (var response = (HttpWebResponse)await pending.ConfigureAwait(false))
                {
                    // With redirects off, a 3xx arrives here as a response and is rejected like
                    // any status other than 200. Error statuses throw WebException instead.
                    if (response.StatusCode != HttpStatusCode.OK)
                        return null;

                    using (System.IO.Stream stream = response.GetResponseStream())
                    {
                        // An oversized body makes ReadLimitedAsync return null, which Parse turns
                        // into null.
                        return Parse(await ReadLimitedAsync(stream).ConfigureAwait(false));
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException ||
                                       ex is InvalidOperationException || ex is NotSupportedException ||
                                       ex is UriFormatException || ex is ObjectDisposedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads 4096-byte chunks and gives null once the total would pass 65536 bytes. Exactly
        /// 65536 is still accepted.
        /// </summary>
        private static async Task<byte[]> ReadLimitedAsync(System.IO.Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                var chunk = new byte[4096];
                int read;
                while ((read = await stream.ReadAsync(chunk, 0, chunk.Length).ConfigureAwait(false)) > 0)
                {
                    if (buffer.Length + read > MaxFeedBytes)
                        return null;

                    buffer.Write(chunk, 0, read);
                }

                return buffer.ToArray();
            }
        }

        /// <summary>Reads a feed body. Null for anything that isn't a schema-1 feed naming a readable version.</summary>
        internal static UpdateFeed Parse(byte[] json)
        {
            if (json == null || json.Length == 0)
                return null;

            try
            {
                using (var source = new MemoryStream(json))
                {
                    // Keys are matched by the DataMember names. Unknown keys are ignored.
                    var serializer = new DataContractJsonSerializer(typeof(Feed));

                    // Malformed JSON or values of the wrong type throw, caught below.
                    var feed = (Feed)serializer.ReadObject(source);
                    // Only schema 1 is understood. A missing schema key reads as 0 and is
                    // rejected.
                    if (feed == null || feed.Schema != 1)
                        return null;

                    // No latest entry: nothing to report.
                    // An unreadable version: no feed.
                    if (feed.Latest == null)
                        return new UpdateFeed(null);

                    Version version = ParseVersion(feed.Latest.Version);
                    return version == null ? null : new UpdateFeed(version);
                }
            }
            catch (Exception ex) when (ex is SerializationException ||
                                       ex is InvalidCastException || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        ///     major.minor, optionally a third and fourth number, optionally with a leading "v" ("v0.3"),
        ///     normalized to the canonical form (v dropped). Null for anything else.
        /// </summary>
        public static Version ParseVersion(string text)
        {
            // The text is trimmed first, so ^..$ can't let a trailing newline through
            if (text == null || !Regex.IsMatch(text.Trim(), @"^v?\d{1,6}(\.\d{1,6}){1,3}$"))
                return null;

            // The pattern needs 2 to 4 parts of 1 to 6 digits and at most one lowercase v, so "1"
            // and "V1.0" fail. "v0.10" becomes 0.10 with Build and Revision unset (-1).
            return Version.TryParse(text.Trim().TrimStart('v'), out Version parsed) ? parsed : null;
        }

        /// <summary>
        ///     Whether the feed names a version newer than the installed one.
        ///     Comparison is numeric per component (unset build/revision parts count as 0),
        ///     so 0.10 is newer than 0.9.
        /// </summary>
        public static bool IsNewer(Version latest, Version current)
        {
            // Either one being null gives false, so a feed without a version never reports an
            // update.
            return latest != null && current != null && Normalize(latest).CompareTo(Normalize(current)) > 0;
        }

        private static Version Normalize(Version version)
        {
            // Version.CompareTo ranks an unset part (-1) below 0, so 1.0 would sort before 1.0.0.
            // Here both become 1.0.0.0.
            return new Version(version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision));
        }

        /// <summary>Whether a check is due, unparseable or wrongly-in-the-future timestamps both count as due.</summary>
        public static bool IsDue(string lastAttempt, DateTime nowUtc)
        {
            if (string.IsNullOrEmpty(lastAttempt) ||
                !DateTime.TryParseExact(lastAttempt, "o", CultureInfo.InvariantCulture,
                                        DateTimeStyles.RoundtripKind, out DateTime last))
            {
                return true;
            }

            // RoundtripKind keeps the kind written in the text: a Z suffix stays UTC, and an
            // offset is converted to UTC here.
            DateTime lastUtc = last.ToUniversalTime();
            // nowUtc must be UTC, and a last attempt after now counts as due. With the one-day
            // Interval, 23 hours since the last attempt is not due, 24 hours is.
            return lastUtc > nowUtc || nowUtc - lastUtc >= Interval;
        }

        public static string FormatTime(DateTime utc)
        {
            // An Unspecified-kind value is treated as local by ToUniversalTime. The "o" output is
            // what IsDue parses back.
            return utc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        [DataContract]
        private sealed class Feed
        {
            [DataMember(Name = "schema")]
            public int Schema { get; set; }

            [DataMember(Name = "latest")]
            public Release Latest { get; set; }
        }

        [DataContract]
        private sealed class Release
        {
            [DataMember(Name = "version")]
            public string Version { get; set; }
        }
    }
}
