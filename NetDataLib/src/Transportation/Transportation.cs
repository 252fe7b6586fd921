using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace NetDataLib.Transportation
{
    public enum TripleBool
    {
        NotUsed,
        False,
        True
    }

    /// <summary>A receiving link: it hands every datagram or frame it receives to its delegate.</summary>
    public interface ITransportation
    {
        string[] GetUriList();
        void CloseConnection();
    }

    /// <summary>
    /// Receives datagrams on a UDP port: joins the group of a multicast address, takes broadcasts, and
    /// hands each datagram with the local and remote end points to the delegate on its own thread.
    /// </summary>
    public class UdpReceiver : ITransportation
    {
        private readonly ByteArrayFromDelegate mDelegate;
        private UdpClient mClient;
        private string mUri;

        /// <summary>True when the datagrams are not packets of this library (e.g. link-box audio).</summary>
        public bool UseRawUDPRetrieval { get; set; }

        public UdpReceiver(ByteArrayFromDelegate aDelegate)
        {
            mDelegate = aDelegate;
        }

        /// <summary>Returns 0 when the port is bound, -1 otherwise.</summary>
        public int Connect(Uri aUri, IPAddress aLocalAddress)
        {
            try
            {
                IPAddress address = IPAddress.Parse(aUri.Host);
                bool multicast = (address.GetAddressBytes()[0] & 0xF0) == 0xE0;
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.EnableBroadcast = true;
                socket.Bind(new IPEndPoint(multicast || address.Equals(IPAddress.Broadcast) ? aLocalAddress : address, aUri.Port));
                mClient = new UdpClient { Client = socket };
                if (multicast)
                {
                    mClient.JoinMulticastGroup(address);
                }
                mUri = aUri.ToString();
                Thread thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "UdpReceiver " + mUri };
                thread.Start();
                return 0;
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e, "UdpReceiver.Connect " + aUri);
                return -1;
            }
        }

        private void ReceiveLoop()
        {
            UdpClient client = mClient;
            EndPoint local = client.Client.LocalEndPoint;
            while (true)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = client.Receive(ref remote);
                }
                catch (Exception)
                {
                    return; // closed
                }
                try
                {
                    mDelegate(data, local, remote);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e, "UdpReceiver " + mUri);
                }
            }
        }

        public string[] GetUriList()
        {
            return new string[] { mUri };
        }

        public void CloseConnection()
        {
            if (mClient != null)
                mClient.Close();
        }
    }

    /// <summary>
    /// Connects to a TCP data server and hands each frame (a 4-byte big-endian length, then the bytes)
    /// to the delegate on its own thread.
    /// </summary>
    public class TcpClient : ITransportation
    {
        private readonly ByteArrayFromDelegate mDelegate;
        private System.Net.Sockets.TcpClient mClient;
        private string mUri;

        public TcpClient(ByteArrayFromDelegate aDelegate)
        {
            mDelegate = aDelegate;
        }

        /// <summary>Returns 0 when connected, -1 otherwise.</summary>
        public int Connect(Uri aUri, IPAddress aLocalAddress)
        {
            try
            {
                mClient = new System.Net.Sockets.TcpClient(new IPEndPoint(aLocalAddress, 0));
                mClient.Connect(aUri.Host, aUri.Port);
                mUri = aUri.ToString();
                Thread thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "TcpClient " + mUri };
                thread.Start();
                return 0;
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e, "TcpClient.Connect " + aUri);
                return -1;
            }
        }

        private void ReceiveLoop()
        {
            System.Net.Sockets.TcpClient client = mClient;
            try
            {
                BinaryReader reader = new BinaryReader(client.GetStream());
                while (true)
                {
                    byte[] length = reader.ReadBytes(4);
                    if (length.Length < 4)
                        return;
                    byte[] data = reader.ReadBytes((length[0] << 24) | (length[1] << 16) | (length[2] << 8) | length[3]);
                    mDelegate(data, client.Client.LocalEndPoint, client.Client.RemoteEndPoint);
                }
            }
            catch (Exception)
            {
                // closed
            }
        }

        public string[] GetUriList()
        {
            return new string[] { mUri };
        }

        public void CloseConnection()
        {
            if (mClient != null)
                mClient.Close();
        }
    }
}
