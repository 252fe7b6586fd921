using System;

// The data and fault types that the manikin service contract (NetRpcLib.Wcf) carries. Neither the contract
// nor any caller uses a member of them, so they have none here.
namespace NetCommonLib
{
    public class BaseboardPacket { }

    public class ClientInfo { }

    public class VariantData { }

    public class ParameterListEntry { }

    public class CompressedDataPacket { }

    public class DayLightInfo { }

    public class MediaAction
    {
        public enum MediaType
        {
            Image,
            Video,
            Sound,
            Document
        }
    }

    public class MediaActionUpdate { }

    public class PendingRFID { }

    public class EcgAction { }

    public class PatientDescription { }

    public class ModelControlVariable { }

    public class DrugAdminInfo { }

    public class DrugAdministration { }

    public class InfusionInfo { }

    public class NebulizerInfo { }

    public class DermalInfo { }

    public class ProbableEvent { }

    public class EventRegistrationDataSet { }

    /// <summary>The server cannot do this now and the call should not be repeated.</summary>
    public class InvalidStateForgetException { }

    /// <summary>The server cannot do this now; the call may be repeated later.</summary>
    public class InvalidStateRetryException { }
}
