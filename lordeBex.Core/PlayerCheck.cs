using System;
using System.Threading.Tasks;

namespace lordeBex.Core
{
    /// <summary>
    /// Only Available and InUse come from a definite host answer.
    /// </summary>
    public enum PlayerCheckStatus
    {
        Available,
        InUse,
        Unknown // host unreachable, no check endpoint, unexpected reply
    }

    // Answer of a PlayerID check
    public sealed class PlayerCheckResult
    {
        public PlayerCheckResult(PlayerCheckStatus status, string ownerNickname = null,
                                 string ownerAddress = null)
        {
            Status = status;
            OwnerNickname = ownerNickname;
            OwnerAddress = ownerAddress;
        }

        // What the host says about a PlayerID. For Unknown, which covers every failure mode, nothing is knowable.
        public PlayerCheckStatus Status { get; }

        // For InUse: the nickname the host has on record for that PlayerID
        public string OwnerNickname { get; }

        /// <summary>
        /// For InUse: the address the host has on record, empty when the reply omits it.
        /// </summary>
        public string OwnerAddress { get; }
    }

    // Asks a host whether a PlayerID is free. Failures give Unknown rather than throwing because the
    // check is advisory: the host stays the final authority
    public static class PlayerCheck
    {
        /// <summary>
        /// Bounds the connect wait and each socket read and write separately.
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(3);

        /// <summary>Asks the host whether a PlayerID is free, failing with Unknown on anything short of a definite answer.</summary>
        public static async Task<PlayerCheckResult> CheckAsync(string host, int port, int playerId, TimeSpan timeout)
        {
            var unknown = new PlayerCheckResult(PlayerCheckStatus.Unknown);

            // using accepts a null connection and skips Dispose for it.
            using (var connection = await ServiceConnection.OpenAsync(host, port, timeout).ConfigureAwait(false))
            {
                if (connection == null)
                    return unknown;

                // A host without this endpoint means "cannot check", not "taken".
                if (!connection.Supports("check-id"))
                    return unknown;

                // Request blocks, hence Task.Run. The ID goes out as its unsigned value, so -1
                // would be sent as 4294967295.
                try
                {
                    // field 1 status, field 2 nickname, field 3 address
                    var reply = await Task.Run(() => connection.Request(
                        "CHECK_ID\t" + ((uint)playerId), null, out _)
                    ).ConfigureAwait(false);

                    // Split always yields at least one field, so reply[0] exists. Status words are
                    // matched case-sensitively, and missing owner fields become empty strings.
                    switch (reply[0])
                    {
                        case "AVAILABLE":
                            return new PlayerCheckResult(PlayerCheckStatus.Available);
                        case "IN_USE":
                            return new PlayerCheckResult(
                                PlayerCheckStatus.InUse,
                                reply.Length > 1 ? reply[1] : "",
                                reply.Length > 2 ? reply[2] : "");
                        default:
                            return unknown;
                    }
                }
                catch (Exception ex) when (ServiceConnection.IsConnectionError(ex))
                {
                    // Exceptions other than connection errors propagate to the caller.
                    return unknown;
                }
            }
        }
    }
}
