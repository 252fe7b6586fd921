/*
 * Lets hosts find each other and test their links. AliveModel sends periodic UDP announcements
 * that carry the TCP port of the connection service, and turns the announcements it receives into
 * endpoints. ConnectionServiceServerManager answers framed TCP requests on that port, and
 * ConnectionServiceClient sends those requests from the other side. Both sides use the same
 * framing (WriteFrame and ReadFrame) and the same port (ConnectionServiceClient.Port). A client
 * must Connect before SpeedRoundtrip; a failed round trip closes the link and reconnects it on a
 * background thread, while ConnectionServiceClientManager keeps one client per address and
 * connects each one on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZalrevelConnectionLib
{
    /// <summary>
    /// Announces this host under a name over UDP (send) and/or takes other hosts' announcements (listen).
    /// Address, port and interval come from the settings AliveAddress, AlivePort and AliveInterval.
    /// An announcement is "ZALREVEL_ALIVE", the name, the host name and the connection-service port, one per line.
    /// </summary>
    public class AliveModel
    {
        private const string Marker = "ZALREVEL_ALIVE";
        private readonly Timer timer;
        private readonly UdpClient listener;

        public event Action<AliveData> AliveReceived;

        public AliveModel(string name, bool send, bool listen)
        {
            // Sending and listening share this one port (15200 by default), so an announcer and a
            // listener with the same settings meet.
            int port = Tools.GetAppSettingOrDefault("AlivePort", 15200);
            if (send)
            {
                UdpClient sender = new UdpClient { EnableBroadcast = true };
                IPEndPoint target = new IPEndPoint(IPAddress.Parse(Tools.GetAppSettingOrDefault("AliveAddress", "255.255.255.255")), port);
                // The message is built once, so the name, host name and service port stay fixed
                // for this instance's lifetime; a name that contains a newline splits into more
                // than four lines, and every listener drops it.
                byte[] message = Encoding.UTF8.GetBytes(Marker + "\n" + name + "\n" + Dns.GetHostName() + "\n" + ConnectionServiceClient.Port);
                // A due time of 0 sends the first announcement at once, then one every
                // AliveInterval milliseconds (1000 by default); a failed send is only logged, so
                // the timer keeps running.
                timer = new Timer(state =>
                {
                    try
                    {
                        sender.Send(message, message.Length, target);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine("Alive announcement failed: " + e.Message);
                    }
                }, null, 0, Tools.GetAppSettingOrDefault("AliveInterval", 1000));
            }
            if (listen)
            {
                listener = new UdpClient();
                // The option has to be set before Bind to take effect; it lets another socket on
                // this host bind the same port too.
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Client.Bind(new IPEndPoint(IPAddress.Any, port));
                // A background thread does not keep the process alive; Listen runs until Stop
                // closes the listener.
                new Thread(Listen) { IsBackground = true, Name = "AliveModel" }.Start();
            }
        }

        private void Listen()
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                string[] lines;
                try
                {
                    // Receive blocks until a datagram arrives and sets from to the sender's
                    // address, which becomes the address of the reported endpoint.
                    lines = Encoding.UTF8.GetString(listener.Receive(ref from)).Split('\n');
                }
                catch (Exception)
                {
                    return; // closed
                }
                int servicePort;
                // Only datagrams of exactly four lines pass: the marker, a name, a host name and a
                // numeric port; anything else is skipped silently.
                if (lines.Length != 4 || lines[0] != Marker || !int.TryParse(lines[3], out servicePort))
                    continue;
                Action<AliveData> handler = AliveReceived;
                if (handler != null)
                    handler(new AliveData { HostName = lines[2], IPEndPoint = new IPEndPoint(from.Address, servicePort) });
            }
        }

        /// <summary>Stops announcing and listening.</summary>
        public void Stop()
        {
            // Either field is null when the constructor skipped sending or listening; closing the
            // listener makes Receive throw, which ends Listen.
            if (timer != null)
                timer.Dispose();
            if (listener != null)
                listener.Close();
        }
    }

    /// <summary>
    /// The connection service: it takes ConnectionServiceClients over TCP (port setting ConnectionServicePort),
    /// echoes each speed-test payload byte for byte and tells its device type, for several clients at once.
    /// </summary>
    public class ConnectionServiceServerManager
    {
        /// <summary>
        /// Replaced by each StartServer; StopServer needs StartServer to have run first, or this is
        /// null.
        /// </summary>
        private TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public void StartServer()
        {
            listener = new TcpListener(IPAddress.Any, ConnectionServiceClient.Port);
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "ConnectionService" }.Start();
        }

        public void StopServer()
        {
            // Stopping the listener makes AcceptTcpClient throw, which ends Accept; closing each
            // client makes the read in its Serve thread fail, which ends that thread.
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
                clients.Clear();
            }
        }

        private void Accept()
        {
            // Captured so this loop keeps using the listener it was started for, even if the field
            // is reassigned later.
            TcpListener current = listener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = current.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                // Registered so StopServer can close it.
                lock (clients)
                    clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "ConnectionService client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte command;
                    // Null when the client closed the connection, whether between frames or in the
                    // middle of one; this ends the loop without logging.
                    byte[] payload = ConnectionServiceClient.ReadFrame(stream, out command);
                    if (payload == null)
                        break;
                    // Every other command, EchoRequest included, goes back with its own payload,
                    // so a 1000-byte echo costs 1000 bytes each way; a type request gets one byte,
                    // the local device type, under the same command byte that Request checks for.
                    if (command == ConnectionServiceClient.TypeRequest)
                        payload = new byte[] { (byte)ComputerInfo.Instance.LocalDeviceType };
                    ConnectionServiceClient.WriteFrame(stream, command, payload);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine("Connection service client ended: " + e.Message);
            }
            // Reached after a clean end and after an error alike; after StopServer the client is
            // already gone from the list, so Remove does nothing.
            lock (clients)
                clients.Remove(client);
            client.Close();
        }
    }

    /// <summary>
    /// A client of a host's connection service. Frames are a command byte, a 4-byte big-endian length and
    /// the payload. Each client has its own worker thread id for the periodic measurements.
    /// </summary>
    public class ConnectionServiceClient
    {
        public const byte EchoRequest = 1;
        public const byte TypeRequest = 2;
        private const int MaxConnectAttempts = 3;
        private const int ReconnectInterval = 1000;
        /// <summary>
        /// Shared by all instances and only changed through Interlocked, so the ids 1, 2, 3 and so
        /// on are never handed out twice.
        /// </summary>
        private static long lastThreadId;

        private TcpClient client;
        private int failedAttempts;
        private volatile bool closed;

        public static int Port
        {
            get { return Tools.GetAppSettingOrDefault("ConnectionServicePort", 15201); }
        }

        public ConnectionServiceClient(IPAddress address)
        {
            Address = address;
            ThreadId = Interlocked.Increment(ref lastThreadId);
        }

        public IPAddress Address { get; private set; }
        public long ThreadId { get; private set; }

        public bool IsConnected
        {
            // Connected reflects the socket as of its last operation, so a peer that vanished
            // shows up only after a read or write fails.
            get { return client != null && client.Connected; }
        }

        /// <summary>True after three connects in a row failed.</summary>
        public bool IsPermanentlyFailed
        {
            get { return failedAttempts >= MaxConnectAttempts; }
        }

        public bool Connect()
        {
            try
            {
                // The field is replaced only after a successful connect; failedAttempts counts
                // failures in a row, so two failures and then a success leave it at 0.
                TcpClient connection = new TcpClient();
                connection.Connect(Address, Port);
                client = connection;
                failedAttempts = 0;
                return true;
            }
            catch (Exception e)
            {
                failedAttempts++;
                Log.WriteLine("Connect to " + Address + " failed: " + e.Message);
                return false;
            }
        }

        public void Close()
        {
            closed = true;
            if (client != null)
                client.Close();
        }

        /// <summary>Sends the payload to the service and returns what came back.</summary>
        public byte[] SpeedRoundtrip(byte[] payload)
        {
            // The lock serializes round trips on this client so the frames of two callers never
            // interleave on the one stream; Connect must have succeeded first, or client is null.
            lock (this)
            {
                try
                {
                    return Request(client.GetStream(), EchoRequest, payload);
                }
                catch (Exception)
                {
                    // Any failure closes the link, starts the reconnect thread, and rethrows with
                    // throw, which keeps the original exception and stack trace.
                    client.Close();
                    new Thread(ReconnectUntilAnswered) { IsBackground = true, Name = "Reconnect " + Address }.Start();
                    throw;
                }
            }
        }

        /// <summary>
        /// The measurements skip a client that is not connected: after a failed round trip it connects again
        /// in the background, once the host answers, unless it is closed meanwhile.
        /// </summary>
        private void ReconnectUntilAnswered()
        {
            // Failures here also count in failedAttempts, so after three failed tries
            // IsPermanentlyFailed turns true while this loop still tries once a second.
            while (!closed && !Connect())
                Thread.Sleep(ReconnectInterval);
            // Close can run while a Connect is in flight; if that Connect succeeded, this closes
            // the new connection so nothing stays open after Close.
            if (closed)
                client.Close();
        }

        internal static byte[] Request(NetworkStream stream, byte command, byte[] payload)
        {
            // One request gets exactly one reply, read right after it; a reply under another
            // command, or a closed stream, becomes an IOException.
            WriteFrame(stream, command, payload);
            byte answerCommand;
            byte[] answer = ReadFrame(stream, out answerCommand);
            if (answer == null || answerCommand != command)
                throw new IOException("the connection service did not answer");
            return answer;
        }

        internal static void WriteFrame(Stream stream, byte command, byte[] payload)
        {
            // The length is big-endian: a 300-byte payload gives the header command, 00, 00, 01,
            // 2C.
            byte[] header = { command, (byte)(payload.Length >> 24), (byte)(payload.Length >> 16), (byte)(payload.Length >> 8), (byte)payload.Length };
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
        }

        /// <summary>Returns null when the other side closed.</summary>
        internal static byte[] ReadFrame(Stream stream, out byte command)
        {
            byte[] header = ReadExactly(stream, 5);
            // The command is 0 when the stream ended before a full five-byte header.
            command = header == null ? (byte)0 : header[0];
            if (header == null)
                return null;
            // For a header of 01 00 00 01 2C this reads 300 bytes; a zero length returns an empty
            // array, not null.
            return ReadExactly(stream, (header[1] << 24) | (header[2] << 16) | (header[3] << 8) | header[4]);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            // ReadBytes keeps reading until it has count bytes or the stream ends; the reader is
            // not disposed, since disposing it would close the network stream.
            byte[] buffer = new BinaryReader(stream).ReadBytes(count); // fewer bytes only when the stream ended
            return buffer.Length == count ? buffer : null;
        }
    }

    /// <summary>The clients of the devices in view, one per address, connected in the background.</summary>
    public class ConnectionServiceClientManager
    {
        private readonly Dictionary<IPAddress, ConnectionServiceClient> clients = new Dictionary<IPAddress, ConnectionServiceClient>();

        public bool Contains(IPAddress address)
        {
            lock (clients)
                return clients.ContainsKey(address);
        }

        /// <summary>Connects a client on a pool thread; the callback gets it, or null when it could not connect.</summary>
        public void AddAsync(IPAddress address, Action<ConnectionServiceClient> callback)
        {
            // The client is registered before it connects, so Contains is already true while it
            // connects, and a second add for the same address replaces the entry.
            ConnectionServiceClient client = new ConnectionServiceClient(address);
            lock (clients)
                clients[address] = client;
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Runs on a pool thread, and the callback runs there as well, on success and on
                // failure.
                if (client.Connect())
                {
                    callback(client);
                    return;
                }
                lock (clients)
                {
                    // Removes the entry only if it still holds this client, since a later AddAsync
                    // or Remove for the same address may have changed it meanwhile.
                    if (clients.ContainsKey(address) && clients[address] == client)
                        clients.Remove(address);
                }
                callback(null);
            });
        }

        public ConnectionServiceClient Remove(IPAddress address)
        {
            lock (clients)
            {
                ConnectionServiceClient client;
                // An unknown address returns null and closes nothing.
                if (!clients.TryGetValue(address, out client))
                    return null;
                clients.Remove(address);
                client.Close();
                return client;
            }
        }

        public void Close()
        {
            lock (clients)
            {
                // Closing each client also sets its closed flag, which stops any reconnect loop it
                // has running.
                foreach (ConnectionServiceClient client in clients.Values)
                    client.Close();
                clients.Clear();
            }
        }
    }
}
