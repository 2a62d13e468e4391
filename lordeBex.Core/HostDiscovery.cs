using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace lordeBex.Core
{
	/// <summary>A PC on the LAN that answered the service's discovery request.</summary>
	public sealed class DiscoveredHost
	{
		public IPAddress Address { get; set; }

		/// <summary>What the host calls itself.</summary>
		public string Label { get; set; }

		public string ComputerName { get; set; }

		public string Version { get; set; }

		public int Connections { get; set; }

		/// <remarks>An answer without this field is taken as a host.</remarks>
		public bool Hostmode { get; set; }
	}

	/// <summary>
	/// Scan the local network for running bgIW4 hosts.
	/// Probes go out on the given adapter, to its network's broadcast address and to the
	/// whole-IP-space broadcast 255.255.255.255.
	/// </summary>
	public static class HostDiscovery
	{
		public static readonly TimeSpan DefaultWait = TimeSpan.FromSeconds(1.2);

		public static Task<List<DiscoveredHost>> FindAsync(AddressCandidate adapter, TimeSpan wait)
		{
			return FindAsync(adapter.Address, new[] { adapter.Broadcast, IPAddress.Broadcast },
				LanHost.ServicePort, wait);
		}

		public static Task<List<DiscoveredHost>> FindAsync(
			IPAddress localAddress, IEnumerable<IPAddress> targets, int port, TimeSpan wait)
		{
			return Task.Run(() => Find(localAddress, targets.ToList(), port, wait));
		}

		/// <summary>
		/// One probe per target, then replies until the wait ends. A host reached by both
		/// broadcasts answers twice; the later reply replaces the earlier.
		/// </summary>
		static List<DiscoveredHost> Find(IPAddress localAddress, List<IPAddress> targets, int port, TimeSpan wait)
		{
			var found = new Dictionary<string, DiscoveredHost>();
			try
			{
				// Binding to the adapter's address picks the interface the broadcast leaves from;
				// port 0 lets the system choose.
				using (var socket = new UdpClient(new IPEndPoint(localAddress, 0)))
				{
					socket.EnableBroadcast = true;
					var request = Encoding.ASCII.GetBytes("BGIW4DISCOVER/1");
					foreach (var target in targets)
					{
						// A target that can't be sent to is skipped so the other probes still go
						// out.
						try { socket.Send(request, request.Length, new IPEndPoint(target, port)); }
						catch (SocketException) { }
					}
					var deadline = DateTime.UtcNow + wait;
					while (true)
					{
						// Recomputed every pass so a stream of replies can't stretch past the
						// deadline. The check below matters: a ReceiveTimeout of 0 means wait
						// forever.
						var remaining = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
						if (remaining <= 0)
							break;
						socket.Client.ReceiveTimeout = remaining;
						var from = new IPEndPoint(IPAddress.Any, 0);
						byte[] reply;
						try { reply = socket.Receive(ref from); }
						catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut) { break; }
						catch (SocketException) { continue; } //an ICMP port-unreachable from an earlier send
						var host = Parse(reply, from.Address);
						if (host != null)
							found[host.Address.ToString()] = host;
					}
				}
			}
			catch (SocketException)
			{
				//No adapter bound, or the stack refused: report what was found so far.
			}
			// Sorted by label for display.
			return found.Values.OrderBy(h => h.Label, StringComparer.OrdinalIgnoreCase).ToList();
		}

		internal static DiscoveredHost Parse(byte[] reply, IPAddress source)
		{
			var fields = Encoding.UTF8.GetString(reply).Split('\t');
			// A reply is tab-separated: tag, version, label, computer name, connection count, then
			// an optional hostmode flag. Fewer than five fields or another tag drops it.
			if (fields.Length < 5 || fields[0] != "BGIW4HOST/1")
				return null;
			int connections;
			// An unparsable count leaves 0.
			int.TryParse(fields[4], out connections);
			return new DiscoveredHost
			{
				Address = source,
				Version = fields[1],
				Label = fields[2],
				ComputerName = fields[3],
				Connections = connections,
				Hostmode = fields.Length < 6 || fields[5] == "1"
			};
		}
	}
}
