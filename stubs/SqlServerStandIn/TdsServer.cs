using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 and serves each client connection on a thread of its own, so
    /// connections are served one after another and several at once.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly ConcurrentDictionary<TcpClient, bool> _clients = new();

        /// <summary>
        /// Port 0 takes a free port; Port tells which one after Start.
        /// </summary>
        public TdsServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            foreach (var client in _clients.Keys)
            {
                client.Dispose();
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException)
                {
                    // The listener was stopped, while waiting (SocketException) or before the call (InvalidOperationException).
                    return;
                }

                client.NoDelay = true;
                _clients[client] = true;
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                new TdsConnection(client.GetStream()).Serve();
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException)
            {
                // The client closed the connection, or the server was stopped.
            }
            finally
            {
                _clients.TryRemove(client, out _);
                client.Dispose();
            }
        }
    }
}
