/*
 * Keeps one process-wide facade that opens UDP and TCP receive links, sends each received packet
 * to a named receive job, and records which servers have announced themselves with alive packets.
 * Links are stored by local address plus server URI, and jobs by name. Incoming bytes are
 * deserialized, filtered by content type and matched to a job. Alive packets go into a
 * time-stamped list that is pruned on arrival and rebroadcast on a local broadcast port. From that
 * list, updateManikinConnectionList builds labelled connections for one host, with parallel URI,
 * data URI and ping lists that the index getters read. Construction goes through sGet, and the
 * constructor registers the alive jobs before connecting the request sender, because that
 * registration sets the request URI.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Configuration;
using System.Collections;
using System.Threading;
using System.Collections.Specialized;
using System.Management;
using ProtoBuf;
using NetCommon;

namespace NetDataLib
{
    /// <summary>
    /// Built only through sGet, since the constructor is private. Each collection field doubles as
    /// its own lock object, so any code that reads or changes one of them must lock that same
    /// instance.
    /// </summary>
    public sealed class ClientFacade
    {
        ////////////////////////////////////////////////////////
        // MEMBERS
        ////////////////////////////////////////////////////////

        private const string JobNameLinkBoxChat = "LinkBoxChat";

        // maximum age of alive data that is still "valid"
        public const int mServerAliveObsolescence = 5000; // 5 seconds
        /// <summary>
        /// Bit mask tested against each incoming packet's content type in ProcessReceivedData. The
        /// constructor sets it to 1, so only packets whose type has bit 0 set get through until
        /// SetReceiveContentFilter changes it.
        /// </summary>
        private uint mReceiveContentFilter;
        /// <summary>
        /// Sends the request message in RequestAliveData. It is connected to mRequestAliveLinkUri,
        /// so that URI must be set before Connect is called.
        /// </summary>
        private UdpSender mRequestAliveSender;
        /// <summary>
        /// Set by AddServerAliveJob, either from the AliveRequestLinkUri setting or as the alive
        /// URI with its port raised by one.
        /// </summary>
        private Uri mRequestAliveLinkUri;
        /// <summary>
        /// Rebroadcasts each alive packet that ProcessAliveData handles, after its job name has
        /// been changed to LocalBroadcastJobName.
        /// </summary>
        private UdpSender mLocalBroadcastAliveSender;
        /// <summary>
        /// The single instance returned by sGet. The constructor assigns it as its first step.
        /// </summary>
        private static ClientFacade sThis;
        /// <summary>
        /// Local address used by the overloads that take no address. When it is still null they set
        /// it to IPAddress.Any before use.
        /// </summary>
        private IPAddress mLocalAddress;
        /// <summary>
        /// Alive records in arrival order, newest last. A sender can appear several times, once for
        /// each packet received within the obsolescence window.
        /// </summary>
        private List<AliveData> mAliveDataList;
        /// <summary>
        /// Receive jobs keyed by job name. Key order matters in ProcessReceivedPacket, where an
        /// alive packet goes to the first key in sort order that starts with "ALIVE".
        /// </summary>
        private SortedList<String, DataTransmitJob> mDataTransmitJobList;
        private SortedList<String, Transportation.ITransportation> mTransportationLinkList;
        /// <summary>
        /// Sent unchanged by RequestAliveData through both SendMessage and SendLegacyMessage.
        /// </summary>
        private byte[] mRequestAliveMsg = new byte[] { 0, 0, 38 };
        /// <summary>
        /// This list and the next two run in parallel with the list that
        /// updateManikinConnectionList returns: index i in each describes the same entry. They are
        /// rebuilt together on every call.
        /// </summary>
        private List<string> connectionUriList = new List<string>();
        private List<string> connectionDataUriList = new List<string>();
        private List<int> connectionDataPing = new List<int>();
        /// <summary>
        /// Used in ProcessReceivedPacket(SimPacket) as the only receiver of each converted packet.
        /// </summary>
        public String LinkBoxChannelName = "";

        /// <summary>
        /// Resolved once, on the first GetLocalBroadcastUri call. Every later call reuses that
        /// value.
        /// </summary>
        private int mLocalBroadcastPort = -1; // I.E. port number not specified

        /// <summary>
        /// Job name for alive packets that arrive over the local broadcast port.
        /// ProcessReceivedPacket keeps such packets out of the "ALIVE" routing and leaves their
        /// sender IP as it is.
        /// </summary>
        private const string LocalBroadcastJobName = "REALIVE";

        ////////////////////////////////////////////////////////
        // CONSTRUCTORS
        ////////////////////////////////////////////////////////

        private ClientFacade()
        {
            // Assigned before the rest of construction runs. Because C# monitors are re-entrant,
            // any sGet call made on this thread during construction returns this instance instead
            // of building another.
            sThis = this;

            // Default filter: only content types with bit 0 set are accepted.
            SetReceiveContentFilter(1);

            mAliveDataList = new List<AliveData>();
            mDataTransmitJobList = new SortedList<string, DataTransmitJob>();
            mTransportationLinkList = new SortedList<string, Transportation.ITransportation>();
            // Must run before mRequestAliveSender.Connect below, because it is what sets
            // mRequestAliveLinkUri.
            AddServerAliveJob();

            // Request Alive Data
            mRequestAliveSender = new UdpSender();

            // Set default to 0xFFE3
            int maxPacketSize = 0xFFE3;

            // Parse and set MaxUdpPacketSize
            string tStr = System.Configuration.ConfigurationManager.AppSettings["MaxUdpPacketSize"];
            // A missing or empty setting keeps the default. A non-numeric value makes int.Parse
            // throw, which fails construction; sGet then does not keep the instance.
            if (tStr != null && tStr != "")
            {
                maxPacketSize = int.Parse(tStr);
            }

            // The size is applied before Connect.
            mRequestAliveSender.SetMaxPacketSize(maxPacketSize);

            mRequestAliveSender.Connect(mRequestAliveLinkUri);

            // Local broadcast port
            mLocalBroadcastAliveSender = new UdpSender();
            mLocalBroadcastAliveSender.UseLocalBroadcast = true;
            mLocalBroadcastAliveSender.Connect(new Uri(GetLocalBroadcastUri(true)));
        }

        private String GetLocalBroadcastUri(bool sender)
        {
            if (mLocalBroadcastPort < 0)
            {
                // get the broadcast port from the app.config file
                NameValueCollection appSettings = ConfigurationManager.AppSettings;
                // A missing or non-numeric setting makes TryParse fail, and the fallback port is
                // used instead.
                if (!Int32.TryParse(appSettings["AliveLocalBroadcastPort"], out mLocalBroadcastPort))
                {
                    mLocalBroadcastPort = 15007;
                }
            }

            IPAddress aAddress = sender ? IPAddress.Broadcast : IPAddress.Any;
            return String.Format("udp://{0}:{1}/", aAddress, mLocalBroadcastPort);
        }

        /// <summary>
        /// Registers two receivers. The main alive job stores, renames and rebroadcasts each
        /// packet. The local broadcast job only stores what it receives, so rebroadcast packets are
        /// not sent out again. Calling this again reuses the existing links and jobs, because both
        /// are looked up by key.
        /// </summary>
        public void AddServerAliveJob()
        {
            AddServerAliveJob(new DataPacketDelegate(ProcessAliveData));
            AddLocalBroadcastAliveJob(new DataPacketDelegate(this.ProcessAliveDataBasic));
        }

        /// <summary>
        /// Opens a raw-bound UDP link on the broadcast listening URI, with multicast off and
        /// directed UDP on, and attaches the REALIVE job to it. Registering the link first means
        /// the AddReceiveJob call below finds it by key rather than opening a second one.
        /// </summary>
        private void AddLocalBroadcastAliveJob(DataPacketDelegate aDataPacketDelegate)
        {
            var aUri = GetLocalBroadcastUri(false);
            IPAddress aLocalAddress = IPAddress.Any;

            // register the transport agent
            AddTransportationLink(aUri, aLocalAddress, Transportation.TripleBool.False, Transportation.TripleBool.True, false);

            // add a receive job to the newly add transport agent (or newly added reference)
            AddReceiveJob(aUri, ClientFacade.LocalBroadcastJobName, aDataPacketDelegate, false, aLocalAddress, FormatterType.XML, false);
        }

        public void AddServerAliveJob(DataPacketDelegate aDataPacketDelegate)
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;

            String aUri = appSettings["AliveLinkUri"];
            // A missing or empty AliveLinkUri setting falls back to the multicast URI shown here.
            if ((aUri == null) || (aUri.Length == 0)) aUri = "udp://224.168.100.9:15000/";
            aUri = HostNameInfo.ReplaceLocalHostSynonymsWith(aUri, IPAddress.Any.ToString(), false);

            // request alive link
            String tReqUri = appSettings["AliveRequestLinkUri"];
            if ((tReqUri == null) || (tReqUri.Length == 0))
            {
                Uri tAliveLinkUri = new Uri(aUri);
                tReqUri = tAliveLinkUri.Scheme + "://" + tAliveLinkUri.Host + ":" + (tAliveLinkUri.Port + 1).ToString() + "/";
                mRequestAliveLinkUri = new Uri(tReqUri);
            }
            else
            {
                tReqUri = HostNameInfo.ReplaceLocalHostSynonymsWith(tReqUri, IPAddress.Any.ToString(), false);
                mRequestAliveLinkUri = new Uri(tReqUri);
            }

            // This overload uses IPAddress.Any explicitly, not mLocalAddress, so SetLocalAddress
            // has no effect on the alive link.
            AddReceiveJob(aUri, ("ALIVE_" + IPAddress.Any.ToString()), aDataPacketDelegate, false, IPAddress.Any, FormatterType.XML, false);
        }

        /// <summary>
        /// Closes and drops every link whose URI list contains the alive URI or the broadcast
        /// listening URI, both resolved the same way AddServerAliveJob resolves them. Receive jobs
        /// are left registered, so a later AddServerAliveJob only needs to reopen the links.
        /// </summary>
        public void RemoveServerAliveJobs()
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;

            String aUri = appSettings["AliveLinkUri"];
            if ((aUri == null) || (aUri.Length == 0)) aUri = "udp://224.168.100.9:15000/";
            aUri = HostNameInfo.ReplaceLocalHostSynonymsWith(aUri, IPAddress.Any.ToString(), false);

            var localBroadcastUri = GetLocalBroadcastUri(false);

            lock (mTransportationLinkList)
            {
                for (int i = 0; i < mTransportationLinkList.Values.Count; i++)
                {
                    Transportation.ITransportation aLink = mTransportationLinkList.Values[i];
                    // Each link's URI list is scanned. The first URI that matches closes the link
                    // and ends the inner loop.
                    for (int aUriIndex = 0; aUriIndex < aLink.GetUriList().Length; aUriIndex++)
                    { // search associated Uri's and remove the link if it covers the alive uri
                        string associatedUri = aLink.GetUriList()[aUriIndex];
                        if (associatedUri == aUri || associatedUri == localBroadcastUri)
                        {
                            aLink.CloseConnection();
                            // After RemoveAt, the next link shifts down into slot i. The decrement
                            // makes the outer loop look at that slot again instead of skipping it.
                            mTransportationLinkList.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Uses mLocalAddress, or IPAddress.Any when none has been set. Raw UDP retrieval stays
        /// off.
        /// </summary>
        public DataTransmitJob AddReceiveJob(String aServerUri, String aJobName, DataPacketDelegate aDataPacketDelegate, Boolean aReceiveAsynchronously, FormatterType formatterType)
        {

            if (mLocalAddress == null) mLocalAddress = IPAddress.Any;
            return AddReceiveJob(aServerUri, aJobName, aDataPacketDelegate, aReceiveAsynchronously, mLocalAddress, formatterType, false);
        }

        /// <summary>
        /// Opens or reuses the link first, then returns the job stored under aJobName, creating it
        /// if missing. The job is registered even when the link cannot be opened. If the name
        /// already exists, the existing job is returned and the new delegate, formatter and async
        /// flag are ignored.
        /// </summary>
        public DataTransmitJob AddReceiveJob(String aServerUri, String aJobName, DataPacketDelegate aDataPacketDelegate, Boolean aReceiveAsynchronously, IPAddress aLocalAddress, FormatterType formatterType, bool isLinkBoxJob = false)
        {
            AddTransportationLink(aServerUri, aLocalAddress, Transportation.TripleBool.NotUsed, Transportation.TripleBool.NotUsed, isLinkBoxJob);

            DataTransmitJob aDataTransmitJob = null;
            lock (mDataTransmitJobList)
            {
                // Only a job that is not yet registered is created. Names are matched by the
                // sorted list's comparer.
                if (!mDataTransmitJobList.TryGetValue(aJobName, out aDataTransmitJob))
                {
                    aDataTransmitJob = new DataTransmitJob(aJobName, null, null, aDataPacketDelegate, formatterType, false, -1, aReceiveAsynchronously, null);
                    mDataTransmitJobList.Add(aJobName, aDataTransmitJob);
                }
            }

            return aDataTransmitJob;
        }

        /// <summary>
        /// Closes every link and forgets all links and jobs. A close that throws is reported and
        /// does not stop the others. Alive records are kept.
        /// </summary>
        public void RemoveAllConnections()
        {
            // The job list is locked before the link list. Any code that holds both locks should
            // nest them in this same order.
            lock (mDataTransmitJobList)
            {
                lock (mTransportationLinkList)
                {
                    foreach (KeyValuePair<string, Transportation.ITransportation> itw in mTransportationLinkList)
                    {
                        try
                        {
                            itw.Value.CloseConnection();
                        }
                        catch (Exception e)
                        {
                            ClientWarningManager.get().reportException(e);
                        }
                    }
                    mTransportationLinkList.Clear();
                    mDataTransmitJobList.Clear();
                }
            }
        }

        /// <summary>
        /// Returns 0 after removing the named job, or -1 if no such job exists. The job's link
        /// stays open, and later packets for that name find no job and are dropped.
        /// </summary>
        public int DeleteFromReceiveJob(String aJobName)
        {
            lock (mDataTransmitJobList)
            {
                DataTransmitJob aReceiveJob = null;
                if (!mDataTransmitJobList.TryGetValue(aJobName, out aReceiveJob))
                {
                    return -1;
                }

                mDataTransmitJobList.Remove(aJobName);
            }

            return 0;
        }

        public DataTransmitJob GetJob(String aJobName)
        {
            DataTransmitJob aDataTransmitJob = null;
            lock (mDataTransmitJobList)
            {
                if (!mDataTransmitJobList.TryGetValue(aJobName, out aDataTransmitJob))
                {
                    return null;
                }
            }

            return aDataTransmitJob;
        }

        /// <summary>
        /// Opens or reuses a link from mLocalAddress (IPAddress.Any if unset) to the server, with
        /// the UDP options left unused.
        /// </summary>
        public Transportation.ITransportation AddTransportationLink(String aServerUri)
        {
            if (mLocalAddress == null) mLocalAddress = IPAddress.Any;
            return AddTransportationLink(aServerUri,mLocalAddress);
        }

        public Transportation.ITransportation AddTransportationLink(String aServerUri, IPAddress aLocalAddress)
        {
            return AddTransportationLink(aServerUri, aLocalAddress, Transportation.TripleBool.NotUsed, Transportation.TripleBool.NotUsed, false);
        }

        /// <summary>
        /// Returns the link stored for this local address and server URI, or creates one. A URI
        /// scheme of "udp" (any case) gives a UdpReceiver, and every other scheme gives a
        /// TcpClient. Returns null, and stores nothing, on a null or empty URI, a null local
        /// address, or a Connect result other than 0. A later call therefore tries to connect
        /// again.
        /// </summary>
        public Transportation.ITransportation AddTransportationLink(String aServerUri, IPAddress aLocalAddress, Transportation.TripleBool useMulticastUDP, Transportation.TripleBool useDirectedUDP, bool useRawUDPRetrieval = false)
        {
            // Nothing is stored or opened for this input.
            if ((aServerUri == null) || (0 == aServerUri.Length) || (aLocalAddress == null)) return null;

            // check if there exist a link
            Transportation.ITransportation aTransportationLink = null;

            lock (mTransportationLinkList)
            {
                // Localhost synonyms are passed through the helper with the loopback address, so
                // that spellings of the local host end up under one key.
                aServerUri = HostNameInfo.ReplaceLocalHostSynonymsWith(aServerUri, IPAddress.Loopback.ToString(), false);
                // Because the local address is part of the key, the same server reached from two
                // local addresses gives two separate links.
                String aTransportationLinkKey = aLocalAddress.ToString() + "<->" + aServerUri.ToString();
                if (mTransportationLinkList.TryGetValue(aTransportationLinkKey, out aTransportationLink))
                    return aTransportationLink;

                int aRetVal = 0;
                Uri aServerUriLocator = new Uri(aServerUri);
                // Compares the scheme with "UDP" case-insensitively, so "udp" and "UDP" both pick
                // the UDP branch.
                if (aServerUriLocator.Scheme.ToString().ToUpper().CompareTo(ProtocolType.Udp.ToString().ToUpper()) == 0)
                {
                    Transportation.UdpReceiver aUdpReceiver;
                    if (useRawUDPRetrieval)
                    {
                        // Raw retrieval sends the bytes to ProcessReceivedLinkBoxData, which reads
                        // SimPacket data, instead of to ProcessReceivedData.
                        aUdpReceiver = new Transportation.UdpReceiver(new ByteArrayFromDelegate(this.ProcessReceivedLinkBoxData));
                        aUdpReceiver.UseRawUDPRetrieval = true;
                    }
                    else
                    {
                        aUdpReceiver = new Transportation.UdpReceiver(new ByteArrayFromDelegate(this.ProcessReceivedData));
                    }
                    aTransportationLink = aUdpReceiver;
                    aRetVal = aUdpReceiver.Connect(aServerUriLocator, aLocalAddress);
                }
                else
                {
                    aTransportationLink = new Transportation.TcpClient(new ByteArrayFromDelegate(this.ProcessReceivedData));
                    aRetVal = (aTransportationLink as Transportation.TcpClient).Connect(aServerUriLocator, aLocalAddress);
                }

                // A failed link is not added, so no later lookup can return a half-opened link.
                if (aRetVal != 0)
                {
                    return null;
                }

                mTransportationLinkList.Add(aTransportationLinkKey, aTransportationLink);
            }

            return aTransportationLink;
        }

        /// <summary>
        /// Sums each registered job's own receive frequency while holding the job list lock. It
        /// returns 0 when no jobs exist.
        /// </summary>
        public double GetActualReceiveFrequency()
        {
            double aActualReceiveFrequency = 0;
            lock (mDataTransmitJobList)
            {
                foreach (KeyValuePair<String, DataTransmitJob> iw in mDataTransmitJobList)
                {
                    aActualReceiveFrequency += iw.Value.GetActualReceiveFrequency();
                }
            }
            return aActualReceiveFrequency;
        }

        /// <summary>
        /// Reads Count without taking the job list lock.
        /// </summary>
        public int GetNumberOfReceiveJobs()
        {
            return mDataTransmitJobList.Count;
        }


        /// <summary>
        /// Returns the sender name of every record newer than maxTime milliseconds. Names are not
        /// de-duplicated, so a sender with three recent packets appears three times.
        /// </summary>
        public List<string> GetServerAliveNamesNoOlderThan(double maxTime)
        {
            List<string> aServerNames = new List<string>();

            lock (mAliveDataList)
            {
                foreach (AliveData itw in mAliveDataList)
                {
                    // maxTime is in milliseconds.
                    if ((System.DateTime.Now.Ticks - itw.mTime) < ((long)(maxTime * TimeSpan.TicksPerMillisecond)))
                    {
                        aServerNames.Add(itw.mSender);
                    }
                }
            }

            return aServerNames;
        }

        /// <summary>
        /// Deserializes the alive data and stamps it with the packet's sender IP. It then drops
        /// records older than mServerAliveObsolescence and appends the new one with the current
        /// time, so the list only holds roughly the last five seconds of announcements. Always
        /// returns 0.
        /// </summary>
        private long ProcessAliveDataBasic(DataPacket aPacket)
        {
            AliveData aAliveData = DataSerialization.DeserializeAliveData(aPacket);
            aAliveData.mIP = aPacket.mSenderIp;
            lock (mAliveDataList)
            {
                // Pruning happens on each arrival. With 10,000 ticks per millisecond, a record
                // older than 50,000,000 ticks (5000 ms) is removed.
                for (int i = 0; i < mAliveDataList.Count; i++)
                {
                    AliveData itw = mAliveDataList[i];

                    DateTime currentTime = System.DateTime.Now;
                    if ((currentTime.Ticks - itw.mTime) > mServerAliveObsolescence * TimeSpan.TicksPerMillisecond)
                    {
                        mAliveDataList.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                // The stored time is the local arrival time, and it replaces any time the
                // deserialized data carried.
                aAliveData.mTime = System.DateTime.Now.Ticks;
                mAliveDataList.Add(aAliveData);
            }

            return 0;
        }

        /// <summary>
        /// Handler of the main alive job. It records the packet, renames its job to REALIVE and
        /// rebroadcasts it on the local broadcast port. Listeners there receive it through the
        /// REALIVE job, whose handler only records it.
        /// </summary>
        private long ProcessAliveData(DataPacket aPacket)
        {
            ProcessAliveDataBasic(aPacket);

            if (aPacket?.mJobData != null)
            {
                // The rename happens after recording. It makes receivers route the rebroadcast
                // copy to the REALIVE job rather than through the "ALIVE" branch of
                // ProcessReceivedPacket.
                aPacket.mJobData.mName = LocalBroadcastJobName;
            }

            if (mLocalBroadcastAliveSender != null)
            {
                // Sends the same packet object that was just renamed.
                mLocalBroadcastAliveSender.SendDataPacket(aPacket);
            }

            return 0;
        }

        /// <summary>
        /// Hands buffered data of the named job to that job. An unknown name does nothing. The job
        /// runs outside the job list lock, so its processing does not block packet routing.
        /// </summary>
        public void ProcessBufferedData(String aJobName)
        {
            // locate associated DataTransmitJob
            DataTransmitJob aDataTransmitJob = null;
            lock (mDataTransmitJobList)
            {
                mDataTransmitJobList.TryGetValue(aJobName, out aDataTransmitJob);
            }

            if (aDataTransmitJob != null)
            {
                // Called after the lock is released.
                aDataTransmitJob.ProcessBufferedData();
            }
        }


        /// <summary>
        /// Entry point for bytes from every link that is not raw. Packets that fail to deserialize
        /// are dropped. Packets whose content type shares no bit with the filter are also dropped;
        /// for example, with filter 1, type 2 gives 1 &amp; 2 = 0 and is discarded. Packets with no
        /// contents data always pass the filter.
        /// </summary>
        public void ProcessReceivedData(byte[] aData, EndPoint aLocalEndPoint, EndPoint aRemoteEndPoint)
        {
            // Build message from raw data
            DataPacket aPacket = DataSerialization.DeserializePacket(aData);
            if (aPacket == null)
                return; // no further processing is needed

            if (aPacket.mContentsData != null)
            { // exclude received data that is filtered
                // The filter only applies when contents data is present.
                if ((mReceiveContentFilter & (long)aPacket.mContentsData.mType) == 0) return;
            }

            ProcessReceivedPacket(aPacket, aLocalEndPoint, aRemoteEndPoint);
        }

        /// <summary>
        /// Entry point for raw UDP links. Bytes that do not parse as a SimPacket are dropped
        /// silently, and the content filter is not applied here.
        /// </summary>
        public void ProcessReceivedLinkBoxData(byte[] aData, EndPoint aLocalEndPoint, EndPoint aRemoteEndPoint)
        {
            SimPacket aPacket;
            if (SimPacket.TryDeserialize(aData, out aPacket))
            {
                // Process packet immediately:
                this.ProcessReceivedPacket(aPacket, aLocalEndPoint, aRemoteEndPoint);
            }
        }

        /// <summary>
        /// Picks a job for the packet and passes the packet to it outside the lock. Packets whose
        /// name starts with "ALIVE" go to the first job key starting with "ALIVE". All other
        /// packets go to the job whose key equals the packet's job name ignoring case. If nothing
        /// matches, the packet is dropped.
        /// </summary>
        public void ProcessReceivedPacket(DataPacket aPacket, EndPoint aLocalEndPoint, EndPoint aRemoteEndPoint)
        {
            // Find receive job or create a new one and start the retrieval process
            DataTransmitJob aReceiveJob = null;
            string tSender = "";
            // REALIVE packets keep the sender IP they carry, which is the original server's
            // address rather than the address of the machine that rebroadcast them.
            if (aRemoteEndPoint != null && aPacket.mJobData.mName != LocalBroadcastJobName)
            {
                // The name of the jobs for alive data are written as "ALIVE_IP" for which a receive job has be created before starting  to receive alive data.
                tSender = aRemoteEndPoint.ToString();
                if (tSender.IndexOf(":") > 0)
                {
                    tSender = tSender.Substring(0, tSender.IndexOf(":"));
                }
                aPacket.mSenderIp = tSender;
            }

            lock (mDataTransmitJobList)
            {
                foreach (KeyValuePair<string, DataTransmitJob> itw in mDataTransmitJobList)
                {
                    try
                    {
                        // An exception while matching one job is reported, and the loop moves on
                        // to the next job.
                        if (aPacket.mJobData.mName.StartsWith("ALIVE"))
                        {
                            if (!itw.Key.StartsWith("ALIVE")) continue;

                            // add the receiving end point in the packet file
                            string tReceiver = aLocalEndPoint.ToString();
                            if (tReceiver.IndexOf(":") > 0)
                            {
                                tReceiver = tReceiver.Substring(0, tReceiver.IndexOf(":"));
                            }
                            aPacket.mReceiverIp = tReceiver;

                            // Modify the job name for alive data (Including the ip address)                        
                            // Find the right receive job
                            // Receive job has to be created before he start receiving data
                            aPacket.mJobData.mName = aPacket.mJobData.mName + "_" + tSender;

                            aReceiveJob = itw.Value;
                            break;

                        }
                        else
                        {
                            // The comparison ignores case: a packet named "Data" reaches a job
                            // keyed "DATA".
                            if (itw.Key.ToLower() == aPacket.mJobData.mName.ToLower())
                            {
                                aReceiveJob = itw.Value;
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ClientWarningManager.get().reportException(e);
                    }

                }
            }

            // Receive runs after the lock is released, so a slow job does not hold up other
            // threads that use the job list.
            if (aReceiveJob != null)
            {
                aReceiveJob.Receive(aPacket);
            }

        }

        /// <summary>
        /// Routes a SimPacket to the job registered as JobNameLinkBoxChat and wraps it in a
        /// DataPacket first. If that job is not registered, the packet is dropped.
        /// </summary>
        public void ProcessReceivedPacket(SimPacket aPacket, EndPoint aLocalEndPoint, EndPoint aRemoteEndPoint)
        {
            DataTransmitJob aReceiveJob = null;

            lock (mDataTransmitJobList)
            {
                foreach (KeyValuePair<string, DataTransmitJob> itw in mDataTransmitJobList)
                {
                    try
                    {
                        // An exact, case-sensitive key match is used here, unlike the name match
                        // in the DataPacket overload.
                        if (itw.Key == ClientFacade.JobNameLinkBoxChat)
                        {
                            aReceiveJob = itw.Value;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        ClientWarningManager.get().reportException(e);
                    }
                }
            }

            if (aReceiveJob != null)
            {
               // The DataPacket is built by hand because the link delivered raw SimPacket bytes,
               // not a serialized DataPacket.
               DataPacket pkt =new DataPacket();
                pkt.mSenderId = "LinkBoxG2";
                // Assumes the remote endpoint is an IPEndPoint, as UDP links provide.
                pkt.mSenderIp = ((IPEndPoint)aRemoteEndPoint).Address.ToString();
                pkt.mContentsData = new ContentsData();
                // The packet number is cast to int for the sequence number field.
                pkt.mContentsData.mSequenceNumber = (int)aPacket.PacketNumber;
                pkt.mContentsData.mReceivers = new string[] { LinkBoxChannelName };
                pkt.mContentsData.mFormatterType = FormatterType.OPUS;

                if (aPacket.mData != null)
                {
                    // The payload is stored as Base64 text, for example bytes {1, 2, 3} become
                    // "AQID".
                    pkt.mContentsData.mData = Convert.ToBase64String(aPacket.mData); // serialize byte array and create string
                }
                else
                {
                    pkt.mContentsData.mData = null;
                }
                pkt.mJobData = new JobData();
                pkt.mJobData.mTimeOfLastSend = 0;
                pkt.mJobData.mSendCounter = 0;
                pkt.mJobData.mName = "Linkbox Channel Job";
                aReceiveJob.Receive(pkt);
            }

        }

        /// <summary>
        /// Applies only to links and jobs added after this call through the overloads without an
        /// address. Existing links keep their address, and because the address is part of the link
        /// key, later adds open new links next to the old ones.
        /// </summary>
        public void SetLocalAddress(IPAddress aIpAddress)
        {
            mLocalAddress = aIpAddress;
        }


        /// <summary>
        /// Replaces the whole mask. Every bit that is set lets through content types that have the
        /// same bit.
        /// </summary>
        public void SetReceiveContentFilter(uint aReceiveContentFilter)
        {
            mReceiveContentFilter = aReceiveContentFilter;
        }


        /// <summary>
        /// Makes sure the alive receivers are registered, then recreates the sender's sockets and
        /// sends the request message twice: once through SendMessage and once through
        /// SendLegacyMessage. Replies arrive later, through the alive jobs, in mAliveDataList.
        /// </summary>
        public void RequestAliveData()
        {
            // Re-registering is harmless when the jobs exist. After RemoveServerAliveJobs, it
            // reopens the links so that the replies can be received.
            AddServerAliveJob();
            mRequestAliveSender.ReCreateMultiSockets();
            mRequestAliveSender.SendMessage(mRequestAliveMsg);

            // Send the old alive message
            mRequestAliveSender.SendLegacyMessage(mRequestAliveMsg);
        }

        /// <summary>
        /// Call this method when manikin selection is changed in frontend.
        /// This method will update the internal list enabling retrieval of possible connections
        /// </summary>
        /// <param name="selectedManikin"></param>
        /// <returns></returns>
        public List<String> updateManikinConnectionList(string selectedManikin, IPAddress localIP)
        {
            //create return value list
            List<String> returnList = new List<string>();
            //clear internal list
            this.connectionUriList.Clear();
            // The three member lists are cleared here and then refilled together with the returned
            // list, so that index i in all four refers to the same entry.
            this.connectionDataPing.Clear();
            lock (connectionDataUriList)
            {
                this.connectionDataUriList.Clear();
            }           
            List<String> activeWCFConnection = new List<string>();
            List<String> allConnections = new List<string>();

            //get alive data for selected hostname
            List<AliveData> aliveDataList = this.GetServerAliveDataNoOlderThan(mServerAliveObsolescence, selectedManikin);
            //Try to request alive data
            if(aliveDataList.Count == 0 && selectedManikin != "")
            {
                // Only a non-empty name triggers a request. The thread then sleeps for 500 ms and
                // reads the list again, so any replies that arrive in that time are included.
                ClientFacade.sGet().RequestAliveData();
                Thread.Sleep(500); //Wait for alive data before processing
                aliveDataList = this.GetServerAliveDataNoOlderThan(mServerAliveObsolescence, selectedManikin);
            }

            // When the selected host is this machine, the fixed loopback service address is put
            // first, so it is processed before any announced address.
            if (selectedManikin.Equals(Dns.GetHostName()))
            {
                string aliveDataRpc = "net.tcp://127.0.0.1:15021/LanviviaServices/ManikinService/Binary";
                AliveData aliveData = new AliveData();
                aliveData.mRPC = aliveDataRpc;
                aliveData.mIP = "127.0.0.1";
                aliveDataList.Insert(0, aliveData);
            }

            foreach (AliveData aliveData in aliveDataList)
            {
                if (aliveData.mIP.Equals("127.0.0.255")) aliveData.mIP = "127.0.0.1";
                string aliveDataRpc = aliveData.mRPC.Replace(IPAddress.Any.ToString(), aliveData.mIP);
                
                if (!activeWCFConnection.Contains(aliveDataRpc))
                {
                    activeWCFConnection.Add(aliveDataRpc);
                    if (!allConnections.Contains(aliveDataRpc))
                    {
                        allConnections.Add(aliveDataRpc); //we add this connection also to all connections.
                    }
                }

                if (aliveData != null && aliveData.mLink != null)
                {
                    foreach (string connectionEntry in aliveData.mLink)
                    {
                        if (connectionEntry != null && !connectionEntry.Equals(""))
                        {
                            string aliveDataLinkIp = connectionEntry.Replace(IPAddress.Any.ToString(), aliveData.mIP);//when binding to all ip - replace with actual ip address

                            if (!allConnections.Contains(aliveDataLinkIp))
                            {
                                allConnections.Add(aliveDataLinkIp);
                            }
                        }
                    }
                }

                
                if (localIP == null)
                {
                    localIP = IPAddress.Any;
                }
            }//end foreach loop
            
            //Found result = Found all aliveData for selected manikin on current subnet.
            //The next thing to do is to match aliveData to the links of the manikin to establish what kind of links that exists

            foreach(string activeConnection in activeWCFConnection)
            {
                // Only active connections whose URI contains "lanviviaservices" (in any case), the
                // manikin service's address as inserted for the local host above, produce list entries.
                if (activeConnection != null && activeConnection.ToLower().Contains("lanviviaservices"))
                {
                    //Extract ip adress from connectionentry
                    string stripIP = activeConnection;

                    if (stripIP.IndexOf(":/") > 0)
                    {
                        stripIP = stripIP.Substring(stripIP.IndexOf(":/") + 3);
                    }
                    if (stripIP.IndexOf(":") > 0)
                    {
                        stripIP = stripIP.Substring(0, stripIP.IndexOf(":"));
                    }
                    // Round trip to the host in milliseconds, -1 when it does not answer.
                    int ping = -1;
                    try
                    {
                        // Pings with a 500 ms timeout. Any exception, such as a host that cannot
                        // be resolved, leaves the value at -1, and that value is shared by every
                        // entry built for this active connection.
                        System.Net.NetworkInformation.PingReply reply = new System.Net.NetworkInformation.Ping().Send(stripIP, 500);
                        if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) ping = (int)reply.RoundtripTime;
                    }
                    catch (Exception) { }

                    foreach (string availableConnection in allConnections)
                    {
                        string stripIP2 = availableConnection;
                        //Extract ip adress from linkentry
                        if (stripIP2.IndexOf(":/") > 0)
                        {
                            stripIP2 = stripIP2.Substring(stripIP2.IndexOf(":/") + 3);
                        }
                        if (stripIP2.IndexOf(":") > 0)
                        {
                            stripIP2 = stripIP2.Substring(0, stripIP2.IndexOf(":"));
                        }

                        // Links starting with "udp" are paired with every active connection. Other
                        // links are paired only when their host equals the active connection's
                        // host.
                        if (availableConnection.StartsWith("udp") || stripIP.Equals(stripIP2))
                        {
                                //Build list (format like this): UDP:  STRING:port:multicast IP:   STRING:port:IP  
                                string tmpText = "";
                                // Labels the entry. The active connection itself gets [WCF], and
                                // others get [UDP] or [TCP] from their text. Links that are
                                // neither are skipped.
                                if (activeConnection.Equals(availableConnection))
                                {
                                    tmpText += "[WCF] ";
                                }
                                else if (availableConnection.ToLower().Contains("udp"))
                                {
                                    tmpText += "[UDP] ";
                                }
                                else if (availableConnection.ToLower().Contains("tcp"))
                                {
                                    tmpText += "[TCP] ";
                                }
                                else
                                {
                                    continue; //Not a udp or wcf link continue to next
                                }

                                tmpText += " " + activeConnection;
                                lock (connectionDataUriList)
                                {
                                    if (tmpText.ToLower().Contains("wcf"))
                                    {
                                        if (!activeConnection.Equals(availableConnection))
                                            continue;
                                        this.connectionDataUriList.Add("");
                                    }
                                    else
                                    {
                                        tmpText += " / " + availableConnection;
                                        this.connectionDataUriList.Add(availableConnection);
                                    }
                                }
                                // All four lists grow here together.
                                returnList.Add(tmpText);
                                this.connectionDataPing.Add(ping);
                                this.connectionUriList.Add(activeConnection);
                        }//end if
                    }//end second foreach loop
                }//end if activeConnection
            } //end first foreach loop

            return returnList;
        }

        /// <summary>
        /// Get number of connection entries in list
        /// </summary>
        /// <returns></returns>
        public int getNumConnectionEntries()
        {
            return this.connectionUriList.Count;
        }

        /// <summary>
        /// Get a specific connection entry from the connection list at given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string getConnectionUri(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside the last built list.
            return this.connectionUriList[index];
        }

        public string getConnectionDataUri(int index)
        {
            lock (connectionDataUriList)
            {
                // Returns "" for [WCF] entries and the paired link for the others.
                return this.connectionDataUriList[index];
            }
        }

        public string getConnectionDataUri(string aProtocolType)
        {
            lock (connectionDataUriList)
            {
                foreach (string aURI in connectionDataUriList)
                {
                    if (aURI.ToUpper().Contains(aProtocolType.ToUpper()))
                    {
                        return aURI;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get a specific tick ping from the connection ping list at given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int getConnectionPing(int index)
        {
            // Round-trip time in milliseconds, or -1 when the ping failed.
            return this.connectionDataPing[index];
        }

        /// <summary>
        /// Return all network adapters that is up and running on the simulator client machine
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<System.Net.NetworkInformation.NetworkInterface> getAvailableLocalNetworks()
        {
            System.Net.NetworkInformation.NetworkInterface[] adapters =
            System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            System.Collections.Generic.List<System.Net.NetworkInformation.NetworkInterface> result =
            new System.Collections.Generic.List<System.Net.NetworkInformation.NetworkInterface>();

            foreach (System.Net.NetworkInformation.NetworkInterface it in adapters)
            {

                // Only adapters whose operational status is Up are returned. Adapters in any other
                // status are left out.
                if (it.OperationalStatus.Equals(System.Net.NetworkInformation.OperationalStatus.Up))
                {
                    result.Add(it);
                }
            }
            return result;
        }

        /// <summary>
        /// Return all available IP addresses on the simulator client machine seperated by ;
        /// </summary>
        /// <returns></returns>
        public String getAvailableLocalIPAsString()
        {
            String result = "";
            System.Collections.Generic.List<System.Net.NetworkInformation.NetworkInterface> adapters = this.getAvailableLocalNetworks();

            foreach (System.Net.NetworkInformation.NetworkInterface adapter in adapters)
            {
                System.Net.NetworkInformation.IPInterfaceProperties properties =
                    adapter.GetIPProperties();

                foreach (System.Net.NetworkInformation.IPAddressInformation addr in properties.UnicastAddresses)
                {
                    if (addr.Address.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetwork))
                    {
                        result = result + addr.Address + ";";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Return a list of all local IPAddress from a string seperated by ;
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public List<IPAddress> getAvailableLocalIPFromString(String s)
        {
            System.Collections.Generic.List<System.Net.IPAddress> result = new List<IPAddress>();

            string[] adapters =
                s.Split(';');

            foreach (String ipstring in adapters)
            {
                try
                {
                    // Empty pieces, such as the one after the trailing ";", are skipped. Pieces
                    // that do not parse are reported and skipped, and the rest are still returned.
                    if (!ipstring.Equals(""))
                    {
                        System.Net.IPAddress ip = System.Net.IPAddress.Parse(ipstring);

                        result.Add(ip);
                    }

                }
                catch (Exception e)
                {
                    ClientWarningManager.get().reportException(e);
                }
            }

            return result;
        }

        /// <summary>
        /// Establish if a local or remote connection and returns 0 for local or stronges remote connection
        /// </summary>
        /// <param name="hostManikin"></param>
        /// <param name="localAddress"></param>
        /// <returns></returns>
        public int getBestTarget(string hostManikin, System.Net.IPAddress localAddress)
        {
            this.updateManikinConnectionList(hostManikin, localAddress); //Update connection list.
            int bestTarget = 0; //Local manikin server is selected (is always first in the list)

            for (int i = 0; i < this.getNumConnectionEntries(); i++)
            {
                if (this.connectionUriList[i].Contains("127.0.0.1"))
                {
                    bestTarget = i;
                }
            }
            return bestTarget;
        }

        /// <summary>
        /// Returns the received signal stength of wireless network.
        /// </summary>
        /// <returns></returns>
        public double getWanStrength(string InstanceName)
        {
            double aReceivedSignalStrength;
            try
            {
                // Escapes backslashes and single quotes so the name can sit inside the quoted WQL
                // string below. A null name becomes "".
                string aInstanceName = (InstanceName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementScope scope = new ManagementScope("root\\wmi");
                ObjectQuery query =
                 new ObjectQuery("SELECT * FROM MSNdis_80211_ReceivedSignalStrength Where active=true And InstanceName='" + aInstanceName + "'");


                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection result = searcher.Get())
                foreach (ManagementObject mo in result)
                {
                    // The value of the first matching adapter is returned, and the rest are
                    // ignored.
                    aReceivedSignalStrength = double.Parse(mo["Ndis80211ReceivedSignalStrength"].ToString());

                    //Return the first one found
                    return aReceivedSignalStrength;
                }

                //If no wireless adapters detected the strength is unknown
                return double.NaN;
            }
            catch (Exception)
            {
                // Any WMI or parse failure gives -100, which getSignalStrengthDescription reports
                // as "Very bad connection". When no matching adapter is found the result is NaN.
                return -100;
            }
        }

        /// <summary>
        /// Translates received signal to a human readable format of connection strength
        /// </summary>
        /// <param name="strength"></param>
        /// <returns></returns>
        public string getSignalStrengthDescription(double strength)
        {
            // double.Equals treats NaN as equal to NaN, unlike the == operator, so this check does
            // catch NaN.
            if (strength.Equals(double.NaN))
            {
                return "Unknown connection strength";
            }
            else if (strength > -50)
            {
                return "Very good connection";
            }
            else if (strength > -60)
            {
                return "Good connection";
            }
            else if (strength > -70)
            {
                return "Ok connection";
            }
            else if (strength > -80)
            {
                return "Bad connection";
            }
            else
            {
                return "Very bad connection";
            }
        }

        ////////////////////////////////////////////////////////
        // FUNCTIONS
        ////////////////////////////////////////////////////////

        public List<AliveData> GetServerAliveDataNoOlderThan(double maxTime)
        {

            // Used only to remember which senders have been seen. The output list keeps list
            // order, not the sorted key order.
            SortedList<String, AliveData> legalAliveDataList = new SortedList<string, AliveData>();
            List<AliveData> legalAliveDataListOutput = new List<AliveData>();
            lock (mAliveDataList)
            {
                foreach (AliveData itw in mAliveDataList)
                {
                    if ((System.DateTime.Now.Ticks - itw.mTime) < ((long)(maxTime * TimeSpan.TicksPerMillisecond)))
                    {
                        // Keeps the first record per sender in list order, which is that sender's
                        // oldest record still within maxTime.
                        if (!legalAliveDataList.ContainsKey(itw.mSender))
                        {
                            legalAliveDataList[itw.mSender] = itw;
                            legalAliveDataListOutput.Add(itw);
                        }                            
                    }
                }
            }

            return legalAliveDataListOutput;
        }

        /*
         * This function skips old packets of all Manikin servers and only returns the new ones.
         */
        public List<AliveData> GetServerAliveDataNoOlderThan(double maxTime, string hostName)
        {
            List<AliveData> legalAliveDataList = new List<AliveData>();

            lock (mAliveDataList)
            {
                foreach (AliveData itw in mAliveDataList)
                {
                    // maxTime is in milliseconds, for example 5000 allows records up to 50,000,000
                    // ticks old. Unlike the overload without a host, every matching record is
                    // returned, so a sender can appear more than once.
                    if ((System.DateTime.Now.Ticks - itw.mTime) < ((long)(maxTime * TimeSpan.TicksPerMillisecond)))
                    {
                        // A null host matches everything, and so does an empty string. Names are
                        // compared in lower case.
                        if (hostName == null || itw.mSender.ToLower().Contains(hostName.ToLower()) || itw.mIP.Contains(hostName.ToLower()))
                        {
                            legalAliveDataList.Add(itw);
                        }
                    }
                   
                }
            }

            return legalAliveDataList;
        }

        /// <summary>
        /// Remove all alive data received from the given server
        /// </summary>
        /// <param name="serverName"></param>
        public void RemoveServerAliveDataForServer(string serverName)
        {
            lock (mAliveDataList)
            {
                for (int i = 0; i < mAliveDataList.Count; i++)
                {
                    AliveData itw = mAliveDataList[i];
                    // Matching is exact and case-sensitive. Only records whose sender equals
                    // serverName are removed.
                    if (itw.mSender == serverName)
                    {
                        mAliveDataList.RemoveAt(i);
                        i--;
                    }                   
                }
            }
        }

        public List<AliveData> GetServerAliveInfo()
        {
            // A copy taken under the list's lock, so that callers can iterate it while alive packets
            // arrive.
            lock (mAliveDataList)
                return new List<AliveData>(mAliveDataList);
        }

        public AliveData GetServerAliveInfoByNameOrIp(String aServerNameOrIp)
        {
            // Localhost synonyms become this machine's host name before matching. The sender is
            // matched in lower case, and the RPC URI against the value as given.
            aServerNameOrIp = HostNameInfo.ReplaceLocalHostSynonymsWith(aServerNameOrIp, Dns.GetHostName(), true);

            lock (mAliveDataList)
            {
                // Records are checked in list order, so the oldest stored record that matches is
                // returned.
                foreach (AliveData aAliveData in mAliveDataList)
                {
                    if (aAliveData.mSender.ToLower().Contains(aServerNameOrIp.ToLower())) return aAliveData;
                    if (aAliveData.mRPC.Contains(aServerNameOrIp)) return aAliveData;
                }
            }
            return null;
        }

        /// <summary>
        /// Guards creation in sGet only. The other shared state is guarded by locks on the
        /// collections themselves.
        /// </summary>
        private static readonly object sLock = new object();

        public static ClientFacade sGet()
        {
            // One facade is built, however many threads ask for it first; they wait until it is made.
            lock (sLock)
            {
                if (sThis == null)
                {
                    try
                    {
                        sThis = new ClientFacade();
                    }
                    catch (Exception)
                    {
                        // A facade that could not be built is not kept: the next call builds it again.
                        sThis = null;
                        throw;
                    }
                }
                return sThis;
            }
        }

    }
}
