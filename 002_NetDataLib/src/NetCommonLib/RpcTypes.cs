using System;

// The data and fault types that the manikin service contract (NetRpcLib.Wcf) carries. The contract
// uses none of their members; they are plain data contracts for the service to fill.
namespace NetCommonLib
{
    public class BaseboardPacket
    {
        public byte ClassId;
        public byte MsgId;
        public byte[] Data;
    }

    public class ClientInfo
    {
        public string mName;
        public string mIP;
        public string mApplication;
    }

    public class VariantData
    {
        public string mName;
        public int mType;
        public string mValue;
    }

    public class ParameterListEntry
    {
        public string mName;
        public int mType;
    }

    public class CompressedDataPacket
    {
        public byte[] mData;
    }

    public class DayLightInfo
    {
        public int mMonth;
        public int mWeek;
        public int mDayOfWeek;
        public int mHour;
    }

    public class MediaAction
    {
        public enum MediaType
        {
            Image,
            Video,
            Sound,
            Document
        }

        public string mName;
        public MediaType mType;
    }

    public class MediaActionUpdate
    {
        public string mName;
        public int mDelay;
    }

    public class PendingRFID
    {
        public string mTag;
    }

    public class EcgAction
    {
        public string mRhythm;
    }

    public class PatientDescription
    {
        public string mName;
    }

    public class ModelControlVariable
    {
        public string mName;
        public double mValue;
    }

    public class DrugAdminInfo
    {
        public string mName;
    }

    public class DrugAdministration
    {
        public string mName;
        public double mDose;
    }

    public class InfusionInfo
    {
        public int mIndexKey;
        public string mName;
        public double mRate;
    }

    public class NebulizerInfo
    {
        public int mIndexKey;
        public string mName;
    }

    public class DermalInfo
    {
        public int mIndexKey;
        public string mName;
    }

    public class ProbableEvent
    {
        public string mName;
    }

    public class EventRegistrationDataSet
    {
        public string mName;
        public string mData;
    }

    /// <summary>The server cannot do this now and the call should not be repeated.</summary>
    public class InvalidStateForgetException
    {
        public string mReason;
    }

    /// <summary>The server cannot do this now; the call may be repeated later.</summary>
    public class InvalidStateRetryException
    {
        public string mReason;
    }
}
