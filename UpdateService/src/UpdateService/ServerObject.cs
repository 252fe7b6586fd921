/*
 * Exposes the update service to remote clients; as a MarshalByRefObject its methods are called
 * through remoting. Module work goes through one selected device. SetModule picks it, and every
 * later device call checks the selection, turns exceptions into m_lastError and returns false or
 * null, so a client reads getLastError after a failed call. Channel calls are handed to one static
 * ChangeChannelState shared by every instance, which keeps its timers running after the call
 * returns. Other methods reboot, commit disk changes, manage network presets in a shared folder,
 * read installed versions from the registry and echo data for speed tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;


// Serverobjektet er den publiserte delen som klienten kan bryte med (få tilgang til). Grensesnittet mot baseboardet er også samordnet i denne klassen.

namespace UpdateService
{
    public class ServerObject : MarshalByRefObject
    {
        /// <summary>
        /// Static, so it is shared by every instance; abortOperations sets it and SetModule clears
        /// it.
        /// </summary>
        public static bool abortedOperations;

        private ActiveDevice m_ActiveDevice;
        /// <summary>
        /// Built by the first instance and reused by every later one, so a set or a cycle started
        /// through one call can be confirmed or cancelled through another.
        /// </summary>
        private static ChangeChannelState changeChannelState;
        private string m_lastError;

        public void abortOperations()
        {
            abortedOperations = true;
        }

        public ServerObject()
        {
            if (changeChannelState == null)
                changeChannelState = new ChangeChannelState();

            // All four settings must be present and well formed, because a missing or malformed
            // one makes the constructor throw.
            m_IPAdress = IPAddress.Parse(ConfigurationManager.AppSettings.Get("BaseBoardIP"));
            m_MainPort = int.Parse(ConfigurationManager.AppSettings.Get("BaseBoardMainPort"));
            m_ServicePort = int.Parse(ConfigurationManager.AppSettings.Get("BaseBoardServicePort"));
            m_BootLoaderPort = int.Parse(ConfigurationManager.AppSettings.Get("BaseBoardBootloaderPort"));
            // No device is selected until SetModule succeeds.
            m_ModuleSelected = false;
        }

        public void setBaseBoardFileSize(long filesize)
        {
            if (m_ModuleSelected)
            {

                try
                {
                    Type type = m_ActiveDevice.GetType();
                    // The method is found by name at run time, so a device type without
                    // setFileSize throws, and the message lands in m_lastError.
                    type.InvokeMember("setFileSize", System.Reflection.BindingFlags.InvokeMethod, null, m_ActiveDevice, new object[] { filesize });
                }
                catch (Exception e)
                {
                    m_lastError = e.Message;
                }

            }
        }

        public void rebootBaseBoard()
        {

            try
            {
                // A fresh board connection is made for each reboot, independent of the selected
                // module.
                MainBoard board = new MainBoard(m_IPAdress, m_MainPort, m_ServicePort, m_BootLoaderPort);
                board.Reboot();
            }
            catch (Exception e)
            {
                m_lastError = e.Message;
            }
        }

        public static void killServerApp()
        {
            // Every process with this name is killed; finding none is not an error.
            Process[] procs =  Process.GetProcessesByName("ri_app");
            foreach (Process p in procs)
            {
                p.Kill();
            }
        }


        /// <summary>
        /// reboots SOM computer and moduleboards
        /// </summary>
        public void rebootSOM()
        {
            // The flag is set before anything is stopped.
            Program.UpdateRunning = true;
            killServerApp();
            // The setting is compared exactly, so only the lower-case text true allows the
            // restart.
            if (ConfigurationManager.AppSettings.Get("AllowSOMReboot").Equals("true"))
            {
                // The shutdown command restarts the computer after three seconds, and the
                // baseboard reboot below is sent during that wait.
                System.Diagnostics.Process.Start("Shutdown", "/r /t 3");
            }
            rebootBaseBoard();
        }

        public void setRebootCommitFlag()
        {
            // CreateSubKey opens the key or creates it, and the value is written as a DWORD of 1.
            RegistryKey adbSubKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zalrevel Medical\SimMan3G");
            using(adbSubKey)
            {
                adbSubKey.SetValue("RebootAndCommit", 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// starts installation of software
        /// </summary>
        /// <returns>Name of baseboard being updated</returns>
        public string StartSOMInstall()
        {
            if (m_ModuleSelected)
            {
                try
                {
                    Type type = m_ActiveDevice.GetType();
                    // StartInstall is called by name, so only device types that have it can be
                    // installed; the text of its result is returned.
                    object returnValue = type.InvokeMember("StartInstall", System.Reflection.BindingFlags.InvokeMethod, null, m_ActiveDevice, null);
                    return returnValue.ToString();
                }
                catch (Exception e)
                {
                    m_lastError = e.Message;
                }

            }

            return null;
        }

        private bool m_ModuleSelected;
        private System.Net.IPAddress m_IPAdress;
        private int m_MainPort;
        private int m_ServicePort;
        private int m_BootLoaderPort;

        /// <summary>
        /// Sets the module to be used (updated) in the process
        /// </summary>
        /// <param name="moduleName">Name of the module to be updated</param>
        /// <returns>true if succsess</returns>
        public bool SetModule(string moduleName)
        {
            // Clearing the abort flag here lets a new module's operations run after an earlier
            // abort.
            abortedOperations = false;
            try
            {
                switch (moduleName)
                {
                    case "Baseboard":
                        m_ActiveDevice = new MainBoard(m_IPAdress, m_MainPort, m_ServicePort, m_BootLoaderPort);
                        break;

                    case "DrugEvent":
                        m_ActiveDevice = new NodeDevice(ActiveModule.DrugEvent, m_IPAdress, m_ServicePort);
                        break;

                    case "ValveControl":
                        m_ActiveDevice = new NodeDevice(ActiveModule.ValveControl, m_IPAdress, m_ServicePort);
                        break;
                    case "Headboard":
                        m_ActiveDevice = new NodeDevice(ActiveModule.Headboard, m_IPAdress, m_ServicePort);
                        break;
                    case "Legboard":
                        m_ActiveDevice = new NodeDevice(ActiveModule.LegBoard, m_IPAdress, m_ServicePort);
                        break;

                    case "SOM":
                        m_ActiveDevice = new SOM_installation();
                        break;
                    case "DotNet":
                        m_ActiveDevice = new DotNet_installation();
                        break;
                    case "Compressorboard":
                        m_ActiveDevice = new NodeDevice(ActiveModule.CompressorBoard, m_IPAdress, m_ServicePort);
                        break;
                    case "Pulseboard":
                        m_ActiveDevice = new NodeDevice(ActiveModule.PulseBoard, m_IPAdress, m_ServicePort);
                        break;
                    // An unknown name deselects the module, so later device calls do nothing until
                    // a known name is set.
                    default:
                        m_ModuleSelected = false;
                        return false;
                }

                m_ModuleSelected = true;
                return true;
            }
            catch (Exception e)
            {
                m_ModuleSelected = false;
                // A constructor that throws also deselects, and its stack trace is kept with the
                // message.
                m_lastError = e.Message + e.StackTrace;
            }
            return false;
        }
        public string GetVersion()
        {
            // Like every device call below, this does nothing without a selected module. Failures
            // leave their message in m_lastError and the call returns null or false.
            if (m_ModuleSelected)
            {
                try
                {
                    return m_ActiveDevice.GetVer();
                }
                catch (Exception e)
                {
                    m_lastError = e.Message;
                }
            }
            return null;
        }
        /// <summary>
        /// Sends a flash request to the board to be updated
        /// </summary>
        /// <returns>True if succsess</returns>
        public bool InitializeUpdate()
        {
            if (m_ModuleSelected)
            {
                try
                {
                    return m_ActiveDevice.InitializeUpdate();
                }
                catch (Exception e)
                {
                    m_lastError = e.Message;
                }
            }
            return false;
        }

        public bool EndUpdate()
        {
            if (m_ModuleSelected)
            {
                try
                {
                    return m_ActiveDevice.EndUpdate();
                }
                catch (Exception e)
                {
                    m_lastError = e.Message;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends an end-of-update command to the board to mark the end of the update process.
        /// </summary>
        /// <param name="Crc">CRC-value for the transferred data</param>
        /// <returns>True if sucsess</returns>
        public bool EndUpdate(ushort Crc)
        {
            if (m_ModuleSelected)
            {
                try
                {
                    return m_ActiveDevice.EndUpdate(Crc);
                }
                catch (Exception e)
                {
                    m_lastError = e.Message;
                }
            }
            return false;
        }

        /// <summary>
        /// Send an entire array of data to the active board
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public bool TransferData(byte[] Data)
        {
            if (m_ModuleSelected)
            {
                try
                {
                    return m_ActiveDevice.TransferData(Data);
                }
                catch (Exception e)
                {
                    // This error keeps the most detail: the message, the full text, the stack
                    // trace and any inner exception.
                    m_lastError = e.Message + " ("+ e.ToString() +" / "+ e.StackTrace +")";
                    if (e.InnerException != null)
                        m_lastError += " " + e.InnerException;
                }
            }
            return false;
        }

        public string GetProgressStatus()
        {
            if (m_ModuleSelected)
            {
                try
                {
                    return m_ActiveDevice.GetProgressStatus();
                }
                catch(Exception e)
                {
                    m_lastError = e.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// Disposes the most recent connection made to a main board
        /// </summary>
        public void Disconnect()
        {
            if (m_ModuleSelected)
            {
                // There is no try here, so a failure to disconnect reaches the caller as an
                // exception.
                m_ActiveDevice.Disconnect();
            }
        }

        public string getMyVersion()
        {
            try
            {
                // Returns the version of the running service assembly itself, not of any module.
                var actualVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                return actualVersion.Version.ToString();
            }
            catch (Exception e)
            {
                m_lastError = e.Message;
            }
            return null;
        }
        public string GetBootLoaderVer()
        {
            if (m_ModuleSelected)
            {
                try
                {
                    return m_ActiveDevice.GetBootLoaderVer();
                }
                catch (Exception e)
                {
                    m_lastError = e.Message;
                }
            }
            return null;
        }
        public string getLastError
        {
            get { return m_lastError; }
        }

        /// <summary>
        /// Determim whether EWF drives are active
        /// </summary>
        /// <returns></returns>
        public bool isEWFActive()
        {
            return EwfWrapper.AreEwfActive;
        }

        /// <summary>
        /// Commit changes made since boot
        /// </summary>
        public void EWFCommit()
        {
            EwfWrapper.setCommitFlag();
        }

        #region Network Configuration

        public void SetNetworkConfiguration(string profile)
        {
            var manager = new NetworkConfig.NetworkConfigManager();
            
            // The profile text is written to a temporary file because the manager applies
            // configurations from a path. The finally deletes the file even when applying fails.
            var path = Path.GetTempFileName();
            try
            {
                using (TextWriter tw = new StreamWriter(path))
                    tw.Write(profile);

                manager.ApplyConfig(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private string GetNetworkCofigurationPresetDirectory()
        {
            // The folder sits under the machine-wide application data and is created on first use,
            // so every preset method works on a machine that has no presets yet.
            var directory = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SimMan3G"), "NetworkConfigPresets");

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
             
            return directory;
        }

        private string GetNetworkCofigurationPresetPath(string name)
        {
            // Each character not allowed in a file name becomes an underscore, so Lab/1 is stored
            // as Lab_1.network_preset.
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            
            name += ".network_preset";

            var filename = Path.Combine(GetNetworkCofigurationPresetDirectory(), name);

            return filename;
        }

        public void SetNetworkConfigurationPreset(string preset, string profile, List<string> modifiedPresetList)
        {
            // Passing false overwrites any earlier preset of this name.
            TextWriter tw = new StreamWriter(GetNetworkCofigurationPresetPath(preset), false);
            tw.Write(profile);
            tw.Close();

            // The modified list names the presets to keep. Every other file is deleted except the
            // one just written, compared by sanitized name, so names in the list must already be
            // in their sanitized form to match.
            foreach (var filename in Directory.GetFiles(GetNetworkCofigurationPresetDirectory()))
            {
                var file = Path.GetFileNameWithoutExtension(filename);
                if (!modifiedPresetList.Contains(file) && file != Path.GetFileNameWithoutExtension(GetNetworkCofigurationPresetPath(preset)))
                {
                    File.Delete(filename);
                }
            }
        }

        public string GetNetworkConfigurationPreset(string preset, List<string> modifiedPresetList)
        {
            // A missing preset throws here, before any file is pruned.
            TextReader tr = new StreamReader(GetNetworkCofigurationPresetPath(preset));
            var profile = tr.ReadToEnd();
            tr.Close();

            // This is the same pruning as when saving, so the list must hold every preset the
            // client still wants.
            foreach (var filename in Directory.GetFiles(GetNetworkCofigurationPresetDirectory()))
            {
                var file = Path.GetFileNameWithoutExtension(filename);
                if (!modifiedPresetList.Contains(file) && file != Path.GetFileNameWithoutExtension(GetNetworkCofigurationPresetPath(preset)))
                {
                    File.Delete(filename);
                }
            }

            return profile;
        }

        public string GetNetworkConfiguration()
        {
            var manager = new NetworkConfig.NetworkConfigManager();
            return manager.ExportCompleteProfile();
        }

        public List<string> GetNetworkConfigurationPresets()
        {
            var l = new List<string>();

            // Every file in the folder counts, whatever its extension, and is listed without it.
            foreach (var filename in Directory.GetFiles(GetNetworkCofigurationPresetDirectory()))
            {
                var file = Path.GetFileNameWithoutExtension(filename);
                l.Add(file);
            }
            return l;
        }

        public bool SetChannel(uint channel, uint fallbackChannel, double fallbackTimeout)
        {
            // The call only starts the timed change, so true is returned at once, before the
            // fallback timeout has run.
            changeChannelState.channelEvent(ChangeChannelState.ChannelEvent.SetChannel, new object[] { channel, fallbackChannel, fallbackTimeout });
            return true;
        }

        public uint GetChannel()
        {
            // An unknown channel is reported as 0.
            return changeChannelState.CurrentChannel ?? 0;
        }

        public bool ConfirmChannelChange(uint channel)
        {
            changeChannelState.channelEvent(ChangeChannelState.ChannelEvent.ConfirmChannelChange, new object[] { channel });
            return true;
        }

        public bool CycleChannels(uint[] channels, double timeout)
        {
            changeChannelState.channelEvent(ChangeChannelState.ChannelEvent.CycleChannels, new object[] { channels, timeout });
            return true;
        }

        public uint[] GetLegalChannels(uint currentChannel)
        {
            // Channels up to 14 are taken as the 2.4 GHz band and answered with 1 to 11; anything
            // higher gets the 5 GHz list.
            if (currentChannel <= 14)
                return new uint[]{1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11};
            else
                return new uint[]{36, 40, 44, 48, 52, 56, 60, 64, 100, 104, 108, 112, 116, 132, 136, 140, 149, 153, 157, 161, 165};
        }

        public bool CancelChannelOperations()
        {
            // Cancel returns the access point to its return channel only if a set or a cycle is
            // still running.
            changeChannelState.channelEvent(ChangeChannelState.ChannelEvent.Cancel, new object[] { });
            return true;
        }

        public void CommitAndReboot()
        {
            var fail = false;

            try
            {
                // Any failure in stopping the processes or disconnecting the baseboard is
                // remembered, and the restart still follows.
                Program.UpdateRunning = false;
                killServerApp();
                BaseboardClient.Instance.Disconnect();
            }
            catch (Exception)
            {
                fail = true;
            }

            // One ding means the shutdown steps succeeded; two mean one of them threw.
            NetworkConfig.ConfigManager.PlayDings(fail ? 2 : 1);

            NetworkConfig.ConfigManager.Restart();
        }

        public bool QualityTestSend(byte[] data)
        {
            // The array is kept as sent, and QualityTestReceive returns that same array, so a
            // client can time the round trip and compare the echo.
            this.data = data;
            return true;
        }

        public byte[] QualityTestReceive()
        {
            return data;
        }

        private byte[] data;

        public string GetSOMImageVersion()
        {
            string som_ver = "1.0.0/1.0.1";
            try
            {
                // Only the first line of the file is read. A line like "ver 2.1" yields 2.1,
                // matched without regard to case, and any other line is returned whole.
                StreamReader streamReader = new StreamReader("c:\\SimMan3GImageVer.txt");
                string str = streamReader.ReadLine();
                streamReader.Close();
                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(str, "^ver (.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (match.Success)
                    return match.Groups[1].ToString();
                return str;
            }
            catch (Exception) { }
            // A missing or empty file ends in the catch and returns the default text.
            return som_ver;
        }
        #endregion

        #region HPDC
        public bool IsDotNet4Installed()
        {
            try
            {
                RegistryKey DotNet4SubKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
                using (DotNet4SubKey)
                {
                    // A missing key or value throws inside the try and counts as not installed;
                    // only the text 1 means installed.
                    if (DotNet4SubKey.GetValue("Install").ToString().Equals("1"))
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public bool DisableEWF()
        {
            return EwfWrapper.disableEWF();
        }

        public bool EnableEWF()
        {
            return EwfWrapper.enableEWF();
        }

        public bool CommitanddisableEWF()
        {
            return EwfWrapper.commitAndDisableEWF();
        }

        /// <summary>
        /// starts installation of software
        /// </summary>
        /// <returns>Name of baseboard being updated</returns>
        public string StartDotNetInstall()
        {
            if (m_ModuleSelected)
            {
                try
                {
                    Type type = m_ActiveDevice.GetType();
                    object returnValue = type.InvokeMember("StartInstall", System.Reflection.BindingFlags.InvokeMethod, null, m_ActiveDevice, null);
                    return returnValue.ToString();
                }
                catch (Exception e)
                {
                    // Unlike StartSOMInstall, this keeps the stack trace with the message.
                    m_lastError = e.Message + " ( " + e.StackTrace + ")";
                }

            }

            return null;
        }

        public void RunOldInstallation(bool runOld)
        {
            // Sets the flag on the running service's system monitor, which
            // IsRunningOldInstallation reads back.
            Service1.Get().SystemMonitor.RunOldInstallation = runOld;
        }
        public bool IsRunningOldInstallation()
        {
            return Service1.Get().SystemMonitor.RunOldInstallation;
        }

        public string GetOldInstallationVersion()
        {
            string oldInstVer = "0.0.0.0";

            try
            {
                // A missing uninstall entry or value ends in the catch and leaves 0.0.0.0.
                RegistryKey adbSubKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\LANVIVIA SOM install");

                using (adbSubKey)
                {
                    oldInstVer = adbSubKey.GetValue("DisplayVersion").ToString();
                }
            }
            catch
            {
            }
            return (oldInstVer);
        }

        public string GetSimSWInstallationVersion()
        {
            string simswInstVer = "0.0.0.0";

            try
            {
                // This follows the same pattern as the method above, with its own uninstall entry.
                RegistryKey adbSubKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\SimSW LANVIVIA SOM install");

                using (adbSubKey)
                {
                    simswInstVer = adbSubKey.GetValue("DisplayVersion").ToString();
                }
            }
            catch
            {
            }
            return (simswInstVer);
        }

        public bool UninstallLegacyVersion()
        {
            //The old installer needs to be run to uninstall the old version
            try
            {
                string uninstaller;
                using (RegistryKey adbSubKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\LANVIVIA SOM install", false))
                    uninstaller = adbSubKey.GetValue("UninstallString").ToString();
                
                // The registered uninstall command runs with /S, and the call waits until it ends.
                // Any failure, including a missing entry, returns false.
                using (Process uninstaller_proc = Process.Start(uninstaller, "/S"))
                    uninstaller_proc.WaitForExit();
            }
            catch
            {
                return (false);
            }
            return (true);
        }

        public void PlayDings(int count)
        {
            NetworkConfig.ConfigManager.PlayDings(count);
        }

        public bool PlaySound(string path)
        {
            return NetworkConfig.ConfigManager.PlaySound(path);
        }

        public bool RunScript(string script, int timeout, out string result, out string error)
        {
            return ScriptRunner.Run(script, timeout, out result, out error);
        }
        #endregion
    }
}
