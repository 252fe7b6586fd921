/*
 * Runs one station's voice conferencing as a single shared engine that tracks peers, channels and
 * their members, and talks to the other stations over UDP. Every datagram is a UTF-8 header of
 * '|'-separated fields ended by a newline, sometimes followed by binary samples. A background
 * receive thread splits each datagram and dispatches on its first field, and a microphone thread
 * sends frames about every 20 ms while speaking. Shared state sits in collections guarded by the
 * one sync object, and window callbacks are invoked outside that lock. startNetwork must run
 * before anything is sent, because it creates the socket; Stop ends both loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NetDataLib;
using VoiceConfTypes;
using VoiceConfTypes.Delegates;
using WaveLib.MixerLib;

namespace VoiceConf
{
    /// <summary>
    /// The voice engine of one station (instructor or manikin). It keeps the channels and their attendees,
    /// the channel numbers and the active channel, the peers found by discovery or connected by hand, and
    /// talks to the peers (other instances of this program) over UDP: channel status messages, and raw PCM
    /// frames while speaking. It also keeps the link boxes' UDP links. Callbacks to the window come from
    /// its network threads.
    /// </summary>
    public class VoiceManager
    {
        public delegate void PlayFinishedHandler(object sender);

        /// <summary>
        /// Keeps the last level per channel with the time it was set, so a reading falls to zero
        /// once no new level arrives. Set is called from both the microphone thread and the
        /// playback path, and GetVolume from any thread, so every access locks the dictionary.
        /// </summary>
        public class Meter
        {
            private readonly Dictionary<string, KeyValuePair<int, DateTime>> levels = new Dictionary<string, KeyValuePair<int, DateTime>>();

            internal void Set(string channel, int level)
            {
                lock (levels)
                    levels[channel] = new KeyValuePair<int, DateTime>(level, DateTime.Now);
            }

            /// <summary>The level (0-100) heard on the channel in the last 200 ms.</summary>
            public int GetVolume(string channel)
            {
                lock (levels)
                {
                    KeyValuePair<int, DateTime> level;
                    // For example, a level of 60 set 150 ms ago reads 60, but the same entry read
                    // 250 ms after it was set reads 0; a channel never set also reads 0.
                    return levels.TryGetValue(channel, out level) && DateTime.Now - level.Value < TimeSpan.FromMilliseconds(200) ? level.Key : 0;
                }
            }
        }

        /// <summary>
        /// Holds the flags passed to startRecording; they are stored on every call, whether or not
        /// the call starts speaking.
        /// </summary>
        public class Status
        {
            public bool IsRecordingFromWav;
            public bool IsRecordingFromRemote;
        }

        /// <summary>
        /// A known remote station: the name it announces, the endpoint it listens on and its role.
        /// AddPeer replaces the whole object instead of changing its fields.
        /// </summary>
        private class Peer
        {
            public string Name;
            public IPEndPoint EndPoint;
            public VcaType Type;
        }

        /// <summary>
        /// Sizes channelNumbers, so channel numbers run from 0 to 7.
        /// </summary>
        public const int MaxChannels = 8;
        private static VoiceManager sThis;
        /// <summary>
        /// Set by Stop and read by the receive and microphone loops; nothing here resets it, so
        /// those loops exit as soon as it is set.
        /// </summary>
        private static bool disposed;

        public static Form VoiceConfForm { get; set; }
        public event PlayFinishedHandler PlayFinished;

        public readonly Speaker masterSpeaker = new Speaker();
        public readonly MicPhone Mic = new MicPhone(ConfigManager.Setting("MicrophoneWav"));
        public readonly WavePlayer player = new WavePlayer();
        public readonly Meter volumeMeter = new Meter();
        public readonly Status RecordingStatus = new Status();
        public readonly EventWaitHandle speakEvent = new ManualResetEvent(false);
        public string localMachineName;
        public string localTrivialName;
        public string myType;
        public bool mIsManikin;
        public bool AcceptRandomClients { get; set; }

        private readonly object sync = new object();
        private readonly DeviceConfiguration deviceConfiguration = new DeviceConfiguration();
        /// <summary>
        /// Channel name to attendee name to attendee; the window, discovered peers and CHANNEL
        /// messages all add to it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Attendee>> channels = new Dictionary<string, Dictionary<string, Attendee>>();
        /// <summary>
        /// This station's own status per channel, 1 for on and 0 for off; Heard plays audio only
        /// for channels set to 1 here.
        /// </summary>
        private readonly Dictionary<string, int> channelStatus = new Dictionary<string, int>();
        /// <summary>
        /// Playback gain per channel; Heard uses 1 for a channel that has no entry.
        /// </summary>
        private readonly Dictionary<string, float> channelVolume = new Dictionary<string, float>();
        /// <summary>
        /// true marks a reserved channel number; the index is the number.
        /// </summary>
        private readonly bool[] channelNumbers = new bool[MaxChannels];
        private readonly Dictionary<string, Peer> peers = new Dictionary<string, Peer>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The manikin peers this instructor station accepted; a subset of the peer names.
        /// </summary>
        private readonly HashSet<string> connectedManikins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> preferredIPs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// When empty, AddPeer accepts any manikin; otherwise it accepts only the listed names,
        /// unless AcceptRandomClients is set.
        /// </summary>
        private readonly HashSet<string> wantedClients = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Name of each station that sent HELLO, mapped to the address it came from.
        /// </summary>
        private readonly Dictionary<string, string> connectBack = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Attendee name to link box endpoint; Handle treats datagrams from these endpoints as link
        /// box packets before any other parsing.
        /// </summary>
        private readonly Dictionary<string, IPEndPoint> linkBoxes = new Dictionary<string, IPEndPoint>();
        /// <summary>
        /// Pending HELLO targets with their callbacks; an entry is removed by the first WELCOME
        /// from the same address, whatever its port.
        /// </summary>
        private readonly Dictionary<IPEndPoint, Action<string, string>> manualRequests = new Dictionary<IPEndPoint, Action<string, string>>();
        private string activeChannel = "";
        private ChannelType currentChannelType;
        private bool speaking, listening, sendWhenNotSpeaking, microphoneOn;
        private readonly Dictionary<string, int> heardQuality = new Dictionary<string, int>();
        private UdpClient socket;
        private int port;
        private System.Threading.Timer keepAliveTimer;
        private DisplayNewConnectionsCallback instructorDelegate, manikinDelegate, guiDelegate, channelDelegate;
        private LinkBoxPacketReceivedCallBack linkBoxDelegate;
        private ReEvaluateBonjourData reEvaluateDelegate;

        /// <summary>
        /// Creates the instance on the first call; the constructor reads settings, so the
        /// configuration has to be available by then.
        /// </summary>
        public static VoiceManager sGet()
        {
            if (sThis == null)
                sThis = new VoiceManager();
            return sThis;
        }

        public static bool isDisposed() { return disposed; }

        private VoiceManager()
        {
            // The LocalName setting wins; otherwise the DNS host name becomes the name sent in
            // every header.
            localMachineName = ConfigManager.Setting("LocalName") ?? Dns.GetHostName();
            localTrivialName = localMachineName;
            // Sets the role fields; the discovery entry changes as well only if one has already
            // been registered.
            ChangeToManikin(ConfigManager.sGet().IsManikin);
            player.Pan = deviceConfiguration.audioRouteDevicePan;
            player.Finished += () => ClientWarningManager.get().reportTrace("played " + player.Output);
            // Each finished playback is traced first and then raised as PlayFinished.
            player.Finished += RaisePlayFinished;
        }

        private void RaisePlayFinished()
        {
            // Copying the event into a local keeps a handler removed by another thread between the
            // check and the call from causing a null call.
            PlayFinishedHandler handler = PlayFinished;
            if (handler != null)
                handler(this);
        }

        public DeviceConfiguration getDeviceConfiguration() { return deviceConfiguration; }
        public string getLocalMachineName() { return localMachineName; }
        public string getAudioRoutingChannelName() { return ConfigManager.audioRoutingChannelNamePrefix + localMachineName; }
        public string getVirtualManikinChannelName() { return ConfigManager.virtualChannelNamePrefix + localMachineName; }
        public string getLinkBox2ndGenChannelName() { return ConfigManager.linkBoxG2ChannelNamePrefix + localMachineName; }

        public void setInstructorConnectionDelegate(DisplayNewConnectionsCallback d) { instructorDelegate = d; }
        public void setManikinConnectionDelegate(DisplayNewConnectionsCallback d) { manikinDelegate = d; }
        public void setGuiUpdateDelegate(DisplayNewConnectionsCallback d) { guiDelegate = d; }
        public void setChannelUpdateDelegate(DisplayNewConnectionsCallback d) { channelDelegate = d; }
        public void setLinkBoxPacketReceivedDelegate(LinkBoxPacketReceivedCallBack d) { linkBoxDelegate = d; }
        public void setReEvaluateBonjourDataDelegate(ReEvaluateBonjourData d) { reEvaluateDelegate = d; }

        private static void Call(DisplayNewConnectionsCallback callback)
        {
            if (callback != null)
                callback();
        }

        /// <summary>
        /// Also changes the role in the discovery entry once startNetwork has created it, so later
        /// announcements carry the new role.
        /// </summary>
        public void ChangeToManikin(bool isManikin)
        {
            mIsManikin = isManikin;
            myType = isManikin ? "Manikin" : "Instructor";
            if (mDNSForVCA.get().LocalService != null)
                mDNSForVCA.get().LocalService.VcaType = isManikin ? VcaType.Manikin : VcaType.Instructor;
        }

        #region network
        /// <summary>Opens this station's UDP port (setting VoicePort, 15300) and announces it to discovery.</summary>
        public void startNetwork()
        {
            port = ConfigManager.Number("VoicePort", 15300);
            // Binds all local interfaces; if the port is already in use the constructor throws,
            // and neither discovery nor the receive thread is started.
            socket = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            mDNSForVCA.get().LocalService = new VcaServiceItem { Sender = localMachineName, SenderIp = ConfigManager.sGet().getLocalIpAddress(), Port = port, VcaType = mIsManikin ? VcaType.Manikin : VcaType.Instructor };
            // A background thread, so it does not keep the process alive after the window closes.
            new Thread(Receive) { IsBackground = true, Name = "VoiceManager" }.Start();
        }

        /// <summary>
        /// Builds the datagram as header, newline and optional payload, e.g.
        /// "LEAVE|Ch1|StationA\n". A failed send is only traced, so an unreachable peer simply
        /// misses the message.
        /// </summary>
        private void Send(IPEndPoint target, string header, byte[] payload = null)
        {
            byte[] head = Encoding.UTF8.GetBytes(header + "\n");
            byte[] data = payload == null ? head : head.Concat(payload).ToArray();
            try
            {
                socket.Send(data, data.Length, target);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportTrace("VoiceManager: send to " + target + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// Ends when Receive throws, which happens once Stop closes the socket. A malformed message
        /// is only reported, and the loop goes on with the next one.
        /// </summary>
        private void Receive()
        {
            while (!disposed)
            {
                IPEndPoint from = null;
                byte[] data;
                try { data = socket.Receive(ref from); } catch (Exception) { return; }
                try
                {
                    // Only the first newline separates header from payload, so newline bytes
                    // inside binary samples are kept. For example, "AUDIO|Ch1|2\n" followed by 320
                    // bytes gives the fields AUDIO, Ch1 and 2 with a 320-byte payload; without a
                    // newline the whole datagram is header and the payload is empty.
                    int newline = Array.IndexOf(data, (byte)'\n');
                    string[] head = Encoding.UTF8.GetString(data, 0, newline < 0 ? data.Length : newline).Split('|');
                    byte[] payload = newline < 0 ? new byte[0] : data.Skip(newline + 1).ToArray();
                    Handle(from, head, payload);
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e, "VoiceManager: bad message from " + from);
                }
            }
        }

        /// <summary>
        /// Link box packets are checked first under the lock: FINISHED raises PlayFinished, and
        /// every such packet goes to the link box delegate with the sender's address. Both run on
        /// pool threads so the receive loop is not held up. Missing fields in any message throw an
        /// index exception, which Receive reports. Unknown first fields are ignored.
        /// </summary>
        private void Handle(IPEndPoint from, string[] head, byte[] payload)
        {
            lock (sync)
            {
                if (linkBoxes.Values.Any(e => e.Equals(from)))
                {
                    if (head[0] == "FINISHED")
                        ThreadPool.QueueUserWorkItem(s => RaisePlayFinished());
                    if (linkBoxDelegate != null)
                        ThreadPool.QueueUserWorkItem(s => linkBoxDelegate(from.Address.ToString()));
                    return;
                }
            }
            switch (head[0])
            {
                case "HELLO": // another station connects by hand: name, type, port
                    // Fields are name, role and port. The peer is stored at the sender's address
                    // but on the port it announced, because that is where the reply and later
                    // messages go.
                    AddPeer(head[1], new IPEndPoint(from.Address, int.Parse(head[3])), (VcaType)Enum.Parse(typeof(VcaType), head[2]));
                    lock (sync)
                        connectBack[head[1]] = from.Address.ToString();
                    // The reply carries this station's name, role and listening port, so the
                    // caller can register it the same way.
                    Send(new IPEndPoint(from.Address, int.Parse(head[3])), "WELCOME|" + localMachineName + "|" + (mIsManikin ? VcaType.Manikin : VcaType.Instructor) + "|" + port);
                    if (reEvaluateDelegate != null)
                        reEvaluateDelegate();
                    break;
                case "WELCOME":
                    // The request is matched by address only, so a reply coming from another port
                    // still completes it; the callback receives the peer's name and address.
                    AddPeer(head[1], new IPEndPoint(from.Address, int.Parse(head[3])), (VcaType)Enum.Parse(typeof(VcaType), head[2]));
                    Action<string, string> created;
                    lock (sync)
                    {
                        IPEndPoint key = manualRequests.Keys.FirstOrDefault(k => k.Address.Equals(from.Address));
                        created = key == null ? null : manualRequests[key];
                        if (key != null)
                            manualRequests.Remove(key);
                    }
                    if (created != null)
                        created(head[1], from.Address.ToString());
                    break;
                case "CHANNEL": // channel, status of the sender, sender's name, members name:type:ip;...
                    ChannelFromPeer(from, head[1], int.Parse(head[2]), head[3], head[4]);
                    break;
                case "LEAVE":
                    // tell is false so that no LEAVE goes back; otherwise two stations would echo
                    // LEAVE messages to each other.
                    removeChannelAttendee(head[1], head[2], false);
                    break;
                case "AUDIO": // channel and sound quality, then the samples
                    Heard(head[1], int.Parse(head[2]), payload);
                    break;
            }
        }

        /// <summary>
        /// changed is true when the name is new or its endpoint or role differs. Both connection
        /// delegates are then called outside the lock.
        /// </summary>
        private void AddPeer(string name, IPEndPoint endPoint, VcaType type)
        {
            bool changed;
            lock (sync)
            {
                Peer old;
                changed = !peers.TryGetValue(name, out old) || !old.EndPoint.Equals(endPoint) || old.Type != type;
                peers[name] = new Peer { Name = name, EndPoint = endPoint, Type = type };
                // while this station speaks for a virtual manikin or a link box, it connects no manikin
                if (type == VcaType.Manikin && !mIsManikin && !senderFlags[1] && !senderFlags[2] && (AcceptRandomClients || wantedClients.Count == 0 || wantedClients.Contains(name)))
                    changed |= connectedManikins.Add(name);
            }
            if (changed)
            {
                Call(instructorDelegate);
                Call(manikinDelegate);
            }
        }

        /// <summary>A discovered service (called on a pool thread).</summary>
        public void ProcessBonjourData(string key, VcaServiceItem item)
        {
            // This station's own announcement is skipped by a case-insensitive name match.
            // SenderIp must be a literal address, since Parse throws on anything else.
            if (item == null || item.Sender == null || item.Sender.Equals(localMachineName, StringComparison.OrdinalIgnoreCase))
                return;
            IPAddress address = IPAddress.Parse(item.SenderIp);
            int port = item.Port;
            if (port == 0) // an entry made from a name and an address: the port of the peer known there, else the setting
            {
                Peer known;
                // For example, if M1 is known on port 15301 at the same address, a port-0 entry
                // for M1 keeps 15301; if it arrives from a different address, it gets the
                // VoicePort setting.
                lock (sync)
                    port = peers.TryGetValue(item.Sender, out known) && known.EndPoint.Address.Equals(address) ? known.EndPoint.Port : ConfigManager.Number("VoicePort", 15300);
            }
            AddPeer(item.Sender, new IPEndPoint(address, port), item.VcaType);
        }

        /// <summary>
        /// Asks the station at the address ("ip" or "ip:port"; the port otherwise the setting VoicePort) to connect;
        /// false, after telling the user, when the address cannot be read.
        /// </summary>
        public bool RequestManualConnection(string ip, Action<string, string> onCreated)
        {
            string[] address = ip.Split(':');
            IPAddress parsed;
            int targetPort = ConfigManager.Number("VoicePort", 15300);
            // "a:b:c" has too many parts and is rejected, which also rejects IPv6 literals.
            // "host:abc" fails the number parse, and "host:70000" fails the port range. A bare
            // address keeps the VoicePort default.
            if (address.Length > 2 || !IPAddress.TryParse(address[0], out parsed) || address.Length == 2 && !int.TryParse(address[1], out targetPort) || targetPort < IPEndPoint.MinPort || targetPort > IPEndPoint.MaxPort)
            {
                MessageBox.Show("The given hostname/IP address is not valid");
                return false;
            }
            IPEndPoint target = new IPEndPoint(parsed, targetPort);
            // The callback is stored before sending so that a quick WELCOME finds it; a second
            // request to the same endpoint replaces the earlier callback.
            lock (sync)
                manualRequests[target] = onCreated;
            Send(target, "HELLO|" + localMachineName + "|" + (mIsManikin ? VcaType.Manikin : VcaType.Instructor) + "|" + port);
            return true;
        }

        public bool HasPreferredIP() { lock (sync) return preferredIPs.Count > 0; }

        /// <summary>
        /// Leaves ip unchanged and returns false when the host is null or has no preferred address.
        /// </summary>
        public bool GetPreferredIP(string host, ref string ip)
        {
            lock (sync)
            {
                string found;
                if (host == null || !preferredIPs.TryGetValue(host, out found))
                    return false;
                ip = found;
                return true;
            }
        }

        public void AddPreferredIP(string host, string ip) { lock (sync) preferredIPs[host] = ip; }
        public void AddWantedClient(string host) { lock (sync) wantedClients.Add(host); }
        /// <summary>
        /// Returns a copy, so callers can iterate it without holding the lock.
        /// </summary>
        public Dictionary<string, string> GetConnectBackList() { lock (sync) return new Dictionary<string, string>(connectBack); }

        /// <summary>
        /// Lists peers of one role keyed by name; the Type text is "Instructor" for every role
        /// other than Manikin, including the AR, virtual manikin and remote link box ones.
        /// </summary>
        private Dictionary<string, ClientInfo> Alive(VcaType type)
        {
            lock (sync)
                return peers.Values.Where(p => p.Type == type).ToDictionary(p => p.Name, p => new ClientInfo { Name = p.Name, Type = type == VcaType.Manikin ? "Manikin" : "Instructor", IP = p.EndPoint.Address.ToString() });
        }

        public Dictionary<string, ClientInfo> getAliveInstructors() { return Alive(VcaType.Instructor); }
        public Dictionary<string, ClientInfo> getAliveARInstructors() { return Alive(VcaType.ARInstructor); }
        public Dictionary<string, ClientInfo> getAliveVirtualManikinInstructors() { return Alive(VcaType.VirtualManikinInstructor); }
        public Dictionary<string, ClientInfo> getAliveRemoteLinkBoxInstructors() { return Alive(VcaType.RemoteLinkBoxInstructor); }
        public Dictionary<string, ClientInfo> getAliveManikins() { return Alive(VcaType.Manikin); }

        public ArrayList getConnectedManikins() { lock (sync) return new ArrayList(connectedManikins.ToList()); }
        public ArrayList getConnectedInstructors() { lock (sync) return new ArrayList(peers.Values.Where(p => p.Type == VcaType.Instructor).Select(p => p.Name).ToList()); }
        public ArrayList getConnectedARInstructors() { lock (sync) return new ArrayList(peers.Values.Where(p => p.Type == VcaType.ARInstructor).Select(p => p.Name).ToList()); }

        /// <summary>
        /// The manikins stay in peers; each is connected again the next time AddPeer runs for it
        /// and the acceptance rules allow it.
        /// </summary>
        public void removeConnectedManikins()
        {
            lock (sync)
                connectedManikins.Clear();
            Call(manikinDelegate);
        }

        public void forceDisplayManikinConnections() { Call(manikinDelegate); }

        public void dumpConnectionStatusInfo()
        {
            lock (sync)
            {
                foreach (Peer peer in peers.Values)
                    ClientWarningManager.get().reportTrace("peer " + peer.Name + " " + peer.Type + " at " + peer.EndPoint + (connectedManikins.Contains(peer.Name) ? " connected" : ""));
            }
        }

        public void DumpInfo()
        {
            lock (sync)
            {
                foreach (KeyValuePair<string, Dictionary<string, Attendee>> channel in channels)
                    ClientWarningManager.get().reportTrace("channel " + channel.Key + ": " + string.Join(", ", channel.Value.Keys));
            }
        }
        #endregion

        #region channels
        public Dictionary<string, Dictionary<string, Attendee>> getChannels()
        {
            // Copies the channel map and each attendee map; the Attendee objects themselves are
            // the same ones held here.
            lock (sync)
                return channels.ToDictionary(c => c.Key, c => new Dictionary<string, Attendee>(c.Value));
        }

        /// <summary>
        /// A channel new here starts with status 0, so its audio is dropped until setChannelData
        /// sets it to 1.
        /// </summary>
        public void addChannel(string channel, Dictionary<string, Attendee> attendees)
        {
            lock (sync)
            {
                // members a peer has already told of stay: its view can come before the window registers the channel
                Dictionary<string, Attendee> known;
                if (!channels.TryGetValue(channel, out known))
                    channels[channel] = known = new Dictionary<string, Attendee>();
                if (attendees != null)
                    foreach (KeyValuePair<string, Attendee> attendee in attendees)
                        known[attendee.Key] = attendee.Value;
                if (!channelStatus.ContainsKey(channel))
                    channelStatus[channel] = 0;
            }
        }

        /// <summary>This station's status in the channel (1 on, 0 off), told to its other members.</summary>
        public void setChannelData(string channel, int status)
        {
            lock (sync)
                channelStatus[channel] = status;
            Announce(channel);
        }

        /// <summary>
        /// Changes only the local list; no message is sent to peers. caller is used only in the
        /// signalling trace.
        /// </summary>
        public void updateChannelAttendee(string channel, string name, int status, string type, string ip, string caller)
        {
            lock (sync)
            {
                Dictionary<string, Attendee> attendees;
                if (!channels.TryGetValue(channel, out attendees))
                    channels[channel] = attendees = new Dictionary<string, Attendee>();
                attendees[name] = new Attendee(name, status, type, ip);
            }
            if (ConfigManager.logSignalling)
                ClientWarningManager.get().reportTrace("updateChannelAttendee " + channel + " " + name + " " + status + " (" + caller + ")");
        }

        /// <summary>Brings the attendee into the channel: it is told the channel and its members.</summary>
        public void establishChannelConnection(string channel, string attendeeName)
        {
            Peer peer;
            lock (sync)
                peers.TryGetValue(attendeeName, out peer);
            if (peer != null)
                Send(peer.EndPoint, ChannelMessage(channel));
        }

        /// <summary>
        /// For example, "CHANNEL|Ch1|1|StationA|M1:Manikin:addr;I2:Instructor:addr". The status is
        /// 0 for a channel without one. Names, types and addresses must not contain ':', ';' or
        /// '|', because the receiver splits on them.
        /// </summary>
        private string ChannelMessage(string channel)
        {
            lock (sync)
            {
                Dictionary<string, Attendee> attendees;
                channels.TryGetValue(channel, out attendees);
                string members = attendees == null ? "" : string.Join(";", attendees.Values.Select(a => a.getName() + ":" + a.getType() + ":" + a.getIP()));
                int status;
                channelStatus.TryGetValue(channel, out status);
                return "CHANNEL|" + channel + "|" + status + "|" + localMachineName + "|" + members;
            }
        }

        private IEnumerable<Peer> Members(string channel)
        {
            lock (sync)
            {
                Dictionary<string, Attendee> attendees;
                // a manikin's channel is named after the manikin: the manikin is in it
                IEnumerable<string> names = channels.TryGetValue(channel, out attendees) ? attendees.Keys.Concat(new[] { channel }) : new[] { channel };
                // Attendees that are not known peers are skipped, and this station usually among
                // them. Distinct drops the second reference when the manikin is also listed as an
                // attendee. ToList builds the list inside the lock.
                return names.Where(n => peers.ContainsKey(n)).Select(n => peers[n]).Distinct().ToList();
            }
        }

        private void Announce(string channel)
        {
            string message = ChannelMessage(channel);
            foreach (Peer peer in Members(channel))
                Send(peer.EndPoint, message);
        }

        /// <summary>
        /// A peer's view of a channel this station is in: its members, with the sender's status. A sender new in
        /// the channel is told this station's view in turn, so that it lists this station.
        /// </summary>
        private void ChannelFromPeer(IPEndPoint from, string channel, int senderStatus, string sender, string members)
        {
            bool changed = false, senderIsNew;
            lock (sync)
            {
                Dictionary<string, Attendee> attendees;
                if (!channels.TryGetValue(channel, out attendees))
                {
                    channels[channel] = attendees = new Dictionary<string, Attendee>();
                    channelStatus[channel] = 1;
                    changed = true;
                }
                senderIsNew = !attendees.ContainsKey(sender);
                foreach (string member in members.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = member.Split(':');
                    // The sender gets the status it sent, this station keeps its own, and any
                    // other member keeps the online state known here, or 0. For example, with
                    // sender I2 at 1 and an unknown member M1, I2 becomes 1 and M1 becomes 0.
                    int status = parts[0].Equals(sender, StringComparison.OrdinalIgnoreCase) ? senderStatus : parts[0].Equals(localMachineName, StringComparison.OrdinalIgnoreCase) ? channelStatus[channel] : (attendees.ContainsKey(parts[0]) && attendees[parts[0]].isOnline() ? 1 : 0);
                    Attendee old;
                    if (!attendees.TryGetValue(parts[0], out old) || old.isOnline() != (status == 1))
                        changed = true;
                    attendees[parts[0]] = new Attendee(parts[0], status, parts[1], parts[2]);
                }
            }
            ClientWarningManager.get().reportTrace("channel " + channel + " from " + sender + ": " + (senderStatus == 1 ? "on" : "off") + ", members " + members);
            // Replying only when the sender was new stops two stations from exchanging views
            // without end: the reply finds the sender already listed.
            if (senderIsNew)
                Send(from, ChannelMessage(channel));
            if (changed)
            {
                Call(channelDelegate);
                Call(guiDelegate);
            }
        }

        public void removeChannelAttendee(string channel, string attendee)
        {
            removeChannelAttendee(channel, attendee, true);
        }

        /// <summary>
        /// The channel delegate is called even when nothing was removed; a LEAVE is sent only when
        /// tell is set and the attendee is a known peer.
        /// </summary>
        private void removeChannelAttendee(string channel, string attendee, bool tell)
        {
            Peer peer = null;
            lock (sync)
            {
                Dictionary<string, Attendee> attendees;
                if (channels.TryGetValue(channel, out attendees))
                    attendees.Remove(attendee);
                peers.TryGetValue(attendee, out peer);
            }
            if (tell && peer != null)
                Send(peer.EndPoint, "LEAVE|" + channel + "|" + localMachineName);
            Call(channelDelegate);
        }

        public void removePrivateChannel(string channel, int channelNumber)
        {
            // LEAVE goes out before the channel is removed, because Members reads the channel's
            // attendee list.
            foreach (Peer peer in Members(channel))
                Send(peer.EndPoint, "LEAVE|" + channel + "|" + localMachineName);
            lock (sync)
            {
                channels.Remove(channel);
                channelStatus.Remove(channel);
                if (activeChannel == channel)
                    activeChannel = "";
            }
            ReleaseChannelNumber(channelNumber);
        }

        /// <summary>
        /// Reserves the lowest free number. For example, with 0, 1 and 3 taken it returns 2; with
        /// all 8 taken it returns -1 and reserves nothing.
        /// </summary>
        public int GetFirstAvailableChannelNumber()
        {
            lock (sync)
            {
                int number = Array.IndexOf(channelNumbers, false);
                if (number >= 0)
                    channelNumbers[number] = true;
                return number;
            }
        }

        /// <summary>
        /// Same search as GetFirstAvailableChannelNumber, but it does not reserve the number.
        /// </summary>
        public int PeekFirstAvailableChannelNumber() { lock (sync) return Array.IndexOf(channelNumbers, false); }

        public void ReleaseChannelNumber(int number)
        {
            lock (sync)
            {
                // Out-of-range numbers are ignored, so the -1 of a full table can be passed back
                // harmlessly.
                if (number >= 0 && number < MaxChannels)
                    channelNumbers[number] = false;
            }
        }

        /// <summary>
        /// Counts reserved numbers, not entries in channels.
        /// </summary>
        public int GetNumberOfActiveChannels() { lock (sync) return channelNumbers.Count(n => n); }

        public string getActiveChannel() { lock (sync) return activeChannel; }
        /// <summary>
        /// null becomes "", which Speak treats as no channel and so sends nothing.
        /// </summary>
        public void setActiveChannel(string channel) { lock (sync) activeChannel = channel ?? ""; }
        public void setCurrentChannelType(ChannelType type) { currentChannelType = type; }
        public void SetChannelVolume(string channel, float volume) { lock (sync) channelVolume[channel] = volume; }
        #endregion

        #region audio
        /// <summary>
        /// Until this is called, Heard drops all incoming audio; nothing here sets listening back
        /// to false.
        /// </summary>
        public void startPlaying() { listening = true; }

        /// <summary>
        /// With speaking, the microphone's frames go to the active channel's members every 20 ms, at the sound
        /// quality of the setting; while the app-routing sender should send when not speaking, they go to the
        /// link-box channel's members in between.
        /// </summary>
        public void startRecording(bool isSpeaking, bool fromWav, bool fromRemote)
        {
            // Only a speaking start starts the microphone thread; the flags are stored on every
            // call.
            RecordingStatus.IsRecordingFromWav = fromWav;
            RecordingStatus.IsRecordingFromRemote = fromRemote;
            if (isSpeaking)
            {
                lock (sync)
                    speaking = true;
                StartMicrophone();
            }
        }

        /// <summary>
        /// Only clears speaking; the microphone thread then ends on its next pass unless
        /// sendWhenNotSpeaking keeps it running.
        /// </summary>
        public void stopRecording(bool isSpeaking, bool fromWav, bool fromRemote)
        {
            if (isSpeaking)
            {
                lock (sync)
                    speaking = false;
            }
        }

        /// <summary>
        /// microphoneOn allows at most one microphone thread. Speak clears it under the same lock
        /// it uses to check the flags, so a start that races the thread's exit either keeps the old
        /// thread running or starts a new one.
        /// </summary>
        private void StartMicrophone()
        {
            lock (sync)
            {
                if (microphoneOn)
                    return;
                microphoneOn = true;
            }
            new Thread(Speak) { IsBackground = true, Name = "Microphone" }.Start();
        }

        /// <summary>
        /// Indexes into qualityNames; the setting SoundQualitySetting uses the same numbering.
        /// </summary>
        private const int Low = 0, High = 2; // Medium is 1
        private static readonly string[] qualityNames = { "Low (8-bit, 4 kHz)", "Medium (8-bit, 8 kHz)", "High (16-bit, 8 kHz)" };

        /// <summary>High: the 16-bit samples; Medium: their upper 8 bits; Low: the upper 8 bits of every second sample.</summary>
        private static byte[] Encode(short[] frame, int quality)
        {
            if (quality >= High)
            {
                byte[] pcm = new byte[frame.Length * 2];
                Buffer.BlockCopy(frame, 0, pcm, 0, pcm.Length);
                return pcm;
            }
            int step = quality == Low ? 2 : 1;
            byte[] data = new byte[frame.Length / step];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(frame[i * step] >> 8);
            return data;
        }

        /// <summary>
        /// Reverses Encode: each byte is read as signed and moved back to the upper 8 bits, so 0x12
        /// becomes 0x1200 and the lower bits are zero. Low repeats each byte for two samples,
        /// turning 80 bytes into 160. At High an odd trailing byte is dropped.
        /// </summary>
        private static short[] Decode(byte[] data, int quality)
        {
            if (quality >= High)
            {
                short[] pcm = new short[data.Length / 2];
                Buffer.BlockCopy(data, 0, pcm, 0, pcm.Length * 2);
                return pcm;
            }
            int step = quality == Low ? 2 : 1;
            short[] frame = new short[data.Length * step];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = (short)((sbyte)data[i / step] << 8);
            return frame;
        }

        /// <summary>
        /// Each pass reads one frame and sends it to every member of the channel. It then waits 20
        /// ms, so the pace is the read time plus 20 ms. The thread ends itself once neither
        /// speaking nor sendWhenNotSpeaking is set.
        /// </summary>
        private void Speak()
        {
            while (!disposed)
            {
                string channel;
                lock (sync)
                {
                    if (!speaking && !sendWhenNotSpeaking)
                    {
                        microphoneOn = false;
                        return;
                    }
                    // While speaking, the active channel is used; otherwise the frames go to the
                    // second-generation link box channel of this station.
                    channel = speaking ? activeChannel : getLinkBox2ndGenChannelName();
                }
                short[] frame = Mic.ReadFrame();
                // With no active channel the frame is still read but not sent, so the microphone
                // keeps being drained.
                if (channel != "")
                {
                    // Read for every frame, so a change of the setting applies at once; receivers
                    // decode by the quality in each header.
                    int quality = ConfigManager.sGet().SoundQualitySetting;
                    byte[] data = Encode(frame, quality);
                    foreach (Peer peer in Members(channel))
                        Send(peer.EndPoint, "AUDIO|" + channel + "|" + quality, data);
                    volumeMeter.Set(channel, Speaker.Level(frame));
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Audio is dropped unless startPlaying was called and this station's status in the channel
        /// is 1. The last quality seen is kept for HeardQuality, and a channel without a volume
        /// plays at 1.
        /// </summary>
        private void Heard(string channel, int quality, byte[] data)
        {
            int status;
            lock (sync)
            {
                if (!listening || !channelStatus.TryGetValue(channel, out status) || status == 0)
                    return;
                heardQuality[channel] = quality;
            }
            short[] frame = Decode(data, quality);
            float volume;
            lock (sync)
            {
                if (!channelVolume.TryGetValue(channel, out volume))
                    volume = 1;
            }
            int level = masterSpeaker.Play(frame, volume);
            volumeMeter.Set(channel, level);
            // Traces at most once a second, because this runs for every received frame.
            if (DateTime.Now - lastHeardTrace > TimeSpan.FromSeconds(1))
            {
                lastHeardTrace = DateTime.Now;
                ClientWarningManager.get().reportTrace("heard on channel " + channel + " at level " + level + " on " + masterSpeaker.Device + ", quality " + HeardQuality(channel));
            }
        }

        /// <summary>The sound quality of what was last heard on the channel, or null.</summary>
        public string HeardQuality(string channel)
        {
            int quality;
            lock (sync)
                return heardQuality.TryGetValue(channel, out quality) ? qualityNames[quality] : null;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first frame heard is always traced.
        /// </summary>
        private DateTime lastHeardTrace;

        /// <summary>
        /// true starts the microphone thread if it is not running; false lets it end once speaking
        /// is also off.
        /// </summary>
        public void setShouldSendWhenNotSpeaking(bool send)
        {
            lock (sync)
                sendWhenNotSpeaking = send;
            if (send)
                StartMicrophone();
        }

        public bool isSpeakerMuted() { return masterSpeaker.IsMuted; }
        public void muteAll() { masterSpeaker.MuteSpeaker(); }
        public void unMuteAll() { masterSpeaker.UnMuteSpeaker(); }
        /// <summary>Speech and unrouted files play on the output device.</summary>
        public void outputDeviceChanged(AudioDevice device) { masterSpeaker.Device = player.Device = device; ClientWarningManager.get().reportTrace("output device: " + device); }
        /// <summary>
        /// The microphone thread reads from this device from its next frame on.
        /// </summary>
        public void inputDeviceChanged(AudioDevice device) { Mic.Device = device; ClientWarningManager.get().reportTrace("input device: " + device); }
        /// <summary>Routed files play on the route device, at the configuration's pan.</summary>
        public void audioRouteOutputDeviceChanged(AudioDevice device) { player.RouteDevice = device; ClientWarningManager.get().reportTrace("audio route device: " + device); }
        /// <summary>
        /// senderFlags index 0 is the first-generation link box flag, 1 the second-generation one
        /// and 2 the virtual manikin one; AddPeer reads 1 and 2.
        /// </summary>
        public void setSenderIsManikinWithFirstGenLinkbox(bool value) { lock (sync) senderFlags[0] = value; }
        public void setSenderIsManikinWithSecondGenLinkbox(bool value) { lock (sync) senderFlags[1] = value; }
        public void setSenderIsVirtualManikin(bool value) { lock (sync) senderFlags[2] = value; }
        private readonly bool[] senderFlags = new bool[3];
        #endregion

        #region link box
        /// <summary>The link box of the attendee, at its address on the port of the setting LinkBoxPort (15320).</summary>
        public void enableLinkBoxUDPConnection(Attendee attendee)
        {
            lock (sync)
                linkBoxes[attendee.getName()] = new IPEndPoint(IPAddress.Parse(attendee.getIP()), ConfigManager.Number("LinkBoxPort", 15320));
        }

        public void disableLinkBoxUDPConnection(string attendeeName)
        {
            lock (sync)
                linkBoxes.Remove(attendeeName);
        }

        /// <summary>Tells every link box, each second, that this station is there.</summary>
        public void StartLinkBoxKeepAlive()
        {
            // Created once: the first message goes out at once, then one each 1000 ms on a pool
            // thread. With no link boxes registered it sends nothing.
            if (keepAliveTimer == null)
                keepAliveTimer = new System.Threading.Timer(state => ToLinkBoxes("KEEPALIVE"), null, 0, 1000);
        }

        /// <summary>
        /// Copies the endpoints under the lock and sends outside it, so slow sends never hold the
        /// lock. The result says whether any link box was addressed, not whether one received it.
        /// </summary>
        private bool ToLinkBoxes(string message)
        {
            IPEndPoint[] targets;
            lock (sync)
                targets = linkBoxes.Values.ToArray();
            foreach (IPEndPoint target in targets)
                Send(target, message);
            return targets.Length > 0;
        }

        /// <summary>
        /// The cookie is set to the current ticks even when no link box is registered, and the
        /// result is then false. Completion comes back as a FINISHED packet, which Handle turns
        /// into PlayFinished.
        /// </summary>
        public bool PlayFileOnceOnLinkBoxChannel(string file, ref long cookie)
        {
            cookie = DateTime.Now.Ticks;
            return ToLinkBoxes("PLAY|" + file);
        }

        public void StopFileOnLinkBoxChannel() { ToLinkBoxes("STOP"); }
        public void PauseFileOnLinkBoxChannel() { ToLinkBoxes("PAUSE"); }
        #endregion

        /// <summary>
        /// disposed is set first so that both loops stop. Closing the socket wakes the blocked
        /// Receive, which throws and ends the receive thread. Nothing here starts the network
        /// again.
        /// </summary>
        public void Stop()
        {
            disposed = true;
            if (keepAliveTimer != null)
                keepAliveTimer.Dispose();
            player.StopAudioPlayer();
            if (socket != null)
                socket.Close();
        }
    }
}
