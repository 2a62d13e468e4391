using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace lordeBex.Core
{
    // Finds this PC's IPv4 address on the local network (LAN).
    // Adapters can carry several IPv4 addresses at once (DHCP, APIPA, VPN,
    // virtualization, tunnel), so instead of "the first one" the up
    // adapters are collected, scored by how usable each address is, and
    // the winner is offered as the suggestion. An address the user picked
    // before is kept as the suggestion as long as it's still there.
    public static class LocalNetwork
    {
        // Name/description hints for virtual and tunnel adapters, matched
        // against both.
        private static readonly string[] VirtualAdapterHints = new[]
        {
            "virtual", "vmware", "virtualbox", "hyper-v", "vethernet",
            "tap", "vpn", "wireguard", "loopback", "hamachi", "zerotier",
            "radmin"
        };

        // All up, non-loopback, usable IPv4 addresses with adapter details attached,
        // the best candidate first. On failure, an empty list.
        public static List<AddressCandidate> ListAdapters()
        {
            // IsUsable drops APIPA and 127.x here. PickBest filters again on its own, so it also
            // accepts unfiltered input such as in FindLanIPv4.
            var usable = EnumerateCandidates().Where(c => IsUsable(c.Address)).ToList();
            AddressCandidate best = PickBest(usable);
            // The winner moves to the front. The rest keep the order in which the adapters were
            // enumerated.
            if (best != null)
            {
                usable.Remove(best);
                usable.Insert(0, best);
            }
            return usable;
        }

        // Keep the user's choice as long as it's still among the
        // adapters, otherwise the best one. Null when there is none.
        public static AddressCandidate Choose(
            IEnumerable<AddressCandidate> adapters,
            string savedAddress)
        {
            var candidates = adapters.ToList();

            // Matching is by string form, so a null or empty savedAddress never matches and falls
            // through to PickBest. A saved address that is still present wins even over a higher
            // score.
            return candidates.FirstOrDefault(a => a.Address.ToString() == savedAddress)
                   ?? PickBest(candidates);
        }

        // Directed broadcast (e.g. 192.168.1.255) of an IPv4 address and its mask.
        public static IPAddress DirectedBroadcast(IPAddress address, IPAddress mask)
        {
            var ip = address.GetAddressBytes();
            var m = mask.GetAddressBytes();
            var result = new byte[4];
            for (int i = 0; i < 4; i++)
                result[i] = (byte)(ip[i] | ~m[i]);

            return new IPAddress(result);
        }

        /// <summary>
        /// Null when there is no usable address, including when enumeration failed.
        /// </summary>
        public static string FindLanIPv4()
        {
            return PickBest(EnumerateCandidates())?.Address.ToString();
        }

        // Most plausible LAN address: APIPA and loopback (127.x) ones are out
        // entirely; among the remaining a default route counts most, a private
        // range helps and virtual adapter hints count against, and ones sharing
        // a score go to the faster adapter.
        public static AddressCandidate PickBest(IEnumerable<AddressCandidate> candidates)
        {
            // Starting at int.MinValue lets the first usable candidate win. On equal score and
            // equal speed the earlier candidate stays.
            AddressCandidate best = null;
            var bestScore = int.MinValue;
            long bestSpeed = -1;

            foreach (var candidate in candidates.Where(c => IsUsable(c.Address)))
            {
                var score = Score(candidate);
                if (score > bestScore || (score == bestScore && candidate.Speed > bestSpeed))
                {
                    best = candidate;
                    bestScore = score;
                    bestSpeed = candidate.Speed;
                }
            }

            return best;
        }

        // Higher is more plausible as the address others can reach us on
        internal static int Score(AddressCandidate candidate)
        {
            // Range -3 to 6, and a gateway outweighs the rest. A private virtual adapter with a
            // gateway scores 3, while a private physical one without a gateway scores 2.
            return (candidate.HasGateway ? 4 : 0)
                 + (IsPrivate(candidate.Address) ? 2 : 0)
                 + (candidate.IsVirtual ? -3 : 0);
        }

        // False for an APIPA (169.254.x) and loopback (127.x) address
        internal static bool IsUsable(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return bytes[0] != 127 && !(bytes[0] == 169 && bytes[1] == 254);
        }

        // Private range (RFC 1918)
        internal static bool IsPrivate(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return bytes[0] == 10
                || (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
                || (bytes[0] == 192 && bytes[1] == 168);
        }

        /// <summary>
        /// Substring match on the lowercased text, so a hint anywhere in the name or the
        /// description flags the adapter.
        /// </summary>
        internal static bool IsVirtualAdapter(string name, string description)
        {
            var text = (name + " " + description).ToLowerInvariant();
            return VirtualAdapterHints.Any(hint => text.Contains(hint));
        }

        private static List<AddressCandidate> EnumerateCandidates()
        {
            var result = new List<AddressCandidate>();

            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up)
                        continue;

                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;

                    var properties = nic.GetIPProperties();
                    var hasGateway = properties.GatewayAddresses.Any(
                        g => g.Address.AddressFamily == AddressFamily.InterNetwork &&
                             !g.Address.Equals(IPAddress.Any));

                    // Tunnel-type adapters count as virtual whatever their name.
                    var isVirtual = IsVirtualAdapter(nic.Name, nic.Description) ||
                                    nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel;

                    // Gateway, virtual flag and speed are per adapter, so all IPv4 addresses on
                    // one adapter share them.
                    foreach (var unicast in properties.UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily != AddressFamily.InterNetwork)
                            continue;

                        result.Add(new AddressCandidate(
                            unicast.Address,
                            hasGateway,
                            isVirtual,
                            nic.Speed,
                            nic.Name,
                            nic.Description,
                            unicast.IPv4Mask));
                    }
                }
            }
            catch (NetworkInformationException)
            {
                // Missing or broken network stack: nothing found, not an error.
                // Caller treats this the same as no LAN address.
            }

            // Addresses collected before a NetworkInformationException are still returned. Other
            // exception types propagate.
            return result;
        }
    }
}
