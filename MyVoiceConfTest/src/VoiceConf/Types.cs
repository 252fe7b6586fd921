/*
 * Types shared by the voice-conference program. These are the channel-kind enum and its aliases,
 * and a volume command message that ConfigManager.handleConfigParams carries out.
 * DeviceConfiguration keeps the chosen devices and flags and calls registered handler lists on
 * each change. The rest are a temporary-folder cleaner and an application-wide key listener that
 * feeds one static event. Last come the attendee and translation types and the delegate signatures
 * the handler lists use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WaveLib.MixerLib;

namespace VoiceConf
{
    /// <summary>
    /// The kinds of channel. The channel window and the main window name the same kinds differently: a name
    /// of the window's vocabulary is an alias of the main window's.
    /// </summary>
    public enum ChannelType
    {
        INSTRUCTOR,
        MANIKIN,
        AUDIO_ROUTING,
        LINKBOX,
        REMOTE_AUDIO_ROUTING,
        LINKBOX_G2,
        REMOTE_VIRTUAL,
        VIRTUAL,
        /// <summary>
        /// Each alias shares its number with the name it is set to, for example LINK_BOX equals
        /// MANIKIN (1). So ToString on such a value may return either name, and a switch cannot
        /// list both names as separate cases.
        /// </summary>
        LINK_BOX = MANIKIN,
        LINK_BOX_WITH_FIRST_GEN_LINKBOX = REMOTE_AUDIO_ROUTING,
        LINK_BOX_WITH_SECOND_GEN_LINKBOX = LINKBOX_G2,
        LINK_BOX_WITH_VIRTUAL_MANIKIN = REMOTE_VIRTUAL,
        LINK_BOX_WITH_APP_ROUTING_TCP_SENDER = LINKBOX,
        APP_ROUTING = AUDIO_ROUTING,
        APP_ROUTING_AR_REMOTE_RECEIVER = VIRTUAL
    }

    public enum AudioPlayerChannel { LOCAL_MASTERVOLUME, DEVICE_PAN_CHANNEL }

    public enum CommInfoType { CONFIG_VOLUME_OPERATION }

    public enum VolumeOperations { SET_SPEAKER_VOLUME, SET_MIC_VOLUME }

    public class VolumeOpInfo
    {
        public VolumeOperations volumeSetting;
        /// <summary>
        /// The level is passed unchanged to the speaker or microphone volume setter.
        /// </summary>
        public uint volumeLevel;
    }

    public class ClientServerCommInfo
    {
        public ClientServerCommInfo(CommInfoType type)
        {
            this.type = type;
        }

        public CommInfoType type;
        /// <summary>
        /// This may be null; handleConfigParams then does nothing.
        /// </summary>
        public VolumeOpInfo volumeOpInfo;
    }

    /// <summary>The sound devices in use, audio routing and the virtual manikin; changes go to the handlers.</summary>
    public class DeviceConfiguration
    {
        private bool enableAudioRoute, isVirtualManikin;
        /// <summary>
        /// Handlers are called in the order they were added and are never removed.
        /// </summary>
        private readonly List<VoiceConfTypes.Delegates.DeviceChangedHandler> inputHandlers = new List<VoiceConfTypes.Delegates.DeviceChangedHandler>();
        private readonly List<VoiceConfTypes.Delegates.DeviceChangedHandler> outputHandlers = new List<VoiceConfTypes.Delegates.DeviceChangedHandler>();
        private readonly List<VoiceConfTypes.Delegates.DeviceChangedHandler> routeHandlers = new List<VoiceConfTypes.Delegates.DeviceChangedHandler>();
        private readonly List<VoiceConfTypes.Delegates.AudioRouteEnabledChangedHandler> routeEnabledHandlers = new List<VoiceConfTypes.Delegates.AudioRouteEnabledChangedHandler>();
        private readonly List<VoiceConfTypes.Delegates.VirtualManikinEnabledChangedHandler> virtualHandlers = new List<VoiceConfTypes.Delegates.VirtualManikinEnabledChangedHandler>();

        /// <summary>
        /// The pan starts at the DevicePan default. The constructor replaces it with the saved
        /// choice when one exists.
        /// </summary>
        public DevicePan audioRouteDevicePan = new DevicePan();
        public AudioDevice InputDevice = AudioDevice.All[0];
        public AudioDevice OutputDevice = AudioDevice.All[0];
        public AudioDevice AudioRouteOutputDevice = AudioDevice.All[0];

        /// <summary>Starts with the pan kept from an earlier choice.</summary>
        public DeviceConfiguration()
        {
            string pan = ConfigManager.sGet().AudioRoutePanSetting;
            // Null means no pan was ever chosen in the device dialog, so the default stays.
            if (pan != null)
                audioRouteDevicePan.PanString = pan;
        }

        public bool EnableAudioRoute
        {
            get { return enableAudioRoute; }
            set
            {
                // Handlers run only on a real change: setting true twice notifies once.
                bool changed = enableAudioRoute != value;
                enableAudioRoute = value;
                if (changed)
                    routeEnabledHandlers.ForEach(h => h(value));
            }
        }

        public bool IsVirtualManikin
        {
            get { return isVirtualManikin; }
            set
            {
                bool changed = isVirtualManikin != value;
                isVirtualManikin = value;
                if (changed)
                    virtualHandlers.ForEach(h => h(value));
            }
        }

        /// <summary>
        /// Unlike the flags, the device setters notify on every call, even when the device is the
        /// same one.
        /// </summary>
        public void SetInputDevice(AudioDevice device) { InputDevice = device; inputHandlers.ForEach(h => h(device)); }
        public void SetOutputDevice(AudioDevice device) { OutputDevice = device; outputHandlers.ForEach(h => h(device)); }
        public void SetAudioRouteOutputDevice(AudioDevice device) { AudioRouteOutputDevice = device; routeHandlers.ForEach(h => h(device)); }

        public void addInputDeviceChangeHandler(VoiceConfTypes.Delegates.DeviceChangedHandler h) { inputHandlers.Add(h); }
        public void addOutputDeviceChangeHandler(VoiceConfTypes.Delegates.DeviceChangedHandler h) { outputHandlers.Add(h); }
        public void addAudioRouteOutputDeviceChangeHandler(VoiceConfTypes.Delegates.DeviceChangedHandler h) { routeHandlers.Add(h); }
        public void addAudioRouteEnabledChangeHandler(VoiceConfTypes.Delegates.AudioRouteEnabledChangedHandler h) { routeEnabledHandlers.Add(h); }
        public void addVirtualManikinEnabledChangeHandler(VoiceConfTypes.Delegates.VirtualManikinEnabledChangedHandler h) { virtualHandlers.Add(h); }
    }

    /// <summary>The audio files converted for playback lie in a temporary folder; it is emptied at start.</summary>
    public static class WavHandler
    {
        /// <summary>
        /// The folder lies under the user's temporary path and is the same one every time the
        /// program runs.
        /// </summary>
        public static readonly string ConversionFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "VoiceConferenceAudio");

        public static void StartClearingAudioConversionFolder()
        {
            // Clearing runs on a thread-pool thread, so start-up does not wait for it. Subfolders
            // are left alone.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                if (!System.IO.Directory.Exists(ConversionFolder))
                    return;
                foreach (string file in System.IO.Directory.GetFiles(ConversionFolder))
                {
                    // A file that fails with an IOException, such as one still in use, is skipped
                    // and the rest are still deleted.
                    try { System.IO.File.Delete(file); } catch (System.IO.IOException) { }
                }
            });
        }
    }

    /// <summary>
    /// The program's hot keys. There is no global keyboard hook here: the listener sees the keys pressed in
    /// this program's own windows, through a message filter that Program starts.
    /// </summary>
    public class KeyboardListener : IMessageFilter
    {
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;

        public static event EventHandler s_KeyEventHandler;

        public static void Start()
        {
            // Each call adds another filter, and two calls would raise every key event twice.
            Application.AddMessageFilter(new KeyboardListener());
        }

        public bool PreFilterMessage(ref Message m)
        {
            // Returning false lets each message go on to its control, so the listener only watches
            // keys and never consumes them.
            if (m.Msg == WM_KEYDOWN || m.Msg == WM_KEYUP)
                Raise(m.Msg, (Keys)(int)m.WParam);
            return false;
        }

        /// <summary>Hands a key event to the listeners, as the hook does.</summary>
        public static void Raise(int msg, Keys key)
        {
            EventHandler handler = s_KeyEventHandler;
            if (handler != null)
                handler(null, new UniversalKeyEventArgs(msg, key));
        }

        public class UniversalKeyEventArgs : KeyEventArgs
        {
            public readonly int m_Msg;
            public readonly ushort m_Key;

            /// <summary>
            /// The base event gets the key combined with the Shift, Ctrl and Alt keys held when the
            /// message is handled. m_Key keeps only the bare key code, in 16 bits.
            /// </summary>
            public UniversalKeyEventArgs(int msg, Keys key) : base(key | System.Windows.Forms.Control.ModifierKeys)
            {
                m_Msg = msg;
                m_Key = (ushort)key;
            }
        }
    }

}

namespace VoiceConfTypes
{
    public class Attendee
    {
        private readonly string name, type, ip;
        private readonly int status;

        public Attendee(string name, int status, string type, string ip)
        {
            this.name = name;
            this.status = status;
            this.type = type;
            this.ip = ip;
        }

        public string getName() { return name; }
        /// <summary>The name the attendee has on the network: its host name, in lower case.</summary>
        public string getNetworkName() { return name.ToLower(); }
        public string getType() { return type; }
        public string getIP() { return ip; }
        /// <summary>
        /// Only status 1 means online; every other status reads as offline.
        /// </summary>
        public bool isOnline() { return status == 1; }
    }

    /// <summary>What the attendee lists know of a peer: its name, kind ("Instructor"/"Manikin") and address.</summary>
    public class ClientInfo
    {
        public string Name;
        public string Type;
        public string IP;
    }

    /// <summary>The program's texts by key; a key without a text is shown as it is.</summary>
    public static class Translator
    {
        /// <summary>
        /// A fixed English table. Keys match case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "Instructor", "Instructor" }, { "Manikin", "Manikin" }, { "Channel", "Channel" }, { "ChannelNumber", "Channel number" },
            { "ChannelLimitReached", "No more channels can be made." }, { "CantCreateDisconnect", "The channel cannot be made: the manikin is not connected." },
            { "MembersOfChannel", "Members of channel" }, { "ManikinChannel", "Manikin channel" }, { "InstructorChannel", "Instructor channel" },
            { "Press", "Press" }, { "ToggleLock", "Ctrl + key locks talking" }, { "ErrorCreatingChannel", "The channel could not be made." },
            { "CreateChannel", "Create channel" }, { "DisconnectWanted", "Do you want to disconnect?" }, { "ChannelAsk", "Close the channel?" },
            { "CloseChannel", "Close channel" }
        };

        public static string resTranslate(string key)
        {
            string text;
            // A key with no entry is returned unchanged: "Foo" gives "Foo".
            return texts.TryGetValue(key, out text) ? text : key;
        }
    }
}

namespace VoiceConfTypes.Delegates
{
    /// <summary>
    /// These signatures match the handler lists of DeviceConfiguration: a device setter passes the
    /// new device, and a flag setter passes the new value.
    /// </summary>
    public delegate void DeviceChangedHandler(AudioDevice dev);
    public delegate void AudioRouteEnabledChangedHandler(bool enabled);
    public delegate void VirtualManikinEnabledChangedHandler(bool enabled);
    public delegate void DisplayNewConnectionsCallback();
    public delegate void LinkBoxPacketReceivedCallBack(string ip);
    public delegate void ReEvaluateBonjourData();
    public delegate void GUICallback();
}
