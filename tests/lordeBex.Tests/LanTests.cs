using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using lordeBex.Core;
using Xunit;

namespace lordeBex.Tests
{
	/// <summary>Runs against the stand-in server on 127.0.0.1 only.</summary>
	public class LanTests
	{
		static readonly IPAddress Loopback = IPAddress.Loopback;
		static readonly TimeSpan Wait = TimeSpan.FromMilliseconds(500);

		static void Hosting(Action<LanHost> test)
		{
			using (var dir = new TempFolder())
			{
				var host = new LanHost(dir.Combine("logs")) { HostLabel = "Test host" };
				host.Start();
				try { test(host); }
				finally { host.Stop(); }
			}
		}

		[Fact]
		public void LanHostRunsTheServiceAndDiscoveryUntilStopped()
		{
			Hosting(host =>
			{
				Assert.True(host.IsRunning);
				Assert.True(host.ServiceRunning);
				Assert.True(host.DiscoveryRunning);
				Assert.Contains("start Test host", File.ReadAllText(host.LogFile));
				host.Stop();
				Assert.False(host.IsRunning);
				Assert.False(host.ServiceRunning);
				Assert.False(host.DiscoveryRunning);
				Assert.Contains("stop", File.ReadAllText(host.LogFile));
			});
		}

		[Fact]
		public void HostCheckFindsTheRunningHost()
		{
			Hosting(host =>
			{
				var result = HostCheck.CheckAsync("127.0.0.1", LanHost.ServicePort, HostCheck.DefaultTimeout).Result;
				Assert.Equal(HostCheckStatus.Reachable, result.Status);
			});
		}

		[Fact]
		public async Task HostCheckExplainsWhatIsWrong()
		{
			var nothing = await HostCheck.CheckAsync(" 127.0.0.1 ", TempFolder.FreePort(), HostCheck.DefaultTimeout);
			Assert.Equal(HostCheckStatus.Unreachable, nothing.Status);
			Assert.StartsWith("Nothing answers", nothing.Message);
			Assert.Equal(HostCheckStatus.NoHost, (await HostCheck.CheckAsync(" ", LanHost.ServicePort, HostCheck.DefaultTimeout)).Status);
			var ipv6 = await HostCheck.CheckAsync("::1", LanHost.ServicePort, HostCheck.DefaultTimeout);
			Assert.Equal(HostCheckStatus.Unreachable, ipv6.Status);
			Assert.Equal("Not an IPv4 address", ipv6.Summary);
		}

		[Fact]
		public void PlayerCheckAsksTheRunningHost()
		{
			Hosting(host =>
			{
				IWNetServer.bgIW4CServer.PlayerConnected(2050000001, "Owner", "192.0.2.7");
				var free = PlayerCheck.CheckAsync("127.0.0.1", LanHost.ServicePort, 2050000002, PlayerCheck.DefaultTimeout).Result;
				Assert.Equal(PlayerCheckStatus.Available, free.Status);
				var taken = PlayerCheck.CheckAsync("127.0.0.1", LanHost.ServicePort, 2050000001, PlayerCheck.DefaultTimeout).Result;
				Assert.Equal(PlayerCheckStatus.InUse, taken.Status);
				Assert.Equal("Owner", taken.OwnerNickname);
				Assert.Equal("192.0.2.7", taken.OwnerAddress);
				Assert.Contains("request CHECK_ID\t2050000001", File.ReadAllText(host.LogFile));
			});
		}

		[Fact]
		public async Task PlayerCheckIsUnknownWithoutAnAnswer()
		{
			Assert.Equal(PlayerCheckStatus.Unknown,
				(await PlayerCheck.CheckAsync("127.0.0.1", TempFolder.FreePort(), 1, PlayerCheck.DefaultTimeout)).Status);
			Assert.Equal(PlayerCheckStatus.Unknown, (await PlayerCheck.CheckAsync("", LanHost.ServicePort, 1, PlayerCheck.DefaultTimeout)).Status);

			// A host that answers HELLO with a malformed frame.
			var listener = new TcpListener(Loopback, 0);
			listener.Start();
			try
			{
				var check = PlayerCheck.CheckAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 1, PlayerCheck.DefaultTimeout);
				using (var client = await listener.AcceptTcpClientAsync())
				{
					client.GetStream().Write(new byte[] { 255, 255, 255, 255, 0, 0, 0, 0 }, 0, 8);
					Assert.Equal(PlayerCheckStatus.Unknown, (await check).Status);
				}
			}
			finally { listener.Stop(); }
		}

		[Fact]
		public async Task PresenceAnswersDiscoveryWithItsLabel()
		{
			var presence = new LanPresence { Label = () => "Presence" };
			Assert.True(presence.Start(0));
			try
			{
				Assert.True(presence.Start(0));
				var found = await HostDiscovery.FindAsync(Loopback, new[] { Loopback }, presence.Port, Wait);
				var host = Assert.Single(found);
				Assert.Equal("Presence", host.Label);
				Assert.Equal(Environment.MachineName, host.ComputerName);
				Assert.False(host.Hostmode);
				Assert.Equal(Loopback, host.Address);

				var second = new LanPresence();
				Assert.False(second.Start(presence.Port));
				Assert.False(second.IsRunning);
			}
			finally { presence.Stop(); }
			Assert.False(presence.IsRunning);
		}

		[Fact]
		public void DiscoveryFindsTheHostInHostmode()
		{
			Hosting(lanHost =>
			{
				var found = HostDiscovery.FindAsync(Loopback, new[] { Loopback }, LanHost.ServicePort, Wait).Result;
				var host = Assert.Single(found);
				Assert.Equal("Test host", host.Label);
				Assert.True(host.Hostmode);
			});
		}

		[Fact]
		public void ParseDropsShortOrForeignReplies()
		{
			Assert.Null(HostDiscovery.Parse(Encoding.UTF8.GetBytes("BGIW4HOST/1\t1.0\tLabel\tPC"), Loopback));
			Assert.Null(HostDiscovery.Parse(Encoding.UTF8.GetBytes("OTHER/1\t1.0\tLabel\tPC\t2\t0"), Loopback));
			var old = HostDiscovery.Parse(Encoding.UTF8.GetBytes("BGIW4HOST/1\t1.0\tLabel\tPC\tmany"), Loopback);
			Assert.True(old.Hostmode);
			Assert.Equal(0, old.Connections);
		}

		[Fact]
		public async Task ReachabilityTakesThisPcAndAsksTheLauncher()
		{
			var none = new AddressCandidate[0];
			Assert.Equal(HostCheckStatus.NoHost, (await HostReachability.CheckAsync(null, none, Wait)).Status);
			var self = await HostReachability.CheckAsync("127.0.0.1", none, Wait);
			Assert.Equal(HostCheckStatus.Reachable, self.Status);
			Assert.Equal("This PC", self.Summary);

			var presence = new LanPresence { Label = () => "Presence" };
			Assert.True(presence.Start(0));
			try
			{
				var launcher = await HostReachability.AskLauncherAsync(Loopback, Loopback, presence.Port, Wait);
				Assert.Equal("Presence", launcher.Label);
			}
			finally { presence.Stop(); }
			Assert.Null(await HostReachability.AskLauncherAsync(Loopback, Loopback, TempFolder.FreePort(), Wait));
		}

		[Fact]
		public void IsOnNetworkComparesTheMaskedAddresses()
		{
			var adapter = new AddressCandidate(IPAddress.Parse("192.168.1.20"), false, false, 0);
			Assert.True(HostReachability.IsOnNetwork(IPAddress.Parse("192.168.1.7"), adapter));
			Assert.False(HostReachability.IsOnNetwork(IPAddress.Parse("192.168.2.7"), adapter));
			Assert.False(HostReachability.IsOnNetwork(IPAddress.IPv6Loopback, adapter));
		}
	}
}
