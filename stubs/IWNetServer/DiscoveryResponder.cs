// Stand-in for the bgIW4 server's discovery responder, not the real server: answers each
// "BGIW4DISCOVER/1" datagram, to its sender, with the reply that HostDiscovery.Parse reads.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IWNetServer
{
	public sealed class DiscoveryResponder
	{
		readonly IPAddress address;
		readonly int port;
		readonly Func<string> label;
		readonly Func<int> connections;
		readonly bool hostmode;
		volatile UdpClient socket;

		public DiscoveryResponder(IPAddress address, int port, Func<string> label, Func<int> connections, bool hostmode)
		{
			this.address = address;
			this.port = port;
			this.label = label;
			this.connections = connections;
			this.hostmode = hostmode;
		}

		/// <summary>The port bound by Start, so that port 0 can be asked for.</summary>
		public int Port => ((IPEndPoint)socket.Client.LocalEndPoint).Port;

		/// <summary>Throws SocketException where the port is taken.</summary>
		public void Start()
		{
			var bound = new UdpClient(AddressFamily.InterNetwork);
			try
			{
				// Mono lets a second UDP socket share the port unless the first one refuses.
				bound.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
				bound.Client.Bind(new IPEndPoint(address, port));
			}
			catch (SocketException)
			{
				bound.Close();
				throw;
			}
			socket = bound;
			new Thread(() => Answer(bound)) { IsBackground = true }.Start();
		}

		void Answer(UdpClient bound)
		{
			while (true)
			{
				var from = new IPEndPoint(IPAddress.Any, 0);
				byte[] request;
				try { request = bound.Receive(ref from); }
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
					// Closed by Stop; otherwise an ICMP error from an earlier reply.
					if (socket != bound)
						return;
					continue;
				}
				if (Encoding.ASCII.GetString(request) != "BGIW4DISCOVER/1")
					continue;
				var reply = Encoding.UTF8.GetBytes(string.Join("\t", "BGIW4HOST/1", bgIW4CServer.Version, label(),
					Environment.MachineName, connections().ToString(), hostmode ? "1" : "0"));
				try { bound.Send(reply, reply.Length, from); }
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
			}
		}

		public void Stop()
		{
			var bound = socket;
			socket = null;
			bound?.Close();
		}
	}
}
