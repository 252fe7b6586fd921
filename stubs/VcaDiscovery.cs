// Stand-in for the Bonjour/mDNS service discovery of the voice-conference program (mDNSForVCA): each
// instance announces itself every second and hears the others' announcements over UDP multicast on
// this machine (group 239.255.42.99, port 15310, not leaving loopback: run it in a loopback-only
// network namespace), in place of mDNS records. An announcement not heard for 5 s is dropped; the
// list is reported to the program when it changes and every 5 s.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VoiceConf
{
    public enum VcaType { Instructor, Manikin, ARInstructor, VirtualManikinInstructor, RemoteLinkBoxInstructor }

    public enum ChannelConnectionStatus { OFF, ON, LINKED }

    public class ChannelStatus
    {
        public string mName;
        public int mStatus;
    }

    public class VcaServiceItem
    {
        public string Sender;
        public string SenderIp;
        public int Port;
        public VcaType VcaType;
        public ChannelStatus[] Channels;
        public DateTime Seen;
    }

    public class mDNSForVCA : IDisposable
    {
        private static readonly IPEndPoint Group = new IPEndPoint(IPAddress.Parse("239.255.42.99"), 15310);
        private static mDNSForVCA sThis;
        private readonly Dictionary<string, VcaServiceItem> services = new Dictionary<string, VcaServiceItem>();
        private UdpClient socket;
        private Timer timer;
        private int ticks;

        public event Action<string> TraceAdded;
        public event Action ServiceListUpdated;
        public bool EnableLogging { get; set; }

        /// <summary>What this instance announces (set when its network starts).</summary>
        public VcaServiceItem LocalService { get; set; }

        public static mDNSForVCA get()
        {
            if (sThis == null)
                sThis = new mDNSForVCA();
            return sThis;
        }

        public Dictionary<string, VcaServiceItem> Services
        {
            get { lock (services) return new Dictionary<string, VcaServiceItem>(services); }
        }

        private void Trace(string text)
        {
            Action<string> handler = TraceAdded;
            if (EnableLogging && handler != null)
                handler(text);
        }

        public void Init()
        {
            socket = new UdpClient();
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(IPAddress.Any, Group.Port));
            socket.JoinMulticastGroup(Group.Address);
            socket.MulticastLoopback = true;
            socket.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0);
        }

        public void StartDiscovery()
        {
            new Thread(Listen) { IsBackground = true, Name = "Discovery" }.Start();
            timer = new Timer(state => Announce(), null, 0, 1000);
        }

        private void Announce()
        {
            VcaServiceItem local = LocalService;
            if (local != null)
            {
                byte[] data = Encoding.UTF8.GetBytes("VCA\n" + local.Sender + "\n" + local.SenderIp + "\n" + local.Port + "\n" + local.VcaType);
                try { socket.Send(data, data.Length, Group); } catch (Exception e) { Trace("announce failed: " + e.Message); }
            }
            // like a browser's refresh, the list is reported again every 5 s
            bool expired = ++ticks % 5 == 0;
            lock (services)
            {
                string[] old = services.Where(s => DateTime.Now - s.Value.Seen > TimeSpan.FromSeconds(5)).Select(s => s.Key).ToArray();
                foreach (string key in old)
                    services.Remove(key);
                expired |= old.Length > 0;
            }
            if (expired)
                Updated();
        }

        private void Updated()
        {
            Action handler = ServiceListUpdated;
            if (handler != null)
                handler();
        }

        private void Listen()
        {
            while (true)
            {
                IPEndPoint from = null;
                string[] lines;
                try { lines = Encoding.UTF8.GetString(socket.Receive(ref from)).Split('\n'); } catch (Exception) { return; }
                VcaServiceItem local = LocalService;
                if (lines.Length != 5 || lines[0] != "VCA" || (local != null && lines[1] == local.Sender))
                    continue;
                VcaServiceItem item = new VcaServiceItem { Sender = lines[1], SenderIp = lines[2], Port = int.Parse(lines[3]), VcaType = (VcaType)Enum.Parse(typeof(VcaType), lines[4]), Seen = DateTime.Now, Channels = new ChannelStatus[0] };
                bool isNew;
                lock (services)
                {
                    VcaServiceItem old;
                    isNew = !services.TryGetValue(item.Sender, out old) || old.VcaType != item.VcaType || old.SenderIp != item.SenderIp || old.Port != item.Port;
                    services[item.Sender] = item;
                }
                if (isNew)
                {
                    Trace("service found: " + item.Sender + " " + item.SenderIp);
                    Updated();
                }
            }
        }

        public void StopDiscovery()
        {
            if (timer != null)
                timer.Dispose();
        }

        public void Dispose()
        {
            StopDiscovery();
            if (socket != null)
                socket.Close();
        }
    }
}
