/*
 * Decides how far the host's PC can be reached, trying the most telling check first. After
 * resolving the host, loopback or one of this PC's own addresses counts as reachable at once.
 * Otherwise a discovery probe asks the launcher service at the host's address. If no launcher
 * answers, an address on one of this PC's subnets is probed with ARP, and any other address with
 * ping. A reply gives PcOnly, and silence gives Unreachable. The adapter whose subnet holds the
 * address is used both as the probe's source and in the messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace lordeBex.Core
{
	/// <summary>
	/// Try the connection to the host's PC several ways and combine the results.
	/// </summary>
	public static class HostReachability
	{
		/// <summary>
		/// DefaultTimeout is a default for the timeout that bounds the ARP or ping step.
		/// LauncherWait bounds only the discovery probe.
		/// </summary>
		public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(2);
		public static readonly TimeSpan LauncherWait = TimeSpan.FromMilliseconds(800);

		public static Task<HostCheckResult> CheckAsync(
			string host, IList<AddressCandidate> adapters, TimeSpan timeout)
		{
			// The public overload fixes the port to the service port. The internal one lets the
			// port vary.
			return CheckAsync(host, adapters, timeout, LanHost.ServicePort);
		}

		internal static async Task<HostCheckResult> CheckAsync(
			string host, IList<AddressCandidate> adapters, TimeSpan timeout, int port)
		{
			host = host?.Trim();
			if (string.IsNullOrEmpty(host))
				return new HostCheckResult(HostCheckStatus.NoHost,
					"No host is set. Enter the address of the PC that hosts the match.", "No host set");

			var resolved = await HostCheck.ResolveAsync(host).ConfigureAwait(false);
			if (resolved.Address == null)
				return new HostCheckResult(HostCheckStatus.Unreachable, resolved.Error, resolved.Summary);
			var address = resolved.Address;

			if (IPAddress.IsLoopback(address) || adapters.Any(a => a.Address.Equals(address)))
				return new HostCheckResult(HostCheckStatus.Reachable, null, "This PC");

			// This is the first adapter whose subnet contains the address. A null result sends the
			// check to the ping path instead of ARP.
			var network = adapters.FirstOrDefault(a => IsOnNetwork(address, a));
			// Without a matching adapter, the probe is sent from any local address.
			var listener = await AskLauncherAsync(address, network?.Address ?? IPAddress.Any, port, LauncherWait)
				.ConfigureAwait(false);
			if (listener != null)
				return new HostCheckResult(HostCheckStatus.Reachable, null,
					(listener.Hostmode ? listener.Label + "'s Hostmode" : listener.Label + "'s launcher")
					+ " answers");

			var noLauncher = "but no bgIW4 launcher answers on it. Start the launcher there, or allow it "
				+ "through that PC's firewall (UDP " + port
				+ "). Joining the match can still work.";
			if (network != null)
			{
				// ARP needs no open port, so it can find a PC whose launcher is missing or
				// blocked.
				if (await ArpAsync(address, network.Address, timeout).ConfigureAwait(false))
					return new HostCheckResult(HostCheckStatus.PcOnly,
						"The PC at " + address + " is on " + network.Name + ", " + noLauncher,
						"PC found, no bgIW4 launcher");
				// On a local subnet, no ARP reply means no PC at that address, so ping is not
				// tried.
				return new HostCheckResult(HostCheckStatus.Unreachable,
					"No PC answers at " + address + " on " + network.Name + " (" + network.Address
					+ "). Check the address, and that the host's PC is on.", "No PC at " + address);
			}

			//Across a VPN the host's PC is reached through its own route, not this PC's adapter mask.
			if (await PingAsync(address, timeout).ConfigureAwait(false))
				return new HostCheckResult(HostCheckStatus.PcOnly,
					address + " answers ping, " + noLauncher,
					"PC answers ping, no bgIW4 launcher");
			// Ping may be blocked, so this result doesn't rule out joining.
			return new HostCheckResult(HostCheckStatus.Unreachable,
				address + " isn't on one of this PC's networks and doesn't answer ping. Check the address and the "
				+ "VPN; the host's firewall may also block ping, then joining can still work.",
				address + " doesn't answer ping");
		}

		/// <summary>
		/// Ask the launcher service at this one address; an answer from another address is taken only when none
		/// comes from it.
		/// </summary>
		internal static async Task<DiscoveredHost> AskLauncherAsync(
			IPAddress address, IPAddress localAddress, int port, TimeSpan wait)
		{
			var found = await HostDiscovery.FindAsync(
				localAddress, new[] { address }, port, wait).ConfigureAwait(false);
			// Discovery results come sorted by label, so the fallback picks the first label among
			// the answers from other addresses.
			return found.FirstOrDefault(h => h.Address.Equals(address)) ?? found.FirstOrDefault();
		}

		public static bool IsOnNetwork(IPAddress address, AddressCandidate adapter)
		{
			var bytes = address.GetAddressBytes();
			var network = adapter.Address.GetAddressBytes();
			var mask = adapter.Mask.GetAddressBytes();
			if (bytes.Length != 4 || network.Length != 4 || mask.Length != 4)
				return false;
			for (var i = 0; i < 4; ++i)
				if ((bytes[i] & mask[i]) != (network[i] & mask[i]))
					return false;
			return true;
		}

		[DllImport("iphlpapi.dll", ExactSpelling = true)]
		static extern int SendARP(uint destIp, uint srcIp, byte[] macAddress, ref uint macAddressLength);

		/// <summary>Has the subnet answered with a hardware address for the host. Needs no port to accept a connection.</summary>
		static async Task<bool> ArpAsync(IPAddress address, IPAddress source, TimeSpan timeout)
		{
			// SendARP blocks, so it runs on a pool thread and is raced against the timeout. A late
			// result is ignored.
			var arp = Task.Run(() =>
			{
				var mac = new byte[6];
				var length = (uint)mac.Length;
				// Success needs both a zero return code and a nonzero hardware address length.
				return SendARP(ToUInt32(address), ToUInt32(source), mac, ref length) == 0
					&& length != 0;
			});
			// arp.Result is read only when arp finished first, so reading it never blocks.
			return await Task.WhenAny(arp, Task.Delay(timeout)).ConfigureAwait(false) == arp && arp.Result;
		}

		static async Task<bool> PingAsync(IPAddress address, TimeSpan timeout)
		{
			using (var ping = new Ping())
			{
				try
				{
					return (await ping.SendPingAsync(address, (int)timeout.TotalMilliseconds)
						.ConfigureAwait(false)).Status == IPStatus.Success;
				}
				catch (PingException)
				{
					// A ping that can't be sent counts as no answer.
					return false;
				}
			}
		}

		/// <remarks>The raw bytes are the address in network order, which is how SendARP takes it.</remarks>
		static uint ToUInt32(IPAddress address)
		{
			return BitConverter.ToUInt32(address.GetAddressBytes(), 0);
		}
	}
}
