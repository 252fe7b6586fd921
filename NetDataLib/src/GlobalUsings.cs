// ClientFacade imports NetCommon, DataTransmitJob and ClientWarningWriter import NetCommonLib: the data
// types live in NetCommonLib and serve both; ITransportation is the one type of NetDataLib.Transportation.
global using NetCommonLib;
global using ITransportation = NetDataLib.Transportation.ITransportation;

namespace NetCommon
{
}
