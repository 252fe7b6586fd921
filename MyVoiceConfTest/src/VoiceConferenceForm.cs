/*
 * Hosts the main MDI window: one child window per audio channel, plus a trailing button window,
 * kept in step with the shared VoiceManager. Network callbacks from other threads reach the UI
 * thread through stored GUICallback delegates, but only after Shown has set the shown flag. Two
 * named-pipe servers take control commands (setup mode, play, stop, pause, volume, shutdown) and
 * send back acknowledgements, link status, mic state and play completion. Timers drive repeated
 * passes over service-discovery data, reconnection to a wanted host, a delayed switch to accepting
 * any client, and two-second link box liveness checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using VoiceConf;
using VoiceConfTypes.Delegates;
using WaveLib.MixerLib;
using VoiceConfTypes;
using System.Collections;
using System.IO;
using NetDataLib;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Timers;
using System.Threading;
using System.Net;

namespace MyVoiceConfTest
{
    /// <summary>
    /// One instance is expected. The constructor stores itself in VoiceManager.VoiceConfForm and
    /// fetches the ConfigManager and VoiceManager singletons. Every channel window it creates gets
    /// this form as owner and MDI parent.
    /// </summary>
    public class VoiceConferenceForm : Form
    {

        /// <summary>
        /// Shared VoiceManager from VoiceManager.sGet(); nearly every method calls into it.
        /// FormClosing stops it and sets this field to null, so code running after closing has
        /// begun cannot rely on it.
        /// </summary>
        public VoiceManager vM;
        /// <summary>
        /// ConfigManager singleton. It supplies the pipe names, the saved sound quality and the
        /// AudioRoutePan registry value, and it handles the pipe Volume command.
        /// </summary>
        ConfigManager CM;
        public DebugForm debugForm;
        public GraphForm graphForm;
        public ConfigurationForm configForm;
        public AddAttendeesForm attendeesForm;
        public AddAttendeesForm manikinAttendeesForm;
        /// <summary>
        /// MDI child that carries the button for opening a new instructor channel.
        /// getEmptyChannelLocation keeps it directly under the last channel window, and
        /// SetUpAsManikin hides and disables it.
        /// </summary>
        private ButtonsForm btnForm;

        /// <summary>
        /// Top channel window. ScrollsEnabled reads its Y position and height, and
        /// refreshChannelPositions resets it to the first ChannelForm found in MdiChildren.
        /// </summary>
        private ChannelForm firstCreatedChannel = null;
        /// <summary>
        /// Anchor for the next free slot: getEmptyChannelLocation puts new windows and the button
        /// form at its bottom edge. It is null when no channel window is left.
        /// </summary>
        private ChannelForm lastCreatedChannel = null;

        /// <summary>
        /// Non-null while a LINKBOX channel window exists. While set, the Start, Stop, Pause and
        /// OpenMicToSpeaker pipe commands go to the link box instead of the local player and
        /// channels. linkBoxClosing and the two setup modes that drop it set it back to null.
        /// </summary>
        private ChannelForm linkBoxChannel;
        private MessagePipe filePipeServer;
        private MessagePipe livePipeServer;
        /// <summary>
        /// The pipe server that last started a playback without error; vM_PlayFinished reports
        /// completion on it. It is only ever replaced, never cleared, so completions go to this
        /// pipe until another Start succeeds.
        /// </summary>
        private MessagePipe playFinishedPipe;
        /// <summary>
        /// Set by any Setup pipe message with a non-empty mode. acceptAllClientsTimer checks it
        /// once, thirty seconds after start, to decide whether to fall back to accepting any
        /// client.
        /// </summary>
        private bool setupReceived;

        private Speaker masterSpeaker;
        private MicPhone masterMicrophone;

        /// <summary>
        /// WinForms timer, so its Tick runs on the UI thread. It is created stopped, and only
        /// ConnectToLinkBox starts it.
        /// </summary>
        private System.Windows.Forms.Timer checkLinkBoxConnectedTimer;
        private System.Windows.Forms.Timer acceptAllClientsTimer;
        /// <summary>
        /// System.Timers timers raise Elapsed on a thread-pool thread, not the UI thread. This is
        /// why VoiceConferenceForm_ServiceListUpdated takes serviceUpdateLock.
        /// </summary>
        private System.Timers.Timer reEvaluateBonjourDataTimer;
        private System.Timers.Timer reConnectTimer;

        /// <summary>
        /// Set only in the Shown handler. Until then, pipe messages and the listenFor callbacks are
        /// dropped, and Shown itself performs the first full refresh.
        /// </summary>
        private bool shown;

        /// <summary>
        /// Names shown at the last refresh. displayAttendees and refreshManikinList compare fresh
        /// lists from vM against these to find who disconnected, then replace these fields with the
        /// fresh lists.
        /// </summary>
        private ArrayList guiInstructorList = new ArrayList();
        private ArrayList guiManikinList = new ArrayList();
        /// <summary>
        /// Indexed by channel number: channel 0 gets F5 and channel 3 gets F8. The shortcut label
        /// text F(n+5), built in createChannelWindow and refreshChannelPositions, matches this
        /// table.
        /// </summary>
        private Keys[] hotkeys = { Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12 };

        /// <summary>
        /// Last value reported by ScrollsEnabled. The change event fires only when a new
        /// computation differs from it.
        /// </summary>
        private bool scrollIsEnabled = false;
        public delegate void ScrollsEnabledChangedHandler();
        private ScrollsEnabledChangedHandler m_ScrollsEnabledChangedHandler;
        public event ScrollsEnabledChangedHandler ScrollsEnabledChanged
        {
            add
            {
                m_ScrollsEnabledChangedHandler += value;
            }
            remove
            {
                m_ScrollsEnabledChangedHandler -= value;
            }
        }
        /// <summary>
        /// Reading this property can raise ScrollsEnabledChanged. Scrolling counts as enabled when
        /// the top window has moved above the client area, or when the stacked windows are taller
        /// than the room below the title bar.
        /// </summary>
        public bool ScrollsEnabled
        {
            get
            {
                int top; 
                // With no channel windows, the button form's Y is used as the top.
                Point p = btnForm.Location;
                top = p.Y;
                if (firstCreatedChannel != null)
                    top = firstCreatedChannel.Location.Y;
                // A negative top means the MDI client has already scrolled the first window out of
                // view, so the height test is skipped.
                if (top < 0)
                {
                    if (scrollIsEnabled == false)
                    {
                        scrollIsEnabled = true;
                        if (m_ScrollsEnabledChangedHandler != null)
                            m_ScrollsEnabledChangedHandler();
                    }
                    return (true);
                }
                else
                {
                    // Half the difference between the outer and client widths is the border
                    // thickness. Example: Width 400 and ClientSize.Width 384 give a border of 8;
                    // Height 600 and ClientSize.Height 561 then give a title bar of 600 - 561 - 16
                    // = 23.
                    int width = (Width - ClientSize.Width) / 2;
                    int titleBarHeight = Height - ClientSize.Height - 2 * width;
                    int chFormHeight = 0;
                    if (firstCreatedChannel != null)
                        chFormHeight = firstCreatedChannel.Height;
                    // All MDI children but one are counted at the first channel's height, plus the
                    // button form's own height. Example: three children, channel height 100 and
                    // button height 40 give 2 * 100 + 40 = 240.
                    int btnHeight = ((MdiChildren.GetLength(0) - 1) * chFormHeight) + btnForm.Height;
                    // Scrolling is needed when that stack is taller than the display rectangle
                    // minus the title bar and one border.
                    bool ret = (btnHeight > (this.DisplayRectangle.Height - titleBarHeight - width));
                    if (scrollIsEnabled != ret)
                    {
                        scrollIsEnabled = ret;
                        if (m_ScrollsEnabledChangedHandler != null)
                            m_ScrollsEnabledChangedHandler();
                    }
                    return (ret);
                }
            }
        }

        //A dictionary of linkbox ips which have received a packet. 
        //If it is not in the dictionary or false then it is no receiving packets
        private Dictionary<string, bool> linkBoxPacketReceived = new Dictionary<string, bool>();

        //VCS 2.0 Enabled when then IA setup command is received
        private string HostWantedByIASetup = string.Empty;

        /// <summary>
        /// Audio Routing
        /// </summary>
        /// 
        private string audioRoutingChannelName = string.Empty;
        /// <summary>
        /// Name vM gives the virtual manikin channel; createVirtualManikinChannel and
        /// removeVirtualManikinChannel use it.
        /// </summary>
        private string virtualManikinChannelName = string.Empty;
        /// <summary>
        /// When non-empty, createChannelWindow refuses any non-instructor channel with a different
        /// name, and enableSpeakOnManikinChannel targets only the window connected to it. IA and
        /// SOM setup, ConnectToLinkBox and creation of the wanted IA manikin window set it.
        /// </summary>
        private string iaManikinChannelName = string.Empty;

        /// <summary>
        /// Returns the handle of the foreground window; ProcessIsFocused compares it with the main
        /// window of each process.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetForegroundWindow(); 

        /// <summary>
        /// Typing Ctrl+D, Ctrl+E, Ctrl+B, Ctrl+U, Ctrl+G in a row reveals the debug and graph menu
        /// items. debugEnablePos counts how many keys of the sequence have matched so far.
        /// </summary>
        private Keys[] debugEnableCommand = { Keys.D, Keys.E, Keys.B, Keys.U, Keys.G };
        private int debugEnablePos = 0;

        private statisticsForm StatisticsForm;
        /// <summary>
        /// Set from the ShowStatistics configuration string. When true, a statistics window opens
        /// at start and is stopped during closing.
        /// </summary>
        private bool showStatistics = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem configurationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem configurationsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem configurationsToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem menuItemAboutLANVIVIACommunicationCentre;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem selectDeviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectManuallyToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem debugToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem graphToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectToLinkBoxMenuItem;

        /// <summary>
        /// Order matters here. The button form must exist before SetUpAsManikin hides it, and
        /// configForm before initVolumes and setSoundQuality. The callback delegates are set before
        /// vM.startNetwork begins delivering connection events.
        /// </summary>
        public VoiceConferenceForm()
        {
            // Published as a static before anything else, so VoiceManager code can reach this form
            // during the rest of construction.
            VoiceManager.VoiceConfForm = this;
            InitializeComponent();

            CM = ConfigManager.sGet();
            vM = VoiceManager.sGet();

            // set handlers for device changes
            vM.getDeviceConfiguration().addInputDeviceChangeHandler(new DeviceChangedHandler(this.inputDeviceChanged));
            vM.getDeviceConfiguration().addOutputDeviceChangeHandler(new DeviceChangedHandler(this.outputDeviceChanged));
            vM.getDeviceConfiguration().addAudioRouteOutputDeviceChangeHandler(new DeviceChangedHandler(this.audioRouteOutputDeviceChanged));
            vM.getDeviceConfiguration().addAudioRouteEnabledChangeHandler(new AudioRouteEnabledChangedHandler(this.audioRouteEnabledChanged));
            vM.getDeviceConfiguration().addVirtualManikinEnabledChangeHandler(new VirtualManikinEnabledChangedHandler(this.virtualManikinEnabledChanged));
            CM.soundQualityChange += new ConfigManager.SoundQualityChangedHandler(this.soundQualityChanged);

            ShowStatistics();

            // With no channel windows yet, getEmptyChannelLocation returns (0,0), so the button
            // form starts at the top left.
            this.btnForm = new ButtonsForm(this);
            btnForm.MdiParent = this;

            btnForm.Show();
            btnForm.Location = this.getEmptyChannelLocation();

            /* Save master speakers and mic - for later use in config (when we later exit window and want to set defaults) */
            this.masterSpeaker = vM.masterSpeaker;
            this.masterMicrophone = vM.Mic;

            // Create our own forms.
            configForm = new ConfigurationForm(this);
            // Two instances of the same form: displayAttendees refreshes attendeesForm with
            // updateAttendees and manikinAttendeesForm with updateManikinAttendees.
            attendeesForm = new AddAttendeesForm(this);
            manikinAttendeesForm = new AddAttendeesForm(this);

            /* only create and show this form in testing or for a manikin */
            if (ConfigManager.showDebugForm)
            {
                debugForm = new DebugForm(this);
                debugForm.Show();
            }

            // The menu items start as configured; the Ctrl key sequence handled in
            // hotKeyEventHandler can make them visible later.
            debugToolStripMenuItem.Visible = ConfigManager.enableDebugToolStripMenuItem;
            graphToolStripMenuItem.Visible = ConfigManager.enableGraphToolStripMenuItem;

            
            initVolumes();

            // In manikin mode, SetUpAsManikin sets the title and the single local manikin channel.
            // Otherwise the title gets the translated instructor suffix, which SetUpAsManikin
            // strips again if a SOM setup arrives later.
            if (vM.mIsManikin)
                SetUpAsManikin();
            else
                this.Text += " - " + Translator.resTranslate("Instructor");


            audioRoutingChannelName = vM.getAudioRoutingChannelName();
            virtualManikinChannelName = vM.getVirtualManikinChannelName();

            // Audio routing enabled in the saved settings gets its channel now; later toggles
            // arrive through audioRouteEnabledChanged.
            if (vM.getDeviceConfiguration().EnableAudioRoute)
                createAudioRoutingChannel();
            
            // set delegate to be used as callback to refresh user display.
            vM.setInstructorConnectionDelegate(new DisplayNewConnectionsCallback(listenForInstructorUpdates));
            vM.setManikinConnectionDelegate(new DisplayNewConnectionsCallback(listenForManikinUpdates));
            vM.setGuiUpdateDelegate(new DisplayNewConnectionsCallback(listenForGuiUpdate));
            vM.setChannelUpdateDelegate(new DisplayNewConnectionsCallback(listenForChannelUpdates));
            vM.setLinkBoxPacketReceivedDelegate(new LinkBoxPacketReceivedCallBack(listenForLinkBoxPackets));
            vM.setReEvaluateBonjourDataDelegate(new ReEvaluateBonjourData(ReEvaluateBonjourData));

            // The listenFor methods return early while these fields are null, so they are filled
            // here, before the network starts.
            refreshInstructorListCallback += new GUICallback(displayAttendees);
            refreshManikinListCallback += new GUICallback(refreshManikinList);
            updateGuiCallback += new GUICallback(updateGui);
            updateChannelsCallback += new GUICallback(updateChannels);

            //start mListener thread to listen for other connections.
            vM.startNetwork();
            //set sound quality
            configForm.setSoundQuality(CM.SoundQualitySetting);

            vM.startPlaying();
            KeyboardListener.s_KeyEventHandler += new EventHandler(this.hotKeyEventHandler);
            // Each two-second tick hands the IPs collected by listenForLinkBoxPackets to the link
            // box channel and then clears them. Each two-second window is therefore judged only on
            // the packets that arrived in it.
            checkLinkBoxConnectedTimer = new System.Windows.Forms.Timer();
            checkLinkBoxConnectedTimer.Interval = 2000;
            checkLinkBoxConnectedTimer.Tick += new EventHandler(checkLinkBoxConnectionTimer_Tick);

            // The pipe path is the configured name under \\.\pipe\, or a fixed default when none
            // is configured. Both servers share one handler, and replies go back through whichever
            // server delivered the message.
            filePipeServer = new MessagePipe(CM.FilePipeName != null ? @"\\.\pipe\" + CM.FilePipeName : @"\\.\pipe\vcaControlPipe", true);
            filePipeServer.MessageReceived += new MessagePipe.MessageReceivedHandler(pipeServer_MessageReceived);
            livePipeServer = new MessagePipe(CM.LivePipeName != null ? @"\\.\pipe\" + CM.LivePipeName : @"\\.\pipe\vcaLivePipe", true);
            livePipeServer.MessageReceived += new MessagePipe.MessageReceivedHandler(pipeServer_MessageReceived);
            // Disposing the form stops both pipe servers; the handler then removes itself.
            this.Disposed += DisposePipes;

            // The end of any playback is reported over the pipe recorded in playFinishedPipe.
            vM.PlayFinished += new VoiceManager.PlayFinishedHandler(vM_PlayFinished);

            // Begin recording - false represents this is not a manikin.
            vM.startRecording(false, false, true);

            if (CM.startMinimized)
                this.WindowState = FormWindowState.Minimized;

            // Clear conversion folder in case it still has files that has not been closed.
            WavHandler.StartClearingAudioConversionFolder();

            // VCS 2.0
            mDNSForVCA.get().TraceAdded += new Action<string>(VoiceConferenceForm_TraceAdded);
            mDNSForVCA.get().EnableLogging = true;
            mDNSForVCA.get().ServiceListUpdated += new Action(VoiceConferenceForm_ServiceListUpdated);
            try
            {
                mDNSForVCA.get().Init();
                mDNSForVCA.get().StartDiscovery();
                ClientWarningManager.get().reportTrace("mDNSForVCA initialized");
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportTrace("mDNSForVCA failed to initialize: " + ex.Message);
            }

            // One-shot: the tick handler stops the timer after its first run.
            acceptAllClientsTimer = new System.Windows.Forms.Timer();
            acceptAllClientsTimer.Interval = 30000; // Wait 30 seconds before acceptin random connections
            acceptAllClientsTimer.Tick += new EventHandler(acceptAllClientsTimer_Tick);
            acceptAllClientsTimer.Start();

            // Created stopped. ReEvaluateBonjourData starts it and the Elapsed handler stops it,
            // so it works as a one-second delay. Starting it again while it is already running
            // adds no extra run.
            reEvaluateBonjourDataTimer = new System.Timers.Timer();
            reEvaluateBonjourDataTimer.Elapsed += new ElapsedEventHandler(reEvaluateBonjourDataTimer_Elapsed);
            reEvaluateBonjourDataTimer.Interval = 1000;

            // Repeats every ten seconds on a thread-pool thread until FormClosing disables it.
            reConnectTimer = new System.Timers.Timer();
            reConnectTimer.Elapsed += new ElapsedEventHandler(reconnectTimer_Tick);
            reConnectTimer.Interval = 10000;
            reConnectTimer.Start();
        }

        /// <summary>
        /// Stops both pipe servers when the form is disposed, then unhooks itself so it runs only
        /// once.
        /// </summary>
        private void DisposePipes(object sender, EventArgs e)
        {
            livePipeServer.Stop();
            filePipeServer.Stop();
            this.Disposed -= DisposePipes;
        }  
              
        
        /// <summary>
        /// Runs every ten seconds. When a preferred IP exists and the wanted IA host is not among
        /// the connected manikins, it schedules a new pass over discovery data. Example: after a
        /// manual connection to SimA drops, each tick queues a pass until SimA is connected again.
        /// </summary>
        private void reconnectTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // Reconnect to the wanted IA
            if ((vM.HasPreferredIP()) && (!vM.getConnectedManikins().Contains(HostWantedByIASetup)))
                ReEvaluateBonjourData();
        }
        
        
        /// <summary>
        /// Runs once on the UI thread, thirty seconds after start. If no Setup message has arrived
        /// by then, vM is told to accept random clients and discovery data is processed again under
        /// that rule.
        /// </summary>
        private void acceptAllClientsTimer_Tick(object sender, EventArgs e)
        {
            // No setup command received from a VCS 2.0 server
            // so allowing to connect with any  IA in order to maintain
            // backward compatibility with a a Mannequin Service/Voice Conference
            if (!setupReceived)
            {
                ClientWarningManager.get().reportTrace("No setup received within timeout limit. Now accepting all clients");
                vM.AcceptRandomClients = true;
                ReEvaluateBonjourData();
            }

            acceptAllClientsTimer.Stop();
        }

        /// <summary>
        /// The delegate handed to vM in the constructor can fire after vM.startNetwork but before
        /// this timer is created. The null check drops such early calls.
        /// </summary>
        private void ReEvaluateBonjourData()
        {
            if (reEvaluateBonjourDataTimer != null)
                reEvaluateBonjourDataTimer.Start();
        }

        /// <summary>
        /// Stopping the timer first keeps this to a single run per start.
        /// </summary>
        private void reEvaluateBonjourDataTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            reEvaluateBonjourDataTimer.Stop();

            VoiceConferenceForm_ServiceListUpdated();
        }

        private object serviceUpdateLock = new object();

        /// <summary>
        /// Called from the discovery library's update event and from the delay timer's thread-pool
        /// thread; the lock makes these passes run one at a time. Every discovered service goes to
        /// vM first. Synthetic entries follow for a preferred IA host that discovery did not
        /// report, and for each connect-back pair.
        /// </summary>
        private void VoiceConferenceForm_ServiceListUpdated()
        {
            lock (serviceUpdateLock)
            {
                bool hasLaptopWanted = false;

                Dictionary<string, VcaServiceItem> services = mDNSForVCA.get().Services;
                foreach (KeyValuePair<string, VcaServiceItem> kvp in services)
                {
                    // Host names are compared ignoring case. Example: wanted host SIMA matches a
                    // discovered sender sima, so no synthetic entry is added for it.
                    if ((kvp.Value.Sender != null) && (HostWantedByIASetup != null) &&
                        (kvp.Value.Sender.ToLower() == HostWantedByIASetup.ToLower()))
                        hasLaptopWanted = true;

                    vM.ProcessBonjourData(kvp.Key, kvp.Value);
                }

                // Use explicit connection data when is not get trough bonjour data.
                // Due to Bonjour multicast v4/v6 issues
                if ((vM.HasPreferredIP()) && (!hasLaptopWanted))
                {
                    // Synthetic manikin entry: the sender is the wanted host, the IP comes from
                    // vM's preferred IP table, and a single unnamed channel marked LINKED is
                    // attached. It is passed to vM with an empty service key.
                    VcaServiceItem vcaitem = new VcaServiceItem();
                    vcaitem.Sender = HostWantedByIASetup;
                    string ip = "";
                    vM.GetPreferredIP(HostWantedByIASetup, ref ip);
                    vcaitem.SenderIp = ip;
                    vcaitem.VcaType = VcaType.Manikin;

                    ChannelStatus cs = new ChannelStatus();
                    cs.mName = "";
                    cs.mStatus = (int)ChannelConnectionStatus.LINKED;
                    vcaitem.Channels = new ChannelStatus[] { cs };

                    ClientWarningManager.get().reportTrace("Has preferred IP, adding fake bonjour data. Host: " + HostWantedByIASetup + " IP: " + ip);

                    vM.ProcessBonjourData(string.Empty, vcaitem);
                }

                // Use explicit connection data when is not get trough bonjour data.
                // Due to Bonjour multicast v4/v6 issues
                Dictionary<string, string> connectBackList = vM.GetConnectBackList();
                // Each connect-back pair maps a host name to an IP and is offered to vM as an
                // instructor service.
                foreach (KeyValuePair<string, string> kvp in connectBackList)
                {
                    VcaServiceItem vcaitem = new VcaServiceItem();
                    vcaitem.Sender = kvp.Key;
                    vcaitem.SenderIp = kvp.Value;
                    vcaitem.VcaType = VcaType.Instructor;
                    ClientWarningManager.get().reportTrace("Connecting back, adding fake bonjour data. Host: " + vcaitem.Sender + " IP: " + vcaitem.SenderIp);
                    vM.ProcessBonjourData(string.Empty, vcaitem);
                }
            }
        }
        
        private void VoiceConferenceForm_TraceAdded(string msg)
        {
            ClientWarningManager.get().reportTrace(msg);
        }

        /// <summary>
        /// bool.Parse accepts only true or false, ignoring case and surrounding spaces; any other
        /// configured text throws, here during construction. A null setting leaves the current
        /// value.
        /// </summary>
        public void ShowStatistics()
        {
            string val = VoiceConf.ConfigManager.ShowStatistics;
            if (val != null)
                showStatistics = bool.Parse(val);
            if (showStatistics)
            {
                StatisticsForm = new statisticsForm(vM);
                StatisticsForm.Show();
            }
        }

        /// <summary>
        /// configure UI as per Manikin UI
        /// </summary>
        private void SetUpAsManikin()
        {
            // Cuts the title at the character before the first hyphen, then appends the manikin
            // suffix. Example: in "Voice Conference - Instructor" the hyphen is at 17, so
            // Substring(0, 16) gives "Voice Conference". A hyphen at index 0, or no hyphen, leaves
            // the title unchanged.
            int hyphenPos = this.Text.IndexOf("-");
            if ( hyphenPos > 0)
            {
                this.Text = this.Text.Substring(0, hyphenPos - 1);
            }
            this.Text += " - " + Translator.resTranslate("Manikin");
            // Creates one manikin channel named after the local machine, with no close button.
            createChannelWindow(ChannelType.MANIKIN, VoiceManager.sGet().localMachineName, null, false, false);
            btnForm.Visible = false;
            btnForm.Enabled = false;
        }


        /// <summary>
        /// Callback given to vM.RequestManualConnection. Audio routing and virtual manikin are
        /// turned off. The host becomes the wanted IA host with its preferred IP, which
        /// reconnectTimer_Tick and the synthetic discovery entry then use.
        /// </summary>
        private void ManualConnectionCreated(string host, string ip)
        {
            vM.getDeviceConfiguration().EnableAudioRoute = false;
            vM.getDeviceConfiguration().IsVirtualManikin = false;
            HostWantedByIASetup = host;
            vM.AddPreferredIP(host, ip);
            vM.AddWantedClient(host);
            ClientWarningManager.get().reportTrace(String.Format("Manual conection created for host '{0}' and ip {1}", host, ip));
        }

        /// <summary>
        /// An empty host or IP is refused before any network call. When vM.RequestManualConnection
        /// returns false, nothing is shown. BeginInvoke queues the wait notice, so the click
        /// handler returns before the notice appears.
        /// </summary>
        private void ManualConnect(string host, string ip)
        {
            if (host == null || host.Length == 0 || ip == null || ip.Length == 0)
            {
                MessageBox.Show("The given hostname/IP address is not valid");
                return;
            }

            if (!vM.RequestManualConnection(ip, new Action<string, string>(ManualConnectionCreated)))
                return;
            ClientWarningManager.get().reportTrace(String.Format("Manual connection requested for ip {0}", ip));
            BeginInvoke(new Action(() => { MessageBox.Show("Please wait some seconds before connection occurs"); } ));
        }

        /// <summary>
        /// Arrives on the pipe server's thread. Invoke blocks that thread until PipeMessageHandler
        /// finishes on the UI thread. Messages received before Shown get no reply at all.
        /// </summary>
        private void pipeServer_MessageReceived(MessagePipe server, MessagePipe.Client client, PipeMessagePacket message)
        {
            if (this.shown)  // use shown instead of visible to track main form creation status
                this.Invoke(new MessagePipe.MessageReceivedHandler(PipeMessageHandler), new object[] { server, client, message });
        }
        /// <summary>
        /// Every message is answered with an Ack, a Nack or an Error on the server it came in on.
        /// The exception is a Setup with an empty mode, which gets no reply at all.
        /// </summary>
        private void PipeMessageHandler(MessagePipe server, MessagePipe.Client client, PipeMessagePacket msg)
        {
            ClientWarningManager.get().reportTrace("VcaPipeMessage::Receive: " + msg.Id + " mode: " + msg.Mode + " host: " + msg.Host + " ip: " + msg.IP);
            // Used only in the IA branch, where finding the matching window ends the case early.
            Boolean wantedChannelFound = false;

            switch (msg.Id)
            {
                case "OpenMicToSpeaker":
                    // Any value other than "true" or "false" is refused as a missing one.
                    Boolean open;
                    // Boolean.TryParse ignores case, so True and false both work. The result opens
                    // or closes speak on the manikin target chosen by enableSpeakOnManikinChannel.
                    if (!String.IsNullOrEmpty(msg.Value) && Boolean.TryParse(msg.Value, out open))
                    {
                        enableSpeakOnManikinChannel(open);
                        server.SendAck(msg.Id);
                    }
                    else
                    {
                        server.SendNack(msg.Id, "Missing value.");
                    }
                    break;

                case "Setup":
                    string vcaMode = msg.Mode;
                    string vs2Host = msg.Host;

                    // An empty mode leaves setupReceived unchanged and sends nothing.
                    if (!String.IsNullOrEmpty(vcaMode))
                    {
						// Received setup command
						// VCS 2.0
						setupReceived = true;

                        // VS2 mode: after the Ack, audio routing and virtual manikin are turned
                        // off. Every manikin window in guiManikinList is removed, and a link box
                        // channel is opened to the given host.
                        if (vcaMode == "VS2")
                        {
                            server.SendAck(msg.Id);

                            if (!String.IsNullOrEmpty(vs2Host))
                            {
                                vM.getDeviceConfiguration().EnableAudioRoute = false;
                                vM.getDeviceConfiguration().IsVirtualManikin = false;
                                
                                // Remove other manikins
                                removeAllManikinChannels();

                                ConnectToLinkBox(vs2Host);
                                configForm.ConnectedToLinkBoxSimulator();
                            }
                            else
                            {
                                server.SendError("VCAMissingVS2Host");
                            }
                        }
                        else if (vcaMode == "IA")
                        {
							// VCS 2.0
							server.SendAck(msg.Id);
							// The host becomes the wanted IA host even when empty. The Ack has
							// already gone out, so an empty host gets an Ack followed by
							// VCAMissingIAHost.
							HostWantedByIASetup = msg.Host;
                            if (msg.IP != null && msg.IP != "")
                            {
                                // A given IP becomes the preferred address for the host; the
                                // synthetic discovery entry and reconnectTimer_Tick use it.
                                vM.AddPreferredIP(msg.Host, msg.IP);
                            }
							vM.AddWantedClient(HostWantedByIASetup);

                            if (!String.IsNullOrEmpty(vs2Host))
                            {
                                vM.getDeviceConfiguration().EnableAudioRoute = false;
                                vM.getDeviceConfiguration().IsVirtualManikin = false;

                                wantedChannelFound = false ;

                                // Close all manikin channels except new wanted one
                                foreach (Form childForm in MdiChildren)
                                {
                                    if (childForm is ChannelForm)
                                    {
                                        ChannelForm chanForm = (ChannelForm)childForm;
                                        // Only a MANIKIN window whose name equals the host
                                        // survives; every other channel window, instructor ones
                                        // included, is turned off and closed. Example: with
                                        // windows SimA (manikin) and PC:1 (instructor) and host
                                        // SimA, SimA is turned on and PC:1 is closed.
                                        if ((chanForm.ChannelType == ChannelType.MANIKIN) &&
                                            (chanForm.getChannelName().Equals(vs2Host)))
                                        {
                                            chanForm.turnOnChannel();
                                            iaManikinChannelName = chanForm.m_ChannelName; // issue MVC-1089
                                            wantedChannelFound = true;
                                            SendLinkStatus(LinkStatusLink.ManikinChannel, LinkStatusStatus.Online);
                                        }
                                        else
                                        {
                                            ClientWarningManager.get().reportTrace("IA Setup - Closing channel: " + chanForm.m_ChannelName);
                                            chanForm.turnOffChannel();
                                            chanForm.closeForm();
                                        }
                                    }
                                }
                                // The case ends here either way. If no matching window exists yet,
                                // createChannelWindow later recognises the host through
                                // HostWantedByIASetup, turns the channel on and reports it online.
                                if (wantedChannelFound)
                                    break;
                            }
                            else
                            {
                                server.SendError("VCAMissingIAHost");
                            }
                        }
                        else if (vcaMode == "SOM")
                        {
                            // SOM mode: this instance becomes a manikin. All channel windows are
                            // closed. Setting iaManikinChannelName to the local machine name lets
                            // the channel made by SetUpAsManikin pass the name filter in
                            // createChannelWindow.
                            server.SendAck(msg.Id);

                            vM.getDeviceConfiguration().EnableAudioRoute = false;
                            vM.getDeviceConfiguration().IsVirtualManikin = false;

                            // Configure ia manikin channel name
                            iaManikinChannelName = VoiceConf.VoiceManager.sGet().localMachineName;

                            // Close all manikin channels
                            foreach (Form childForm in MdiChildren)
                            {
                                if (childForm is ChannelForm)
                                {
                                    ChannelForm chanForm = (ChannelForm)childForm;
                                    chanForm.closeForm();
                                }
                            }
                            
                            // Switch to manikin mode
                            VoiceConf.ConfigManager.sGet().IsManikin = true;
                            vM.ChangeToManikin(true);
                            SetUpAsManikin();
                        }
                        else if (vcaMode == "SimMan")
                        {
                            // This mode drops the link box reference, removes manikin windows and
                            // turns audio routing on. If the registry has no AudioRoutePan value,
                            // the routing pan is set to right.
                            server.SendAck(msg.Id);
                            linkBoxChannel = null;
                            // Remove other manikins
                            removeAllManikinChannels();

                            vM.getDeviceConfiguration().IsVirtualManikin = false;
                            vM.getDeviceConfiguration().EnableAudioRoute = true;
                            // Use ROUTE_Audio_Pan value. Do not use ChannelStatus because the value will be resetted before serving the channels creation
                            if (CM.readRegistry("AudioRoutePan") == null)
                            {
                                vM.getDeviceConfiguration().audioRouteDevicePan.PanString = DevicePan.Pan.RIGHT + "";
                            }
                            configForm.ConnectedToLinkBoxSimulator();
                            
                        }
                        else if (vcaMode == "Virtual")
                        {
                            // Virtual mode: drops the link box reference, turns audio routing off
                            // and virtual manikin on.
                            server.SendAck(msg.Id);
                            linkBoxChannel = null;

                            vM.getDeviceConfiguration().EnableAudioRoute = false;
                            vM.getDeviceConfiguration().IsVirtualManikin = true;
                        }
                        else
                        {
                            // An unrecognised non-empty mode still counts as a received setup,
                            // because the flag was set above.
                            server.SendNack(msg.Id, "VCASetupUnknownMode");
                        }
                    }
                    break;

                case "Start":
                    // The file must exist on this machine. The Ack goes out before playback
                    // starts, so a playback failure reaches the client as an Error after the Ack.
                    if (!String.IsNullOrEmpty(msg.File))
                    {
                        if (File.Exists(msg.File))
                        {
                            server.SendAck(msg.Id);
                            PlayWavFile(server, msg);
                        }
                        else
                        {
                            server.SendNack(msg.Id, "VcaFileNotFound");
                        }
                    }
                    else
                    {
                        server.SendNack(msg.Id, "VcaNoFileSpecified");
                    }
                    break;

                case "Stop":

                    // With a link box channel, the command goes to the link box; otherwise it goes
                    // to the local player. The Ack is sent in both cases without checking the
                    // outcome.
                    if (linkBoxChannel != null)
                    {
                        vM.StopFileOnLinkBoxChannel();
                    }
                    else
                    {
                        vM.player.StopAudioPlayer();
                    }
                    server.SendAck(msg.Id);
                    break;

                case "Pause":

                    if (linkBoxChannel != null)
                    {
                        vM.PauseFileOnLinkBoxChannel();
                    }
                    else
                    {
                        vM.player.PauseAudioPlayer();
                    }
                    server.SendAck(msg.Id);
                    break;

                case "Volume":
                    // Only a plain unsigned decimal is accepted: "50" sets speaker volume 50
                    // through CM.handleConfigParams, while "-5" or "50%" gets a Nack. Range limits
                    // are left to that handler.
                    uint _volume = 0;
                    if (uint.TryParse(msg.Value, out _volume))
                    {
                        ClientServerCommInfo tCSCI = new ClientServerCommInfo(CommInfoType.CONFIG_VOLUME_OPERATION);
                        tCSCI.volumeOpInfo = new VolumeOpInfo();
                        tCSCI.volumeOpInfo.volumeSetting = VolumeOperations.SET_SPEAKER_VOLUME;
                        tCSCI.volumeOpInfo.volumeLevel = _volume;

                        CM.handleConfigParams(tCSCI);
                        server.SendAck(msg.Id);
                    }
                    else
                    {
                        server.SendNack(msg.Id, "Value not a valid number");
                    }
                    break;
   
                case "Shutdown":
                    // The Ack is sent before Close, because closing stops both pipe servers in
                    // FormClosing.
                    server.SendAck(msg.Id);
                    this.Close();
                    break;
 
                default:
                    server.SendNack(msg.Id, "UnknownCommand");
                    break;
                
            }
        }


        /// <summary>
        /// Plays the requested file once and remembers the pipe for the completion message.
        /// </summary>
        private void PlayWavFile(MessagePipe server, PipeMessagePacket msg)
        {
            long cookie = 0;
            if (linkBoxChannel != null)
            {
                if (vM.PlayFileOnceOnLinkBoxChannel(msg.File, ref cookie))
                {
                    playFinishedPipe = server;
                }
                else
                {
                    server.SendError("Could not play file on LinkBox channel.");
                }
            }
            else
            {
                try
                {
                    // With audio routing on, local playback uses the device pan channel; otherwise
                    // it uses the local master volume channel. An exception from the player
                    // becomes an Error on the pipe.
                    vM.player.PlayAudioFile(msg.File, 
                        vM.getDeviceConfiguration().EnableAudioRoute ? AudioPlayerChannel.DEVICE_PAN_CHANNEL : AudioPlayerChannel.LOCAL_MASTERVOLUME, 
                        ref cookie);
                    playFinishedPipe = server;
                }
                catch (Exception e)
                {
                    server.SendError("Failed playing " + msg.File + " on local device." + "\n" +
                        e.Message);
                }
            }
        }

        /// <summary>
        /// Raised by vM when playback ends. Sends a PlayFinished message with revision 0 on the
        /// pipe that started the last successful playback, or nothing if no playback has succeeded.
        /// </summary>
        private void vM_PlayFinished(object sender)
        {
            if (playFinishedPipe != null)
            {
                PipeMessagePacket playFinishedMessage = new PipeMessagePacket();
                playFinishedMessage.Id = "PlayFinished";
                playFinishedMessage.Revision = "0";
                playFinishedPipe.SendMessage(playFinishedMessage);
            }
        }

        /// <summary>
        /// Runs every two seconds on the UI thread. The link box channel compares the collected IPs
        /// with its known states and returns only the IPs whose state changed, each mapped to
        /// online (true) or offline (false). One link status is sent per changed IP, and the
        /// collection is cleared afterwards even when no link box channel exists.
        /// </summary>
        private void checkLinkBoxConnectionTimer_Tick(object sender, EventArgs e)
        {
            lock (linkBoxPacketReceived) // filled from the VoiceManager's thread
            {
            if (linkBoxChannel != null)
            {
                Dictionary<string, bool> statesChangedOnIps = linkBoxChannel.updateLinkBoxConnectionStatuses(this.linkBoxPacketReceived);
                if (statesChangedOnIps.Count > 0)
                {
                    if (filePipeServer != null || livePipeServer != null)
                    {
                        foreach (string theIp in statesChangedOnIps.Keys)
                        {
                            SendLinkStatus(LinkStatusLink.ManikinLinkBoxChannel, statesChangedOnIps[theIp] ? LinkStatusStatus.Online : LinkStatusStatus.Offline);
                        }
                    }
                }
            }
            linkBoxPacketReceived.Clear();
            }
        }

        private void hotKeyEventHandler(object sender, EventArgs e)
        {
            // F4 and F3 act only while Ctrl alone is held: Ctrl+F4 dumps connection status and
            // Ctrl+F3 forces the manikin connection display. ModifierKeys must equal Control
            // exactly, so Ctrl+Shift does not count.
            ushort hotKeyMinimize = (ushort)Keys.F4;
            ushort hotKeyMicMuteToggle = (ushort)Keys.F3;
            ushort helpKey = (ushort)Keys.F1;

            KeyboardListener.UniversalKeyEventArgs eventData = (KeyboardListener.UniversalKeyEventArgs)e;
            if (eventData.m_Msg == KeyboardListener.WM_KEYDOWN)
            {
                if (Control.ModifierKeys == Keys.Control)
                {
                    // A match advances the position; any other Ctrl key resets it to 0 without
                    // being tested as a new start. Example: Ctrl+D, Ctrl+D, Ctrl+E ends at 0,
                    // because the second D is checked against E. Once all five keys have matched,
                    // the next Ctrl key resets the position, which is now past the end.
                    if ((debugEnablePos <= debugEnableCommand.Length - 1) &&
                        (eventData.KeyCode == debugEnableCommand[debugEnablePos]))
                    {
                        debugEnablePos++;
                        if (debugEnablePos == debugEnableCommand.Length)
                        {
                            debugToolStripMenuItem.Visible = true;
                            graphToolStripMenuItem.Visible = true;
                        }
                    }
                    else
                    {
                        debugEnablePos = 0;
                    }
                    if (eventData.m_Key == hotKeyMinimize)
                    {
                        vM.dumpConnectionStatusInfo();
                    }
                    if (eventData.m_Key == hotKeyMicMuteToggle)
                    {
                        vM.forceDisplayManikinConnections();
                    }
                }
                else
                {
                    // only handle F1 key if this app has focus
                    if (eventData.m_Key == helpKey)
                    {
                        // F1 opens help only when a process with this process's name owns the
                        // foreground window.
                        String currentApp = Process.GetCurrentProcess().ProcessName;
                        if (ProcessIsFocused(currentApp))
                            ShowHelp();
                    }
                }   
            }
        }



        /// <summary>
        /// Garbage collection will mess up the delegates, so keep references
        /// to the Actions 
        /// </summary>
        private GUICallback refreshInstructorListCallback = null;
        private GUICallback refreshManikinListCallback = null;
        private GUICallback updateGuiCallback = null;
        private GUICallback updateChannelsCallback = null;


        /// <summary>
        /// Called by VoiceManager from a non-UI thread. Before Shown, which refreshes everything, the
        /// update is dropped: while the handle is being created Mono's Invoke runs the callback on
        /// the calling thread, beside Shown's own refresh. Invoke can still throw
        /// InvalidOperationException if the handle is gone between the check and the call. That
        /// exception is ignored.
        /// </summary>
        private void listenForInstructorUpdates()
        {
            if (!shown || Disposing || IsDisposed || refreshInstructorListCallback == null)
                return;

            try
            {
                Invoke(refreshInstructorListCallback);
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Same guard and UI-thread marshalling as listenForInstructorUpdates, applied to the
        /// manikin list refresh.
        /// </summary>
        private void listenForManikinUpdates()
        {
            if (!shown || Disposing || IsDisposed || refreshManikinListCallback == null)
                return;

            try
            {
                Invoke(refreshManikinListCallback);
            }
            catch (System.InvalidOperationException)
            {
            }
        }
        /// <summary>
        /// Same guard and marshalling, applied to the channel window refresh in updateChannels.
        /// </summary>
        private void listenForChannelUpdates()
        {
            if (!shown || Disposing || IsDisposed || updateChannelsCallback == null)
                return;

            try
            {
                Invoke(updateChannelsCallback);
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Same guard and marshalling, applied to the GUI update callback.
        /// </summary>
        private void listenForGuiUpdate()
        {
            if (!shown || Disposing || IsDisposed || updateGuiCallback == null)
                return;

            try
            {
                Invoke(updateGuiCallback);
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        //The callback from the LinkBox packet received event. It adds the ip of 
        //the received packet encoded as a string
        private void listenForLinkBoxPackets(string ip)
        {
            //adds the received packeted packet from the ip
            lock (linkBoxPacketReceived) // the window's timer reads and clears it
            {
                // Only the first packet per IP in each two-second window is recorded. Packets that
                // arrive while no link box channel exists are ignored.
                if (linkBoxChannel != null && !linkBoxPacketReceived.ContainsKey(ip))
                {
                    linkBoxPacketReceived.Add(ip, true);
                }
            }
        }

        private void updateGui()
        {
        }


        //turns offchannels
        public void turnOffChannelSpeakMode(bool onlyActiveChannel)
        {
            foreach (Form childForm in MdiChildren)
            {
                if (childForm is ChannelForm)
                {
                    ChannelForm chanForm = (ChannelForm)childForm;
                    if (onlyActiveChannel == true)
                    {
                        //disable speak if channel is channel = octive
                        if (chanForm.getChannelName() == vM.getActiveChannel())
                        {
                            chanForm.noSpeak();
                            return;
                        }
                    }
                    else
                    {
                        chanForm.turnOffChannel();
                    }
                }
            }
        }


        /// <summary>
        /// Targets are tried in order. First the link box channel if present. Otherwise, when an IA
        /// manikin name is set, the first switched-on window connected to it. Otherwise the first
        /// switched-on window in MdiChildren order. Each branch changes at most one window.
        /// </summary>
        private void enableSpeakOnManikinChannel(bool on)
        {
            if (linkBoxChannel != null)
            {
                linkBoxChannel.enableSpeak(on);
            }
            else
            {
                /* Only for Instructors */
                if (!String.IsNullOrEmpty(iaManikinChannelName))
                {
                    /* Will open mic/enable speak on the ia manikin channel */
                    foreach (Form childForm in MdiChildren)
                    {
                        if (childForm is ChannelForm)
                        {
                            ChannelForm chanForm = (ChannelForm)childForm;
                            if (chanForm.m_OnOffChecked && chanForm.IsConnectedTo(iaManikinChannelName))
                            {
                                chanForm.enableSpeak(on);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    /* Will open mic/enable speak on all open channels */
                    foreach (Form childForm in MdiChildren)
                    {
                        if (childForm is ChannelForm)
                        {
                            ChannelForm chanForm = (ChannelForm)childForm;
                            if (chanForm.m_OnOffChecked)
                            {
                                chanForm.enableSpeak(on);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works on a copy of vM's channel map, and existing windows get their attendee lists
        /// replaced. For a channel with no window, the first remote attendee of type Instructor or
        /// Manikin decides the window type. The method returns right after creating that window, so
        /// at most one window is created per call and other new channels wait for the next update.
        /// </summary>
        private void updateChannels()
        {
            Form[] childForms = MdiChildren;
            Dictionary<String, Dictionary<String, Attendee>> channels = new Dictionary<String, Dictionary<String, Attendee>>(vM.getChannels());

            foreach (KeyValuePair<String, Dictionary<String, Attendee>> channel in channels)
            {
                String channelName = channel.Key;
                bool channelFormExists = false;

                //extract the dictionary for this channel
                Dictionary<String, Attendee> attendees = channel.Value;

                foreach (Form childForm in childForms)
                {
                    if (childForm is ChannelForm)
                    {
                        ChannelForm channelForm = (ChannelForm)childForm;
                        if (channelForm.getChannelName() == channelName)
                        {
                            //update the attendees for the channel.
                            channelForm.setAttendeeListView(attendees);
                            channelFormExists = true;
                        }
                    }
                }

                if (!channelFormExists)
                {
                    // no window for this channel yet - create one depending on the remote attendee type
                    foreach (KeyValuePair<String, Attendee> entry in attendees)
                    {
                        Attendee attendee = entry.Value;
                        string attendeeType = attendee.getType();

                        // The local machine's own entry never decides the window type.
                        if (attendee.getName() == vM.getLocalMachineName())
                            continue;

                        if (attendeeType.Equals("Instructor"))
                        {
                            if (ConfigManager.logAudioRouting)
                                ClientWarningManager.get().reportTrace("updateChannels: createChannelWindow for AttendeeType Instructor with connectedToManikin=false");
                            createChannelWindow(ChannelType.INSTRUCTOR, channel.Key, attendees, false, true);
                            return;
                        }
                        if (attendeeType.Equals("Manikin"))
                        {
                            if (ConfigManager.logAudioRouting)
                                ClientWarningManager.get().reportTrace("updateChannels: createChannelWindow for AttendeeType Manikin with connectedToManikin=true");
                            createChannelWindow(ChannelType.MANIKIN, channel.Key, attendees, true, true);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the instructors shown last time with vM's current list and clears those who
        /// left from every channel list. The attendee forms are then refreshed, except on a manikin
        /// without manual manikin connect. In that case each channel window gets the current
        /// instructor list instead.
        /// </summary>
        public void displayAttendees()
        {
            // extract temporary array of current Instructor names.
            ArrayList curInstructorList = vM.getConnectedInstructors();

            //remove connections which are no more there from the 
            ArrayList removeList = new ArrayList();
            foreach (String curInstructor in guiInstructorList)
            {
                if (curInstructorList.Contains(curInstructor) == false)
                    removeList.Add(curInstructor);
            }

            if (removeList.Count > 0)
            {
                removeDisconnectedInstructors(removeList);
            }


            //if we are not a manikin
            if (!(vM.mIsManikin && !ConfigManager.manualManikinConnect))
            {
                //repeatedly call the To display the names and ips of all connected machines                    
                attendeesForm.updateAttendees();
                manikinAttendeesForm.updateManikinAttendees();
            }
            else // IF we are a manakin  - time to refresh the channels with new instructor details.
            {

                //for each child in the MDI form.
                foreach (Form childForm in MdiChildren)
                {
                    if (childForm is ChannelForm)
                    {
                        ChannelForm chanForm = (ChannelForm)childForm;

                        //refresh the list of attendees to contain the former and connected Instructors.
                        chanForm.setManikinAttendeeListView(curInstructorList);
                    }
                }
            }
            // finally update the connected to the attendee lists.
            guiInstructorList = curInstructorList;
        }

        private void removeDisconnectedInstructors(ArrayList disconnectedInstructors)
        {
            foreach (Form childForm in MdiChildren)
            {
                if (childForm is ChannelForm)
                {
                    ChannelForm chanForm = (ChannelForm)childForm;

                    chanForm.removeDisconnectedListViewAttendees(disconnectedInstructors);
                }
            }//end for each
        }


        /// <summary>
        /// Reconciles manikin windows with vM's connected manikins. Example: shown A and B, now
        /// connected B and C. A's window is removed, C gets a new window unless manual manikin
        /// connect is on, and B is left alone. When the IA manikin name leaves or arrives, its
        /// status is reported on the pipes.
        /// </summary>
        private void refreshManikinList()
        {
            //extract temporary array of current Instructor names.
            ArrayList curManikinList = vM.getConnectedManikins();

            //remove connections which are no more there from the 
            ArrayList removeManikinList = new ArrayList();

            foreach (string curManikin in guiManikinList)
            {
                if (curManikinList.Contains(curManikin) == false)
                {
                    removeManikinList.Add(curManikin);
                    // For iaManikinChannel
                    if ((iaManikinChannelName != null) && (curManikin == iaManikinChannelName))
                        SendLinkStatus(LinkStatusLink.ManikinChannel, LinkStatusStatus.Offline);
                }
            }

            if (removeManikinList.Count > 0)
            {
                removeDisconnectedChannels(removeManikinList);
            }


            //Remove any instructors connected to a audio routing channel
            ArrayList curARInstructorList = vM.getConnectedARInstructors();
            ArrayList turnOffARlist = new ArrayList();

            // An audio routing channel name is the configured prefix, a space and the instructor
            // name. For each instructor in the last snapshot who is missing from vM's audio
            // routing list, that channel is turned off but not closed.
            foreach (string curInstructor in guiInstructorList)
            {
                if (curARInstructorList.Contains(curInstructor) == false)
                    turnOffARlist.Add(ConfigManager.audioRoutingChannelNamePrefix + " " + curInstructor);
            }

            if (turnOffARlist.Count > 0)
            {
                turnOffDisconnectedChannels(turnOffARlist);
            }

            //for each item in the add list - new Manikins
            //Creates the channel window for the manikin
            foreach (string curManikin in curManikinList)
            {
                //if manual manikin connect then do not 
                if (!ConfigManager.manualManikinConnect && !(guiManikinList.Contains(curManikin)))
                {
                    if (ConfigManager.logSignalling)
                        ClientWarningManager.get().reportTrace("refreshManikinList(): do create Manikin channel: " + curManikin);
                    createChannelWindow(ChannelType.MANIKIN, curManikin, null, true, false);
                    if ((iaManikinChannelName != null) && (curManikin == iaManikinChannelName))
                        SendLinkStatus(LinkStatusLink.ManikinChannel, LinkStatusStatus.Online);
                }
                else
                {
                    if (ConfigManager.logSignalling)
                        ClientWarningManager.get().reportTrace("refreshManikinList(): do not create Manikin channel: " + curManikin);
                }
            }

            // finally update the connected to the attendee lists.
            guiManikinList = curManikinList;
        }

        /// <summary>
        /// Closes every channel window, not only manikin ones. Windows whose names are in vM's
        /// connected manikin list first go through removeChannel, which frees their channel
        /// numbers. vM then drops its connected manikins.
        /// </summary>
        public void removeConnectedMainikinChannels()
        {
            ArrayList curManikinList = vM.getConnectedManikins();
            ChannelForm chanForm = null;

            // removeChannel locks the same object. Monitor locks are re-entrant, so the nested
            // lock on this thread does not block.
            lock (this)
            {
                foreach (Form childForm in MdiChildren)
                {
                    if (childForm is ChannelForm)
                    {
                        chanForm = (ChannelForm)childForm;
                        String name = chanForm.getChannelName();
                        if (curManikinList.Contains(name))
                        {
                            removeChannel(name);
                        }
                        ClientWarningManager.get().reportTrace("removeConnectedMainikinChannels - Closing channel: " + chanForm.m_ChannelName);
                        chanForm.closeForm();
                    }
                }
            }
            vM.removeConnectedManikins();
        }

        /// <summary>
        /// Turns off the matching windows but keeps them open, unlike removeDisconnectedChannels.
        /// </summary>
        public void turnOffDisconnectedChannels(ArrayList disconnectedManikins)
        {
            ChannelForm chanForm = null;

            lock (this)
            {
                foreach (Form childForm in MdiChildren)
                {
                    if (childForm is ChannelForm)
                    {
                        chanForm = (ChannelForm)childForm;

                        String name = chanForm.getChannelName();

                        if (disconnectedManikins.Contains(name))
                        {
                            chanForm.turnOffChannel();
                        }
                    }
                }//end for each
            }
        }


        /// <summary>
        /// Closes each window whose name is in the list, after turning it off and freeing its
        /// channel number in vM, then restacks the rest. The result is refreshChannelPositions'
        /// return value, which is true.
        /// </summary>
        public bool removeDisconnectedChannels(ArrayList disconnectedManikins)
        {
            ChannelForm chanForm = null;

            // When exactly five channel windows exist, one removal leaves four. The form then shrinks
            // by 18 pixels, the reverse of the 18 pixel widening in createChannelWindow. The
            // shrink happens once per call, however many channels are removed.
            lock (this)
            {
                //if there will only be four channels after this.remove then shrink me (the button form is an MDI child too)
                if (Array.FindAll(this.MdiChildren, f => f is ChannelForm).Length - 1 == 4)
                    this.Width = this.Width - 18;

                foreach (Form childForm in MdiChildren)
                {
                    if (childForm is ChannelForm)
                    {
                        chanForm = (ChannelForm)childForm;

                        String name = chanForm.getChannelName();

                        if (disconnectedManikins.Contains(name))
                        {
                            /* Closes the channel window */
                            chanForm.turnOffChannel();
                            vM.removePrivateChannel(name, chanForm.channelNumber);
                            chanForm.Close();
                        }
                    }
                }//end for each
                bool ret = refreshChannelPositions(chanForm, "");
                return (ret);
            }
        }

        /// <summary>
        /// The width check runs before the search, so it applies whether or not a window has this
        /// name. Only the first matching window is closed here. refreshChannelPositions then closes
        /// any remaining child with the same name and leaves it out of the stack.
        /// </summary>
        public bool removeChannel(string cName)
        {
            ClientWarningManager.get().reportTrace("removeChannel" + cName);
            ChannelForm chanForm = null;

            lock (this)
            {
                //if there will only be four channels after this.remove then shrink me (the button form is an MDI child too)
                if (Array.FindAll(this.MdiChildren, f => f is ChannelForm).Length - 1 == 4)
                    this.Width = this.Width - 18;

                foreach (Form childForm in MdiChildren)
                {
                    if (childForm is ChannelForm)
                    {
                        ChannelForm chForm = (ChannelForm)childForm;
                        if (cName.Equals(chForm.getChannelName()))
                        {
                            chanForm = chForm;
                            /* Closes the channel window */
                            chanForm.turnOffChannel();
                            vM.removePrivateChannel(chanForm.getChannelName(), chanForm.channelNumber);
                            break;
                        }
                    }
                }//end for each
                if (chanForm != null)
                    chanForm.Close();
                bool ret = refreshChannelPositions(chanForm, cName);
                return (ret);
            }
        }


        /// <summary>
        /// Stacks the channel windows downward from (0,0) in MdiChildren order, each at the
        /// previous window's bottom, then moves the button form under the last one. Labels and
        /// hotkeys come from each window's own channelNumber, not its position. Example: three
        /// windows of height 120 land at Y 0, 120 and 240, and the button at 360.
        /// </summary>
        private bool refreshChannelPositions(ChannelForm chform, string channelRemoved)
        {
            Form[] childFormArray = this.MdiChildren;
            Point emptyLocation = new Point(0, 0);
            firstCreatedChannel = null;

            childFormArray = this.MdiChildren;
            int numberOfChannels = 0;
            for (int count = 0; count < childFormArray.Length; count++)
            {
                //for each child in the MDI form.
                if (childFormArray[count] is ChannelForm)
                {
                    chform = (ChannelForm)childFormArray[count];

                    if (firstCreatedChannel == null)
                        firstCreatedChannel = chform;

                    if (chform.m_ChannelName.Equals(channelRemoved))
                    {
                        chform.Close();
                        continue;
                    }

                    //set its location being the empty position.
                    chform.Location = emptyLocation;

                    //update the empty position with the following position.
                    int size = chform.Location.Y + chform.Size.Height;
                    emptyLocation = new Point(chform.Location.X, size);

                    // Only the first ten windows in stack order get number and shortcut labels;
                    // later ones have the number label hidden.
                    if (numberOfChannels > 9)
                    {
                        chform.channelFormChannelNumberLabel.Visible = false;
                    }
                    else
                    {
                        int newChannelNumber = chform.channelNumber;

                        //update the name containing the channel number.
                        chform.channelFormChannelNumberLabel.Text = Translator.resTranslate("ChannelNumber") + " " + (newChannelNumber + 1).ToString();
                        chform.setHotkey((ushort)hotkeys[newChannelNumber]);
                        // Channel number 2 gives the label (F7), the same key that hotkeys[2]
                        // registers.
                        chform.m_ShortcutLabel.Text = "(F" + (newChannelNumber + 1 + 4) + ")";
                        chform.SetToolTip(chform.channelFormSpeakOnOffButton, Translator.resTranslate("Press") + " CTRL+" + chform.m_ShortcutLabel.Text + " " + Translator.resTranslate("ToggleLock"));
                        chform.channelFormChannelNumberLabel.Visible = true;
                        chform.m_ShortcutLabel.Visible = true;
                    }

                    numberOfChannels++;
                }
            }

            // The last ChannelForm visited becomes the anchor for the button form.
            if (numberOfChannels == 0)
                lastCreatedChannel = null;
            else
                lastCreatedChannel = chform;

            //set the position of the empty button.
            btnForm.Location = this.getEmptyChannelLocation();

            return (true);
        }

        /// <summary>
        /// Example: a last channel at (0, 240) with height 120 gives (0, 360); with no channel, the
        /// result is (0, 0).
        /// </summary>
        public Point getEmptyChannelLocation()
        {

            if (lastCreatedChannel != null)
            {
                Point p = lastCreatedChannel.Location;

                return (new Point(p.X, (lastCreatedChannel.Location.Y + lastCreatedChannel.Size.Height)));
            }
            else
            {
                return (new Point(0, 0));
            }
        }



        /// <summary>
        /// Creates and shows a channel window for the specified channel name.
        /// </summary>
        /// <param name="channelName"></param>
        public bool createChannelWindow(ChannelType channelType, String channelName, Dictionary<String, VoiceConfTypes.Attendee> attendees, bool connectedToManikin, bool visibleCloseButton)
        {
            // Example: with the IA manikin name SimA, a MANIKIN window for SimB is refused and
            // false is returned, while an INSTRUCTOR window PC:2 is still created.
            if (!String.IsNullOrEmpty(iaManikinChannelName) &&
                (iaManikinChannelName != channelName) &&
                (channelType != ChannelType.INSTRUCTOR))
            {
                ClientWarningManager.get().reportTrace("Create channel window - not adding channel - return");
                return false;
            }

            try
            {
                //obtain the first empty channel number in the series
                int channelNumber = vM.GetFirstAvailableChannelNumber();
                String msg;

                // A negative number means no channel number is free; the user is told and nothing
                // is created.
                if (channelNumber < 0)
                {

                    //no more channels as this means that we have gone past the '9' suffix
                    msg = VoiceConfTypes.Translator.resTranslate("Channel") + " " + channelName + " " + VoiceConfTypes.Translator.resTranslate("CantCreateDisconnect");
                    MessageBox.Show(msg, VoiceConfTypes.Translator.resTranslate("ChannelLimitReached"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return (false);
                }

                // The removal methods take the same lock, so creation and removal on different
                // threads do not interleave.
                lock (this)
                {
                    ChannelForm newChannel = new ChannelForm(this, channelName, channelNumber, connectedToManikin, channelType);

                    //set mdi parent
                    //initialise settings. ( IP address to null, and callback method.
                    newChannel.MdiParent = this;
                    // Displayed numbers are one-based: channel number 0 shows as Channel 1 with
                    // shortcut (F5).
                    newChannel.channelFormChannelNumberLabel.Text = VoiceConfTypes.Translator.resTranslate("ChannelNumber") + " " + (channelNumber + 1).ToString();
                    newChannel.setHotkey((ushort)hotkeys[channelNumber]);
                    newChannel.m_ShortcutLabel.Text = "(F" + (channelNumber + 5) + ")";
                    newChannel.SetToolTip(newChannel.channelFormSpeakOnOffButton, Translator.resTranslate("Press") + " CTRL+" + newChannel.m_ShortcutLabel.Text + " " + Translator.resTranslate("ToggleLock"));
                    newChannel.channelFormChannelNumberLabel.Visible = true;
                    newChannel.m_ShortcutLabel.Visible = true;
                    newChannel.channelFormChannelMembersLabel.Text = Translator.resTranslate("MembersOfChannel") + " " + (channelNumber + 1);
                    newChannel.m_NameLabel.Text = "\"" + channelName + "\"";

                    //set the application start location of the form.
                    newChannel.StartPosition = FormStartPosition.Manual;
                    newChannel.Location = this.getEmptyChannelLocation();
                    lastCreatedChannel = newChannel;
                    if (firstCreatedChannel == null)
                        firstCreatedChannel = newChannel;

                    //and maintain a holding area of the empty position form'em
                    btnForm.Location = this.getEmptyChannelLocation();

                    // Widens the form by 18 pixels when vM reports four active channels at this
                    // point; the removal methods shrink it by the same amount.
                    if (vM.GetNumberOfActiveChannels() == 4)
                        this.Width = this.Width + 18;

                    // if we are connected to the manikin or instructor, then (depending on channel type) set the list views accordingly.
                    if (attendees == null)
                    {
                        //initialise for first time!              
                        attendees = new Dictionary<String, Attendee>();
                        // Without attendees, the window starts with the local machine alone and is
                        // registered with vM under this channel name. The second Attendee argument
                        // is 0 for audio routing and instructor channels and 1 otherwise.
                        int spkr = ((channelType == ChannelType.AUDIO_ROUTING) || (channelType == ChannelType.INSTRUCTOR)) ? 0 : 1;

                        Attendee attendee = new Attendee(vM.localMachineName, spkr, vM.myType, ConfigManager.sGet().getLocalIpAddress());
                        attendees.Add(vM.localMachineName, attendee);

                        if (ConfigManager.logSignalling)
                        {
                            string s = string.Format("createChannelWindow ChType: {0} St: {1} Name: {2} NwName: {3}", channelType.ToString(), spkr, attendee.getName(), attendee.getNetworkName());
                            ClientWarningManager.get().reportTrace(s);
                        }
                        
                        //add the connection to the channel in the data structure.
                        vM.addChannel(channelName, attendees);
                    }


                    // LINKBOX: the window becomes linkBoxChannel, is switched on, and its type is
                    // set as vM's current channel type. UDP is enabled for the last attendee whose
                    // IP differs from the local one, keep-alive starts, and closing the window
                    // clears linkBoxChannel.
                    if (channelType == ChannelType.LINKBOX)
                    {
                        if (ConfigManager.logSignalling)
                            ClientWarningManager.get().reportTrace("createChannelWindow: ChannelType is LinkBox");
                        linkBoxChannel = newChannel;
                        newChannel.channelFormChannelLabel.Text = VoiceConfTypes.Translator.resTranslate("ManikinChannel");
                        newChannel.m_OnOffChecked = true;
                        newChannel.channelFormAddAttendeesButton.Visible = false;
                        newChannel.BackgroundImage = Properties.Resources.backgroundManikinChannel;
                        newChannel.setAttendeeListView(attendees);

                        vM.addChannel(channelName, attendees);
                        vM.setCurrentChannelType(channelType);
                        vM.setChannelData(channelName, 1);
                        newChannel.turnOnChannel();

                        //connect to link box.
                        String ipAddress = VoiceConf.ConfigManager.sGet().getLocalIpAddress();
                        Attendee againAttendee = null;
                        foreach (string attendeeName in attendees.Keys)
                        {
                            Attendee attendee = attendees[attendeeName];
                            if (attendee.getIP() != ipAddress)
                                againAttendee = attendee;
                        }
                        if (againAttendee != null)
                            vM.enableLinkBoxUDPConnection(againAttendee);

                        newChannel.m_NameLabel.Text = Properties.Resources.LabelWithSimPadLinkBox;
                        vM.StartLinkBoxKeepAlive();
                        newChannel.FormClosing += this.linkBoxClosing;
                    }
                    else if (channelType == ChannelType.MANIKIN)
                    {
                        if (ConfigManager.logSignalling)
                            ClientWarningManager.get().reportTrace("createChannelWindow: ChannelType is MANIKIN");

                        newChannel.channelFormChannelLabel.Text = VoiceConfTypes.Translator.resTranslate("ManikinChannel");

                        //open the channel for communication.
                        newChannel.m_OnOffChecked = true;

                        // On an instructor, the manikin window starts switched on only if a named
                        // wait handle with the channel name exists on this machine; otherwise it
                        // starts off. On a manikin it always starts on, and speak is turned on
                        // below.
                        if (vM.mIsManikin == false)
                        {
                            try
                            {
                                //test to see if a wait handle exists for this manikin
                                EventWaitHandle autoLockWaitHandle = EventWaitHandle.OpenExisting(channelName);

                                autoLockWaitHandle.Close(); //Close Handle after open
                            }
                            catch (WaitHandleCannotBeOpenedException)
                            {
                                //not really an error - threads may not yet be open
                                newChannel.m_OnOffChecked = false;
                            }
                        }

                        newChannel.channelFormAddAttendeesButton.Visible = false;

                        //update the Manikin expander group box with an aproproate amount of viewable IA
                        newChannel.setManikinAttendeeListView(vM.getConnectedInstructors());


                        // vM gets 1 for switched on and 0 for off, matching the window state.
                        vM.setChannelData(channelName, newChannel.m_OnOffChecked ? 1 : 0);

                        if (newChannel.m_OnOffChecked == true)
                        {
                            newChannel.turnOnChannel();
                        }
                        else
                        {
                            newChannel.turnOffChannel();
                        }
                        //speak is always turned on for the manikin channel of a Manikin
                        if (vM.mIsManikin && channelType == ChannelType.MANIKIN)
                        {
                            newChannel.speak();
                        }
                    }
                    else if (channelType != ChannelType.MANIKIN)
                    {
                        if (channelType == ChannelType.INSTRUCTOR)
                        {
                            if (ConfigManager.logSignalling)
                                ClientWarningManager.get().reportTrace("createChannelWindow: ChannelType is INSTRUCTOR");
                            //no check buttons as we are a manikin.
                            newChannel.channelFormChannelLabel.Text = VoiceConfTypes.Translator.resTranslate("InstructorChannel");
                        }
                        if (channelName.Contains(ConfigManager.audioRoutingChannelNamePrefix) || channelType == ChannelType.REMOTE_AUDIO_ROUTING)
                        {
                            //no check buttons as we are a manikin.
                            newChannel.channelFormChannelLabel.Text = Properties.Resources.LabelRemote + " " + VoiceConfTypes.Translator.resTranslate("ManikinChannel");
                            newChannel.m_NameLabel.Text = Properties.Resources.LabelWith1stGenLinkBox;
                        }
                        if (channelName.Contains(ConfigManager.linkBoxG2ChannelNamePrefix) || channelType == ChannelType.LINKBOX_G2)
                        {
                            //no check buttons as we are a manikin.
                            newChannel.channelFormChannelLabel.Text = "Remote " + VoiceConfTypes.Translator.resTranslate("ManikinChannel");
                            newChannel.m_NameLabel.Text = "w/2nd gen. linkbox";
                        }
                        if (channelName.Contains(ConfigManager.virtualChannelNamePrefix) || channelType == ChannelType.REMOTE_VIRTUAL)
                        {
                            //no check buttons as we are a manikin.
                            newChannel.channelFormChannelLabel.Text = "Remote " + VoiceConfTypes.Translator.resTranslate("ManikinChannel");
                            newChannel.m_NameLabel.Text = "Virtual Simulator";
                        }
                        if (channelType == ChannelType.AUDIO_ROUTING)
                        {
                            if (ConfigManager.logSignalling)
                                ClientWarningManager.get().reportTrace("createChannelWindow: ChannelType is AUDIO_ROUTING");
                            if (vM.mIsManikin)
                            {
                                newChannel.channelFormChannelLabel.Text = VoiceConfTypes.Translator.resTranslate ("ManikinChannel");
                                newChannel.m_NameLabel.Text = Properties.Resources.LabelWith1stGenLinkBox;
                            }
                            else
                            {
                                //no check buttons as we are a manikin.
                                newChannel.channelFormChannelLabel.Text = VoiceConfTypes.Translator.resTranslate ("ManikinChannel");
                                newChannel.m_NameLabel.Text = Properties.Resources.LabelWith1stGenLinkBox;
                            }
                        }
                        if (channelType == ChannelType.VIRTUAL)
                        {
                            if (ConfigManager.logSignalling)
                                ClientWarningManager.get().reportTrace("createChannelWindow: ChannelType is VIRTUAL");
                            //no check buttons as we are a manikin.
                            newChannel.channelFormChannelLabel.Text = VoiceConfTypes.Translator.resTranslate("ManikinChannel");
                            newChannel.m_NameLabel.Text = "Virtual Simulator";
                        }
                        newChannel.m_OnOffChecked = false;
                        newChannel.channelFormSpeakOnOffButton.Enabled = true;
                        newChannel.channelFormOnOffButtonPictureBox.Image = Properties.Resources.button_ON;

                        //update the attendee list.
                        newChannel.setAttendeeListView(attendees);

                        //open the Channel for Communication ( Listening mode)!
                        newChannel.turnOnChannel();
                        vM.setChannelData(channelName, 1);
                    }
                    
                    newChannel.channelFormCloseChannelButtonPictureBox.Visible = visibleCloseButton;
                    //pass in creation parameters, so that the channel can correctly initialise, and then display the channel.
                    newChannel.Show();

                    // Completes an IA setup whose host had no window at the time: the new manikin
                    // window for the wanted host is switched on, its name is recorded and an
                    // online link status is sent.
                    if ((newChannel.ChannelType == ChannelType.MANIKIN) && (newChannel.getChannelName().Equals(HostWantedByIASetup)))
                    {
                        newChannel.turnOnChannel();
                        iaManikinChannelName = newChannel.m_ChannelName;
                        SendLinkStatus(LinkStatusLink.ManikinChannel, LinkStatusStatus.Online);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is traced and shown to the user, and false is returned.
                ClientWarningManager.get().reportException(e, "ErrorCreatingChannel");
                MessageBox.Show(Translator.resTranslate("ErrorCreatingChannel"), Translator.resTranslate("CreateChannel"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hooked to the LINKBOX window's FormClosing, so pipe commands stop going to a closed
        /// window.
        /// </summary>
        void linkBoxClosing(object sender, FormClosingEventArgs e)
        {
            //just before this window closes - reset our getter.
            linkBoxChannel = null;
        }


        /// <summary>
        /// Tick marks are set at a tenth of each slider's range, so a 0 to 100 range gives a tick
        /// every 10. Mic and master speaker are unmuted before the sliders read their volumes. The
        /// saved speaker mute setting is then applied again.
        /// </summary>
        void initVolumes()
        {
            //set the volume slider settings
            configForm.InstructorSpeakerVolumeTB.TickFrequency = (configForm.InstructorSpeakerVolumeTB.Maximum - configForm.InstructorSpeakerVolumeTB.Minimum) / 10;
            configForm.InstructorMicVolumeTB.TickFrequency = (configForm.InstructorMicVolumeTB.Maximum - configForm.InstructorMicVolumeTB.Minimum) / 10;

            /* Begin with mic/speakers not muted */
            /* these volume sliders will control the Master volume slider */
            vM.Mic.UnMuteMic();
            vM.masterSpeaker.UnMuteSpeaker();

            displaySpeakerVolume();
            displayMicVolume();

            if (ConfigManager.sGet().InstructorSpeakerMutedSetting)
                InstructorSpeakerMute(true);

        }

        /// <summary>
        /// While the speaker is muted, the slider keeps the 0 set by InstructorSpeakerMute. Any
        /// exception is swallowed and the slider keeps its old value; TrackBar.Value, for example,
        /// throws for a volume outside the slider range.
        /// </summary>
        public void displaySpeakerVolume()
        {
            try
            {
                /* If speaker is Muted, do not display slider - we do not want to Activate currMicMuted state
                   this will be done when the window is shown */
                if (vM.isSpeakerMuted() == false)
                {
                    uint vol = 0;
                    vM.masterSpeaker.GetMasterSpeakerVolume(ref vol);
                    configForm.InstructorSpeakerVolumeTB.Value = (int)vol;
                }
            }
            catch { } // fails on invalid index
        }


        /// <summary>
        /// Same rule for the mic: no slider update while it is muted, and exceptions are ignored.
        /// </summary>
        public void displayMicVolume()
        {
            try
            {
                /* Do not display slider when MicVolume is MUTED */
                if (vM.Mic.isMicMuted == false)
                {
                    uint vol = 0;
                    vM.Mic.GetMicVol(ref vol);
                    configForm.InstructorMicVolumeTB.Value = (int)vol;
                }
            }
            catch (Exception){}
        }

        //handle the mouse scroll events here.
        public void trkSpeakerVolume_Scroll(object sender, EventArgs e)
        {
            /* Speaker slider does not change currSpeakerMuted state */
            vM.masterSpeaker.SetMasterSpeakerVolume((uint)configForm.InstructorSpeakerVolumeTB.Value);
        }

        //handle the mouse scroll events here.
        public void trkMicVolume_Scroll(object sender, EventArgs e)
        {
            // Moving the mic slider sets the volume. If the mic was muted, it is unmuted and the
            // mute box is cleared. Errors are ignored.
            try
            {
                vM.Mic.SetMicVolume((uint)configForm.InstructorMicVolumeTB.Value);


                // If we are muted, then unmute
                if (vM.Mic.isMicMuted)
                {
                    vM.Mic.UnMuteMic();
                    configForm.InstructorMicMuteCheckBox.Checked = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Muting zeroes the slider and saves the setting. Unmuting reads the master volume back
        /// into the slider before vM.unMuteAll, then saves the setting as false.
        /// </summary>
        public void InstructorSpeakerMute(bool muted)
        {
            if (muted)
            {
                vM.muteAll();
                configForm.InstructorSpeakerVolumeTB.Value = 0;
                configForm.InstructorSpeakerMuteCheckBox.Checked = true;
                ConfigManager.sGet().InstructorSpeakerMutedSetting = true;
            }
            else
            {
                uint vol = 0;
                vM.masterSpeaker.GetMasterSpeakerVolume(ref vol);
                configForm.InstructorSpeakerVolumeTB.Value = (int)vol;
                configForm.InstructorSpeakerMuteCheckBox.Checked = false;
                vM.unMuteAll();
                ConfigManager.sGet().InstructorSpeakerMutedSetting = false;
            }
        }

        /// <summary>
        /// Acts only when the checkbox and the mic state differ, so repeated calls change nothing.
        /// Unmuting reads the volume after UnMuteMic, so the slider shows the restored level.
        /// </summary>
        public void muteMicrophoneCheckBox_CheckedChanged()
        {
            if (configForm.InstructorMicMuteCheckBox.Checked == true) //checked is mute
            {
                if (vM.Mic.isMicMuted == false)
                {
                    vM.Mic.MuteMic();
                    configForm.InstructorMicVolumeTB.Value = 0;
                }
            }
            else // not checked is unmuted
            {
                if (vM.Mic.isMicMuted == true)
                {
                    uint vol = 0;
                    vM.Mic.UnMuteMic();
                    vM.Mic.GetMicVol(ref vol);
                    configForm.InstructorMicVolumeTB.Value = (int)vol;
                }
            }

        }

        private bool closing;

        /// <summary>
        /// Tears down in order. Timers first, so no reconnect or discovery pass starts; then
        /// discovery, the pipe servers, the channel windows and statistics. vM goes last and is set
        /// to null. The step counter is traced after each stage, so the log shows the last stage
        /// reached.
        /// </summary>
        private void VoiceConferenceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application.Exit below closes this form again: under Mono that raises FormClosing anew.
            if (closing)
                return;
            closing = true;
            int s = 0;
            ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
            s++;

            reConnectTimer.Enabled = false;
            reEvaluateBonjourDataTimer.Enabled = false;
            acceptAllClientsTimer.Enabled = false;
            checkLinkBoxConnectedTimer.Enabled = false;
            ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
            s++;

            mDNSForVCA.get().StopDiscovery();
            mDNSForVCA.get().Dispose();
            ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
            s++;

            if (filePipeServer != null)
                filePipeServer.Stop();
            if (livePipeServer != null)
                livePipeServer.Stop();
            ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
            s++;
            /*
             *  VCS 2.0 - Close all channel windows.  Otherwise the app will not close
             */
            stopAllChannelForms();
            ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
            s++;

            if (StatisticsForm != null)
                StatisticsForm.Stop();
            ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
            s++;

            if (vM != null)
            {
                ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
                s++;

                vM.Stop();
                vM = null;
                ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
                s++;
            }
            ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
            s++;

            Application.Exit();
            ClientWarningManager.get().reportTrace("VoiceConferenceForm_FormClosing, Step " + s);
            s++;
        }

        /// <summary>
        /// Called in 2 places, auto create and control access and whenever the button form is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void emptyChannelButton_Click(object sender, EventArgs e)
        {
            // The channel name is the local machine name, a colon and
            // PeekFirstAvailableChannelNumber plus one; for example, HOST:3 when it returns 2.
            createChannelWindow(ChannelType.INSTRUCTOR, vM.localMachineName + ":" + (vM.PeekFirstAvailableChannelNumber()+1), null, false, true);
        }

        /// <summary>
        /// The sliders are refreshed from the devices before the configuration window appears.
        /// </summary>
        private void configurationsToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            this.displayMicVolume();
            this.displaySpeakerVolume();
            configForm.Show();
            configForm.Activate();
            configForm.BringToFront();
        }

        private void exitToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets shown, then calls the four callbacks directly on the UI thread. This draws once the
        /// state missed while the listenFor methods were dropping updates.
        /// </summary>
        public void VoiceConferenceForm_Shown(object sender, EventArgs e)
        {
            shown = true;

            refreshInstructorListCallback();
            refreshManikinListCallback();
            updateGuiCallback();
            updateChannelsCallback();
        }

        /// <summary>
        /// Builds a file URI to the legal information page in the Licenses folder next to the
        /// executable.
        /// </summary>
        private void menuItemAboutLANVIVIACommunicationCentre_Click(object sender, EventArgs e)
        {
            string licensesDir = Path.GetDirectoryName(Application.ExecutablePath);
            licensesDir = Path.Combine(licensesDir, @"Licenses\LegalInfo.html");
            string uriToLegalInfo = "file://" + licensesDir;
            LanviviaCommonResources.AboutView.ShowWindow(uriToLegalInfo, null, null);
        }

        /// <summary>
        /// Reads the viewer's install path from a LocalMachine registry key and starts the viewer
        /// with the argument doc=voiceConferenceHelp.
        /// </summary>
        private void ShowHelp()
        {
            String contentID = "voiceConferenceHelp";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Zalrevel Medical\Zalrevel DOcumentation Viewer", false);
            // Without the documentation viewer installed there is no help to show.
            if (key == null)
                return;
            String programPath = Path.Combine(key.GetValue("Path").ToString(), "DocumentationViewer.exe");
            key.Close();
            String docName = "doc=" + contentID;
            Process.Start(new ProcessStartInfo { FileName = programPath, Arguments = docName });
        }

        private void helpToolStripMenuItem4_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        private void selectDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeviceConfigurationForm devConfigForm = new DeviceConfigurationForm(vM.getDeviceConfiguration());
            devConfigForm.Show();
        }

        public void soundQualityChanged()
        {
            if (this.InvokeRequired)
                Invoke(new ConfigManager.SoundQualityChangedHandler(this.soundQualityChanged));
        } 

        /// <summary>
        /// Device events can come from other threads. The call is re-run on the UI thread through a
        /// blocking Invoke, and the return stops the work from running twice.
        /// </summary>
        public void outputDeviceChanged(AudioDevice dev)
        {
            if (this.InvokeRequired)
            {
                Invoke(new DeviceChangedHandler(this.outputDeviceChanged), new object[] { dev });
                return;
            }
            vM.outputDeviceChanged(dev);
        }

        public void inputDeviceChanged(AudioDevice dev)
        {
            if (this.InvokeRequired)
            {
                Invoke(new DeviceChangedHandler(this.inputDeviceChanged), new object[] { dev });
                return;
            }
            vM.inputDeviceChanged(dev);
        }

        public void audioRouteOutputDeviceChanged(AudioDevice dev)
        {
            if (this.InvokeRequired)
            {
                Invoke(new DeviceChangedHandler(this.audioRouteOutputDeviceChanged), new object[] { dev });
                return;
            }
            vM.audioRouteOutputDeviceChanged(dev);
        }

        /// <summary>
        /// Runs on whichever thread raised the change. Enabling closes every channel window through
        /// removeConnectedMainikinChannels and then opens the routing channel. Disabling removes
        /// only the routing channel and, with logging on, dumps vM diagnostics.
        /// </summary>
        public void audioRouteEnabledChanged(bool audioRouteEnabled)
        {
            vM.setSenderIsManikinWithFirstGenLinkbox(audioRouteEnabled);
            if (audioRouteEnabled)
            {
                removeConnectedMainikinChannels();
                createAudioRoutingChannel();
            }
            else
            {
                removeAudioRoutingChannel();
                // Trying to fix communications issue
                if (ConfigManager.logAudioRouting || ConfigManager.logSignalling)
                    vM.DumpInfo();
                if (ConfigManager.logAudioRouting || ConfigManager.logSignalling)
                    vM.dumpConnectionStatusInfo();
            }
        }

        /// <summary>
        /// Same flow for the virtual manikin flag: enabling closes every channel window and opens
        /// the virtual channel, and disabling removes only that channel.
        /// </summary>
        public void virtualManikinEnabledChanged(bool audioRouteEnabled)
        {
            vM.setSenderIsVirtualManikin(audioRouteEnabled);
            if (audioRouteEnabled)
            {
                removeConnectedMainikinChannels();
                createVirtualManikinChannel();
            }
            else
            {
                removeVirtualManikinChannel();
                // Trying to fix communications issue
                if (ConfigManager.logAudioRouting || ConfigManager.logSignalling)
                    vM.DumpInfo();
                if (ConfigManager.logAudioRouting || ConfigManager.logSignalling)
                    vM.dumpConnectionStatusInfo();
            }
        }

        /// <summary>
        /// Exceptions are traced instead of thrown. The false result createChannelWindow returns on
        /// its own failures is not checked.
        /// </summary>
        public void createAudioRoutingChannel()
        {
            ClientWarningManager.get().reportTrace("VoiceConferenceForm: Creating Audio Routing channel");
            try
            {
                createChannelWindow(ChannelType.AUDIO_ROUTING, audioRoutingChannelName, null, false, false);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e, "Failed to create channel for Audio Routing.");
            }
        }

        /// <summary>
        /// Exceptions from removeChannel are traced instead of thrown.
        /// </summary>
        public void removeAudioRoutingChannel()
        {
            ClientWarningManager.get().reportTrace("VoiceConferenceForm: Removing Audio Routing channel");
            try
            {
                removeChannel(audioRoutingChannelName);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e, "Failed to remove channel for Audio Routing.");
            }
        }

        public void createVirtualManikinChannel()
        {
            ClientWarningManager.get().reportTrace("VoiceConferenceForm: Creating Virtual Manikin channel");
            try
            {
                createChannelWindow(ChannelType.VIRTUAL, virtualManikinChannelName, null, false, false);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e, "Failed to create channel for Audio Routing.");
            }
        }

        public void removeVirtualManikinChannel()
        {
            ClientWarningManager.get().reportTrace("VoiceConferenceForm: Removing Virtual Manikin channel");
            try
            {
                removeChannel(virtualManikinChannelName);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e, "Failed to remove channel for Virtual Manikin.");
            }
        }


        /// <summary>
        /// VCS 2.0
        /// 
        /// Stop all channel windows
        /// </summary>
        private void stopAllChannelForms()
        {
            foreach (Form childForm in MdiChildren)
            {
                if (childForm is ChannelForm)
                {
                    ChannelForm chanForm = (ChannelForm)childForm;

                    chanForm.Stop();
                }
            }//end for each
        }


        /// <summary>
        /// Reads the first line of ver.txt next to the executable and splits it on spaces. Example:
        /// "1.2 Build42 x" returns "1.2 Build42", "Build42 x" returns "Build42", and a one-word
        /// line returns N/A. For an empty file, ReadLine returns null and Split throws; the
        /// exception is printed and N/A is returned.
        /// </summary>
        private String GetVersionAndBuildInfoFromFile()
        {
            string file = Application.StartupPath + "\\ver.txt";

            if (File.Exists(file))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        string line = sr.ReadLine();
                        string[] p = line.Split(new char[] { ' ' });
                       
                        if (p.Length > 1)
                        {
                            if (p[0].IndexOf("Build") == 0)
                            {
                                return p[0];
                            }
                            else if (p[1].IndexOf("Build") == 0)
                            {
                                return p[0] + " " + p[1];
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            else
            {
                return "N/A";
            }
            return "N/A";
        }

        /// <summary>
        /// Only an OK result starts a connection; ManualConnect then checks the values.
        /// </summary>
        private void connectManuallyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ManualConnectDialog dialog = new ManualConnectDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                ManualConnect(dialog.ResultHost, dialog.ResultIP);
            }
        }

        /// <summary>
        /// Each click closes any earlier debug window and opens a new one; the graph item below
        /// works the same way.
        /// </summary>
        private void debugToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (debugForm != null)
                debugForm.Close();
            debugForm = new DebugForm(this);
            debugForm.Show();
            debugForm.Activate();
            debugForm.BringToFront();
        }

        private void graphToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (graphForm != null)
                graphForm.Close();
            graphForm = new GraphForm(this);
            graphForm.Show();
            graphForm.Activate();
            graphForm.BringToFront();
        }

        /// <summary>
        /// Places the button form under the last channel once the form loads.
        /// </summary>
        private void VoiceConferenceForm_Load(object sender, EventArgs e)
        {
            btnForm.Location = this.getEmptyChannelLocation();
        }

        /// <summary>
        /// Frame 0 is this method, so frame 1 is its caller. Example: called from updateChannels,
        /// it returns "MyVoiceConfTest.VoiceConferenceForm updateChannels".
        /// </summary>
        public string __Function()
        {
            StackTrace stackTrace = new StackTrace();           // get call stack
            StackFrame[] stackFrames = stackTrace.GetFrames();  // get method calls (frames)

            return (stackFrames[1].GetMethod().ReflectedType + " " + stackFrames[1].GetMethod().Name);
        }

        private void connectToLinkBoxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LinkBoxConnectDialog dialog = new LinkBoxConnectDialog(this);
            dialog.ShowDialog(this);
        }

        /// <summary>
        /// Works from guiManikinList, the manikin names shown at the last refresh, not from vM's
        /// current list.
        /// </summary>
        private void removeAllManikinChannels()
        {
            foreach (string name in guiManikinList)
            {
                removeChannel(name);
            }
        }

        /// <summary>
        /// Builds a two-entry attendee map: the link box as a Manikin with its resolved IP, and
        /// this machine as Instructor. Without a link box window, the IA manikin channel is removed
        /// and its name replaced by the link box channel name. That lets the LINKBOX window through
        /// the name filter in createChannelWindow.
        /// </summary>
        public void ConnectToLinkBox(string linkBoxAddress)
        {
            ClientFacade.sGet().LinkBoxChannelName = vM.getLinkBox2ndGenChannelName();
            Dictionary<String, Attendee> attendees = new Dictionary<String, Attendee>();
            string ip = ResolveHostName(linkBoxAddress);
            attendees.Add(linkBoxAddress, new VoiceConfTypes.Attendee(linkBoxAddress, 0, "Manikin", ip));
            attendees.Add(vM.getLocalMachineName(), new VoiceConfTypes.Attendee(vM.getLocalMachineName(), 0, "Instructor", VoiceConf.ConfigManager.sGet().getLocalIpAddress()));

            if (linkBoxChannel == null)
            {
                // for now there is just one linkbox.
                if (iaManikinChannelName != null)
                    removeChannel(iaManikinChannelName);
                iaManikinChannelName = vM.getLinkBox2ndGenChannelName();
                createChannelWindow(ChannelType.LINKBOX, vM.getLinkBox2ndGenChannelName(), attendees, false, true);
            }
            else
            {
                // An existing link box window is rebuilt only when its list lacks the new address
                // or its resolved IP. Old attendees are then removed and their UDP links dropped,
                // the new map is registered, and UDP is enabled for each non-local attendee.
                if ((!linkBoxChannel.listViewContains(linkBoxAddress)) || (!linkBoxChannel.listViewContains(ip)))
                {
                    foreach (ListViewItem tItem in linkBoxChannel.channelFormAttendeesListView.Items)
                    {
                        vM.removeChannelAttendee(vM.getLinkBox2ndGenChannelName(), tItem.SubItems[0].Text);
                        vM.disableLinkBoxUDPConnection(tItem.SubItems[0].Text);
                    }
                    vM.addChannel(vM.getLinkBox2ndGenChannelName(), attendees);
                    vM.setCurrentChannelType(ChannelType.LINKBOX);
                    linkBoxChannel.setAttendeeListView(attendees);
                    vM.setChannelData(vM.getLinkBox2ndGenChannelName(), 1);
                    linkBoxChannel.turnOnChannel();

                    String localIpAddress = ConfigManager.sGet().getLocalIpAddress();
                    foreach (string attendeeName in attendees.Keys)
                    {
                        Attendee attendee = attendees[attendeeName];
                        if (attendee.getIP() != localIpAddress)
                            vM.enableLinkBoxUDPConnection(attendee);
                    }
                }
            }

            // The liveness check timer is started in both paths.
            if (checkLinkBoxConnectedTimer != null)
                this.checkLinkBoxConnectedTimer.Start();

            vM.setSenderIsManikinWithSecondGenLinkbox(true);
        }

        // Resolve host name in case an IP address is entered in the connect manually dialog box
        private string ResolveHostName(string name)
        {
            // Returns the first IPv4 address DNS gives for the name. Without one, or when the
            // lookup throws, the input comes back unchanged; an IPv4 literal resolves to itself.
            string result = name;

            try
            {
                IPAddress[] ips = Dns.GetHostAddresses(name);

                // use IPV4 - fixes issue with Manikin on first login in IA
                foreach (IPAddress ip in ips)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        result = ip.ToString();
                        break;
                    }
                }
            }
            catch (Exception) { }

            return result;

        }

        /// <summary>
        /// Link status goes to both pipe servers, whichever of them exist.
        /// </summary>
        private void SendLinkStatus(LinkStatusLink link, LinkStatusStatus status)
        {
            if (filePipeServer != null)
                filePipeServer.SendLinkStatus(link, status);
            if (livePipeServer != null)
                livePipeServer.SendLinkStatus(link, status);
        }

        /// <summary>
        /// Returns true when any process with this name has the foreground window as its main
        /// window. A null or empty name throws ArgumentNullException.
        /// </summary>
        public bool ProcessIsFocused(string processname)
        {
            if (processname == null || processname.Length == 0)
                throw new ArgumentNullException("processname");

            Process[] process = Process.GetProcessesByName(processname);
            IntPtr foreground = GetForegroundWindow();
            foreach (Process p in process)
            {
                if (p.MainWindowHandle.Equals(foreground))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sent only on the live pipe. The value is the channel name, an equals sign and
        /// bool.ToString, for example SimA=True.
        /// </summary>
        public void OnChannelMicOpenChanged(string m_ChannelName, bool open)
        {
            if (livePipeServer != null)
            {
                PipeMessagePacket micOpenMessage = new PipeMessagePacket();
                micOpenMessage.Id = "MicOpenStatus";
                micOpenMessage.Revision = "0";
                micOpenMessage.Value = m_ChannelName.ToString() + "=" + open.ToString();
                livePipeServer.SendMessage(micOpenMessage);
            }
        }

        /// <summary>
        /// Disposes the designer components, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Only the options and help menus are placed on the strip, and
        /// FormClosing, Load and Shown are wired here. IsMdiContainer must stay true for the
        /// channel and button windows to be MDI children.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VoiceConferenceForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.optionsToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.configurationsToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.selectDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.graphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.connectManuallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAboutLANVIVIACommunicationCentre = new System.Windows.Forms.ToolStripMenuItem();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configurationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.configurationsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToLinkBoxMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.Color.White;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.optionsToolStripMenuItem2,
            this.helpToolStripMenuItem3});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // optionsToolStripMenuItem2
            // 
            this.optionsToolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configurationsToolStripMenuItem2,
            this.selectDeviceToolStripMenuItem,
            this.debugToolStripMenuItem,
            this.graphToolStripMenuItem,
            this.toolStripSeparator2,
            this.connectManuallyToolStripMenuItem,
            this.connectToLinkBoxMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem2});
            this.optionsToolStripMenuItem2.Name = "optionsToolStripMenuItem2";
            resources.ApplyResources(this.optionsToolStripMenuItem2, "optionsToolStripMenuItem2");
            // 
            // configurationsToolStripMenuItem2
            // 
            this.configurationsToolStripMenuItem2.Name = "configurationsToolStripMenuItem2";
            resources.ApplyResources(this.configurationsToolStripMenuItem2, "configurationsToolStripMenuItem2");
            this.configurationsToolStripMenuItem2.Click += new System.EventHandler(this.configurationsToolStripMenuItem2_Click);
            // 
            // selectDeviceToolStripMenuItem
            // 
            this.selectDeviceToolStripMenuItem.Name = "selectDeviceToolStripMenuItem";
            resources.ApplyResources(this.selectDeviceToolStripMenuItem, "selectDeviceToolStripMenuItem");
            this.selectDeviceToolStripMenuItem.Click += new System.EventHandler(this.selectDeviceToolStripMenuItem_Click);
            // 
            // debugToolStripMenuItem
            // 
            this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
            resources.ApplyResources(this.debugToolStripMenuItem, "debugToolStripMenuItem");
            this.debugToolStripMenuItem.Click += new System.EventHandler(this.debugToolStripMenuItem_Click);
            // 
            // graphToolStripMenuItem
            // 
            this.graphToolStripMenuItem.Name = "graphToolStripMenuItem";
            resources.ApplyResources(this.graphToolStripMenuItem, "graphToolStripMenuItem");
            this.graphToolStripMenuItem.Click += new System.EventHandler(this.graphToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // connectManuallyToolStripMenuItem
            // 
            this.connectManuallyToolStripMenuItem.Name = "connectManuallyToolStripMenuItem";
            resources.ApplyResources(this.connectManuallyToolStripMenuItem, "connectManuallyToolStripMenuItem");
            this.connectManuallyToolStripMenuItem.Click += new System.EventHandler(this.connectManuallyToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // exitToolStripMenuItem2
            // 
            this.exitToolStripMenuItem2.Name = "exitToolStripMenuItem2";
            resources.ApplyResources(this.exitToolStripMenuItem2, "exitToolStripMenuItem2");
            this.exitToolStripMenuItem2.Click += new System.EventHandler(this.exitToolStripMenuItem2_Click);
            // 
            // helpToolStripMenuItem3
            // 
            this.helpToolStripMenuItem3.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem4,
            this.menuItemAboutLANVIVIACommunicationCentre});
            this.helpToolStripMenuItem3.Name = "helpToolStripMenuItem3";
            resources.ApplyResources(this.helpToolStripMenuItem3, "helpToolStripMenuItem3");
            // 
            // helpToolStripMenuItem4
            // 
            this.helpToolStripMenuItem4.Name = "helpToolStripMenuItem4";
            resources.ApplyResources(this.helpToolStripMenuItem4, "helpToolStripMenuItem4");
            this.helpToolStripMenuItem4.Click += new System.EventHandler(this.helpToolStripMenuItem4_Click);
            // 
            // menuItemAboutLANVIVIACommunicationCentre
            // 
            this.menuItemAboutLANVIVIACommunicationCentre.Name = "menuItemAboutLANVIVIACommunicationCentre";
            resources.ApplyResources(this.menuItemAboutLANVIVIACommunicationCentre, "menuItemAboutLANVIVIACommunicationCentre");
            this.menuItemAboutLANVIVIACommunicationCentre.Click += new System.EventHandler(this.menuItemAboutLANVIVIACommunicationCentre_Click);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // fileToolStripMenuItem1
            // 
            this.fileToolStripMenuItem1.Name = "fileToolStripMenuItem1";
            resources.ApplyResources(this.fileToolStripMenuItem1, "fileToolStripMenuItem1");
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            resources.ApplyResources(this.toolsToolStripMenuItem, "toolsToolStripMenuItem");
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            resources.ApplyResources(this.optionsToolStripMenuItem, "optionsToolStripMenuItem");
            // 
            // configurationsToolStripMenuItem
            // 
            this.configurationsToolStripMenuItem.Name = "configurationsToolStripMenuItem";
            resources.ApplyResources(this.configurationsToolStripMenuItem, "configurationsToolStripMenuItem");
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            resources.ApplyResources(this.helpToolStripMenuItem1, "helpToolStripMenuItem1");
            // 
            // optionsToolStripMenuItem1
            // 
            this.optionsToolStripMenuItem1.Name = "optionsToolStripMenuItem1";
            resources.ApplyResources(this.optionsToolStripMenuItem1, "optionsToolStripMenuItem1");
            // 
            // configurationsToolStripMenuItem1
            // 
            this.configurationsToolStripMenuItem1.Name = "configurationsToolStripMenuItem1";
            resources.ApplyResources(this.configurationsToolStripMenuItem1, "configurationsToolStripMenuItem1");
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            resources.ApplyResources(this.exitToolStripMenuItem1, "exitToolStripMenuItem1");
            // 
            // helpToolStripMenuItem2
            // 
            this.helpToolStripMenuItem2.Name = "helpToolStripMenuItem2";
            resources.ApplyResources(this.helpToolStripMenuItem2, "helpToolStripMenuItem2");
            // 
            // connectToLinkBoxMenuItem
            // 
            this.connectToLinkBoxMenuItem.Name = "connectToLinkBoxMenuItem";
            resources.ApplyResources(this.connectToLinkBoxMenuItem, "connectToLinkBoxMenuItem");
            this.connectToLinkBoxMenuItem.Click += new System.EventHandler(this.connectToLinkBoxToolStripMenuItem_Click);
            // 
            // VoiceConferenceForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.CausesValidation = false;
            this.Controls.Add(this.menuStrip1);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "VoiceConferenceForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VoiceConferenceForm_FormClosing);
            this.Load += new System.EventHandler(this.VoiceConferenceForm_Load);
            this.Shown += new System.EventHandler(this.VoiceConferenceForm_Shown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    } //end of class.
}
