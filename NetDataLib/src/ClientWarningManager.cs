/*
 * Collects log reports from anywhere in the process into one shared ClientWarningManager, reached
 * through get(), which holds a single lazily created ClientWarningWriter. Every public report
 * method passes its data to Report. Report stamps the local time, priority, warning name and
 * number, text, stack data and destination into an ExceptionData, tags it with the writer's
 * application description and hands it to the writer. The static Get…String helpers turn a stored
 * ExceptionData back into text columns. ParameterLogger, switched on by an app setting, logs
 * parameter-list arrivals through the same path.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace NetDataLib
{
    /// <summary>
    /// Process-wide reporter: each report becomes an ExceptionData that ClientWarningWriter appends to
    /// the local log file. The warning and priority ids may be of any enum type (the native host passes
    /// its own); only their names and numbers are kept.
    /// </summary>
    public class ClientWarningManager
    {
        /// <summary>
        /// Guards both the singleton and the writer creation, so concurrent first calls never
        /// create two of either.
        /// </summary>
        private static readonly object sLock = new object();
        /// <summary>
        /// Created on the first get() and never replaced afterwards.
        /// </summary>
        private static ClientWarningManager sThis;
        /// <summary>
        /// Null until initialize or the first report; from then on every report shares this writer.
        /// </summary>
        private ClientWarningWriter mWriter;

        public static ClientWarningManager get()
        {
            lock (sLock)
            {
                if (sThis == null)
                    sThis = new ClientWarningManager();
                return sThis;
            }
        }

        /// <summary>Opens the log file. Reports made before this open it on their first use.</summary>
        public void initialize(bool isServer)
        {
            // Creating the writer here opens the log at startup instead of at the first report.
            GetWriter();
        }

        private ClientWarningWriter GetWriter()
        {
            lock (sLock)
            {
                if (mWriter == null)
                    mWriter = new ClientWarningWriter();
                return mWriter;
            }
        }

        private void Report(ExceptionData.prio_enum aPrio, Enum aWarning, string aParameters, string aTargetSite, string aStackTrace, string aDestination)
        {
            ExceptionData data = new ExceptionData();
            data.mDateTime = DateTime.Now;
            data.mPriority = aPrio;
            // Keeps both the number and the name: a warning value numbered 7 gives mWarningId 7
            // and mWarning its name. Without a warning these stay 0 and null, and GetWarningString
            // then prints the parameters alone.
            data.mWarningId = aWarning == null ? 0 : Convert.ToInt32(aWarning);
            data.mWarning = aWarning == null ? null : aWarning.ToString();
            data.mParameters = aParameters;
            data.mTargetSite = aTargetSite;
            data.mStackTrace = aStackTrace;
            data.mDestination = aDestination;
            // The writer is fetched here as well, so reports made before initialize still reach
            // the log.
            ClientWarningWriter writer = GetWriter();
            data.mSource = writer.ApplicationDescription;
            writer.AddData(data);
        }

        public void addDataToLocalLog(string aText)
        {
            // Writes the text as a plain info entry with no warning id, stack or destination.
            Report(ExceptionData.prio_enum.PRIO_0_INFO, null, aText, null, null, null);
        }

        public void reportTrace(string aText)
        {
            Report(ExceptionData.prio_enum.PRIO_0_INFO, null, aText, null, null, null);
        }

        public void reportError(string aText)
        {
            // With no exception available, the stack of the current call is recorded, with the
            // reportError frame included.
            Report(ExceptionData.prio_enum.PRIO_3_ERROR, null, aText, null, Environment.StackTrace, null);
        }

        public void reportException(string aText)
        {
            Report(ExceptionData.prio_enum.PRIO_3_ERROR, null, aText, null, Environment.StackTrace, null);
        }

        public void reportException(Exception e)
        {
            reportException(e, null);
        }

        public void reportException(Exception e, string aText)
        {
            // Example: an IOException with message "Disk full" and aText "Save" gives "Save -
            // IOException: Disk full"; without aText it gives "IOException: Disk full". This
            // overload stores the exception's own stack, not the caller's.
            string text = aText == null ? e.GetType().Name + ": " + e.Message : aText + " - " + e.GetType().Name + ": " + e.Message;
            Report(ExceptionData.prio_enum.PRIO_3_ERROR, null, text, e.TargetSite == null ? null : e.TargetSite.ToString(), e.StackTrace, null);
        }

        public void reportWarning(Enum aWarning, string aParameters)
        {
            Report(ExceptionData.prio_enum.PRIO_1_WARNING, aWarning, aParameters, null, null, null);
        }

        public void reportWarning(Enum aWarning, string aParameters, string aTargetSite, string aStackTrace, string aDestination)
        {
            Report(ExceptionData.prio_enum.PRIO_1_WARNING, aWarning, aParameters, aTargetSite, aStackTrace, aDestination);
        }

        public void reportWarning(Enum aWarning, string aParameters, string aTargetSite, string aStackTrace, string aDestination, Enum aPrio)
        {
            // The priority is converted by number: any enum value of 3 reports as PRIO_3_ERROR.
            // Numbers outside 0–4 are kept as they are, and GetPrioString shows them as Fatal.
            Report((ExceptionData.prio_enum)Convert.ToInt32(aPrio), aWarning, aParameters, aTargetSite, aStackTrace, aDestination);
        }

        /// <summary>The same as reportWarning, made on a pool thread so that the caller never waits.</summary>
        public void reportThreadedWarning(Enum aWarning, string aParameters, string aTargetSite, string aStackTrace, string aDestination, Enum aPrio)
        {
            // The report runs later on the pool thread, so its time stamp is taken when the pool
            // thread gets to it, not at the call.
            ThreadPool.QueueUserWorkItem(state => reportWarning(aWarning, aParameters, aTargetSite, aStackTrace, aDestination, aPrio));
        }

        public static string GetPrioString(ExceptionData aData)
        {
            // The default branch covers PRIO_4_FATAL and any number outside the enum.
            switch (aData.mPriority)
            {
                case ExceptionData.prio_enum.PRIO_0_INFO: return "Info";
                case ExceptionData.prio_enum.PRIO_1_WARNING: return "Warning";
                case ExceptionData.prio_enum.PRIO_2_DEBUG: return "Debug";
                case ExceptionData.prio_enum.PRIO_3_ERROR: return "Error";
                default: return "Fatal";
            }
        }

        public static string GetWarningString(ExceptionData aData)
        {
            // Example: warning "Timeout", id 12, parameters "port 5" and destination "srv" give
            // "Timeout (12): port 5 -> srv".
            string text = aData.mWarning == null ? aData.mParameters : aData.mWarning + " (" + aData.mWarningId + "): " + aData.mParameters;
            if (!String.IsNullOrEmpty(aData.mDestination))
                text += " -> " + aData.mDestination;
            return text;
        }

        public static string GetSourceString(ExceptionData aData)
        {
            return aData.mSource;
        }

        public static string GetStackString(ExceptionData aData)
        {
            // A known target site goes on its own line above the stack trace.
            return String.IsNullOrEmpty(aData.mTargetSite) ? aData.mStackTrace : aData.mTargetSite + Environment.NewLine + aData.mStackTrace;
        }
    }

    /// <summary>Traces each change of a received parameter list when the app setting LogParameterLists is true.</summary>
    public class ParameterLogger
    {
        /// <summary>
        /// Created together with the class, so the setting is read once per process, and later
        /// edits to the config file have no effect.
        /// </summary>
        private static readonly ParameterLogger sThis = new ParameterLogger();
        /// <summary>
        /// Only the exact lowercase text "true" enables logging; a missing setting leaves it off.
        /// </summary>
        private readonly bool mEnabled = System.Configuration.ConfigurationManager.AppSettings["LogParameterLists"] == "true";

        public static ParameterLogger Get()
        {
            return sThis;
        }

        public void OnParameterListChanged(JobData aJobData)
        {
            // Logs the job's name and its receive counter as they stand at the time of the call.
            if (mEnabled)
                ClientWarningManager.get().addDataToLocalLog("Parameter list " + aJobData.mName + " received, count " + aJobData.mReceiveCounter);
        }
    }
}
