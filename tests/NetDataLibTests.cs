/*
 * Exercises the networking data library end to end over loopback. It covers discovery through
 * multicast alive announcements, the connection list built from them, receive jobs on UDP, TCP and
 * the link-box datagram path, the sequencing, counting and scheduling rules of DataTransmitJob,
 * the log writer of ClientWarningManager and a duplex WCF contract. ClientFacadeTests share one
 * process-wide facade, so receive jobs and cached alive data from one test stay visible to the
 * others, and each test keeps to its own ports and job names. DataTransmitJob tests build jobs
 * directly with delegates in place of a transport, so they need no sockets. Wait.Until polling is
 * used wherever the outcome arrives on another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using NetCommonLib;
using NetDataLib;
using NetRpcLib.Wcf;
using Xunit;

// ClientFacade is one per process: every test that uses it is in this class. The run is inside a
// loopback-only network namespace, where multicast and broadcast stay on lo.
public class ClientFacadeTests
{
    /// <summary>
    /// Taken once for the class from sGet, so receive jobs, cached alive data and the connection
    /// list carry over between tests in whatever order they run.
    /// </summary>
    static readonly ClientFacade Facade = ClientFacade.sGet();

    /// <summary>
    /// Builds a send-only job whose send delegate is the connected sender's SendDataPacket, with
    /// the same argument pattern as the jobs in DataTransmitJobTests.
    /// </summary>
    static DataTransmitJob Sender(string job, string uri, out UdpSender sender)
    {
        sender = new UdpSender();
        sender.Connect(new Uri(uri));
        return new DataTransmitJob(job, sender.SendDataPacket, null, null, FormatterType.XML, false, -1, false);
    }

    static void Announce(string name, params string[] links)
    {
        UdpSender udp;
        DataTransmitJob alive = Sender("ALIVE", "udp://224.168.100.9:15000/", out udp);
        alive.SetSendData(new ContentsData { mData = DataSerialization.SerializeAliveData(new AliveData { mSender = name, mRPC = "net.tcp://0.0.0.0:15021/LanviviaServices/ManikinService/Binary", mLink = links }) });
        // SendRaw with a null ContentsData sends what SetSendData stored, the same call the
        // concurrency test uses.
        alive.SendRaw((ContentsData)null);
    }

    [Fact]
    public void DiscoveryAnswersTheRequestCachesRelaysAndExpires()
    {
        // responder joins the group on 15001 to catch the facade's request, and relayListener
        // waits on 15007 for what the facade relays.
        using (UdpClient responder = new UdpClient())
        using (UdpClient relayListener = new UdpClient())
        {
            // ReuseAddress is set before Bind so these sockets can share the ports with others
            // bound to them in the same process.
            responder.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            responder.Client.Bind(new IPEndPoint(IPAddress.Any, 15001));
            responder.JoinMulticastGroup(IPAddress.Parse("224.168.100.9"));
            relayListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            relayListener.Client.Bind(new IPEndPoint(IPAddress.Any, 15007));
            // Five-second timeouts turn a missing packet into a SocketException instead of a hung
            // test.
            relayListener.Client.ReceiveTimeout = 5000;
            responder.Client.ReceiveTimeout = 5000;

            Facade.RequestAliveData();
            IPEndPoint from = null;
            // The request datagram must match these three bytes exactly.
            Assert.Equal(new byte[] { 0, 0, 38 }, responder.Receive(ref from));
            Announce("DiscoveredManikin");

            // The cache fills on the facade's own receive path, so the name is polled for instead
            // of read once.
            Assert.True(Wait.Until(() => Facade.GetServerAliveNamesNoOlderThan(5000).Contains("DiscoveredManikin")));
            AliveData cached = Facade.GetServerAliveInfoByNameOrIp("discoveredmanikin");
            Assert.NotNull(cached); // found by its name in lower case
            // mIP is the address the announcement came from, not anything the announcement
            // carried.
            Assert.Equal("127.0.0.1", cached.mIP);
            DataPacket relayed;
            // The relay port can also carry announcements from other tests sharing the facade, so
            // packets are read until this sender's one arrives. Each Receive can time out and fail
            // the test.
            do
            {
                relayed = DataSerialization.DeserializePacket(relayListener.Receive(ref from));
            } while (DataSerialization.DeserializeAliveData(relayed).mSender != "DiscoveredManikin");
            // The relayed copy goes out under the job name REALIVE, not ALIVE.
            Assert.Equal("REALIVE", relayed.mJobData.mName);

            // After 100 ms the entry is older than a 50 ms window, so this query leaves it out,
            // while the 5000 ms query above had it.
            Thread.Sleep(100);
            Assert.DoesNotContain(Facade.GetServerAliveDataNoOlderThan(50), a => a.mSender == "DiscoveredManikin");
        }
    }

    [Fact]
    public void ConnectionListHoldsTheLocalServiceAndTheAnnouncedLinks()
    {
        List<string> local = Facade.updateManikinConnectionList(Dns.GetHostName(), null);
        Assert.Equal("[WCF]  net.tcp://127.0.0.1:15021/LanviviaServices/ManikinService/Binary", local[0]);
        Assert.Equal(0, Facade.getBestTarget(Dns.GetHostName(), null));
        Assert.True(Facade.getConnectionPing(0) >= 0);

        Announce("ListedManikin", "udp://0.0.0.0:16100/", "tcp://0.0.0.0:16101/");
        Assert.True(Wait.Until(() => Facade.GetServerAliveNamesNoOlderThan(5000).Contains("ListedManikin")));
        List<string> list = Facade.updateManikinConnectionList("listedmanikin", IPAddress.Any);
        Assert.Equal(3, Facade.getNumConnectionEntries());
        Assert.StartsWith("[WCF]", list[0]);
        Assert.Equal("udp://127.0.0.1:16100/", Facade.getConnectionDataUri("udp"));
        Assert.Equal("tcp://127.0.0.1:16101/", Facade.getConnectionDataUri(2));
        Assert.Contains("127.0.0.1:15021", Facade.getConnectionUri(1));
    }

    [Fact]
    public void ReceiveJobOnUdpGetsTheSendersPackets()
    {
        List<string> received = new List<string>();
        // The handler runs off the test thread, so the list is locked both there and in the polls.
        Facade.AddReceiveJob("udp://127.0.0.1:16200/", "UdpJob", p => { lock (received) received.Add(p.mContentsData.mData); return 0; }, false, FormatterType.XML);
        UdpSender udp;
        // The sender uses udpjob while the receive job is UdpJob: job names are matched without
        // regard to case.
        DataTransmitJob sender = Sender("udpjob", "udp://127.0.0.1:16200/", out udp);
        for (int i = 0; i < 3; i++)
            sender.SendRaw(new ContentsData { mData = "v" + i, mOrderIsCritical = true });
        Assert.True(Wait.Until(() => { lock (received) return received.Count == 3; }));
        Assert.Equal(new[] { "v0", "v1", "v2" }, received);
        Assert.Equal(3, Facade.GetJob("UdpJob").GetNumberOfReceives());

        // a content type outside the filter is dropped
        sender.SendRaw(new ContentsData { mData = "filtered", mType = 2 });
        // v4 is sent after the filtered packet, so once v4 shows up the earlier packet has had its
        // chance to arrive.
        sender.SendRaw(new ContentsData { mData = "v4" });
        Assert.True(Wait.Until(() => { lock (received) return received.Contains("v4"); }));
        Assert.DoesNotContain("filtered", received);
        // Deleting gives 0 the first time and -1 once the job no longer exists.
        Assert.Equal(0, Facade.DeleteFromReceiveJob("UdpJob"));
        Assert.Equal(-1, Facade.DeleteFromReceiveJob("UdpJob"));
    }

    [Fact]
    public void ReceiveJobOnTcpGetsFramedPackets()
    {
        // Port 0 lets the system pick a free port, read back from LocalEndpoint.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        int port = ((IPEndPoint)server.LocalEndpoint).Port;
        List<string> received = new List<string>();
        Thread serve = new Thread(() =>
        {
            using (System.Net.Sockets.TcpClient client = server.AcceptTcpClient())
            {
                Wait.Until(() => Facade.GetJob("TcpJob") != null); // AddReceiveJob connects the link before it makes the job
                byte[] packet = DataSerialization.SerializePacket(new DataPacket { mJobData = new JobData { mName = "TcpJob" }, mContentsData = new ContentsData { mData = "over tcp" } });
                // Each frame is preceded by its length as four bytes, highest first: a 300-byte
                // packet gets 0, 0, 1, 44.
                byte[] length = { (byte)(packet.Length >> 24), (byte)(packet.Length >> 16), (byte)(packet.Length >> 8), (byte)packet.Length };
                client.GetStream().Write(length, 0, 4);
                client.GetStream().Write(packet, 0, packet.Length);
                // The connection stays open for half a second after the write, so the frame can be
                // read before the socket closes.
                Thread.Sleep(500);
            }
        });
        serve.Start();
        // AddReceiveJob must return a job, which it does only after the link to this listener
        // connects.
        Assert.NotNull(Facade.AddReceiveJob("tcp://127.0.0.1:" + port + "/", "TcpJob", p => { lock (received) received.Add(p.mContentsData.mData); return 0; }, false, FormatterType.XML));
        Assert.True(Wait.Until(() => { lock (received) return received.Count == 1; }));
        Assert.Equal("over tcp", received[0]);
        serve.Join();
        server.Stop();
    }

    [Fact]
    public void LinkBoxDatagramsReachTheLinkBoxChatJob()
    {
        // The channel name set here comes back as the packet's only receiver.
        Facade.LinkBoxChannelName = "Channel 1";
        List<DataPacket> received = new List<DataPacket>();
        // Registered as LinkBoxChat with OPUS format, this port takes plain SimPacket datagrams
        // instead of serialized DataPackets.
        Facade.AddReceiveJob("udp://127.0.0.1:16300/", "LinkBoxChat", p => { lock (received) received.Add(p); return 0; }, false, IPAddress.Loopback, FormatterType.OPUS, true);
        using (UdpClient linkBox = new UdpClient())
        {
            // The facade wraps the SimPacket: PacketNumber becomes the sequence number, its bytes
            // arrive Base64-encoded in mData, and the sender id is LinkBoxG2.
            byte[] datagram = new SimPacket { PacketNumber = 7, mData = new byte[] { 1, 2, 3 } }.Serialize();
            linkBox.Send(new byte[] { 0xFF, 0xFF }, 2, "127.0.0.1", 16300); // not a SimPacket: dropped
            linkBox.Send(datagram, datagram.Length, "127.0.0.1", 16300);
        }
        Assert.True(Wait.Until(() => { lock (received) return received.Count == 1; }));
        DataPacket packet = received[0];
        Assert.Equal("LinkBoxG2", packet.mSenderId);
        Assert.Equal(new[] { "Channel 1" }, packet.mContentsData.mReceivers);
        Assert.Equal(7, packet.mContentsData.mSequenceNumber);
        Assert.Equal(new byte[] { 1, 2, 3 }, Convert.FromBase64String(packet.mContentsData.mData));
    }

    [Fact]
    public void LinksRejectAnEmptyAddressAndTheLocalNetworkIsListed()
    {
        // An empty address gives null instead of a link.
        Assert.Null(Facade.AddTransportationLink(""));
        Assert.All(Facade.getAvailableLocalNetworks(), n => Assert.Equal(System.Net.NetworkInformation.OperationalStatus.Up, n.OperationalStatus));
        // The string is split on semicolons. Entries that are not IP addresses, and the empty one
        // after the trailing semicolon, are skipped, and the order is kept.
        Assert.Equal(new[] { IPAddress.Loopback, IPAddress.Parse("10.1.2.3") }, Facade.getAvailableLocalIPFromString("127.0.0.1;bad;10.1.2.3;"));
        // WMI is not there under Mono: the strength reads as very bad
        Assert.Equal("Very bad connection", Facade.getSignalStrengthDescription(Facade.getWanStrength("wlan0")));
        // NaN is its own case, apart from the very bad band.
        Assert.Equal("Unknown connection strength", Facade.getSignalStrengthDescription(double.NaN));
    }
}

public class DataTransmitJobTests
{
    /// <summary>
    /// mData holds the counter as text, so the processed list shows which packets got through.
    /// </summary>
    static DataPacket Packet(string job, long counter, bool ordered = true)
    {
        return new DataPacket { mJobData = new JobData { mName = job, mSendCounter = counter }, mContentsData = new ContentsData { mData = counter.ToString(), mOrderIsCritical = ordered } };
    }

    [Fact]
    public void SequenceRulesDropDuplicatesAndResetOnAGap()
    {
        List<string> processed = new List<string>();
        List<string> lost = new List<string>();
        DataTransmitJob job = new DataTransmitJob("Seq", null, null, p => { processed.Add(p.mContentsData.mData); return 0; }, FormatterType.XML, false, -1, false);
        job.mNotifyWhenPackageLoss = name => lost.Add(name);

        job.Receive(Packet("Seq", 3));           // not yet in step: reset, wait for 0
        job.Receive(Packet("Seq", 0));
        job.Receive(Packet("Seq", 1));
        job.Receive(Packet("Seq", 1));           // duplicate
        job.Receive(Packet("Seq", 3));           // gap: reset
        job.Receive(Packet("Seq", 4));           // dropped until the sender starts again
        job.Receive(Packet("Seq", 0));
        job.Receive(Packet("Seq", 1));
        // Traced: the first 3 resets, 0 and 1 pass, the repeated 1 is dropped, 3 resets again, 4
        // is dropped, then 0 and 1 pass. That gives four processed values, a loss notice for each
        // of the two resets, and an error count of 1.
        Assert.Equal(new[] { "0", "1", "0", "1" }, processed);
        Assert.Equal(new[] { "Seq", "Seq" }, lost);
        Assert.Equal(1, job.GetReceiveErrorCount());
    }

    [Fact]
    public void ConcurrentSendsOfOneJobEachTakeTheirOwnCounter()
    {
        List<long> counters = new List<long>();
        DataTransmitJob job = new DataTransmitJob("Both", p => { lock (counters) counters.Add(p.mJobData.mSendCounter); return 1; }, null, null, FormatterType.XML, false, -1, false);
        job.SetSendData(new ContentsData { mData = "x" });
        // Two threads send 20000 times each with no lock in the test. Getting 40000 distinct
        // counters and a final counter of 40000 means no send reused another's counter.
        Thread[] senders = Enumerable.Range(0, 2).Select(i => new Thread(() => { for (int n = 0; n < 20000; n++) job.SendRaw((ContentsData)null); })).ToArray();
        foreach (Thread sender in senders)
            sender.Start();
        foreach (Thread sender in senders)
            sender.Join();
        Assert.Equal(40000, counters.Distinct().Count());
        Assert.Equal(40000, job.GetJobData().mSendCounter);
    }

    [Fact]
    public void AsynchronousJobProcessesBufferedPacketsInSendOrder()
    {
        List<string> processed = new List<string>();
        // With the last flag true, Receive only buffers, and nothing is processed until
        // ProcessBufferedData.
        DataTransmitJob job = new DataTransmitJob("Async", null, null, p => { processed.Add(p.mContentsData.mData); return 0; }, FormatterType.XML, false, -1, true);
        DataPacket second = Packet("Async", 1, false);
        // Ordering is unset, so sequence rules don't apply. mJobsTotalCounter decides the order:
        // the packet marked 2 arrives first but is processed after the one marked 1.
        second.mJobData.mJobsTotalCounter = 2;
        DataPacket first = Packet("Async", 0, false);
        first.mJobData.mJobsTotalCounter = 1;
        job.Receive(second);
        job.Receive(first);
        Assert.Empty(processed);
        job.ProcessBufferedData();
        Assert.Equal(new[] { "0", "1" }, processed);
    }

    [Fact]
    public void SendPeriodicOnChangeAndRaw()
    {
        List<DataPacket> sent = new List<DataPacket>();
        int fetched = 0;
        // The fetch delegate fills the data on each send that is due, and 200 is the period. The
        // second Send right after the first is not due, returns a positive value and sends
        // nothing. After 250 ms the third Send goes out.
        DataTransmitJob periodic = new DataTransmitJob("Periodic", p => { sent.Add(p); return 1; }, (ref ContentsData c) => c.mData = "n" + fetched++, null, FormatterType.XML, false, 200, false);
        periodic.Send(false);
        Assert.True(periodic.Send(false) > 0); // not due again yet
        Assert.Single(sent);
        Thread.Sleep(250);
        periodic.Send(false);
        Assert.Equal(2, sent.Count);
        // Send counters advance only on actual sends, so they read 0 then 1.
        Assert.Equal(new long[] { 0, 1 }, sent.Select(p => p.mJobData.mSendCounter));
        Assert.True(sent[1].mJobData.mJobsTotalCounter > sent[0].mJobData.mJobsTotalCounter);
        Assert.True(periodic.GetActualSendFrequency() > 0);

        int onChange = 0;
        // With the on-change flag, both calls send even though the 10000 period has not elapsed.
        DataTransmitJob changes = new DataTransmitJob("OnChange", p => { onChange++; return 1; }, (ref ContentsData c) => c.mData = "x", null, FormatterType.XML, true, 10000, false);
        changes.Send(false);
        changes.Send(false);
        Assert.Equal(2, onChange);

        // A send delegate returning 0 counts as a failure: SendRaw returns a negative value and
        // the error count becomes 1.
        DataTransmitJob failing = new DataTransmitJob("Failing", p => 0, null, null, FormatterType.XML, false, -1, false);
        failing.SetSendData(new ContentsData { mData = "x" });
        Assert.True(failing.SendRaw((ContentsData)null) < 0);
        Assert.Equal(1, failing.GetSendErrorCount());

        List<byte[]> raw = new List<byte[]>();
        // The trailing byte delegate carries raw sends, and its return value, the byte count, is
        // passed back. A null array returns a negative value without reaching the delegate, so raw
        // holds one entry.
        DataTransmitJob rawJob = new DataTransmitJob("Raw", null, null, null, FormatterType.OCTET_STREAM, false, -1, false, b => { raw.Add(b); return b.Length; });
        Assert.Equal(3, rawJob.SendRaw(new byte[] { 1, 2, 3 }));
        Assert.True(rawJob.SendRaw((byte[])null) < 0);
        Assert.Single(raw);
    }
}

public class ClientWarningManagerTests
{
    [Fact]
    public void ReportsAreWrittenToTheLogFile()
    {
        string marker = "marker-" + Guid.NewGuid();
        // The log file is found by the unique marker, since the log folder can hold files from
        // other runs.
        ClientWarningManager.get().initialize(false);
        ClientWarningManager.get().reportError(marker);
        string folder = Path.Combine(Path.GetTempPath(), "Zalrevel Simulation", "ClientLogs");
        string log = null;
        Assert.True(Wait.Until(() => Directory.Exists(folder) && (log = Directory.GetFiles(folder).FirstOrDefault(f => File.ReadAllText(f).Contains(marker))) != null, 10000));
        // a report that comes while the writer still writes the one before is written too, with no report after it
        using (new FileStream(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) // the writer retries meanwhile
        {
            ClientWarningManager.get().reportWarning(DayOfWeek.Friday, "warned " + marker, "site", "stack", "dest", ExceptionData.prio_enum.PRIO_1_WARNING);
            Thread.Sleep(100);
            ClientWarningManager.get().reportTrace("then " + marker);
            Thread.Sleep(100);
        }
        Assert.True(Wait.Until(() => File.ReadAllText(log).Contains("then " + marker), 5000));
        string text = File.ReadAllText(log);
        // Errors are written with an Error Unknown tag before the text. Warnings are written as
        // the day name, its enum number in brackets, the message and an arrow to the destination.
        Assert.Contains("Error Unknown] " + marker, text);
        Assert.Contains("Friday (5): warned " + marker + " -> dest", text);
        // a file held past every attempt loses that report alone: the program goes on and so does the log
        using (new FileStream(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            ClientWarningManager.get().reportTrace("lost " + marker);
            Thread.Sleep(2000);
        }
        // kept is reported after the file is released and must still appear, showing the writer
        // went on after the earlier report.
        ClientWarningManager.get().reportTrace("kept " + marker);
        Assert.True(Wait.Until(() => File.ReadAllText(log).Contains("kept " + marker), 5000));
    }
}

/// <summary>
/// The test class implements the callback contract itself, so the channel's InstanceContext routes
/// the service's callbacks into this instance's list.
/// </summary>
public class ManikinServiceContractTests : ILanviviaClientCallback
{
    readonly List<string> callbacks = new List<string>();

    [Fact]
    public void TheContractIsHostedAndCalledWithItsCallbacks()
    {
        ServiceHost host = ManikinServiceStandIn.Open();
        try
        {
            // InstanceContext(this) is what makes the service's callbacks land in
            // NotifyValueHasChanged and ParameterListUpdate below.
            ILanviviaManikinService service = new DuplexChannelFactory<ILanviviaManikinService>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None), new EndpointAddress(ManikinServiceStandIn.Address)).CreateChannel();
            Assert.Equal("127.0.0.1", service.GetServerAliveData().mIP);
            Assert.Equal(0, service.AddSubscription("client", 0, true, -1, "Job", "List"));
            service.SetParameterValue("HR", 0, "90");
            Assert.Equal("90", service.GetParameterValue("HR", 0));
            // The callbacks come from the channel's threads, so the list is polled under its lock.
            // The subscription yields the list callback and SetParameterValue yields the value
            // callback, in that order.
            Assert.True(Wait.Until(() => { lock (callbacks) return callbacks.Count == 2; }));
            Assert.Equal(new[] { "list Job", "HR=90" }, callbacks);
            // getSimulationID fails on the service side and reaches the client as a
            // FaultException.
            Assert.Throws<FaultException>(() => service.getSimulationID());
            ((IClientChannel)service).Abort();
        }
        finally
        {
            // Closed in finally, so the host is shut down even when an assertion fails.
            host.Close();
        }
    }

    /// <summary>
    /// Only the two callbacks the test checks record anything.
    /// </summary>
    public void NotifyNewException(ExceptionData aException) { }
    public void NotifyValueHasChanged(string aParameterId, int aParameterType, string aParameterValue) { lock (callbacks) callbacks.Add(aParameterId + "=" + aParameterValue); }
    public void ParameterListUpdate(DataPacket aPacket) { lock (callbacks) callbacks.Add("list " + aPacket.mJobData.mName); }
    public void CompressedParameterListUpdate(CompressedDataPacket aPacket) { }
}
