/*
 * Gives each test a fresh GUID-named folder under the temp path, created at construction and
 * deleted recursively by Dispose; Combine and Write work inside it. FreePort binds loopback port 0
 * and reads back the port number it was assigned.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The LAN tests share port 3076 and the static server, and the Ui tests one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lordeBex.Tests
{
	sealed class TempFolder : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lordeBex-" + Guid.NewGuid().ToString("N"));

		public TempFolder()
		{
			Directory.CreateDirectory(Path);
		}

		public string Combine(params string[] parts)
		{
			return System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));
		}

		public string Write(string name, string content)
		{
			var path = Combine(name);
			// Creates any missing parent folders, so a name such as "sub/bgSet.ini" can be
			// written.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		public void Dispose()
		{
			// An IOException leaves the folder behind instead of failing the test.
			try { Directory.Delete(Path, true); }
			catch (IOException) { }
		}

		/// <summary>A loopback port that nothing listens on.</summary>
		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
