/*
 * Resolves the program's settings by key. Command-line overrides win over app.config. Typed
 * helpers turn the result into a string, a flag or a number, and the static properties read it
 * again on every access, so later overrides still take effect. The values the program changes at
 * run time go through the registry helpers, under one key of the current user. Only the sound
 * quality is cached after its first read; setting it saves it and notifies subscribers. The single
 * instance from sGet also passes remote volume commands to the VoiceManager's speaker or
 * microphone.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;

namespace VoiceConf
{
    /// <summary>
    /// The program's settings: app.config, overridden by "key=value" arguments on the command line (so that
    /// a second instance can run beside the first); the settings the program changes are kept in the
    /// current user's registry (Software\MyVoiceConfTest).
    /// </summary>
    public class ConfigManager
    {
        public delegate void SoundQualityChangedHandler();

        private const string RegistryPath = @"Software\MyVoiceConfTest";
        /// <summary>
        /// This instance is made at the first sGet call and shared afterwards.
        /// </summary>
        private static ConfigManager sThis;
        /// <summary>
        /// Keys are compared without regard to case, so "ismanikin=true" overrides IsManikin.
        /// </summary>
        private static readonly Dictionary<string, string> overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int soundQuality = -1;

        public event SoundQualityChangedHandler soundQualityChange;

        public static ConfigManager sGet()
        {
            if (sThis == null)
                sThis = new ConfigManager();
            return sThis;
        }

        /// <summary>Takes "key=value" arguments over the app.config settings.</summary>
        public static void SetOverrides(IEnumerable<string> arguments)
        {
            foreach (string argument in arguments)
            {
                int equals = argument.IndexOf('=');
                // An argument with no '=' or one that starts with '=' is ignored. The value may be
                // empty, and a later duplicate key replaces the earlier one. Example:
                // "startMinimized=true" stores "true" under startMinimized.
                if (equals > 0)
                    overrides[argument.Substring(0, equals)] = argument.Substring(equals + 1);
            }
        }

        public static string Setting(string key)
        {
            string value;
            // An override wins even when it is empty. Otherwise the app.config value is returned,
            // or null when neither exists.
            return overrides.TryGetValue(key, out value) ? value : ConfigurationManager.AppSettings[key];
        }

        private static bool Flag(string key)
        {
            bool value;
            // A flag is false when the setting is missing or does not parse. bool.TryParse ignores
            // case, so "TRUE" counts.
            return bool.TryParse(Setting(key), out value) && value;
        }

        public static int Number(string key, int defaultValue)
        {
            int value;
            // The default is returned when the setting is missing or is not an integer.
            return int.TryParse(Setting(key), out value) ? value : defaultValue;
        }

        public static string ShowStatistics => Setting("ShowStatistics");
        public static bool showDebugForm => Flag("showDebugForm");
        public static bool enableDebugToolStripMenuItem => Flag("enableDebugToolStripMenuItem");
        public static bool enableGraphToolStripMenuItem => Flag("enableGraphToolStripMenuItem");
        public static bool logAudioRouting => Flag("logAudioRouting");
        public static bool logSignalling => Flag("logSignalling");
        public static bool manualManikinConnect => Flag("manualManikinConnect");
        /// <summary>
        /// ?? replaces only a missing setting. A setting that is present but empty gives an empty
        /// prefix.
        /// </summary>
        public static string audioRoutingChannelNamePrefix => Setting("audioRoutingChannelNamePrefix") ?? "AR_";
        public static string linkBoxG2ChannelNamePrefix => Setting("linkBoxG2ChannelNamePrefix") ?? "LBG2_";
        public static string virtualChannelNamePrefix => Setting("virtualChannelNamePrefix") ?? "VM_";
        public static string manikinChWithFirstGenLinkboxString => Setting("manikinChWithFirstGenLinkboxString") ?? " (1st gen link box)";
        public static string manikinChWithSecondGenLinkboxString => Setting("manikinChWithSecondGenLinkboxString") ?? " (2nd gen link box)";
        public static string manikinChWithVirtualString => Setting("manikinChWithVirtualString") ?? " (virtual)";

        public string FilePipeName => Setting("FilePipeName");
        public string LivePipeName => Setting("LivePipeName");
        public bool startMinimized => Flag("startMinimized");

        /// <summary>
        /// 0 low, 1 medium, 2 high: kept in the registry (read at the first use, else the setting); a change is
        /// announced to soundQualityChange.
        /// </summary>
        public int SoundQualitySetting
        {
            get
            {
                int stored;
                // -1 means "not read yet". The registry value is tried first, then the
                // SoundQualitySetting setting, then 2. The result is cached, so later registry
                // edits are not seen, and no range check is done here.
                if (soundQuality < 0)
                    soundQuality = int.TryParse(Convert.ToString(readRegistry("SoundQuality")), out stored) ? stored : Number("SoundQualitySetting", 2);
                return soundQuality;
            }
            set
            {
                // The setter does not compare with the old value, so every assignment writes the
                // registry and notifies subscribers.
                soundQuality = value;
                writeRegistry("SoundQuality", value.ToString());
                // The delegate is copied first so that a subscriber removed between the check and
                // the call cannot leave it null.
                SoundQualityChangedHandler handler = soundQualityChange;
                if (handler != null)
                    handler();
            }
        }

        public bool InstructorSpeakerMutedSetting
        {
            // "True" is the format bool.ToString writes, so the setter's own values round-trip. A
            // missing value reads as false.
            get { return Convert.ToString(readRegistry("InstructorSpeakerMuted")) == "True"; }
            set { writeRegistry("InstructorSpeakerMuted", value.ToString()); }
        }

        /// <summary>The audio-routing pan chosen in Select device, kept in the registry; null until one is chosen.</summary>
        public string AudioRoutePanSetting
        {
            get { return (string)readRegistry("AudioRoutePan"); }
            set { writeRegistry("AudioRoutePan", value); }
        }

        public bool IsManikin
        {
            get { return Flag("IsManikin"); }
            // The setter only changes the in-memory overrides, not the registry, so it lasts until
            // the program ends. Flag("IsManikin") returns the new value at once.
            set { overrides["IsManikin"] = value.ToString(); }
        }

        /// <summary>A value the program keeps in the registry; null when it has none.</summary>
        public object readRegistry(string name)
        {
            // OpenSubKey returns null while nothing has ever been written, and this returns null
            // in that case.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath))
                return key == null ? null : key.GetValue(name);
        }

        private void writeRegistry(string name, string value)
        {
            // CreateSubKey opens the key or creates it, so the first write needs no setup.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                key.SetValue(name, value);
        }

        /// <summary>The setting LocalIP, else the first IPv4 address of an interface that is up, else loopback.</summary>
        public string getLocalIpAddress()
        {
            string ip = Setting("LocalIP");
            if (!string.IsNullOrEmpty(ip))
                return ip;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are down and loopback interfaces are skipped. The first IPv4
                // address in enumeration order is returned.
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        return address.Address.ToString();
                }
            }
            return IPAddress.Loopback.ToString();
        }

        public void handleConfigParams(ClientServerCommInfo info)
        {
            // Messages of any other type, or with no volume data, are ignored.
            if (info.type != CommInfoType.CONFIG_VOLUME_OPERATION || info.volumeOpInfo == null)
                return;
            // Every operation other than SET_SPEAKER_VOLUME is applied to the microphone.
            if (info.volumeOpInfo.volumeSetting == VolumeOperations.SET_SPEAKER_VOLUME)
                VoiceManager.sGet().masterSpeaker.SetMasterSpeakerVolume(info.volumeOpInfo.volumeLevel);
            else
                VoiceManager.sGet().Mic.SetMicVolume(info.volumeOpInfo.volumeLevel);
        }
    }
}
