/*
 * Declares a sessionful duplex WCF contract. One interface lists the operations a client calls on
 * the service; the other lists the one-way callbacks the service pushes back over the same
 * session. A new client channel must open with one of the three operations marked as initiating
 * before any other operation is accepted. No operation is terminating, so the session lasts until
 * the channel is closed, faults or times out. Two-way operations make the caller wait for the
 * reply, and many declare a typed fault; one-way operations return at once and report neither
 * result nor error.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using NetCommonLib;
using NetDataLib;

namespace NetRpcLib.Wcf
{
    /// <summary>
    /// Callback contract the service invokes on the connected client through the duplex session.
    /// Every member is one-way, so the service sends each message without waiting for the client to
    /// process it. The client receives these calls on the callback object it supplied when it
    /// opened the duplex channel.
    /// </summary>
    public interface ILanviviaClientCallback
    {
        [OperationContract(IsOneWay = true)]
        void NotifyNewException(ExceptionData aException);

        /// <summary>
        /// Carries a value as a string alongside an integer type code, the same shape that
        /// GetParameterValue and SetParameterValue use on the service side.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyValueHasChanged(string aParameterId, int aParameterType, string aParameterValue);

        /// <summary>
        /// Two forms of list update exist, plain and compressed. The service decides which one to
        /// send, so a client implementing this callback has to handle both.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ParameterListUpdate(DataPacket aPacket);

        [OperationContract(IsOneWay = true)]
        void CompressedParameterListUpdate(CompressedDataPacket aPacket);
    } // End of the contract

    /// <summary>
    /// The Name setting fixes the contract name used in metadata and message actions, so renaming
    /// the C# interface does not affect existing clients but changing this value does. Each action
    /// is also built from the method names, so renaming a method breaks clients compiled against
    /// the old name. SessionMode.Required makes WCF refuse any binding without session support, and
    /// the callback contract requires a duplex-capable binding.
    /// </summary>
    [ServiceContract(Name = "LanviviaManikinService", SessionMode = SessionMode.Required, CallbackContract = typeof(ILanviviaClientCallback))]
    public interface ILanviviaManikinService
    {
        /// <summary>
        /// Two-way with no arguments, so getting a reply at all shows the round trip works. It is
        /// not initiating, so it cannot be the first call on a fresh channel.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool IsServerConnectionOk();

        /// <summary>
        /// Sends UTC time, local time, an integer offset and two DayLightInfo periods in one
        /// message. Because the call is one-way, the client gets no confirmation and no fault if
        /// the service fails to apply them.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void SetServerTime(DateTime utcTime, DateTime localTime, int bias, DayLightInfo standardPeriod, DayLightInfo daylightSavingPeriod);

        /// <summary>
        /// The caller waits for the int result. To undo the subscription, RemoveSubscription later
        /// needs the same job name and listening URI, so the caller must keep both.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int AddSubscription(
            // Needed to find calling client back
            string aClientListeningUri,
            int aFormatterType,
            bool aSendOnChange,
            int aSendInterval,
            // Name of the job invoking this method
            string aJobName,
            string aParameterListName);

        /// <summary>
        /// Reads entries of a named list in pages, with start and count supplied by the caller. How
        /// the implementation treats out-of-range values is not fixed here.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        ParameterListEntry[] GetParameterListEntries(string aParameterListName, int start, int count);

        /// <summary>
        /// Identifies its target by parameter-list name rather than by the int that AddSubscription
        /// returns.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        VariantData[] AddParameterToSubscription(
            string aParameterListName,
            string aParameterName,
            int aParameterType,
            int aSendBehavior);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int RemoveSubscription(string aJobName, string aListeningUri);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        string GetParameterValue(string aParameterName, int aParameterType);

        /// <summary>
        /// Both setters share a signature and a fault type. Each is two-way, so even the
        /// non-synchronous form makes the caller wait for the service's int reply.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateForgetException))]
        int SetParameterValue(string aParameterId, int aParameterType, string aParameterValue);

        [FaultContract(typeof(InvalidStateForgetException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int SetParameterValueSynchronous(string aParameterId, int aParameterType, string aParameterValue);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int GetNewLockId();

        /// <summary>
        /// One of the three operations allowed to open the session, so a new channel can start with
        /// a health check through this call.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
        AliveData GetServerAliveData();

        /// <summary>
        /// One-way, so the call returns before any resend happens and the caller cannot tell
        /// whether the job name was found.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void ResendJob(string aJobName);

        /// <summary>
        /// Also initiating, so a fresh channel may open with this call.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
        double ConvertTemperature(double aIn);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void ResendParameterValue(string aParameterId, int aParameterType);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        long SetException(ExceptionData aException);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void traceParameter(string aParameterId, int aParameterType, bool traceOn);

        /// <summary>
        /// The easyGet operations share an (id, location) pair and differ only in their return
        /// type. Each declares InvalidStateRetryException, which a client receives as
        /// FaultException&lt;InvalidStateRetryException&gt; and can catch apart from other faults.
        /// </summary>
        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool easyGetBool(string aid, string alocation);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        int easyGetInt(string aid, string alocation);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        double easyGetDouble(string aid, string alocation);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        string easyGetGString(string aid, string alocation);

        /// <summary>
        /// Adding is one-way, while updating a delayed action is two-way and returns a bool, so
        /// only the update gives the caller a result.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void addMediaAction(MediaAction xa, MediaAction.MediaType type);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool updateDelayedMediaAction(MediaActionUpdate xa, MediaAction.MediaType type);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void manuallyAddEvent(string e, string description, string xmltag, int priority, string data);

        /// <summary>
        /// Returns void but is two-way, so the caller blocks until the service finishes and
        /// service-side exceptions come back as faults. The restart variants below are one-way and
        /// give neither.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        void startScenario(string aScenarioName, string aUserId, string aProfileName, string aClientMasterId);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int getSimulationID();

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void restartScenario(string aUserId, string aClientMasterId);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void restartDebrief(string aScenarioName, string aUserId, string aProfileName, string aClientMasterId, int restartTime);

        /// <summary>
        /// WCF rejects a fault contract on a one-way operation when it loads the contract. This
        /// void operation therefore has to stay two-way to keep its typed fault.
        /// </summary>
        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        void orderVenousBloodTest(int panels, int[] individualLabs);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        MediaAction[] getMedia(MediaAction.MediaType type);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        MediaAction[] getMediaDelayed(MediaAction.MediaType type);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        PendingRFID getCurrentRFIDTag();

        /// <summary>
        /// One-way with six plain ints, so the caller gets no check that the id or values were
        /// accepted.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void setNumericParameter(int numId, int val1, int val2, int val3, int minutes, int trendshape);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void setECG31(EcgAction ecgData);

        /// <summary>
        /// The only ECG operation that returns data. It is two-way and can fault, while the two ECG
        /// setters around it are one-way.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateForgetException))]
        EcgAction syncECGDataStructs(bool running);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void SetWaitEcgData(EcgAction _waitEcgData);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        PatientDescription[] getPatients();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        ModelControlVariable[] getModelControlVariables();

        /// <summary>
        /// Unlike startScenario, starting a patient is one-way, so the caller is not told when or
        /// whether it completed.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void startPatient(string aPatientName, string aProfileName, string aClientMasterId);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void restartPatient(string aClientMasterId);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        DrugAdminInfo[] getDrugAdminInfo();

        /// <summary>
        /// Later changes and endings address an administration by int indexKey rather than by the
        /// DrugAdministration object passed here. Each of the three returns a bool and can fault.
        /// </summary>
        [FaultContract(typeof(InvalidStateForgetException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool administerDrug(DrugAdministration drugAdmin);

        [FaultContract(typeof(InvalidStateForgetException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool endDrugAdministration(int indexKey);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateForgetException))]
        bool changeDrugAdministration(int indexKey, double newRate, double newCapTotal, bool putOnHold);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        InfusionInfo[] getActiveInfusions();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        NebulizerInfo[] getActiveNebulizers();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        DermalInfo[] getActiveDermals();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        ProbableEvent[] getProbableEvents();

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void doProbableEvent(string eventName);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int getElapsedScenarioTime();

        /// <summary>
        /// The data contract serializer sends the List&lt;string&gt; as a plain sequence on the
        /// wire. A generated proxy may therefore expose it as an array, while clients sharing this
        /// interface through a channel factory see a List.
        /// </summary>
        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        List<string> getAuscultationPresets(string category);



        /// <summary>
        /// Trend queries are two-way and can fault, while the start, stop, restart, pause and
        /// resume calls below are one-way.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateForgetException))]
        int getTrendLength(int TrendID);

        [FaultContract(typeof(InvalidStateForgetException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int getTrendPlayedLength(int TrendID);

        [FaultContract(typeof(InvalidStateForgetException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool isTrendRunning(int TrendID);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void startHandler(string handlerName, string path);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void stopHandler(string handlerName, string path);

        /// <summary>
        /// Trend control calls return nothing. A caller that needs their effect must follow up with
        /// isTrendRunning or getRunningTrends.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void startTrend(int TrendID);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void stopTrend(int TrendID);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void restartTrend(int TrendID);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void pauseTrend(int TrendID);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void resumeTrend(int TrendID);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void pauseAllTrends();

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void resumeAllTrends();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int addTrendFromClient(string trendNameFullPath);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool isScenarioUsingNewUserConvention();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool isInAutoModeAndNotStartingScenario();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        bool isBleedingSession();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        string[] getLabReport(string reportType);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        bool removeUnprocessedLabReport(string reportId);

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        string[] getSavedSessionSummaryInfo();

        [FaultContract(typeof(InvalidStateRetryException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        string[] getRunningTrends();

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        string[] getRunningHandlers();

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        string[] getMonitorLayoutNames();

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void setMonitorLayout(string layoutName);

        /// <summary>
        /// Takes the same dataset type as doEvent. This call returns a string and declares the
        /// retry fault, while doEvent returns an int and declares the forget fault.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        string getEventRegistrationData(EventRegistrationDataSet dataset);

        [FaultContract(typeof(InvalidStateForgetException))]
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        int doEvent(EventRegistrationDataSet dataset, string eventType);

        /// <summary>
        /// Takes a path, a recursion flag and a filter string, and returns the matching names as a
        /// string array. Errors reach the caller as the retry fault.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        [FaultContract(typeof(InvalidStateRetryException))]
        string[] getFilesInDirectory(string path, bool recursive, string filter);

        /// <summary>
        /// Both initiating and one-way, so a client can open the session by registering itself
        /// without waiting for a reply.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = true, IsTerminating = false)]
        void registerClientInfo(ClientInfo clientInfo);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        ClientInfo[] getRegisteredClientInfos();

        /// <summary>
        /// Among the Baseboard operations, only the read and BaseboardGetState are two-way. Writes,
        /// state changes and the read timeout are one-way, so errors in them never reach the
        /// caller.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        BaseboardPacket[] BaseboardRead();

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void BaseboardWrite(byte classId, byte msgId, byte[] data);

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void BaseboardSetState(uint state, bool enable);

        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        uint BaseboardGetState();

        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void BaseboardSetReadTimeout(int timeout);

        /// <summary>
        /// One-way, so an unknown id is not reported back to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false, IsTerminating = false)]
        void ChangeLogMarker(string id, int marker, int wording);

        /// <summary>
        /// Returns the time as a string, whereas SetServerTime takes DateTime values, so the caller
        /// must parse the result.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        string GetServerTime();
    } // End of the contract
}
