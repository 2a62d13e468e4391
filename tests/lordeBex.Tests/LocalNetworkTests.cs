using System.Net;
using System.Net.Sockets;
using lordeBex.Core;
using Xunit;

namespace lordeBex.Tests
{
	public class LocalNetworkTests
	{
		static AddressCandidate Candidate(string address, bool gateway = false, bool isVirtual = false, long speed = 0)
		{
			return new AddressCandidate(IPAddress.Parse(address), gateway, isVirtual, speed);
		}

		[Fact]
		public void PickBestPrefersGatewayThenPrivateRangeThenPhysicalThenSpeed()
		{
			var apipa = Candidate("169.254.3.4", gateway: true);
			var loopback = Candidate("127.0.0.1", gateway: true);
			var privateNoGateway = Candidate("192.168.1.20");
			var publicGateway = Candidate("203.0.113.9", gateway: true);
			var virtualGateway = Candidate("10.0.0.2", gateway: true, isVirtual: true);
			var privateGateway = Candidate("172.16.0.5", gateway: true, speed: 100);
			var fasterPrivateGateway = Candidate("172.31.0.5", gateway: true, speed: 1000);

			Assert.Null(LocalNetwork.PickBest(new[] { apipa, loopback }));
			Assert.Same(publicGateway, LocalNetwork.PickBest(new[] { apipa, privateNoGateway, publicGateway }));
			Assert.Same(virtualGateway, LocalNetwork.PickBest(new[] { privateNoGateway, virtualGateway }));
			Assert.Same(privateGateway, LocalNetwork.PickBest(new[] { virtualGateway, privateGateway, publicGateway }));
			Assert.Same(fasterPrivateGateway, LocalNetwork.PickBest(new[] { privateGateway, fasterPrivateGateway }));
			Assert.False(LocalNetwork.IsPrivate(IPAddress.Parse("172.32.0.1")));
			Assert.True(LocalNetwork.IsVirtualAdapter("Ethernet 2", "VirtualBox Host-Only Adapter"));
		}

		[Fact]
		public void ChooseKeepsASavedAddressWhileItIsThere()
		{
			var best = Candidate("192.168.1.20", gateway: true);
			var saved = Candidate("10.8.0.2", isVirtual: true);
			Assert.Same(saved, LocalNetwork.Choose(new[] { best, saved }, "10.8.0.2"));
			Assert.Same(best, LocalNetwork.Choose(new[] { best, saved }, "10.9.0.1"));
			Assert.Same(best, LocalNetwork.Choose(new[] { best, saved }, null));
			Assert.Null(LocalNetwork.Choose(new AddressCandidate[0], "10.8.0.2"));
		}

		[Fact]
		public void DirectedBroadcastSetsTheHostBits()
		{
			Assert.Equal(IPAddress.Parse("192.168.1.255"),
				LocalNetwork.DirectedBroadcast(IPAddress.Parse("192.168.1.20"), IPAddress.Parse("255.255.255.0")));
			Assert.Equal(IPAddress.Parse("10.0.63.255"),
				new AddressCandidate(IPAddress.Parse("10.0.5.1"), false, false, 0, mask: IPAddress.Parse("255.255.192.0")).Broadcast);
		}

		[Fact]
		public void ListAdaptersHoldsNoLoopbackAddress()
		{
			foreach (var adapter in LocalNetwork.ListAdapters())
			{
				Assert.False(IPAddress.IsLoopback(adapter.Address));
				Assert.Equal(AddressFamily.InterNetwork, adapter.Address.AddressFamily);
			}
		}
	}
}
