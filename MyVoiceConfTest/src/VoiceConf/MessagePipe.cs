using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace VoiceConf
{
    public enum LinkStatusLink { ManikinChannel, ManikinLinkBoxChannel }

    public enum LinkStatusStatus { Online, Offline }

    /// <summary>One command or answer on the control pipes, sent as XML.</summary>
    public class PipeMessagePacket
    {
        public string Id;
        public string Revision;
        public string Mode;
        public string Host;
        public string IP;
        public string Value;
        public string File;
    }

    /// <summary>
    /// The named-pipe command channel of the program. The server takes any number of controllers; what it
    /// sends goes to the one that spoke last. Pipes run in byte mode here, so each packet is framed: a
    /// 4-byte big-endian length, then the packet's XML in UTF-8.
    /// </summary>
    public class MessagePipe
    {
        public class Client
        {
            internal Stream Stream;
        }

        public delegate void MessageReceivedHandler(MessagePipe server, Client client, PipeMessagePacket message);

        public event MessageReceivedHandler MessageReceived;

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(PipeMessagePacket));
        private readonly string name;
        private volatile bool stopped;
        private Client current;

        /// <summary>pipePath is \\.\pipe\name. A server listens; a client connects to a listening server.</summary>
        public MessagePipe(string pipePath, bool isServer)
        {
            name = pipePath.Substring(pipePath.LastIndexOf('\\') + 1);
            if (isServer)
            {
                new Thread(Serve) { IsBackground = true, Name = "Pipe " + name }.Start();
            }
            else
            {
                NamedPipeClientStream stream = new NamedPipeClientStream(".", name, PipeDirection.InOut);
                stream.Connect(5000);
                current = new Client { Stream = stream };
                new Thread(() => Read(current)) { IsBackground = true, Name = "Pipe client " + name }.Start();
            }
        }

        /// <summary>
        /// Takes controllers as they come, each read on a thread of its own. The next instance listens before the
        /// one just connected is read: under Mono the instances of one name share one listening socket, closed with
        /// the last of them, and a controller still queued on it when a connection ends at once would be lost.
        /// </summary>
        private void Serve()
        {
            Func<NamedPipeServerStream> listen = () => new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte);
            NamedPipeServerStream next = null;
            while (!stopped)
            {
                NamedPipeServerStream stream = next;
                try
                {
                    next = null;
                    stream = stream ?? listen();
                    stream.WaitForConnection();
                    next = listen();
                }
                catch (Exception e)
                {
                    NetDataLib.ClientWarningManager.get().reportTrace("Pipe " + name + ": " + e.Message);
                    Thread.Sleep(500);
                    continue;
                }
                Client client = new Client { Stream = stream };
                current = client;
                new Thread(() =>
                {
                    Read(client);
                    if (current == client)
                        current = null;
                    lock (client)
                        stream.Dispose();
                }) { IsBackground = true, Name = "Pipe client " + name }.Start();
            }
            if (next != null)
                next.Dispose();
        }

        private void Read(Client client)
        {
            try
            {
                while (!stopped)
                {
                    byte[] length = ReadExactly(client.Stream, 4);
                    if (length == null)
                        return;
                    byte[] body = ReadExactly(client.Stream, (length[0] << 24) | (length[1] << 16) | (length[2] << 8) | length[3]);
                    if (body == null)
                        return;
                    PipeMessagePacket message = (PipeMessagePacket)serializer.Deserialize(new MemoryStream(body));
                    current = client; // the answers go to the controller that asked
                    MessageReceivedHandler handler = MessageReceived;
                    if (handler != null)
                        handler(this, client, message);
                }
            }
            catch (Exception e)
            {
                if (!stopped)
                    NetDataLib.ClientWarningManager.get().reportTrace("Pipe " + name + " closed: " + e.Message);
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new BinaryReader(stream).ReadBytes(count); // fewer bytes only when the stream ended
            return buffer.Length == count ? buffer : null;
        }

        /// <summary>Sends to the connected controller (or server); nothing when none is connected.</summary>
        public void SendMessage(PipeMessagePacket message)
        {
            Client client = current;
            if (client == null)
                return;
            MemoryStream body = new MemoryStream();
            serializer.Serialize(body, message);
            byte[] frame = new byte[body.Length + 4];
            frame[0] = (byte)(body.Length >> 24);
            frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8);
            frame[3] = (byte)body.Length;
            body.ToArray().CopyTo(frame, 4);
            try
            {
                lock (client)
                {
                    client.Stream.Write(frame, 0, frame.Length);
                    client.Stream.Flush();
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                NetDataLib.ClientWarningManager.get().reportTrace("Pipe " + name + " send failed: " + e.Message);
            }
        }

        public void SendAck(string id) { SendMessage(new PipeMessagePacket { Id = "Ack", Value = id }); }
        public void SendNack(string id, string reason) { SendMessage(new PipeMessagePacket { Id = "Nack", Value = id, Mode = reason }); }
        public void SendError(string text) { SendMessage(new PipeMessagePacket { Id = "Error", Value = text }); }

        public void SendLinkStatus(LinkStatusLink link, LinkStatusStatus status)
        {
            SendMessage(new PipeMessagePacket { Id = "LinkStatus", Mode = link.ToString(), Value = status.ToString() });
        }

        /// <summary>Stops listening and drops the controller; it may be called more than once.</summary>
        public void Stop()
        {
            if (stopped)
                return;
            stopped = true;
            Client client = current;
            if (client != null)
                client.Stream.Dispose();
            try
            {
                // wakes a server that waits for a controller
                using (NamedPipeClientStream wake = new NamedPipeClientStream(".", name))
                    wake.Connect(100);
            }
            catch (Exception)
            {
            }
        }
    }
}
