/*
 * Sends UDP datagrams to one target. Connect fixes the target and calls ReCreateMultiSockets,
 * which builds one general socket, or one socket per local IPv4 address when the target is
 * multicast, so that the datagram leaves on every interface. All send methods go through Send,
 * which enforces a size limit, sends the same bytes on every socket and reports failures through
 * ClientWarningManager. Both places lock the socket list, so a recreate waits for a send in
 * progress and the reverse.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NetDataLib
{
    /// <summary>
    /// Sends packets and messages to one UDP address: a unicast address, the limited broadcast address
    /// (UseLocalBroadcast), or a multicast group, which gets one socket on each local IPv4 interface.
    /// </summary>
    public class UdpSender
    {
        /// <summary>
        /// Owned by this class; the whole list is closed and rebuilt on each recreate.
        /// </summary>
        private readonly List<UdpClient> mSockets = new List<UdpClient>();
        private IPEndPoint mTarget;
        /// <summary>
        /// Default upper limit on datagram size; Send refuses anything larger.
        /// </summary>
        private int mMaxPacketSize = 0xFFE3;

        public bool UseLocalBroadcast { get; set; }

        public void SetMaxPacketSize(int aMaxPacketSize)
        {
            mMaxPacketSize = aMaxPacketSize;
        }

        public void Connect(Uri aUri)
        {
            // UseLocalBroadcast must be set before Connect; when it is set, the URI host is
            // ignored and only the port is used. Otherwise the host must be a literal IP address,
            // because IPAddress.Parse does not resolve names.
            mTarget = new IPEndPoint(UseLocalBroadcast ? IPAddress.Broadcast : IPAddress.Parse(aUri.Host), aUri.Port);
            ReCreateMultiSockets();
        }

        private bool IsMulticast
        {
            get { return (mTarget.Address.GetAddressBytes()[0] & 0xF0) == 0xE0; }
        }

        /// <summary>Opens the sockets anew, e.g. after the network interfaces changed.</summary>
        public void ReCreateMultiSockets()
        {
            lock (mSockets)
            {
                foreach (UdpClient socket in mSockets)
                    socket.Close();
                mSockets.Clear();
                if (!IsMulticast)
                {
                    // For unicast or broadcast, a single unbound socket is enough; the system
                    // picks the route and the source port.
                    mSockets.Add(new UdpClient { EnableBroadcast = true });
                    return;
                }
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Skips interfaces that are not up, except loopback, which is kept whatever
                    // its status.
                    if (nic.OperationalStatus != OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        continue;
                    foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                            continue;
                        // Port 0 lets the system choose the source port for this address.
                        UdpClient socket = new UdpClient(new IPEndPoint(address.Address, 0));
                        // Sends this socket's multicast datagrams out through the interface that
                        // owns this address instead of the default route.
                        socket.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, address.Address.GetAddressBytes());
                        // Lets receivers on the same machine get the datagrams too.
                        socket.MulticastLoopback = true;
                        socket.EnableBroadcast = true;
                        mSockets.Add(socket);
                    }
                }
            }
        }

        /// <summary>Returns the bytes sent, or -1 when nothing went out.</summary>
        private long Send(byte[] aData, IPEndPoint aTarget)
        {
            // Checked before the lock; oversized data is logged and sent on no socket.
            if (aData.Length > mMaxPacketSize)
            {
                ClientWarningManager.get().reportError("UdpSender: packet of " + aData.Length + " bytes exceeds " + mMaxPacketSize);
                return -1;
            }
            long sent = -1;
            lock (mSockets)
            {
                foreach (UdpClient socket in mSockets)
                {
                    try
                    {
                        // Example: three sockets that send 100, throw, and send 100 give 100; if
                        // all of them throw, or the list is empty, the result stays -1.
                        sent = Math.Max(sent, socket.Send(aData, aData.Length, aTarget));
                    }
                    catch (Exception e)
                    {
                        // A failing socket is logged and the loop goes on to the rest.
                        ClientWarningManager.get().reportException(e, "UdpSender " + aTarget);
                    }
                }
            }
            return sent;
        }

        public long SendDataPacket(DataPacket aPacket)
        {
            return Send(DataSerialization.SerializePacket(aPacket), mTarget);
        }

        public long SendMessage(byte[] aMessage)
        {
            return Send(aMessage, mTarget);
        }

        /// <summary>Older servers do not join the multicast group: they get the message as a broadcast on the same port.</summary>
        public long SendLegacyMessage(byte[] aMessage)
        {
            // Uses the same sockets and the target's port, with the limited broadcast address in
            // place of the target address.
            return Send(aMessage, new IPEndPoint(IPAddress.Broadcast, mTarget.Port));
        }
    }
}
