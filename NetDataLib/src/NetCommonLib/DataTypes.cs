/*
 * Defines the plain data exchanged between processes: callback delegate types, format and layout
 * tags, and the classes that XML serialization maps to packets, jobs, contents, alive
 * announcements and log entries. Fields are public so that XmlSerializer writes and reads them by
 * name, so renaming a field changes the XML.
 */
using System;
using System.Net;

namespace NetCommonLib
{
    /// <summary>
    /// Returns long to match UdpSender's send methods, which give the bytes sent or -1.
    /// </summary>
    public delegate long DataPacketDelegate(DataPacket aPacket);

    public delegate long RawDataPacketDelegate(byte[] aData);

    /// <summary>
    /// Passed by ref, so the callee can replace the ContentsData instance and not only fill it in.
    /// </summary>
    public delegate void RetrieveContentsDataDelegate(ref ContentsData aContentsData);

    public delegate void IncorrectPacketNo(string aJobName);

    public delegate void ByteArrayFromDelegate(byte[] aData, EndPoint aLocalEndPoint, EndPoint aRemoteEndPoint);

    /// <summary>
    /// XmlSerializer writes enum values by member name, so renaming a member breaks exchange with
    /// other ends.
    /// </summary>
    public enum FormatterType
    {
        XML,
        OCTET_STREAM,
        OPUS,
        SPEEX
    }

    public enum LayoutKind
    {
        KV,
        SEQUENTIAL
    }

    /// <summary>
    /// One packet of a transmit job: who sent it, the job's counters at send time and the contents.
    /// </summary>
    public class DataPacket
    {
        public string mSenderId;
        public string mSenderIp;
        public string mReceiverIp;
        /// <summary>
        /// DeserializePacket rejects a packet in which this is null.
        /// </summary>
        public JobData mJobData;
        public ContentsData mContentsData;
    }

    public class JobData
    {
        public string mName;
        public bool mSendOnChange;
        public int mSendInterval;
        public long mSendCounter;
        public long mSendTotalCounter;
        public long mReceiveCounter;
        public long mReceiveTotalCounter;
        public long mJobsTotalCounter;
        public long mTimeOfLastSend;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create instances.
        /// </summary>
        public JobData()
        {
        }

        /// <summary>
        /// Every field has to be listed here; a field that is left out comes back at its default
        /// value in copies.
        /// </summary>
        public JobData(JobData aOther)
        {
            mName = aOther.mName;
            mSendOnChange = aOther.mSendOnChange;
            mSendInterval = aOther.mSendInterval;
            mSendCounter = aOther.mSendCounter;
            mSendTotalCounter = aOther.mSendTotalCounter;
            mReceiveCounter = aOther.mReceiveCounter;
            mReceiveTotalCounter = aOther.mReceiveTotalCounter;
            mJobsTotalCounter = aOther.mJobsTotalCounter;
            mTimeOfLastSend = aOther.mTimeOfLastSend;
        }
    }

    public class ContentsData
    {
        /// <summary>Content type bits, matched against the receiver's content filter.</summary>
        public uint mType = 1;
        public int mSequenceNumber;
        public int mSequenceEndNumber;
        public string[] mReceivers;
        public FormatterType mFormatterType;
        public LayoutKind mLayoutKind;
        public bool mOrderIsCritical;
        /// <summary>The contents as text: XML, or Base64 for binary formats.</summary>
        public string mData;
    }

    /// <summary>
    /// What a server announces: its name, the RPC address of its service and its data links.
    /// </summary>
    public class AliveData
    {
        public string mSender;
        public string mIP;
        public string mRPC;
        public string[] mLink;
        public long mTime;
    }

    public class ExceptionData
    {
        /// <summary>
        /// The order matters: ClientWarningManager converts numbers from other enums into these
        /// values, and GetPrioString names them by member.
        /// </summary>
        public enum prio_enum
        {
            PRIO_0_INFO,
            PRIO_1_WARNING,
            PRIO_2_DEBUG,
            PRIO_3_ERROR,
            PRIO_4_FATAL
        }

        public DateTime mDateTime;
        public prio_enum mPriority;
        public int mWarningId;
        public string mWarning;
        public string mParameters;
        public string mTargetSite;
        public string mStackTrace;
        public string mDestination;
        /// <summary>
        /// Filled in by Report from the writer's application description.
        /// </summary>
        public string mSource;
    }
}
