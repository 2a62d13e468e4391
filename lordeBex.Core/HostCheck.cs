/*
 * Checks whether a host PC's LAN service accepts a TCP connection, and turns each outcome into a
 * result with a full message and a short summary. CheckAsync trims the host and resolves it to one
 * IPv4 address through ResolveAsync, then races a connect against a delay. A missing host gives
 * NoHost. Resolution failures, a timeout, a refused connection and other socket errors give
 * Unreachable. Only a completed connect gives Reachable. HostReachability reuses ResolveAsync for
 * its own checks.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace lordeBex.Core
{
	public sealed class HostCheckResult
	{
		public HostCheckResult(HostCheckStatus status, string message, string summary = null)
		{
			Status = status;
			Message = message;
			// Callers without a shorter text can pass one string. A null message makes both
			// Message and Summary null.
			Summary = summary ?? message;
		}

		public HostCheckStatus Status { get; }

		/// <summary>The full sentence, for the dialog.</summary>
		public string Message { get; }

		/// <summary>The part for the label next to the button, where a sentence is too long.</summary>
		public string Summary { get; }
	}

	public static class HostCheck
	{
		public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(3);

		public static async Task<HostCheckResult> CheckAsync(string host, int port, TimeSpan timeout)
		{
			host = host?.Trim();
			if (string.IsNullOrEmpty(host))
				return new HostCheckResult(HostCheckStatus.NoHost,
					"No host is set. Enter the address of the PC that runs Hostmode.",
					"No host set");

			// An IPv4 literal skips DNS. A name is resolved, and only its first IPv4 address is
			// tried.
			var resolved = await ResolveAsync(host).ConfigureAwait(false);
			if (resolved.Address == null)
				return Unreachable(resolved.Error, resolved.Summary);
			var address = resolved.Address;

			var endpoint = address + ":" + port;
			using (var client = new TcpClient(AddressFamily.InterNetwork))
			{
				var connecting = client.ConnectAsync(address, port);
				// If the delay finishes first, the timeout is reported without waiting any longer
				// for the connect.
				if (await Task.WhenAny(connecting, Task.Delay(timeout)).ConfigureAwait(false) != connecting)
				{
					//Once the connect gives up on its own, its late result would go unread.
					connecting.ContinueWith(t => t.Exception,
						TaskContinuationOptions.OnlyOnFaulted);
					// For example, with a 3 second timeout and port 3076, the message reads
					// "doesn't answer within 3 seconds" and names TCP port 3076.
					return Unreachable(endpoint + " doesn't answer within "
						+ timeout.TotalSeconds + " seconds. Check the address, and that the host's "
						+ "firewall allows TCP port " + port + ".",
						address + " doesn't answer (firewall?)");
				}
				try
				{
					// Awaiting the finished task rethrows its SocketException, so the catches
					// below can sort it.
					await connecting.ConfigureAwait(false);
				}
				catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused)
				{
					// A refusal means the PC answered but nothing listens on the port. This is
					// kept apart from a PC that can't be reached at all.
					return Unreachable("Nothing answers on " + endpoint + ". "
						+ "Is Hostmode started on that PC?",
						"No LAN service on " + address);
				}
				catch (SocketException e)
				{
					return Unreachable(endpoint + " can't be reached (" + e.Message + ").",
						address + " can't be reached");
				}
			}
			// Success carries a null message, and therefore a null summary.
			return new HostCheckResult(HostCheckStatus.Reachable, null);
		}

		/// <summary>
		/// Either Address is set, or Error and Summary explain why it isn't.
		/// </summary>
		internal struct ResolvedHost { public IPAddress Address; public string Error; public string Summary; }

		internal static async Task<ResolvedHost> ResolveAsync(string host)
		{
			IPAddress address;
			if (!IPAddress.TryParse(host, out address))
			{
				try
				{
					var addresses = await Dns.GetHostAddressesAsync(host).ConfigureAwait(false);
					//The host holds a LAN IPv4 endpoint; an IPv6 answer has nothing to connect to.
					address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
				}
				catch (SocketException e)
				{
					return new ResolvedHost { Error = "The host name \"" + host + "\" can't be resolved ("
						+ e.Message + ").", Summary = "Unknown host name" };
				}
				if (address == null)
					return new ResolvedHost { Error = "The host name \"" + host + "\" has no IPv4 address.",
						Summary = "No IPv4 address for this name" };
			}
			// A literal IPv6 address passes TryParse, so the family is checked after both paths. A
			// resolved name is always IPv4 by this point.
			if (address.AddressFamily != AddressFamily.InterNetwork)
				return new ResolvedHost { Error = "\"" + host + "\" isn't an IPv4 address; Modern Warfare 2 "
					+ "only connects over IPv4.", Summary = "Not an IPv4 address" };
			return new ResolvedHost { Address = address };
		}

		static HostCheckResult Unreachable(string message, string summary)
		{
			return new HostCheckResult(HostCheckStatus.Unreachable, message, summary);
		}
	}
}
