// Stand-in for the manikin service of the simulator server, which is not rebuilt here: a WCF host of
// the ILanviviaManikinService contract on net.tcp. It does real work only in the operations the example
// and tests call (alive data, parameter values, subscriptions with their callbacks); every other
// operation answers that it is not served.
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using NetCommonLib;
using NetRpcLib.Wcf;

[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
public class ManikinServiceStandIn : ILanviviaManikinService
{
    public const string Address = "net.tcp://127.0.0.1:15021/LanviviaServices/ManikinService/Binary";

    private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();
    private readonly Dictionary<string, ILanviviaClientCallback> mSubscribers = new Dictionary<string, ILanviviaClientCallback>();

    public static ServiceHost Open()
    {
        ServiceHost host = new ServiceHost(new ManikinServiceStandIn());
        host.AddServiceEndpoint(typeof(ILanviviaManikinService), new NetTcpBinding(SecurityMode.None), Address);
        host.Open();
        return host;
    }

    private static Exception NotServed()
    {
        return new FaultException("not served by the manikin service stand-in");
    }

    public bool IsServerConnectionOk() => true;

    public AliveData GetServerAliveData()
    {
        return new AliveData { mSender = Dns.GetHostName().ToLower(), mIP = "127.0.0.1", mRPC = Address, mLink = new string[0], mTime = DateTime.Now.Ticks };
    }

    public int AddSubscription(string aClientListeningUri, int aFormatterType, bool aSendOnChange, int aSendInterval, string aJobName, string aParameterListName)
    {
        ILanviviaClientCallback callback = OperationContext.Current.GetCallbackChannel<ILanviviaClientCallback>();
        DataPacket packet = new DataPacket { mSenderId = "ManikinService", mJobData = new JobData { mName = aJobName }, mContentsData = new ContentsData() };
        lock (mValues)
        {
            mSubscribers[aJobName + "|" + aClientListeningUri] = callback;
            List<string> values = new List<string>();
            foreach (KeyValuePair<string, string> value in mValues)
                values.Add(value.Key + "=" + value.Value);
            packet.mContentsData.mData = String.Join(";", values);
        }
        callback.ParameterListUpdate(packet);
        return 0;
    }

    public int RemoveSubscription(string aJobName, string aListeningUri)
    {
        lock (mValues)
        {
            return mSubscribers.Remove(aJobName + "|" + aListeningUri) ? 0 : -1;
        }
    }

    public string GetParameterValue(string aParameterName, int aParameterType)
    {
        lock (mValues)
        {
            string value;
            return mValues.TryGetValue(aParameterName, out value) ? value : null;
        }
    }

    public int SetParameterValue(string aParameterId, int aParameterType, string aParameterValue)
    {
        List<ILanviviaClientCallback> subscribers;
        lock (mValues)
        {
            mValues[aParameterId] = aParameterValue;
            subscribers = new List<ILanviviaClientCallback>(mSubscribers.Values);
        }
        foreach (ILanviviaClientCallback subscriber in subscribers)
            subscriber.NotifyValueHasChanged(aParameterId, aParameterType, aParameterValue);
        return 0;
    }

    public void SetServerTime(DateTime utcTime, DateTime localTime, int bias, DayLightInfo standardPeriod, DayLightInfo daylightSavingPeriod) => throw NotServed();
    public ParameterListEntry[] GetParameterListEntries(string aParameterListName, int start, int count) => throw NotServed();
    public VariantData[] AddParameterToSubscription(string aParameterListName, string aParameterName, int aParameterType, int aSendBehavior) => throw NotServed();
    public int SetParameterValueSynchronous(string aParameterId, int aParameterType, string aParameterValue) => throw NotServed();
    public int GetNewLockId() => throw NotServed();
    public void ResendJob(string aJobName) => throw NotServed();
    public double ConvertTemperature(double aIn) => throw NotServed();
    public void ResendParameterValue(string aParameterId, int aParameterType) => throw NotServed();
    public long SetException(ExceptionData aException) => throw NotServed();
    public void traceParameter(string aParameterId, int aParameterType, bool traceOn) => throw NotServed();
    public bool easyGetBool(string aid, string alocation) => throw NotServed();
    public int easyGetInt(string aid, string alocation) => throw NotServed();
    public double easyGetDouble(string aid, string alocation) => throw NotServed();
    public string easyGetGString(string aid, string alocation) => throw NotServed();
    public void addMediaAction(MediaAction xa, MediaAction.MediaType type) => throw NotServed();
    public bool updateDelayedMediaAction(MediaActionUpdate xa, MediaAction.MediaType type) => throw NotServed();
    public void manuallyAddEvent(string e, string description, string xmltag, int priority, string data) => throw NotServed();
    public void startScenario(string aScenarioName, string aUserId, string aProfileName, string aClientMasterId) => throw NotServed();
    public int getSimulationID() => throw NotServed();
    public void restartScenario(string aUserId, string aClientMasterId) => throw NotServed();
    public void restartDebrief(string aScenarioName, string aUserId, string aProfileName, string aClientMasterId, int restartTime) => throw NotServed();
    public void orderVenousBloodTest(int panels, int[] individualLabs) => throw NotServed();
    public MediaAction[] getMedia(MediaAction.MediaType type) => throw NotServed();
    public MediaAction[] getMediaDelayed(MediaAction.MediaType type) => throw NotServed();
    public PendingRFID getCurrentRFIDTag() => throw NotServed();
    public void setNumericParameter(int numId, int val1, int val2, int val3, int minutes, int trendshape) => throw NotServed();
    public void setECG31(EcgAction ecgData) => throw NotServed();
    public EcgAction syncECGDataStructs(bool running) => throw NotServed();
    public void SetWaitEcgData(EcgAction _waitEcgData) => throw NotServed();
    public PatientDescription[] getPatients() => throw NotServed();
    public ModelControlVariable[] getModelControlVariables() => throw NotServed();
    public void startPatient(string aPatientName, string aProfileName, string aClientMasterId) => throw NotServed();
    public void restartPatient(string aClientMasterId) => throw NotServed();
    public DrugAdminInfo[] getDrugAdminInfo() => throw NotServed();
    public bool administerDrug(DrugAdministration drugAdmin) => throw NotServed();
    public bool endDrugAdministration(int indexKey) => throw NotServed();
    public bool changeDrugAdministration(int indexKey, double newRate, double newCapTotal, bool putOnHold) => throw NotServed();
    public InfusionInfo[] getActiveInfusions() => throw NotServed();
    public NebulizerInfo[] getActiveNebulizers() => throw NotServed();
    public DermalInfo[] getActiveDermals() => throw NotServed();
    public ProbableEvent[] getProbableEvents() => throw NotServed();
    public void doProbableEvent(string eventName) => throw NotServed();
    public int getElapsedScenarioTime() => throw NotServed();
    public List<string> getAuscultationPresets(string category) => throw NotServed();
    public int getTrendLength(int TrendID) => throw NotServed();
    public int getTrendPlayedLength(int TrendID) => throw NotServed();
    public bool isTrendRunning(int TrendID) => throw NotServed();
    public void startHandler(string handlerName, string path) => throw NotServed();
    public void stopHandler(string handlerName, string path) => throw NotServed();
    public void startTrend(int TrendID) => throw NotServed();
    public void stopTrend(int TrendID) => throw NotServed();
    public void restartTrend(int TrendID) => throw NotServed();
    public void pauseTrend(int TrendID) => throw NotServed();
    public void resumeTrend(int TrendID) => throw NotServed();
    public void pauseAllTrends() => throw NotServed();
    public void resumeAllTrends() => throw NotServed();
    public int addTrendFromClient(string trendNameFullPath) => throw NotServed();
    public bool isScenarioUsingNewUserConvention() => throw NotServed();
    public bool isInAutoModeAndNotStartingScenario() => throw NotServed();
    public bool isBleedingSession() => throw NotServed();
    public string[] getLabReport(string reportType) => throw NotServed();
    public bool removeUnprocessedLabReport(string reportId) => throw NotServed();
    public string[] getSavedSessionSummaryInfo() => throw NotServed();
    public string[] getRunningTrends() => throw NotServed();
    public string[] getRunningHandlers() => throw NotServed();
    public string[] getMonitorLayoutNames() => throw NotServed();
    public void setMonitorLayout(string layoutName) => throw NotServed();
    public string getEventRegistrationData(EventRegistrationDataSet dataset) => throw NotServed();
    public int doEvent(EventRegistrationDataSet dataset, string eventType) => throw NotServed();
    public string[] getFilesInDirectory(string path, bool recursive, string filter) => throw NotServed();
    public void registerClientInfo(ClientInfo clientInfo) => throw NotServed();
    public ClientInfo[] getRegisteredClientInfos() => throw NotServed();
    public BaseboardPacket[] BaseboardRead() => throw NotServed();
    public void BaseboardWrite(byte classId, byte msgId, byte[] data) => throw NotServed();
    public void BaseboardSetState(uint state, bool enable) => throw NotServed();
    public uint BaseboardGetState() => throw NotServed();
    public void BaseboardSetReadTimeout(int timeout) => throw NotServed();
    public void ChangeLogMarker(string id, int marker, int wording) => throw NotServed();
    public string GetServerTime() => throw NotServed();
}
