/*
 * Watches for USB disks and, when one appears, hands its drive path to each registered config
 * item, then ejects the disk and restarts the machine if the items ask for it. ConfigManager owns
 * the items, a NetworkConfigManager loaded from the current adapters and a LogCollectorManager. It
 * runs their startup checks once in its constructor and afterwards reacts to DiskDetector's
 * DiskArrived event. Item results are bit flags that are OR-ed together: BaseConfigWritten ejects
 * the disk and RebootNeeded also restarts. Restarts go through EWF, which runs EWFMGR.exe to
 * commit or enable the write filter before shutdown.exe reboots and the process exits.
 * NetworkConfigManager writes the computer name and adapter settings as XML to
 * BaseNetworkConfig.xml on the disk and can read such a file back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.IO;
using System.Xml;
using System.Runtime;
using System.Reflection;
using System.Threading;
using UpdateService.Library;
using Wifi.Library;
using System.Runtime.Remoting.Messaging;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Media;
using UpdateService;

namespace NetworkConfig{
    /// <summary>
    /// Items are kept in list order, so startup checks and disk handling visit the network item
    /// before the log collector.
    /// </summary>
    class ConfigManager : IDisposable {
        /// <summary>
        /// Created as a field initializer, so the WMI watcher is already running before the
        /// constructor body; arrivals before DiskArriveCheck is attached raise nothing, because the
        /// detector only fires when its event has a handler.
        /// </summary>
        DiskDetector diskDetector = new DiskDetector();
        List<IConfigItem> configItems = new List<IConfigItem>();
        
        public ConfigManager() {
            
            NetworkConfigManager NConfig = new NetworkConfigManager();
            // Fills the adapter table before any check runs; without it, a profile written by
            // StartUpCheck or DiskArrived would list no adapters.
            NConfig.ImportConfigFromHW();
            configItems.Add(NConfig);

            LogCollectorManager incidentReporter = new LogCollectorManager();
            configItems.Add(incidentReporter);
            
            //Init and start
            StartUpCheck();

            // Attached only after StartUpCheck has finished; if that check restarts the machine,
            // the process exits and this line is not reached.
            diskDetector.DiskArrived += new DiskDetectorEventHandler(DiskArriveCheck);
        }

        /// <summary>
        /// Stops only the disk watcher, and any exception while stopping is swallowed so disposal
        /// does not throw.
        /// </summary>
        public void Dispose() {
            try {
                if (diskDetector != null) {
                    diskDetector.Dispose();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns true once ipconfig has been started, whether or not it finishes within the
        /// 10-second wait; false only if starting or waiting throws.
        /// </summary>
        private static bool IPConfigRelease()
        {
            try
            {
                Process p = new Process();
                p.EnableRaisingEvents = false;
                p.StartInfo.FileName = "ipconfig.exe";
                p.StartInfo.Arguments = "/release";
                p.Start();
                p.WaitForExit(10000); // Wait 10 secs for message to be send
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Does not return, because EWF.Restart ends the process. When the write filter is on, a
        /// commit of its overlay is requested first; when it is off, it is switched on for the next
        /// boot.
        /// </summary>
        public static void Restart()
        {
            IPConfigRelease(); // Send DHCP Release message before restart

            if (EWF.Get().IsEnabled()) {
                EWF.Get().SetCommit();
            }
            else {
                EWF.Get().Enable();
            }
            EWF.Get().Restart();
        }

        /// <summary>
        /// Every item is checked even after one has asked for a restart, so all startup work is
        /// done before the single restart at the end.
        /// </summary>
        private void StartUpCheck() {

            bool dorestart = false;

            foreach (IConfigItem ci in this.configItems) {
                if (ci.StartUpCheck()) {
                    dorestart = true;
                }
            }
            if (dorestart) {
                Restart();
            }

        }

        /// <summary>
        /// Each item's flags are OR-ed into ret. Example: the network item returns
        /// BaseConfigWritten (0x2) and the log collector 0, so ret is 0x2; the USB volume is
        /// ejected and no restart happens.
        /// </summary>
        private void DiskArriveCheck(object sender, DiskDetectorEventArgs ev ) {
            int cfgret = 0;
            int ret = 0;
            foreach (IConfigItem ci in configItems)
            {
                // ev.Drive is a bare drive name such as E:, so items receive E:/ and can append
                // file names directly.
                if ((cfgret = ci.DiskArrived(ev.Drive + @"/")) != 0)
                {
                    ret |= cfgret;
                }
            }

            // Either bit ejects the disk. Only RebootNeeded restarts the machine.
            if ((ret & (NetworkConfigManager.RebootNeeded | NetworkConfigManager.BaseConfigWritten)) != 0)
            {
                UsbEject.Library.VolumeDeviceClass volumes = new UsbEject.Library.VolumeDeviceClass();
                // Only USB volumes whose logical drive equals the arrived drive are ejected, and a
                // 3-second pause follows each matching eject, before any restart below.
                foreach (UsbEject.Library.Volume v in volumes.Devices)
                {
                    if (v.IsUsb)
                    {
                        if (v.LogicalDrive == ev.Drive)
                        {
                            string err = v.Eject(true);
                            Thread.Sleep(3000);
                        }
                    }
                }
                if ((ret & NetworkConfigManager.RebootNeeded) != 0)
                {
                    Restart();
                }
            }

            // The ding plays for every arrival, whether or not anything was written or ejected;
            // after a restart call it is not reached because the process has exited.
            PlayDings(1);
        }
        /// <summary>
        /// Lower-case so TranslateSoundPath can compare them with a lower-cased input.
        /// </summary>
        const string DingPath = @"c:\windows\media\ding.wav";
        const string ChimesPath = @"c:\windows\media\chimes.wav";

        /// <summary>
        /// The loop is do-while, so at least one ding plays even when count is 0 or negative; each
        /// ding waits one second first, so a count of 3 takes about three seconds before the last
        /// one starts.
        /// </summary>
        public static void PlayDings(int count)
        {
            do
            {
                Thread.Sleep(1000); // Wait for device to boot up
                PlaySound(DingPath);
                count--;
            } while (count > 0);
        }

        /// <summary>
        /// Directory of the entry assembly, looked up on first use and reused after that.
        /// </summary>
        private static string exepath;

        /// <summary>
        /// The two fixed Windows media paths are redirected to copies next to the executable. Any
        /// other path is returned as given.
        /// </summary>
        private static string TranslateSoundPath(string _path)
		{
            if (exepath == null)
            {
                exepath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }

			string newpath = _path;
			// The input is lower-cased before comparing, so C:\Windows\Media\Ding.wav also maps to
			// ding.wav beside the executable; any path that is not redirected is returned in its
			// original case.
			string lowerpath = _path.ToLowerInvariant();
			if (lowerpath == ChimesPath)
			{
				newpath = exepath + Path.DirectorySeparatorChar + "chimes.wav";
			}
            else if (lowerpath == DingPath)
            {
                newpath = exepath + Path.DirectorySeparatorChar + "ding.wav";
            }
                
			return newpath;
		}

		/// <summary>
		/// Returns false for a null or empty path, for a file that is missing after translation, or
		/// for any exception while starting playback.
		/// </summary>
		public static bool PlaySound(string _path)
		{
			try
			{
                if (string.IsNullOrEmpty(_path))
                {
                    return false;
                }
                string path = TranslateSoundPath(_path);
                if (!File.Exists(path))
                {
                    return false;
                }
                // Major version 6 and above selects WASAPISoundPlayer; older versions use
                // System.Media.SoundPlayer, whose Play call returns without waiting for the sound
                // to end.
                if (Environment.OSVersion.Version.Major >= 6)
				{
                    WASAPISoundPlayer.Play(path);
				}
				else
				{
                    SoundPlayer sp = new SoundPlayer(path);
                    sp.Play();
				}
			}
			catch (Exception)
			{
                return false;
			}
		    return true;
        }
    }

    /// <summary>
    /// Drive holds the logical drive name from the WMI Dependent reference, such as E:, without a
    /// trailing separator.
    /// </summary>
    public class DiskDetectorEventArgs : EventArgs { 
        public string Drive;

        public DiskDetectorEventArgs(string aDrive)
        {
            this.Drive = aDrive;
        }
    }

    class DiskDetector : IDisposable {
        ManagementEventWatcher w = null;
        public event DiskDetectorEventHandler DiskArrived = null;

        /// <summary>
        /// Polls WMI every 3 seconds for any operation on a disk-to-partition association;
        /// HandleEventWatcherEvent keeps only creations. If setup throws, the message goes to the
        /// console and no events are delivered.
        /// </summary>
        public DiskDetector() {
            try {
                WqlEventQuery q = new WqlEventQuery();
                q.EventClassName = "__InstanceOperationEvent";
                q.WithinInterval = new TimeSpan(0, 0, 3);
                q.Condition = "TargetInstance ISA 'Win32_DiskDriveToDiskPartition' ";
                w = new ManagementEventWatcher(q);
                w.EventArrived += new EventArrivedEventHandler(HandleEventWatcherEvent);
                w.Start();
            }
            catch (Exception ex) {
                Console.WriteLine("Failed to listen to drive changes" + ex.Message);
            }
        }
        public void Dispose() {
            try {
                if (w != null) {
                    w.Stop();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Checks each logical disk that sits on a partition, in WMI enumeration order, and returns
        /// the first root such as E:/ that contains FileName; an empty string means no drive had
        /// it.
        /// </summary>
        public static string FindDriveForFile(string FileName)
        {
            string DriveString;
            FileInfo theFile = null;

            ManagementObjectSearcher LogicalToPartition = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");
            foreach (ManagementObject Partition in LogicalToPartition.Get())
            {
                theFile = null;
                DriveString = GetValueInQuotes(Partition["Dependent"].ToString()) + @"/";
                theFile = new FileInfo(DriveString + FileName);
                if (theFile.Exists)
                {
                    return DriveString;
                }
            }
            return "";
        }

        /// <summary>
        /// Example: Win32_LogicalDisk.DeviceID="E:" puts firstQuote just past the first quote and
        /// lastQuote on the next one, returning E:. With no quote at all, IndexOf gives -1, so
        /// firstQuote is 0, lastQuote is -1 and the result is empty.
        /// </summary>
        static string GetValueInQuotes(string inValue)
        {
            int firstQuote = 0;
            int lastQuote = 0;

            // First Quote in the string
            firstQuote = inValue.IndexOf("\"") + 1;

            // Last Quote in the string
            lastQuote = inValue.IndexOf("\"", firstQuote);

            // Check whether the first and Last Quote where found
            if (firstQuote < lastQuote)
            {
                // Return the string with the Quotes removed
                return inValue.Substring(firstQuote, lastQuote - firstQuote);
            }
            else
            {
                // Return an empty string if there where no quotes found
                return "";
            }
        }

        /// <summary>
        /// Maps a new disk-to-partition link to a drive letter: the link's Dependent, which is the
        /// partition, is matched against the Antecedent of each logical-disk-to-partition link,
        /// whose Dependent holds the quoted drive name.
        /// </summary>
        public void HandleEventWatcherEvent(object sender, EventArrivedEventArgs e) {
            ManagementBaseObject x = e.NewEvent;

            if (x.ClassPath.ClassName == "__InstanceCreationEvent") {
                
                x = (ManagementBaseObject)x["TargetInstance"];
                
                string DrivePartitionPath = x.Properties["Dependent"].Value.ToString();

                ManagementObjectSearcher logicaldisk_2_partition = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");
                foreach (ManagementObject partition in logicaldisk_2_partition.Get()) {
                    if (DrivePartitionPath.Equals(partition.Properties["Antecedent"].Value.ToString())) {
                        // Splitting on double quotes leaves the drive name at index 1, so
                        // DeviceID="E:" yields E:.
                        string driveletter = partition["Dependent"].ToString().Split(new char[] { '\"' })[1];
                        if (DiskArrived != null) {
                            DiskArrived(this, new DiskDetectorEventArgs(driveletter));
                        }
                        // Stops at the first logical disk found on the partition, so each creation
                        // event raises DiskArrived at most once.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One shared instance is created on the first Get; its error list collects failures from every
    /// EWFMGR call until it is read through Errors.
    /// </summary>
    public class EWF {
        static EWF ewf;
        public static EWF Get() {
            if (ewf == null) {
                ewf = new EWF();
            }
            return ewf;
        }

        List<string> errors = new List<string>();

        private EWF() { }

        /// <summary>
        /// Reading drains the list, so each read returns only the errors gathered since the
        /// previous read.
        /// </summary>
        public string[] Errors {
            get {
                string[] errs = errors.ToArray();
                errors.Clear();
                return errs;
            }
        }
        /// <summary>
        /// Reads all of EWFMGR's output for drive c: before waiting for exit, and reports enabled
        /// when ENABLED appears anywhere in it. If EWFMGR cannot be run, the output stays empty, so
        /// the result is false and an error is recorded.
        /// </summary>
        public bool IsEnabled() {
            Process p = new Process();
            string output = "";
            p.EnableRaisingEvents = false;
            p.StartInfo.FileName = "EWFMGR.exe";
            p.StartInfo.Arguments = "c:";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            try {
                p.Start();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            catch (Exception ex) {
                errors.Add("IsEnabled, Could not run EWFMGR: " + ex.ToString());
            }
            return output.Contains("ENABLED");
        }
        public void Enable() {
            SetEnable(true);
        }
        public void Disable() {
            SetEnable(false);
        }
        /// <summary>
        /// Only a failure to start or wait for EWFMGR is recorded; its output and exit code are not
        /// examined.
        /// </summary>
        private void SetEnable(bool state) {
            Process p = new Process();
            p.EnableRaisingEvents = false;
            p.StartInfo.FileName = "EWFMGR.exe";
            if (state) {
                p.StartInfo.Arguments = "c: -ENABLE";
            }
            else {
                p.StartInfo.Arguments = "c: -DISABLE";
            }
            try {
                p.Start();
                p.WaitForExit();
            }
            catch (Exception ex) {
                errors.Add("Could not run EWFMGR.exe " + p.StartInfo.Arguments + ": " + ex.ToString());
            }

        }
        public void SetCommit() {
            Process p = new Process();
            p.EnableRaisingEvents = false;
            p.StartInfo.FileName = "EWFMGR.exe";
            p.StartInfo.Arguments = "c: -COMMIT";
            try {
                p.Start();
                p.WaitForExit();
            }
            catch (Exception ex) {
                errors.Add("Could not run EWFMGR.exe " + p.StartInfo.Arguments + ": " + ex.ToString());
            }
        }
        /// <summary>
        /// Waits for shutdown.exe to schedule a forced reboot with a 5-second delay, then ends this
        /// process with exit code 0, so callers never regain control.
        /// </summary>
        public void Restart() {
            Process p = new Process();
            p.EnableRaisingEvents = false;
            p.StartInfo.FileName = "shutdown.exe";
            p.StartInfo.Arguments = "-f -r -t 5";
            p.Start();
            p.WaitForExit();
            Environment.Exit(0);
        }
        /// <summary>
        /// Unlike Restart, this exits without waiting for shutdown.exe and leaves the 10-second
        /// power-off to proceed on its own.
        /// </summary>
        public void ShutDown() {
            Process p = new Process();
            p.EnableRaisingEvents = false;
            p.StartInfo.FileName = "shutdown.exe";
            p.StartInfo.Arguments = "-s -t 10";
            p.Start();
            Environment.Exit(0);
        }
    }

    public class NetworkConfigManager : IDisposable, IConfigItem {
        #region Public members

        /// <summary>
        /// Bit flags returned from DiskArrived and combined with OR by ConfigManager; both set
        /// gives 0x3.
        /// </summary>
        public const int RebootNeeded = 0x1;
        public const int BaseConfigWritten = 0x2;

        const string BaseConfig = "BaseNetworkConfig.xml";
        /// <summary>
        /// Shared by all instances: the name last read from or written to the system, so later
        /// instances skip the lookup and ApplyConfig only renames when the name changes.
        /// </summary>
        static string lastSetComputerName;

        public string ComputerName { get; private set; }

        /// <summary>
        /// Builds a new array in dictionary enumeration order, so changing the array does not
        /// change the table, although the Nic objects themselves are shared.
        /// </summary>
        public Nic[] Nics {
            get {
                Nic[] retval = new Nic[nics.Count];
                int i = 0;
                foreach (KeyValuePair<string, Nic> x in nics) {
                    retval[i] = x.Value;
                    i++;
                }
                return retval;
            }
        }
        public string[] Errors {
            get {
                string[] errs = errors.ToArray();
                errors.Clear();
                return errs;
            }
        }

        /// <summary>
        /// Keyed by adapter caption; ImportConfigFromHW rebuilds it from scratch each time.
        /// </summary>
        Dictionary<string, Nic> nics = new Dictionary<string, Nic>();
        List<string> errors = new List<string>();

        /// <summary>
        /// Only the first instance queries the DNS computer name; later ones reuse the cached
        /// static value.
        /// </summary>
        public NetworkConfigManager() {
            if (lastSetComputerName == null) {
                SystemInformation.GetDnsComputerName(out lastSetComputerName);
            }
            ComputerName = lastSetComputerName;
        }

        public void Dispose() {
        }

        #endregion
        #region Private members

        #region IConfigManager Members
        // Called from parent at startup to check if this Config Module needs action.
        public bool StartUpCheck() {
            // ret is never set, so this item never asks for a restart at startup; finding
            // BaseNetworkConfig.xml on a drive only rewrites it with the current settings.
            bool ret = false;
            string DrivePath = DiskDetector.FindDriveForFile(BaseConfig);
            if (DrivePath != "") {
                DiskArrived(DrivePath);
            }
            return ret;
        }
        /// <summary>
        /// Replaces any existing BaseNetworkConfig.xml at the drive root with a fresh profile built
        /// from the current nics and returns BaseConfigWritten, so ConfigManager ejects the disk.
        /// Exceptions from the delete or the write are not caught here.
        /// </summary>
        public int DiskArrived(string DrivePath) {
            int retval = 0;

            //Delete old file and write new config
            FileInfo Original = new FileInfo(DrivePath + BaseConfig);
            if (Original.Exists) {
                Original.Delete();
            }
            SaveNewProfile(Original.FullName);
            retval |= NetworkConfigManager.BaseConfigWritten;

            return retval;
        }

        #endregion

        /// <summary>
        /// Writes the root element, the computer name and one section per adapter through
        /// Nic.ExportCompleteProfile; the XML declaration goes in as raw text before the root.
        /// </summary>
        private void ExportCompleteProfile(XmlWriter xw) {
            xw.WriteRaw("<?xml version=\"1.0\"?>");
            xw.WriteStartElement("ComputerConfiguration");
            xw.WriteElementString("ComputerName", ComputerName);
            foreach (KeyValuePair<string, Nic> x in nics) {
                x.Value.ExportCompleteProfile(xw);
            }
            xw.WriteEndElement();
        }
        /// <summary>
        /// On failure an error is recorded and whatever was written so far is returned; on success
        /// the writer is closed first so all buffered XML reaches the StringWriter.
        /// </summary>
        public string ExportCompleteProfile() {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            try {
                writer.Formatting = Formatting.Indented;
                ExportCompleteProfile(writer);
                writer.Close();
            }
            catch (Exception ex) {
                errors.Add("Error in export complete profile. Error: " + ex.ToString());
            }
            return stringWriter.ToString();
        }
        /// <summary>
        /// Creates or overwrites the file at FilePath; exceptions pass to the caller.
        /// </summary>
        public void SaveNewProfile(string FilePath) {
            StreamWriter sw = new StreamWriter(FilePath);
            sw.Write(CreateNewProfile());
            sw.Close();
        }
        /// <summary>
        /// Same layout as ExportCompleteProfile, but each adapter writes its section through
        /// Nic.CreateNewProfile, and errors go to the caller instead of the error list.
        /// </summary>
        public string CreateNewProfile() {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.Formatting = Formatting.Indented;
            writer.WriteRaw("<?xml version=\"1.0\"?>");
            writer.WriteStartElement("ComputerConfiguration");
            writer.WriteElementString("ComputerName", ComputerName);
            foreach (KeyValuePair<string, Nic> x in nics) {
                x.Value.CreateNewProfile(writer);
            }
            writer.WriteEndElement();
            writer.Close();
            return stringWriter.ToString();
        }
        /// <summary>
        /// DrivePath must end with a separator: E:/ gives E:/BaseNetworkConfig.xml.
        /// </summary>
        public void SaveNewProfileFile(string DrivePath) {
            string Config;
            StreamWriter sw = null;

            Config = CreateNewProfile();

            sw = new StreamWriter(DrivePath + BaseConfig);
            sw.Write(Config);
            sw.Close();
        }
        /// <summary>
        /// Expects a ComputerConfiguration root holding ComputerName and any number of
        /// NetworkConfig elements, each starting with PartOfCaptionName followed by settings that
        /// the matched Nic reads; other elements are skipped. The adapter table is re-read from
        /// hardware first so matching uses the adapters present now.
        /// </summary>
        public void ApplyConfig(string ProfilePath) {
            bool FoundMatch = false;
            StreamReader srXML = new StreamReader(ProfilePath);
            XmlReader r = XmlReader.Create(srXML);
            string PartOfName = "";
            try {
                ImportConfigFromHW();
                r.ReadStartElement("ComputerConfiguration");
                while (r.IsStartElement()) {
                    switch (r.Name) {
                        case "ComputerName":
                            ComputerName = r.ReadElementString();
                            // The system name is changed only when it differs from the last one
                            // set or read, so applying the same file twice renames the machine
                            // once.
                            if (ComputerName != lastSetComputerName) {
                                lastSetComputerName = ComputerName;
                                SystemInformation.SetDnsComputerName(lastSetComputerName);
                            }
                            break;

                        case "NetworkConfig":
                            r.ReadStartElement();
                            PartOfName = r.ReadElementString("PartOfCaptionName");
                            FoundMatch = false;
                            foreach (KeyValuePair<string, Nic> x in nics) {
                                // Matching is by substring and the first hit in dictionary order
                                // wins: PartOfCaptionName Ethernet picks the first caption
                                // containing Ethernet, and an empty PartOfCaptionName matches the
                                // first adapter enumerated.
                                if (x.Key.Contains(PartOfName)) {
                                    //Found the right interface to input the config
                                    x.Value.ApplyConfig(r);
                                    FoundMatch = true;
                                    // Drains the matched Nic's errors into this manager's list
                                    // after each apply.
                                    errors.AddRange(x.Value.Errors);
                                    break;
                                }
                            }
                            // An adapter that is not on this machine: its settings are passed over.
                            if (!FoundMatch) {
                                while (r.IsStartElement()) {
                                    r.Skip();
                                }
                            }
                            // Consumes the NetworkConfig end tag so the loop continues with the
                            // next sibling element.
                            r.ReadEndElement();
                            break;

                        default:
                            r.Skip();
                            break;
                    }
                }
                r.ReadEndElement();
            }
            catch (Exception ex) {
                // Any exception stops processing of the rest of the file, and settings applied
                // before it stay in effect.
                errors.Add("ConfigManager results: ");
                errors.Add("Error in apply config. Error: " + ex.ToString());
            }
            finally {
                if (srXML != null) {
                    srXML.Close();
                }
            }

        }
        #endregion

        /// <summary>
        /// Only IP-enabled adapter configurations become Nic entries. A Nic that fails to build is
        /// logged, with its caption if known, and skipped so the remaining adapters still load; a
        /// failure of the WMI query itself leaves the table empty or partly filled.
        /// </summary>
        public void ImportConfigFromHW() {
            try {
                nics.Clear();
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc) {
                    if ((bool)mo["ipEnabled"] == true) {
                        Nic nic = null;
                        try {
                            nic = new Nic(mo);
                            // Duplicate captions are ignored, keeping the first adapter seen.
                            if (!nics.ContainsKey(nic.Caption)) {
                                nics.Add(nic.Caption, nic);
                            }
                        }
                        catch (Exception ex) {

                            string key = (nic == null) ? "<cant get caption>" : nic.Caption;
                            string message = "Error in ImportConfigFromHW. Error: " + ex.ToString() + " \"" + key + "\" ";

                            errors.Add(message);

                            Trace.WriteLine(message);
                        }
                    }
                }
            }
            catch (Exception ex) {

                string message = "Error in ImportConfigFromHW. Exception: " + ex.ToString();

                errors.Add(message);
                Trace.WriteLine(message);
            }
        }

        /// <summary>
        /// Restarts every network device whose description matches exactly, not just the first, and
        /// returns true if at least one was restarted.
        /// </summary>
        public static bool RestartNetAdapterDeviceDriver(string description) {
            Wifi.Library.NetAdapterDeviceClass netDevices = new NetAdapterDeviceClass();

            bool result = false;
            foreach (UpdateService.Library.Device x in netDevices.DevicesByDevice) {
                if (x.Description == description) {
                    x.Restart();
                    result = true;
                }
            }

            return result;
        }

    }// class
}
