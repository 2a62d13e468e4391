using System;
using System.IO;

namespace lordeBex.Core
{
	/// <summary>
	/// Launcher hosting for LAN play: runs the bgIW4 server inside the launcher.
	/// </summary>
	public sealed class LanHost
	{
		public const int ServicePort = 3076;

		/// <summary>
		/// Logs go under the profile root by default.
		/// </summary>
		public LanHost() : this(Path.Combine(ProfileStore.DefaultRoot, "logs")) { }

		public LanHost(string logDirectory)
		{
			LogDirectory = logDirectory;
		}

		/// <summary>
		/// State lives in the static server, so every LanHost instance reports on and controls the
		/// same server.
		/// </summary>
		public bool IsRunning => IWNetServer.bgIW4CServer.IsRunning;

		public string HostLabel { get; set; }

		public bool DiscoveryRunning => IsRunning && IWNetServer.bgIW4CServer.DiscoveryRunning;

		/// <summary>Where the service writes its log once <see cref="Start"/> runs.</summary>
		public string LogDirectory { get; }
		public string LogFile => Path.Combine(LogDirectory, "server.log");
		public bool ServiceRunning => IsRunning && IWNetServer.bgIW4CServer.ServiceRunning;
		public int ConnectionCount => IWNetServer.bgIW4CServer.ConnectionCount;

		public void Start()
		{
			IWNetServer.bgIW4CServer.LogDirectory = LogDirectory;
			// Set before Start so the server starts with these values; a blank label falls back to
			// the machine name.
			IWNetServer.bgIW4CServer.HostLabel = string.IsNullOrWhiteSpace(HostLabel)
				? Environment.MachineName
				: HostLabel;
			IWNetServer.bgIW4CServer.Start();
		}

		public void Stop()
		{
			IWNetServer.bgIW4CServer.Stop();
		}
	}
}
