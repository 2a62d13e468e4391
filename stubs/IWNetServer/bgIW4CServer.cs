// Stand-in for the bgIW4 server that the launcher runs for LAN play, not the real server: the
// service on TCP 3076 answers HELLO and CHECK_ID, a DiscoveryResponder in hostmode answers on UDP
// 3076, and each start, stop and request is logged to server.log. No game connects to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IWNetServer
{
	public static class bgIW4CServer
	{
		public const int Port = 3076;
		public const string Version = "1.0";

		static readonly object sync = new object();
		static readonly List<TcpClient> connections = new List<TcpClient>();
		static readonly Dictionary<uint, string[]> players = new Dictionary<uint, string[]>();
		static TcpListener listener;
		static DiscoveryResponder responder;

		public static string LogDirectory { get; set; }
		public static string HostLabel { get; set; }

		public static bool IsRunning { get; private set; }
		public static bool ServiceRunning => listener != null;
		public static bool DiscoveryRunning => responder != null;

		public static int ConnectionCount
		{
			get { lock (sync) return connections.Count; }
		}

		/// <summary>Where the port is taken the part stays off; the other still runs.</summary>
		public static void Start()
		{
			lock (sync)
			{
				if (IsRunning)
					return;
				IsRunning = true;
				Directory.CreateDirectory(LogDirectory);
				Log("start " + HostLabel);
				try
				{
					var service = new TcpListener(IPAddress.Any, Port);
					service.Start();
					listener = service;
					new Thread(() => Accept(service)) { IsBackground = true }.Start();
				}
				catch (SocketException e)
				{
					Log("service not started: " + e.Message);
				}
				try
				{
					var discovery = new DiscoveryResponder(IPAddress.Any, Port, () => HostLabel, () => ConnectionCount, true);
					discovery.Start();
					responder = discovery;
				}
				catch (SocketException e)
				{
					Log("discovery not started: " + e.Message);
				}
			}
		}

		public static void Stop()
		{
			lock (sync)
			{
				if (!IsRunning)
					return;
				listener?.Stop();
				listener = null;
				responder?.Stop();
				responder = null;
				foreach (var connection in connections)
					connection.Close();
				connections.Clear();
				IsRunning = false;
				Log("stop");
			}
		}

		/// <summary>Records the player of a game that connected, as CHECK_ID reports it.</summary>
		public static void PlayerConnected(uint playerId, string nickname, string address)
		{
			lock (sync)
				players[playerId] = new[] { nickname, address };
		}

		static void Accept(TcpListener service)
		{
			while (true)
			{
				TcpClient client;
				try { client = service.AcceptTcpClient(); }
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				lock (sync)
					connections.Add(client);
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		static void Serve(TcpClient client)
		{
			try
			{
				var stream = client.GetStream();
				while (ServiceProtocol.TryReadFrame(stream, out var line, out _))
				{
					Log("request " + line);
					ServiceProtocol.WriteFrame(stream, Answer(line.Split('\t')), null);
				}
			}
			catch (Exception e) when (e is IOException || e is InvalidDataException || e is ObjectDisposedException)
			{
			}
			finally
			{
				lock (sync)
					connections.Remove(client);
				client.Close();
			}
		}

		static string Answer(string[] request)
		{
			uint playerId;
			if (request[0] == "HELLO")
				return "OK\t" + Version + "\tcheck-id";
			if (request[0] != "CHECK_ID" || request.Length < 2 || !uint.TryParse(request[1], out playerId))
				return "ERROR\tunknown request";
			lock (sync)
				return players.TryGetValue(playerId, out var owner) ? "IN_USE\t" + owner[0] + "\t" + owner[1] : "AVAILABLE";
		}

		static void Log(string line)
		{
			lock (sync)
				File.AppendAllText(Path.Combine(LogDirectory, "server.log"),
					DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + Environment.NewLine);
		}
	}
}
