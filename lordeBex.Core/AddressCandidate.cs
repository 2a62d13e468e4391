using System.Net;

namespace lordeBex.Core
{
	public sealed class AddressCandidate
	{
		public AddressCandidate(IPAddress address, bool hasGateway, bool isVirtual, long speed,
			string name = "", string description = "", IPAddress mask = null)
		{
			Address = address;
			HasGateway = hasGateway;
			IsVirtual = isVirtual;
			Speed = speed;
			// Null names become empty so they can be shown without checks.
			Name = name ?? "";
			Description = description ?? "";
			Mask = mask ?? IPAddress.Parse("255.255.255.0");
		}

		public IPAddress Address { get; }
		public bool HasGateway { get; }
		public bool IsVirtual { get; }
		public long Speed { get; }

		/// <summary>The adapter's friendly name and description, for telling two same-brand adapters apart.</summary>
		public string Name { get; }
		public string Description { get; }

		/// <summary>The subnet mask of the address on this adapter; a broadcast for it reaches that network only.</summary>
		public IPAddress Mask { get; }

		/// <summary>The subnet's own broadcast address, which is what a directed datagram is addressed to.</summary>
		public IPAddress Broadcast => LocalNetwork.DirectedBroadcast(Address, Mask);
	}
}
