using System;
using System.Net;
using System.Net.Sockets;

namespace lordeBex.Core
{
	/// <summary>
	/// The is-anyone-home service, answering discovery requests apart from hosting.
	/// </summary>
	public sealed class LanPresence
	{
		IWNetServer.DiscoveryResponder responder;

		public bool IsRunning => responder != null;

		/// <summary>Who the answers say this PC is.</summary>
		public Func<string> Label { get; set; } = () => Environment.MachineName;

		/// <returns>Whether anything is listening now; false when the port could not be taken.</returns>
		public bool Start()
		{
			return Start(LanHost.ServicePort);
		}

		internal bool Start(int port)
		{
			// A second Start while running does nothing and reports success.
			if (responder != null)
				return true;
			// Label is read through the delegate on each answer, so a new label applies without a
			// restart. Answers report 0 connections.
			var service = new IWNetServer.DiscoveryResponder(IPAddress.Any, port, () => Label(), () => 0, false);
			try
			{
				service.Start();
			}
			catch (SocketException)
			{
				return false;
			}
			// Stored only after Start succeeds, so a failed bind leaves IsRunning false and a
			// later Start tries again.
			responder = service;
			return true;
		}

		/// <summary>
		/// Throws while the service isn't running.
		/// </summary>
		internal int Port => responder.Port;

		public void Stop()
		{
			responder?.Stop();
			responder = null;
		}
	}
}
