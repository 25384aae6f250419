/*
 * Relays text lines among TCP clients. OnStart takes the port from an argument such as
 * "/port:9132", starts listening and launches the accept loop, which starts a read loop for each
 * client. Every line a read loop gets is written to all other connected clients unless the server
 * is paused. The clients map, shared by the loops and OnStop, pairs each client with its writer.
 * OnStop empties it before closing the clients, so their read loops can tell a shutdown from a
 * failure.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;

using AlvaTix.Services;

namespace AlvaTix.AuthFeedBus.Distributor
{
    /// <summary>
    /// TCP server that passes each line a client sends on to the other clients.
    /// </summary>
    public class Server : StateManagedServer
    {
        readonly ConcurrentDictionary<TcpClient, StreamWriter> clients = new();
        TcpListener listener;

        protected override void OnStart(string[] args)
        {
            // Throws if no argument starts with "/port:" or the rest is not a number, and Change
            // then keeps the state Stopped.
            var port = int.Parse(args.First(a => a.StartsWith("/port:")).Substring(6));
            listener = TcpListener.Create(port);
            listener.Start();
            Accept(listener);
        }

        protected override void OnStop()
        {
            listener.Stop();
            // Keys returns a snapshot, so it still holds the clients after Clear.
            var all = clients.Keys;
            clients.Clear();
            foreach (var client in all) client.Close();
        }

        async void Accept(TcpListener listener)
        {
            try
            {
                while (true) Read(await listener.AcceptTcpClientAsync());
            }
            catch (Exception) { } // the listener was stopped
        }

        async void Read(TcpClient client)
        {
            var name = client.Client.RemoteEndPoint;
            clients[client] = new StreamWriter(client.GetStream()) { AutoFlush = true };
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Client {0} connected", name);
            try
            {
                var reader = new StreamReader(client.GetStream());
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    // Lines read while paused are discarded, not buffered for later.
                    if (Paused) continue;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Passing on: {0}", line);
                    // Each writer is locked because several read loops may write to the same
                    // client at once.
                    foreach (var other in clients.Where(c => c.Key != client))
                        try { lock (other.Value) other.Value.WriteLine(line); }
                        catch (IOException) { } // its own read loop drops it
                }
            }
            catch (Exception e)
            {
                if (clients.ContainsKey(client)) // not closed by Stop
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Client {0} failed: {1}", name, e.Message);
            }
            clients.TryRemove(client, out _);
            client.Close();
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Client {0} left", name);
        }
    }
}
