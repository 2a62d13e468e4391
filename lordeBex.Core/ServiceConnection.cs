using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using IWNetServer;

namespace lordeBex.Core
{
    // One open service connection with the features the host named in its HELLO reply.
    // Hosts that name none get an empty feature list, so everything feature-gated stays dormant
    // against them.
    internal sealed class ServiceConnection : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        private ServiceConnection(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        // Features the host agreed to during HELLO
        public string[] Features { get; private set; } = new string[0];

        // Whether the host offered a feature
        public bool Supports(string feature)
        {
            // Exact, case-sensitive match. Names come from a comma split without trimming, so "a,
            // b" yields " b".
            return Features.Contains(feature);
        }

        /// <summary>
        ///     Opens a connection and completes HELLO within <paramref name="timeout" />, or returns null.
        ///     Null as well for an empty host or one that doesn't resolve.
        /// </summary>
        public static async Task<ServiceConnection> OpenAsync(string host, int port, TimeSpan timeout)
        {
            host = host?.Trim();
            if (string.IsNullOrEmpty(host))
                return null;

            HostCheck.ResolvedHost target = await HostCheck.ResolveAsync(host).ConfigureAwait(false);
            if (target.Address == null)
                return null;
            // IPv4-only socket, so only an IPv4 target address can connect.
            var client = new TcpClient(AddressFamily.InterNetwork);
            var connect = client.ConnectAsync(target.Address, port);

            // This wait covers the connect only; the HELLO exchange is bounded by the
            // stream timeouts set below
            if (await Task.WhenAny(connect, Task.Delay(timeout)).ConfigureAwait(false) != connect)
            {
                // A connect that eventually faults should not surface as unobserved
                connect.ContinueWith(t => t.Exception,
                                     TaskContinuationOptions.OnlyOnFaulted);
                // The connect may still be pending, and disposing the client ends it.
                client.Dispose();
                return null;
            }

            try
            {
                // Rethrows a connect failure, which is caught below as a connection error.
                await connect.ConfigureAwait(false);
                // The same timeout bounds each blocking read and write, so a slow HELLO can take
                // longer than timeout in total.
                client.ReceiveTimeout = (int)timeout.TotalMilliseconds;
                client.SendTimeout = (int)timeout.TotalMilliseconds;

                var connection = new ServiceConnection(client);
                // Hello blocks on the stream, hence the thread pool. Any reply other than OK gives
                // null.
                if (!await Task.Run(() => connection.Hello()).ConfigureAwait(false))
                {
                    connection.Dispose();
                    return null;
                }

                return connection;
            }
            catch (Exception ex) when (IsConnectionError(ex))
            {
                client.Dispose();
                return null;
            }
        }

        /// <summary>One framed exchange: sends a line and optional body, returns the reply line split at tabs.</summary>
        public string[] Request(string line, byte[] body, out byte[] replyBody)
        {
            // One exchange at a time: the next frame read is taken as the reply to this line.
            ServiceProtocol.WriteFrame(stream, line, body);

            // EndOfStreamException is an IOException, so IsConnectionError treats a closed
            // connection as a connection error.
            if (!ServiceProtocol.TryReadFrame(stream, out string reply, out replyBody))
                throw new EndOfStreamException("The host closed the connection");

            return reply.Split('\t');
        }

        public static bool IsConnectionError(Exception ex)
        {
            return ex is SocketException || ex is IOException ||
                   ex is InvalidDataException || ex is System.ObjectDisposedException;
        }

        private bool Hello()
        {
            // OK \t version [\t feature[,feature...]]
            string[] reply = Request("HELLO", null, out _);
            if (reply[0] != "OK")
                return false;

            // The version field reply[1] is not used. A missing or empty third field leaves the
            // feature list empty.
            Features = reply.Length > 2 && reply[2].Length > 0 ? reply[2].Split(',') : new string[0];

            return true;
        }

        public void Dispose()
        {
            // The stream is disposed before the client that owns the socket.
            stream.Dispose();
            client.Dispose();
        }
    }
}
