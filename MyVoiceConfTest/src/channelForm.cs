/*
 * Shows one voice conference channel as a fixed-size borderless child window of the main
 * VoiceConferenceForm. The window holds a list of attendees with online or offline icons, on/off
 * and speak controls, a volume slider and a live volume meter, and it passes each state change on
 * to the VoiceManager singleton and the main form. Speaking can be started from the speak button,
 * from a global hotkey handler or, on channels connected to a manikin, from a named
 * EventWaitHandle that a background thread polls about every 100 ms; all three routes end in
 * speak() or noSpeak(), which share one static lock across every channel form.
 * networkTrivialNameDictionary maps the names shown in the list to network names; it is seeded
 * with the local station and kept in step as attendees are added, renamed, listed or removed. Load
 * starts a 20 ms timer for the meter, and Stop ends both the timer and the polling thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using VoiceConf;
using System.Collections;
using NetDataLib;
using VoiceConfTypes;
using System.Collections.Generic;

namespace MyVoiceConfTest
{
	/// <summary>
	/// Class ChanneForm
	/// </summary>
	/// 
    public class ChannelForm : Form
    {
        /// <summary>
        /// Status values handed to VoiceManager.setChannelData and updateChannelAttendee when the
        /// channel is switched on or off or an attendee is added.
        /// </summary>
        public const int CHANNEL_STATUS_ON = 1;
        public const int CHANNEL_STATUS_OFF = 0;

        private ImageList m_ImageList = new ImageList();  // Holds the four attendee status icons
        /// <summary>
        /// Indexes into m_ImageList. The order must match the order in which the constructor adds
        /// Icons to the list, from instructor offline first to manikin online last.
        /// </summary>
        private enum ImageIndex
        {
            INSTRUCTOR_OFFLINE,
            INSTRUCTOR_ONLINE,
            MANIKIN_OFFLINE,
            MANIKIN_ONLINE
        }

        /// <summary>
        /// Status icons read from the project resources; the constructor copies them into
        /// m_ImageList in ImageIndex order.
        /// </summary>
        private struct Icons
        {
            public static Icon MANIKIN_ONLINE = MyVoiceConfTest.Properties.Resources.manikinOnline;
            public static Icon MANIKIN_OFFLINE = MyVoiceConfTest.Properties.Resources.iconManikinOffline;
            public static Icon INSTRUCTOR_ONLINE = MyVoiceConfTest.Properties.Resources.instructorOnline;
            public static Icon INSTRUCTOR_OFFLINE = MyVoiceConfTest.Properties.Resources.instructorOffline;
        }

        /// <summary>
        /// Channel key used in VoiceManager calls, for the volume meter reading and as the suffix
        /// of the named speak event.
        /// </summary>
        public string m_ChannelName;
        public int channelNumber;

        /// <summary>
        /// Static, so setAttendeeListView runs one call at a time across every channel form in the
        /// process.
        /// </summary>
        private static object staticObjectLock = new object();
        /// <summary>
        /// Static and taken by speak and noSpeak of all channel forms, so switching speak mode on
        /// one channel cannot interleave with a switch on another.
        /// </summary>
        private static object speakLock = new object();
        /// <summary>
        /// Per-form lock that keeps speakOnOffEvent from being closed or replaced while the polling
        /// thread reads it.
        /// </summary>
        private object objectLock = new object();

        /// <summary>
        /// True while the channel is switched on; speak does nothing while it is false.
        /// </summary>
        public bool m_OnOffChecked;
        private bool m_IsConnectedToManikin;
        /// <summary>
        /// True while this channel holds the microphone; set only in speak and cleared only in
        /// noSpeak.
        /// </summary>
        private bool m_IsSpeakMode;
        /// <summary>
        /// Ctrl+hotkey toggle state: set by the first Ctrl press and cleared by the next one, or by
        /// noSpeak.
        /// </summary>
        private bool m_HotKeyToggleSpeakPressed = false;
        /// <summary>
        /// Hold-to-talk state for the hotkey: set on the first key-down so auto-repeated key-downs
        /// of a held key do not restart speaking, and cleared on key-up or by noSpeak.
        /// </summary>
        private bool m_HotkeyWalkieTalkiePressed = false;
        public VoiceConferenceForm m_MainForm;
        /// <summary>
        /// Key code that hotKeyEventHandler matches against; closeForm sets it to 0.
        /// </summary>
        private ushort m_Hotkey;
        private static Color HighlightColor = Color.LimeGreen;
        /// <summary>
        /// Named manual-reset event, named ON_OFF_PREFIX plus the channel name, so any process that
        /// opens the same name sees and drives this channel's speak state. Used only when the
        /// channel is connected to a manikin: turnOnChannel opens or creates it, and turnOffChannel
        /// closes it and sets it to null.
        /// </summary>
        public EventWaitHandle speakOnOffEvent = null;
        private Thread speakOnOffThread = null;
        /// <summary>
        /// Loop condition of the polling thread; StopUpdate clears it and then waits for the
        /// thread.
        /// </summary>
        private bool speakOnOffThreadRunning = false;
        /// <summary>
        /// Last speak state seen on speakOnOffEvent, so the polling thread acts only on changes.
        /// </summary>
        private bool lastManikinChannelOnOffState = false;
        /// <summary>
        /// Maps displayed (trivial) names to network names. The constructor adds the local station
        /// under its lower-cased trivial name, and turnOnChannel and turnOffChannel look that entry
        /// up.
        /// </summary>
        private Dictionary<string, string> networkTrivialNameDictionary;
        private const string ON_OFF_PREFIX = "INSTRUCTORVOICEAPPLICATION_SPEAK_ON_OFF_EVENT_";
        /// <summary>
        /// Size right after InitializeComponent; ChannelForm_SizeChanged puts the window back to
        /// this size on any resize.
        /// </summary>
        private Size channelFormOriginalSize;
        private System.Windows.Forms.Timer volumeMeterTimer;

        public VoiceConf.ChannelType ChannelType { get; private set; }

        public InactiveOverlay inactiveOverlay;
        private VoiceConf.ConfigManager CM; 

        private bool mIAConnected = false;
        public bool IAConnected
        {
            get { return mIAConnected; }
            set { mIAConnected = value; }
        }

        protected internal System.Windows.Forms.Label channelFormChannelMembersLabel;
        public System.Windows.Forms.Button channelFormAddAttendeesButton;
        public ListViewDoubleBuffered channelFormAttendeesListView;
        private System.Windows.Forms.ColumnHeader m_ColumnChannelName;
        public System.Windows.Forms.Label channelFormChannelLabel;
        public System.Windows.Forms.Label m_ShortcutLabel;
        private System.Windows.Forms.TrackBar channelFormVolumeTrackBar;
        public System.Windows.Forms.Label m_NameLabel;
        public System.Windows.Forms.PictureBox channelFormOnOffButtonPictureBox;
        public System.Windows.Forms.PictureBox channelFormCloseChannelButtonPictureBox;
        private System.Windows.Forms.ToolTip m_ToolTip;
        private System.Windows.Forms.TextBox m_NameEdit;
        private System.Windows.Forms.PictureBox channelFormVolumePictureBox;
        private System.Windows.Forms.PictureBox channelFormHeadsetPictureBox;
        private System.Windows.Forms.PictureBox channelFormMicrophonePictureBox;
        protected internal System.Windows.Forms.Panel channelFormBackgroundPanel;
        private ZalrevelUserControls.customProgressBar channelFormVolumeMeter;
        public System.Windows.Forms.Label channelFormChannelNumberLabel;
        public System.Windows.Forms.Button channelFormAddManikinButton;
        public System.Windows.Forms.Button channelFormSpeakOnOffButton;
        /// <summary>
        /// Set by KeyOrMouseSetSpeak when the coming change of speakOnOffEvent is this form's own.
        /// The polling thread then absorbs that one change instead of calling speak or noSpeak.
        /// </summary>
        private bool skipNextspeakOnOffEvent;

        /// <summary>
        /// Builds the controls first. It then seeds the name table and sets m_MainForm and
        /// inactiveOverlay before any turnOnChannel call, because turnOnChannel reads the local
        /// table entry, reaches VoiceManager through m_MainForm and hides the overlay.
        /// </summary>
        public ChannelForm(VoiceConferenceForm form, string name, int channelnumber, bool connectedToManikin, VoiceConf.ChannelType channelType)
        {
            InitializeComponent();
            this.ChannelType = channelType;
            m_IsConnectedToManikin = connectedToManikin;
            this.CM = ConfigManager.sGet();

            networkTrivialNameDictionary = new Dictionary<string, string>();
            networkTrivialNameDictionary.Add(VoiceManager.sGet().localTrivialName.ToLower(), VoiceManager.sGet().getLocalMachineName());

            channelFormOriginalSize = this.Size;

            // The image list is filled in ImageIndex order and serves both view sizes, so each
            // ImageIndex value selects the matching icon.
            m_ImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            m_ImageList.Images.Add(Icons.INSTRUCTOR_OFFLINE);
            m_ImageList.Images.Add(Icons.INSTRUCTOR_ONLINE);
            m_ImageList.Images.Add(Icons.MANIKIN_OFFLINE);
            m_ImageList.Images.Add(Icons.MANIKIN_ONLINE);
            
            channelFormAttendeesListView.SmallImageList = m_ImageList;
            channelFormAttendeesListView.LargeImageList = m_ImageList;
            
            m_MainForm = form;
            this.m_ChannelName = name;
            this.channelNumber = channelnumber;
            this.inactiveOverlay = new InactiveOverlay(this);

            // A plain LINK_BOX channel hides both add buttons and the control box, and it starts
            // switched on.
            if (channelType == ChannelType.LINK_BOX)
            {
                channelFormAddAttendeesButton.Visible = false;
                channelFormAddManikinButton.Visible = false;
                ControlBox = false;
                turnOnChannel();
            }

            // For these channel types the add-manikin button is hidden; the add-attendees button
            // stays visible.
            if (channelType == ChannelType.LINK_BOX_WITH_FIRST_GEN_LINKBOX
                || channelType == ChannelType.LINK_BOX_WITH_SECOND_GEN_LINKBOX
                || channelType == ChannelType.LINK_BOX_WITH_VIRTUAL_MANIKIN
                || channelType == ChannelType.LINK_BOX_WITH_APP_ROUTING_TCP_SENDER
                || channelType == ChannelType.APP_ROUTING
                || channelType == ChannelType.APP_ROUTING_AR_REMOTE_RECEIVER)
            {
                channelFormAddManikinButton.Visible = false;
            }
            
            // Only manikin-connected channels poll the named speak event. The thread is a
            // background thread, so it does not keep the process alive. Because the last state
            // starts as false, an event already signaled at the first read counts as a change.
            if (m_IsConnectedToManikin)
            {
                lastManikinChannelOnOffState = false;
                speakOnOffThread = new Thread(new ThreadStart(speakOnOffEventUpdateGUIThread));
                speakOnOffThread.IsBackground = true;
                speakOnOffThread.Name = "SpeakOnOff";
                speakOnOffThread.Start();
            }
            // Every channel form receives every key event and acts only on its own m_Hotkey. The
            // lambda removes a new delegate for the same method and target, which delegate
            // equality treats as the one added here, so a closed form stops receiving keys.
            KeyboardListener.s_KeyEventHandler += new EventHandler(hotKeyEventHandler);
            FormClosed += (sender, e) => KeyboardListener.s_KeyEventHandler -= new EventHandler(hotKeyEventHandler);
        }

        /// <summary>
        /// Runs on the finalizer thread. If this channel used the app-routing TCP sender and
        /// VoiceManager still exists, it clears the second-gen link box sender flag, then stops the
        /// polling thread and the timer.
        /// </summary>
        ~ChannelForm()
        {
            if (this.ChannelType == ChannelType.LINK_BOX_WITH_APP_ROUTING_TCP_SENDER && !VoiceConf.VoiceManager.isDisposed())
            { // Make sure we no longer treat the Instructor as a Laryngospasm Manikin incase of abnormal shutdown.
                VoiceConf.VoiceManager.sGet().setSenderIsManikinWithSecondGenLinkbox(false);
            }
            Stop();
        }

        /// <summary>
        /// Polls speakOnOffEvent about every 100 ms and turns its signaled state into speak or
        /// noSpeak on the UI thread. WaitOne(0) only reads the state and never blocks, and while
        /// the event is null (channel off) nothing is read. Example: another holder of the same
        /// event name sets it, the poll reads true while the last state is false, so speak is
        /// posted with BeginInvoke and the last state becomes true.
        /// </summary>
        private void speakOnOffEventUpdateGUIThread()
        {
            speakOnOffThreadRunning = true;
            // Starts from the last seen state, so a loop round without an event changes nothing.
            bool newManikinChannelOnOffState1 = this.lastManikinChannelOnOffState;
            while (speakOnOffThreadRunning)
            {
                bool haveSpeakOnOffEvent = false;
                // we lock the object here because we don't want speakOnOffEvent to be closed between evaluating it and doing the WaitOne
                lock (objectLock)
                {
                    if (this.speakOnOffEvent != null)
                    {
                        haveSpeakOnOffEvent = true;
                        newManikinChannelOnOffState1 = this.speakOnOffEvent.WaitOne(0, false);
                    }
                }
                VoiceConferenceForm form = m_MainForm;
                // Holds the main form's lock while deciding. The running flag is checked again
                // inside the lock, so a StopUpdate that ran during the event read ends the loop
                // without posting anything.
                lock (form)
                {
                    // BeginInvoke needs a created window handle, so nothing is posted before the
                    // handle exists or once the form is being disposed; the new state is still
                    // recorded as seen.
                    bool safeToInvoke = !this.IsDisposed && !this.Disposing && this.Created;
                    if (!speakOnOffThreadRunning)
                    {
                        break;
                    }
                    if (haveSpeakOnOffEvent)
                    {
                        if (newManikinChannelOnOffState1 != this.lastManikinChannelOnOffState)
                        {
                            // An echo of this form's own speak or noSpeak: the state is recorded
                            // and the flag cleared. The continue goes round again without the 100
                            // ms sleep.
                            if (skipNextspeakOnOffEvent)
                            {
                                this.lastManikinChannelOnOffState = newManikinChannelOnOffState1;
                                skipNextspeakOnOffEvent = false;
                                continue;
                            }
                            if (newManikinChannelOnOffState1)
                            {
                                if (safeToInvoke)
                                {
                                    BeginInvoke(new MethodInvoker(speak));
                                }
                            }
                            else
                            {
                                if (safeToInvoke)
                                {
                                    BeginInvoke(new MethodInvoker(noSpeak));
                                }
                            }
                            this.lastManikinChannelOnOffState = newManikinChannelOnOffState1;
                        }
                    }
                } // lock
                // Sets the poll rate; the 3 second join in StopUpdate covers many of these rounds.
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Copies the channel's current level into the meter, clipped to the meter's Maximum of
        /// 100, so a reading of 130 shows as 100. Once VoiceManager is disposed, the tick calls
        /// Stop. Any exception from a tick is swallowed, so the timer keeps running.
        /// </summary>
        private void volumeMeterTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!VoiceConf.VoiceManager.isDisposed())
                {
                    VoiceConf.VoiceManager voiceManager = VoiceConf.VoiceManager.sGet();
                    if (voiceManager != null)
                    {
                        int volume = voiceManager.volumeMeter.GetVolume(m_ChannelName);
                        if (volume > channelFormVolumeMeter.Maximum)
                        {
                            volume = channelFormVolumeMeter.Maximum;
                        }
                        channelFormVolumeMeter.Value = volume;
                    }
                }
                else
                {
                    Stop();
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Ends the polling thread first, then stops and disposes the meter timer. Both the
        /// finalizer and a tick that finds VoiceManager disposed call it.
        /// </summary>
        public void Stop()
        {
            StopUpdate();
            if (volumeMeterTimer != null)
            {
                volumeMeterTimer.Stop();
                volumeMeterTimer.Dispose();
            }
        }

        /// <summary>
        /// Acts only while the thread is running. Clearing the flag lets the loop exit at its next
        /// check, normally within one 100 ms sleep. If the thread has not ended within 3 seconds,
        /// the failure is reported and the thread aborted, and an exception from Abort is reported
        /// instead of thrown.
        /// </summary>
        public void StopUpdate()
        {
            // NOTE: THIS IS CALLED WITHOUT THE VM LOCK PRESSED BY THE VM!
            // YOU CANNOT call BeginInvoke AND expect the VM thread to respond while the VM LOCK IS PRESSED!
            if (speakOnOffThreadRunning)
            {
                speakOnOffThreadRunning = false;
                if (this.speakOnOffThread != null)
                {
                    // Join time out should be more than twice the amount of the longest retry rate, 
                    if (!this.speakOnOffThread.Join(3000))
                    {
                        ClientWarningManager.get().reportError("ChannelForm.StopUpdate aborted speakonoff thread");
                        try
                        {
                            this.speakOnOffThread.Abort();
                        }
                        catch (Exception ex)
                        {
                            ClientWarningManager.get().reportException(ex, "ChannelForm.StopUpdate exception: ");
                        }
                    }
                }
            }
        }

        public void SetToolTip(Control ctl, String caption)
        {
            m_ToolTip.SetToolTip(ctl, caption);
        }

        public void setHotkey(UInt16 hk)
        {
            m_Hotkey = hk;
        }

        //------------------------------------------//
        //              -Event Handlers-            //
        //------------------------------------------//
        // this function will never detect the key combination CTRL-NUM_PAD1 / CTRL-NUM_PAD2 only CTRL-DELETE / CTRL-INSERT
        private void hotKeyEventHandler(Object sender, EventArgs e)
        {
            // KeyboardListener supplies UniversalKeyEventArgs; m_Msg is the Windows message code
            // and m_Key is the key code compared with m_Hotkey.
            KeyboardListener.UniversalKeyEventArgs wmp = (KeyboardListener.UniversalKeyEventArgs)e;
            const UInt32 WM_KEYDOWN = 0x0100;
            const UInt32 WM_KEYUP = 0x0101;

            // A key-down with exactly Ctrl held toggles: the first press switches the channel on
            // and speaks, and the next press ends speaking. With any other modifier state,
            // including none, the key is hold-to-talk.
            if (wmp.m_Msg == WM_KEYDOWN)
            {
                if (Control.ModifierKeys == Keys.Control)
                {
                    if (wmp.m_Key == m_Hotkey)
                    {
                        if (m_HotKeyToggleSpeakPressed == true)
                        {
                            m_HotKeyToggleSpeakPressed = false;
                            KeyOrMouseSetSpeak(false);
                        }
                        else
                        {
                            m_HotKeyToggleSpeakPressed = true;
                            turnOnChannel();
                            KeyOrMouseSetSpeak(true);
                        }
                    }
                }
                else
                {
                    if (wmp.m_Key == m_Hotkey)
                    {
                        if (m_HotkeyWalkieTalkiePressed == false)
                        {
                            m_HotkeyWalkieTalkiePressed = true;
                            turnOnChannel();
                            KeyOrMouseSetSpeak(true);
                        }
                    }
                }
            }
            else if (wmp.m_Msg == WM_KEYUP)
            {
                if (wmp.m_Key == m_Hotkey)
                {
                    if (m_HotkeyWalkieTalkiePressed)
                    {
                        m_HotkeyWalkieTalkiePressed = false;
                        KeyOrMouseSetSpeak(false);
                    }
                }
            }
        }

        private void KeyOrMouseSetSpeak(bool enable)
        {
            // The flag is set before speak or noSpeak, which Set or Reset speakOnOffEvent
            // themselves. That way the polling thread treats the resulting state change as an echo
            // of this form and not as a new request from outside.
            // Only a call that changes the state, as speak and noSpeak judge it, makes an echo to skip.
            skipNextspeakOnOffEvent = enable ? !m_IsSpeakMode && m_OnOffChecked : m_IsSpeakMode;  // when it comes in from the keyboard, ignore incoming event.
            // Example: with the channel on, not speaking and enable true, the flag becomes true,
            // speak sets speakOnOffEvent, and the polling thread sees the change, clears the flag
            // and skips it. With the channel off, speak does nothing and the flag is false, so no
            // change gets skipped.
            if (enable)
            {
                speak();
            }
            else
            {
                noSpeak();
            }
        }



        public string getChannelName()
        {
            return m_ChannelName;
        }

        /// <summary>
        /// Toggles speak mode from the speak button through KeyOrMouseSetSpeak, so the echo on
        /// speakOnOffEvent is skipped.
        /// </summary>
        private void speakPictureBox_Click(object sender, EventArgs e)
        {
            if (m_IsSpeakMode)
            {
                KeyOrMouseSetSpeak(false);                
            }
            else
            {
                KeyOrMouseSetSpeak(true);
            }
        }

        // gets called by VoiceConferenceForm.OnChannelMicOpenChanged
        // handles Speak session updating per channel
        public void enableSpeak(bool on)
        {
            // Acts only when the requested state differs from m_IsSpeakMode, so a call made while
            // already in that state does nothing.
            if (m_IsSpeakMode && !on)
            {
                KeyOrMouseSetSpeak(false);
            }
            else if(!m_IsSpeakMode && on)
            {
                KeyOrMouseSetSpeak(true);
            }
        }

        // noSpeak can be called when at shutdown or when a non-current channel user releases the keyboard hotkey
        public void noSpeak()
        {
            // Returns early if VoiceManager is gone, and does nothing unless this channel is
            // speaking. Otherwise it stops recording, unmutes, restores the colors and clears both
            // hotkey flags so the next hotkey press starts speaking again. It then resets the
            // global speakEvent and, for manikin channels, the named event, and finally tells the
            // main form the microphone is closed.
            lock (speakLock)
            {
                VoiceConf.VoiceManager voiceManager = m_MainForm.vM;
                if (voiceManager == null || VoiceConf.VoiceManager.isDisposed())
                { // don't rty accessing VoiceManager if we're shutting down...
                    return;
                }

                if (m_IsSpeakMode)
                {
                    voiceManager.stopRecording(true, false, false);
                    m_MainForm.configForm.InstructorSpeakerMuteCheckBox.Checked = false;  // Don't mute me.
                    voiceManager.unMuteAll();
                    channelFormSpeakOnOffButton.BackColor = System.Drawing.SystemColors.Control;
                    this.BackColor = System.Drawing.SystemColors.WindowFrame;
                    m_IsSpeakMode = false;
                    m_HotKeyToggleSpeakPressed = false;
                    m_HotkeyWalkieTalkiePressed = false;
                    VoiceConf.VoiceManager.sGet().speakEvent.Reset();
                    if (m_IsConnectedToManikin)
                    {
                        speakOnOffEvent.Reset();
                    }
                    if (m_MainForm != null)
                    {
                        m_MainForm.OnChannelMicOpenChanged(m_ChannelName, false);
                    }
                }
            }
        }

        // speak gets called by enableSpeak
        // speak is also done in response to hotkey and button clicks
        public void speak()
        {
            // Acts only when the channel is on and not already speaking. If VoiceManager reports a
            // different non-empty active channel, the main form's turnOffChannelSpeakMode is
            // called first. This channel then becomes the active channel, and recording starts
            // with the current wav and remote recording flags kept.
            lock (speakLock)
            {
                VoiceConf.VoiceManager voiceManager = m_MainForm.vM;
                if (voiceManager == null || VoiceConf.VoiceManager.isDisposed())
                {
                    return;
                }

                if (!m_IsSpeakMode && m_OnOffChecked)
                {
                    //
                    // Is there a different channel already active?  If so, switch to this one, now
                    //

                    String oldChannel = voiceManager.getActiveChannel();

                    if (oldChannel != "" && oldChannel != null && oldChannel != m_ChannelName)
                    {
                        m_MainForm.turnOffChannelSpeakMode(true);
                    }

                    voiceManager.setActiveChannel(m_ChannelName);
                    voiceManager.setCurrentChannelType(this.ChannelType);
                    voiceManager.startRecording(true,
                        voiceManager.RecordingStatus.IsRecordingFromWav,
                        voiceManager.RecordingStatus.IsRecordingFromRemote);
                    channelFormSpeakOnOffButton.BackColor = HighlightColor;
                    channelFormAddAttendeesButton.BackColor = System.Drawing.SystemColors.Control;
                    this.BackColor = HighlightColor;
                    // m_IsSpeakMode is set before OnChannelMicOpenChanged below, so a call from
                    // there into enableSpeak(true) finds the state already on and does nothing;
                    // the lock is re-entrant on the same thread.
                    m_IsSpeakMode = true;
                    VoiceConf.VoiceManager.sGet().speakEvent.Set();
                    if (m_IsConnectedToManikin)
                    {
                        speakOnOffEvent.Set();
                    }
                    if (m_MainForm != null)
                    {
                        m_MainForm.OnChannelMicOpenChanged(m_ChannelName, true);
                    }
                }
            }
        }

        private void addAttendeesbutton_Click(object sender, EventArgs e)
        {
            // Refreshes the shared attendees form for this channel before showing it.
            updateAttendeesList();
            this.m_MainForm.attendeesForm.Show();
        }

        public void updateAttendeesList()
        {
            Dictionary<string, ClientInfo> hashtable = VoiceConf.VoiceManager.sGet().getAliveInstructors();
            // Sets m_Callee to this channel, then fills the form with alive instructors and passes
            // this channel's name table to excludeFromList.
            m_MainForm.attendeesForm.m_Callee = this;
            m_MainForm.attendeesForm.displayAttendees(hashtable);
            m_MainForm.attendeesForm.excludeFromList(networkTrivialNameDictionary);
        }

        private void channelFormAddManikinButton_Click(object sender, EventArgs e)
        {
            updateManikinAttendeesList();
        }

        /// <summary>
        /// Merges three lists of alive stations into one table, with a different type suffix
        /// appended to each key. The same name from two sources therefore gives two keys, and
        /// addAttendeeListView can tell the type back from the suffix. When manual connect is on,
        /// manikins go in unsuffixed. A key that is still duplicated makes Dictionary.Add throw;
        /// the error is then reported and the form is not shown.
        /// </summary>
        public void updateManikinAttendeesList()
        {
            Dictionary<string, ClientInfo> ar_hashtable = VoiceConf.VoiceManager.sGet().getAliveARInstructors();
            Dictionary<string, ClientInfo> virtual_hashtable = VoiceConf.VoiceManager.sGet().getAliveVirtualManikinInstructors();
            Dictionary<string, ClientInfo> remote_lb_hashtable = VoiceConf.VoiceManager.sGet().getAliveRemoteLinkBoxInstructors();
            Dictionary<string, ClientInfo> hashtable = new Dictionary<string, ClientInfo>();
            try
            {
                foreach (KeyValuePair<string, ClientInfo> value in ar_hashtable)
                {	// hacking here so we have a method available to make sure 
                    // network trivial names are not shared between LinkBoxes and Instructors
                    hashtable.Add(value.Key 
                        + ConfigManager.manikinChWithFirstGenLinkboxString, value.Value);
                }
                foreach (KeyValuePair<string, ClientInfo> value in virtual_hashtable)
                {	// hacking here so we have a method available to make sure 
                    // network trivial names are not shared between LinkBoxes and Instructors
                    hashtable.Add(value.Key 
                        + ConfigManager.manikinChWithVirtualString, value.Value);
                }
                foreach (KeyValuePair<string, ClientInfo> value in remote_lb_hashtable)
                {	// hacking here so we have a method available to make sure 
                    // network trivial names are not shared between LinkBoxes and Instructors
                    hashtable.Add(value.Key
                        + ConfigManager.manikinChWithSecondGenLinkboxString, value.Value);
                }

                if (ConfigManager.manualManikinConnect)
                {
                    foreach (KeyValuePair<string, ClientInfo> manikin in VoiceConf.VoiceManager.sGet().getAliveManikins())
                    {
                        hashtable.Add(manikin.Key, manikin.Value);
                    }
                }
                m_MainForm.manikinAttendeesForm.m_Callee = this;
                m_MainForm.manikinAttendeesForm.displayAttendees(hashtable);
                m_MainForm.manikinAttendeesForm.excludeFromList(networkTrivialNameDictionary);
                m_MainForm.manikinAttendeesForm.Show();
            }
            catch (Exception eee)
            {
                NetDataLib.ClientWarningManager.get().reportException(eee, "addAttendeesbutton_Click Error: ");
            }
        }

        /// <summary>
        /// Handles the rows picked in an attendees form. A name carrying one of the three suffixes
        /// opens a new channel instead: the name is lower-cased, the suffix removed and a type
        /// prefix plus a space put in front. For example, Room2 followed by the first-gen suffix
        /// becomes the audio-routing prefix, a space and room2, in a
        /// LINK_BOX_WITH_FIRST_GEN_LINKBOX channel. Such a row, or a manual manikin, returns at
        /// once, and rows selected after it are not handled.
        /// </summary>
        public void addAttendeeListView(ListView.SelectedListViewItemCollection attendees)
        {
            bool bAlreadyAdded = false;
            foreach (ListViewItem selectedItem in attendees)
            {
                // this is a bit backwards. we are taking these names and turning them into the station name.
                if (selectedItem.SubItems[0].Text.ToLower().Contains(
                    ConfigManager.manikinChWithFirstGenLinkboxString.ToLower()))
                {
                    string newManikinChannelName = 
                        ConfigManager.audioRoutingChannelNamePrefix + " " 
                        + selectedItem.SubItems[0].Text.ToLower().Replace(
                            ConfigManager.manikinChWithFirstGenLinkboxString.ToLower(), 
                            string.Empty);
                    m_MainForm.createChannelWindow(ChannelType.LINK_BOX_WITH_FIRST_GEN_LINKBOX, 
                        newManikinChannelName, null, true, true);
                    return;
                }
                // this is a bit backwards. we are taking these names and turning them into the station name
                if (selectedItem.SubItems[0].Text.ToLower().Contains(
                    ConfigManager.manikinChWithSecondGenLinkboxString.ToLower()))
                {
                    string newManikinChannelName = 
                        ConfigManager.linkBoxG2ChannelNamePrefix + " " 
                        + selectedItem.SubItems[0].Text.ToLower().Replace(
                            ConfigManager.manikinChWithSecondGenLinkboxString.ToLower(), 
                            string.Empty);
                    m_MainForm.createChannelWindow(ChannelType.LINK_BOX_WITH_SECOND_GEN_LINKBOX, 
                        newManikinChannelName, null, true, true);
                    return;
                }
                if (selectedItem.SubItems[0].Text.ToLower().Contains(
                    ConfigManager.manikinChWithVirtualString.ToLower()))
                {
                    string newManikinChannelName = 
                        ConfigManager.virtualChannelNamePrefix + " " 
                        + selectedItem.SubItems[0].Text.ToLower().Replace(
                            ConfigManager.manikinChWithVirtualString.ToLower(), 
                            string.Empty);
                    m_MainForm.createChannelWindow(ChannelType.LINK_BOX_WITH_VIRTUAL_MANIKIN, 
                        newManikinChannelName, null, true, true);
                    return;
                }
                
                if (ConfigManager.manualManikinConnect)
                {
                    // As below, the type column may show the fixed text or the localized resource.
                    if (selectedItem.SubItems[1].Text == "Manikin"
                        || selectedItem.SubItems[1].Text == MyVoiceConfTest.Properties.Resources.Manikin)
                    {
                        m_MainForm.createChannelWindow(ChannelType.LINK_BOX, 
                            selectedItem.Text, null, true, true);
                        return;
                    }
                }
                // Duplicate check: each row's Tag (its name when it was added) is lower-cased and
                // looked up in the name table, and TryGetValue leaves null when the key is
                // missing. If the table value equals the selected name, the row is already listed.
                bAlreadyAdded = false;
                foreach (ListViewItem aListViewItem in channelFormAttendeesListView.Items)
                {
                    string network_trivial_name = "";
                    string network_name = (string)aListViewItem.SubItems[0].Tag;
                    if (network_name != null)
                    {
                        networkTrivialNameDictionary.TryGetValue(network_name.ToLower(), out network_trivial_name);
                    }
                    if (network_trivial_name == selectedItem.Text)
                    {
                        bAlreadyAdded = true;
                        break;
                    }
                }
                // A new row starts with the offline icon and status off. VoiceManager is told the
                // type and the third column of the picked row, and the name is put in the table,
                // mapped to itself in lower case.
                if (!bAlreadyAdded)
                {
                    string[] attendeeTypeStr = { selectedItem.Text, "Manikin" };
                    if (selectedItem.SubItems[1].Text != "Manikin" 
                        && selectedItem.SubItems[1].Text != MyVoiceConfTest.Properties.Resources.Manikin)
                    {
                        attendeeTypeStr[1] = "Instructor";
                    }

                    AddAttendeeListViewEntry(new ListViewItem(attendeeTypeStr, 
                        (int)ImageIndex.INSTRUCTOR_OFFLINE));
                    m_MainForm.vM.updateChannelAttendee(this.m_ChannelName, 
                        selectedItem.Text, CHANNEL_STATUS_OFF, attendeeTypeStr[1], 
                        selectedItem.SubItems[2].Text, "ChannelForm.addAttendeeListView");
                    if (!networkTrivialNameDictionary.ContainsKey(selectedItem.Text.ToLower()))
                    {
                        networkTrivialNameDictionary.Add(selectedItem.Text.ToLower(), 
                            selectedItem.Text.ToLower());
                    }
                    dumpTrivialNames();
                }
                // Runs for every handled row, whether it was listed before or not.
                m_MainForm.vM.establishChannelConnection(m_ChannelName, selectedItem.Text);
            }
        }

        /// <summary>
        /// Rebuilds the list from attendeeList, keyed by network name, under the static lock and a
        /// lock on attendeeList itself. The local machine is shown by its trivial name and every
        /// other attendee by its lower-cased network name. Manikin and both link-box types get
        /// manikin icons and the rest get instructor icons, online or offline by isOnline.
        /// Afterwards, table entries whose lower-cased value is not a key of attendeeList are
        /// removed, except the local machine's, so an entry bob→pc7 goes once pc7 has left.
        /// </summary>
        public void setAttendeeListView(Dictionary<string, Attendee> attendeeList)
        {
            lock (staticObjectLock)
            {
                lock (attendeeList)
                {
                    channelFormAttendeesListView.Items.Clear();
                    String[] name_type = new String[2];

                    foreach (KeyValuePair<string, Attendee> aAttendeePair in attendeeList) // loop once instead of twice
                    {
                        Attendee attendee = aAttendeePair.Value;
                        String network_name = aAttendeePair.Key;
                        if (network_name == VoiceConf.VoiceManager.sGet().localMachineName)
                        {
                            name_type[0] = VoiceConf.VoiceManager.sGet().localTrivialName;
                        }
                        else
                        {
                            name_type[0] = network_name.ToLower();
                        }
                        name_type[1] = attendee.getType();
                        int imageIndex;
                        if (name_type[1].Equals("Manikin") 
                            || name_type[1].Equals(ConfigManager.manikinChWithFirstGenLinkboxString )
                            || name_type[1].Equals(ConfigManager.manikinChWithSecondGenLinkboxString))
                        {
                            imageIndex = (attendee.isOnline() ? 
                                (int)ImageIndex.MANIKIN_ONLINE : (int)ImageIndex.MANIKIN_OFFLINE);
                        }
                        else
                        {
                            imageIndex = (attendee.isOnline() ? 
                                (int)ImageIndex.INSTRUCTOR_ONLINE : (int)ImageIndex.INSTRUCTOR_OFFLINE);
                        }
                        AddAttendeeListViewEntry(new ListViewItem(name_type, imageIndex));
                        // Entries are added only for network names not already present as a value,
                        // so a renamed attendee keeps its trivial-name key. The local machine's value
                        // is its name as given, the others' are in lower case.
                        if (!networkTrivialNameDictionary.ContainsValue(network_name) && !networkTrivialNameDictionary.ContainsValue(network_name.ToLower()))
                        {
                            networkTrivialNameDictionary.Add(network_name.ToLower(), network_name.ToLower());
                        }
                    }

                    List<string> toBeRemoved = new List<string>();
                    // Remove attendees from networkTrivialNameDictionary that
                    // aren't in the attendeeList parameter that's passed in.
                    foreach(KeyValuePair<string, string> aPair in this.networkTrivialNameDictionary)
                    {
                        if (aPair.Value.ToLower() == VoiceConf.VoiceManager.sGet().localMachineName.ToLower()) continue;

                        if (!attendeeList.ContainsKey(aPair.Value.ToLower()))
                        {
                            toBeRemoved.Add(aPair.Key);
                        }
                    }
                    foreach(string s in toBeRemoved)
                    {
                        networkTrivialNameDictionary.Remove(s);
                    }
                }
            }
            // Runs after the locks are released, on the rows just built.
            updateShouldSendWhenNotSpeaking();
        }

        /// <summary>
        /// Clears the list, then adds the channel itself as an online manikin and each connected
        /// client as an online instructor. Names already listed are skipped, so a client repeated
        /// in connectedClients shows once.
        /// </summary>
        public void setManikinAttendeeListView(ArrayList connectedClients)
        {
            String[] entry = new String[2];
            channelFormAttendeesListView.Items.Clear();
            if (!listViewContains(this.m_ChannelName))
            {
                entry[0] = this.m_ChannelName;
                entry[1] = "Manikin";
                AddAttendeeListViewEntry(new ListViewItem(entry, (int)ImageIndex.MANIKIN_ONLINE));
            }
            foreach (String attendee in connectedClients)
            {
                if (!listViewContains(attendee))
                {
                    entry[0] = attendee;
                    entry[1] = "Instructor";
                    AddAttendeeListViewEntry(new ListViewItem(entry, (int)ImageIndex.INSTRUCTOR_ONLINE));
                }
            }
        }

        /// <summary>
        /// Shows the local station's row in bold.
        /// </summary>
        private void AddAttendeeListViewEntry(ListViewItem item)
        {
            if (item.Text == VoiceConf.VoiceManager.sGet().localTrivialName)
            {
                Font boldFont = new Font(item.Font, FontStyle.Bold);
                item.Font = boldFont;
            }
            // The name is the key of the duplicate check in addAttendeeListView.
            item.SubItems[0].Tag = item.Text;
            channelFormAttendeesListView.Items.Add(item);
        }

        /// <summary>
        /// This function checks to see if a channel form has more then 2 items in the list and its not being used 
        /// for translation or simulated audio. If its not any of these, its ready to be in shouldSendWhenNotSpeaking mode.
        /// </summary>
        public void updateShouldSendWhenNotSpeaking()
        {
            if (this.ChannelType == VoiceConf.ChannelType.LINK_BOX_WITH_APP_ROUTING_TCP_SENDER 
                && channelFormAttendeesListView.Items.Count > 2)
            {
                this.m_MainForm.vM.setShouldSendWhenNotSpeaking(true);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the first column; returns false for an empty list.
        /// </summary>
        public bool listViewContains(String attendee)
        {
            foreach (ListViewItem item in channelFormAttendeesListView.Items)
            {
                if (item.SubItems[0].Text == attendee)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For each disconnected name, marks its rows, tells VoiceManager to remove the attendee
        /// and drops the lower-cased name as a table key, with no error if it is absent. Rows are
        /// removed only after the scan, so Items is not changed while it is being enumerated.
        /// </summary>
        public void removeDisconnectedListViewAttendees(ArrayList disconnectedAttendees)
        {
            ArrayList itemsToRemove = new ArrayList();
            foreach (String disconnectedAttendee in disconnectedAttendees)
            {
                foreach (ListViewItem item in channelFormAttendeesListView.Items)
                {
                    if (item.SubItems[0].Text == disconnectedAttendee)
                    {
                        itemsToRemove.Add(item);
                    }
                }
                m_MainForm.vM.removeChannelAttendee(m_ChannelName, disconnectedAttendee);
                networkTrivialNameDictionary.Remove(disconnectedAttendee.ToLower());
            }

            foreach (ListViewItem i in itemsToRemove)
                channelFormAttendeesListView.Items.Remove(i);
        }



        /// <summary>
        /// Toggles the channel between on and off from the on/off picture.
        /// </summary>
        public void onOffpictureBox_Click(object sender, EventArgs e)
        {
            if (m_OnOffChecked == false)
            {
                turnOnChannel();
            }
            else
            {
                turnOffChannel();
            }
        }

        /// <summary>
        /// Returns early while VoiceManager is gone. m_OnOffChecked is cleared before noSpeak, so a
        /// speak call after this point does nothing. Status off is then sent, and the local row
        /// gets its offline icon, manikin or instructor by mIsManikin. The overlay is shown. For
        /// manikin channels the named event is closed under objectLock and set to null, which the
        /// polling thread treats as no event.
        /// </summary>
        public void turnOffChannel()
        {
            VoiceConf.VoiceManager voiceManager = m_MainForm.vM;
            if (voiceManager == null || VoiceConf.VoiceManager.isDisposed())
            { // don't rty accessing VoiceManager if we're shutting down...
                return;
            }
            m_OnOffChecked = false;
            channelFormOnOffButtonPictureBox.Image = MyVoiceConfTest.Properties.Resources.button_OFF;
            noSpeak();
            channelFormSpeakOnOffButton.Enabled = false;
            voiceManager.setChannelData(m_ChannelName, CHANNEL_STATUS_OFF);
            // The table is seeded in the constructor with the local trivial name in lower case, and
            // that entry is kept: the local row is never renamed or dropped.
            string network_name = networkTrivialNameDictionary[voiceManager.localTrivialName.ToLower()];
            voiceManager.updateChannelAttendee(m_ChannelName, network_name, CHANNEL_STATUS_OFF, voiceManager.myType, CM.getLocalIpAddress(), "ChannelForm.turnOffChannel()");
            foreach (ListViewItem item in channelFormAttendeesListView.Items)
            {
                if (item.Text == voiceManager.localTrivialName)
                {
                    item.ImageIndex = voiceManager.mIsManikin ? (int)ImageIndex.MANIKIN_OFFLINE : (int)ImageIndex.INSTRUCTOR_OFFLINE;
                }
            }
            this.Opacity = 1.00;
            if (this.inactiveOverlay != null)
            {
                this.inactiveOverlay.Show();
            }

            if (m_IsConnectedToManikin)
            {
                // we lock the object here because we don't want speakOnOffEvent to be closed when evaluating it
                lock (objectLock)
                {
                    if (speakOnOffEvent != null)
                    {
                        speakOnOffEvent.Close();
                        speakOnOffEvent = null;
                    }
                }
            }
        }

        /// <summary>
        /// The status, button and icon updates happen only on an off-to-on change. Calling this on
        /// a channel that is already on only hides the overlay and makes sure the named event is
        /// open. The table lookup throws if the local entry is missing.
        /// </summary>
        public void turnOnChannel()
        {
            VoiceConf.VoiceManager voiceManager = m_MainForm.vM;
            if (voiceManager == null || VoiceConf.VoiceManager.isDisposed())
            {
                return;
            }
            if (m_OnOffChecked == false)
            {
                m_OnOffChecked = true;
                channelFormSpeakOnOffButton.Enabled = true;
                channelFormOnOffButtonPictureBox.Image = MyVoiceConfTest.Properties.Resources.button_ON;
                string network_name = networkTrivialNameDictionary[voiceManager.localTrivialName.ToLower()];
                voiceManager.updateChannelAttendee(m_ChannelName, network_name, CHANNEL_STATUS_ON, voiceManager.myType, CM.getLocalIpAddress(), "ChannelForm.turnOnChannel()");
                voiceManager.setChannelData(m_ChannelName, CHANNEL_STATUS_ON);
                foreach (ListViewItem item in channelFormAttendeesListView.Items)
                {
                    if (item.Text == voiceManager.localTrivialName)
                    {
                        item.ImageIndex = voiceManager.mIsManikin ? (int)ImageIndex.MANIKIN_ONLINE : (int)ImageIndex.INSTRUCTOR_ONLINE;
                    }
                }
            }
            if (this.inactiveOverlay != null)
            {
                this.inactiveOverlay.Hide();
            }
            if (m_IsConnectedToManikin)
            {
                // we lock the object here because we don't want speakOnOffEvent to be reopened by mistake
                lock (objectLock)
                {
                    // The event is opened by name, or created manual-reset and unsignaled when the
                    // open fails, so all processes using the same channel name share one speak
                    // signal.
                    if (speakOnOffEvent == null)
                    {
                        // if the object is closed then OpenExisting will create it and NOT throw an exception, so we catch it and open it a different way!
                        try
                        {
                            speakOnOffEvent = EventWaitHandle.OpenExisting(ON_OFF_PREFIX + m_ChannelName);
                        }
                        catch (WaitHandleCannotBeOpenedException)
                        {
                            speakOnOffEvent = new EventWaitHandle(false, EventResetMode.ManualReset, ON_OFF_PREFIX + m_ChannelName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to LINK_BOX_WITH_APP_ROUTING_TCP_SENDER channels; other types return an
        /// empty table. A row showing a manikin icon counts as online only if statuses has its name
        /// with the value true, so a missing name counts as offline. Only rows whose icon changes
        /// are returned: lb1 shown offline with statuses {lb1: true} switches to online and returns
        /// {lb1: true}.
        /// </summary>
        public Dictionary<string, bool> updateLinkBoxConnectionStatuses(Dictionary<string, bool> statuses)
        {
            Dictionary<string, bool> linkboxesChanged = new Dictionary<string, bool>();
            if (this.ChannelType == VoiceConf.ChannelType.LINK_BOX_WITH_APP_ROUTING_TCP_SENDER)
            {
                lock (channelFormAttendeesListView.Items)
                {
                    foreach (ListViewItem aListViewItem in channelFormAttendeesListView.Items)
                    {
                        if (aListViewItem.ImageIndex == (int)ImageIndex.MANIKIN_ONLINE
                            || aListViewItem.ImageIndex == (int)ImageIndex.MANIKIN_OFFLINE)
                        {
                            bool online = statuses.ContainsKey(aListViewItem.Text);
                            if (online)
                            {
                                online = statuses[aListViewItem.Text];
                            }
                            int imageIndex = online ? (int)ImageIndex.MANIKIN_ONLINE : (int)ImageIndex.MANIKIN_OFFLINE;
                            if (aListViewItem.ImageIndex != imageIndex)
                            {
                                aListViewItem.ImageIndex = imageIndex;
                                linkboxesChanged.Add(aListViewItem.Text, online);
                            }
                        }
                    }
                }
            }
            return linkboxesChanged;
        }

        /// <summary>
        /// Returns the location of the MDI child ChannelForm that has this channel's name, which
        /// may be this form itself, or (0,0) if there is none.
        /// </summary>
        private Point GetChannelPosition()
        {
            Point newPoint = new Point(0, 0);

            Form[] MDIChildrenArray = m_MainForm.MdiChildren;
            for (int i = 0; i < MDIChildrenArray.Length; i++)
            {
                if (MDIChildrenArray[i] is ChannelForm)
                {
                    ChannelForm aVoiceChannelForm = (ChannelForm)MDIChildrenArray[i];
                    string isActiveChannelName = m_MainForm.vM.getActiveChannel();
                    if (this.m_ChannelName == aVoiceChannelForm.m_ChannelName)
                    {
                        return aVoiceChannelForm.Location;
                    }
                }
            }
            return newPoint;
        }

        /// <summary>
        /// Deselects the local station's row whenever it gets selected, so that row never stays
        /// selected.
        /// </summary>
        private void m_AttendeesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem selectedItem in channelFormAttendeesListView.SelectedItems)
            {
                if (selectedItem.Text == m_MainForm.vM.localTrivialName)
                {
                    selectedItem.Selected = false;
                }
            }
        }


        /// <summary>
        /// Asks for confirmation with translated text and closes the channel only on OK.
        /// </summary>
        private void closePictureBox_Click(object sender, EventArgs e)
        {
            // Show warning and give the user a chance to cancel
            String message = Translator.resTranslate("DisconnectWanted") + " " +
                this.m_ChannelName + " " + Translator.resTranslate("ChannelAsk");
            DialogResult result2 = MessageBox.Show(message, Translator.resTranslate("CloseChannel"),
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result2 == DialogResult.OK)
            {
                // Call closeForm() to close this channel
                closeForm();
            }
        }

        /// <summary>
        /// Removes the channel from the main form, gives its number back to VoiceManager and clears
        /// the hotkey.
        /// </summary>
        public void closeForm()
        {
            m_MainForm.removeChannel(m_ChannelName);
            VoiceManager.sGet().ReleaseChannelNumber(channelNumber);
            setHotkey(0);
        }


        /// <summary>
        /// Restores the size the form had after InitializeComponent whenever the size changes, so
        /// the window keeps one size.
        /// </summary>
        private void ChannelForm_SizeChanged(object sender, EventArgs e)
        {
            if (this.Size != channelFormOriginalSize)
            {
                this.Size = channelFormOriginalSize;
            }
        }

        /// <summary>
        /// The track bar runs from 0 to 100 and maps to a gain from 0.0 to 1.0, so a value of 75
        /// sets 0.75 and the tooltip to 75%.
        /// </summary>
        private void volumeSlider_ValueChanged(object sender, EventArgs e)
        {
            VoiceConf.VoiceManager voiceManager = VoiceManager.sGet();
            voiceManager.SetChannelVolume(this.m_ChannelName, (float)(channelFormVolumeTrackBar.Value / 100.0f));
            m_ToolTip.SetToolTip(channelFormVolumeTrackBar, (channelFormVolumeTrackBar.Value.ToString() + "%"));
        }

        /// <summary>
        /// A right-click on any row other than the local station's opens a volume slider at the
        /// click point. The name table turns the shown name into a network name when it has an
        /// entry, and the slider receives both names.
        /// </summary>
        private void m_AttendeesListView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                VoiceConf.VoiceManager voiceManager1 = VoiceManager.sGet();
                ListViewItem clickedItem = channelFormAttendeesListView.GetItemAt(e.Location.X, e.Location.Y);
                if (clickedItem == null)
                {
                    return;
                }
                string selectedItemName = clickedItem.Text;
                if (selectedItemName == voiceManager1.localTrivialName)
                {
                    return;
                }

                string di_name = selectedItemName;
                if (networkTrivialNameDictionary.ContainsKey(selectedItemName))
                {
                    selectedItemName = networkTrivialNameDictionary[selectedItemName];
                }
                VolumeSliderForm volumeSliderForm = new VolumeSliderForm(selectedItemName, di_name);
                volumeSliderForm.Location = channelFormAttendeesListView.PointToScreen(
                    new Point(e.Location.X, e.Location.Y));
                volumeSliderForm.Popup(this);
            }
        }

        private void nameLabel_MouseClick(object sender, MouseEventArgs e)
        {
        }
        private void m_AttendeesListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListViewItem myListViewItem = ((ListView)sender).FocusedItem;
            // The local user's own row keeps its name: the channel finds this station's entry under it.
            if (myListViewItem == null || myListViewItem.Text == m_MainForm.vM.localTrivialName)
            {
                return;
            }
            ChangeAttendeeName aChangeAttendeeName = new ChangeAttendeeName();
            // On OK the row takes the new name, and the table entry moves from the old name to the
            // new one with the same network name, or with the old shown name if none was stored.
            // Dictionary.Add throws if the new name is already a key.
            aChangeAttendeeName.changeAttendeeNameFormNewAttendeeNameTextBox.Text = myListViewItem.Text;

            string trivialName = myListViewItem.Text;
            string networkName = myListViewItem.Text;

            if (networkTrivialNameDictionary.ContainsKey(myListViewItem.Text))
            {
                networkName = networkTrivialNameDictionary[myListViewItem.Text];
            }

            if (aChangeAttendeeName.ShowDialog() == DialogResult.OK)
            {
                myListViewItem.Text = aChangeAttendeeName.changeAttendeeNameFormNewAttendeeNameTextBox.Text;
                if (networkTrivialNameDictionary.ContainsKey(trivialName))
                {
                    networkTrivialNameDictionary.Remove(trivialName);
                }
                networkTrivialNameDictionary.Add(myListViewItem.Text, networkName);
            }
        }

        /// <summary>
        /// Starts the meter timer only once the form loads. A WinForms timer ticks on the UI
        /// thread, so the tick can set the meter directly; an interval of 20 ms gives about 50
        /// updates a second.
        /// </summary>
        private void ChannelForm_Load(object sender, EventArgs e)
        {
            volumeMeterTimer = new System.Windows.Forms.Timer();
            volumeMeterTimer.Tick += new EventHandler(volumeMeterTimer_Tick);
            volumeMeterTimer.Interval = 20;
            volumeMeterTimer.Start();
        }

        private void dumpTrivialNames()
        {
            foreach (KeyValuePair<string, string> pair in networkTrivialNameDictionary)
            {
            }
        }

        /// <summary>
        /// Returns true if name equals a network name in the table. Otherwise each network name is
        /// resolved through DNS and name is compared with each address string; a failed lookup is
        /// reported and skipped. The lookups block the calling thread while they run.
        /// </summary>
        internal bool IsConnectedTo(string name)
        {
            foreach (string network_name in networkTrivialNameDictionary.Keys)
            {
                if (name == networkTrivialNameDictionary[network_name])
                {
                    return true;
                }
            }

            // This handles the case where an attendee has been added but the network name has not yet been resolved to an IP address
            // It can happen with wav instructors because they are very swift about communicating their recordings after a scenario starts
            foreach (string network_name in networkTrivialNameDictionary.Keys)
            {
                System.Net.IPAddress[] IPAddresses = new System.Net.IPAddress[0];
                try
                {
                    IPAddresses = System.Net.Dns.GetHostAddresses(networkTrivialNameDictionary[network_name]);
                }
                catch (System.Net.Sockets.SocketException se)
                {
                    ClientWarningManager.get().reportException(se);
                }

                foreach (System.Net.IPAddress IP in IPAddresses)
                {
                    if (name == IP.ToString())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region Designer generated code
        /// <summary>
        /// Disposes the designer components only on an explicit dispose, then hides the overlay
        /// after the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            if (inactiveOverlay != null)
            {
                inactiveOverlay.Hide();
            }
        }


		/// <summary>
		/// Container that owns the tooltip created in InitializeComponent; Dispose releases it.
		/// </summary>
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChannelForm));
            this.channelFormChannelMembersLabel = new System.Windows.Forms.Label();
            this.channelFormChannelLabel = new System.Windows.Forms.Label();
            this.channelFormAddAttendeesButton = new System.Windows.Forms.Button();
            this.m_ShortcutLabel = new System.Windows.Forms.Label();
            this.channelFormVolumeTrackBar = new System.Windows.Forms.TrackBar();
            this.m_NameLabel = new System.Windows.Forms.Label();
            this.channelFormOnOffButtonPictureBox = new System.Windows.Forms.PictureBox();
            this.channelFormCloseChannelButtonPictureBox = new System.Windows.Forms.PictureBox();
            this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_NameEdit = new System.Windows.Forms.TextBox();
            this.channelFormVolumePictureBox = new System.Windows.Forms.PictureBox();
            this.channelFormHeadsetPictureBox = new System.Windows.Forms.PictureBox();
            this.channelFormMicrophonePictureBox = new System.Windows.Forms.PictureBox();
            this.channelFormBackgroundPanel = new System.Windows.Forms.Panel();
            this.channelFormSpeakOnOffButton = new System.Windows.Forms.Button();
            this.channelFormAddManikinButton = new System.Windows.Forms.Button();
            this.channelFormChannelNumberLabel = new System.Windows.Forms.Label();
            this.channelFormVolumeMeter = new ZalrevelUserControls.customProgressBar();
            this.channelFormAttendeesListView = new MyVoiceConfTest.ListViewDoubleBuffered();
            this.m_ColumnChannelName = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormVolumeTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormOnOffButtonPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormCloseChannelButtonPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormVolumePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormHeadsetPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormMicrophonePictureBox)).BeginInit();
            this.channelFormBackgroundPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // channelFormChannelMembersLabel
            // 
            resources.ApplyResources(this.channelFormChannelMembersLabel, "channelFormChannelMembersLabel");
            this.channelFormChannelMembersLabel.BackColor = System.Drawing.Color.Transparent;
            this.channelFormChannelMembersLabel.ForeColor = System.Drawing.Color.Black;
            this.channelFormChannelMembersLabel.Name = "channelFormChannelMembersLabel";
            // 
            // channelFormChannelLabel
            // 
            resources.ApplyResources(this.channelFormChannelLabel, "channelFormChannelLabel");
            this.channelFormChannelLabel.BackColor = System.Drawing.Color.Transparent;
            this.channelFormChannelLabel.ForeColor = System.Drawing.Color.Black;
            this.channelFormChannelLabel.Name = "channelFormChannelLabel";
            // 
            // channelFormAddAttendeesButton
            // 
            resources.ApplyResources(this.channelFormAddAttendeesButton, "channelFormAddAttendeesButton");
            this.channelFormAddAttendeesButton.Name = "channelFormAddAttendeesButton";
            this.m_ToolTip.SetToolTip(this.channelFormAddAttendeesButton, resources.GetString("channelFormAddAttendeesButton.ToolTip"));
            this.channelFormAddAttendeesButton.UseVisualStyleBackColor = true;
            this.channelFormAddAttendeesButton.Click += new System.EventHandler(this.addAttendeesbutton_Click);
            // 
            // m_ShortcutLabel
            // 
            this.m_ShortcutLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.m_ShortcutLabel, "m_ShortcutLabel");
            this.m_ShortcutLabel.ForeColor = System.Drawing.Color.Black;
            this.m_ShortcutLabel.Name = "m_ShortcutLabel";
            // 
            // channelFormVolumeTrackBar
            // 
            resources.ApplyResources(this.channelFormVolumeTrackBar, "channelFormVolumeTrackBar");
            this.channelFormVolumeTrackBar.BackColor = System.Drawing.Color.White;
            this.channelFormVolumeTrackBar.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.channelFormVolumeTrackBar.Maximum = 100;
            this.channelFormVolumeTrackBar.Name = "channelFormVolumeTrackBar";
            this.channelFormVolumeTrackBar.TickFrequency = 0;
            this.channelFormVolumeTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.channelFormVolumeTrackBar.Value = 100;
            this.channelFormVolumeTrackBar.ValueChanged += new System.EventHandler(this.volumeSlider_ValueChanged);
            // 
            // m_NameLabel
            // 
            this.m_NameLabel.BackColor = System.Drawing.Color.Transparent;
            this.m_NameLabel.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.m_NameLabel, "m_NameLabel");
            this.m_NameLabel.ForeColor = System.Drawing.Color.Black;
            this.m_NameLabel.Name = "m_NameLabel";
            this.m_ToolTip.SetToolTip(this.m_NameLabel, resources.GetString("m_NameLabel.ToolTip"));
            this.m_NameLabel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.nameLabel_MouseClick);
            // 
            // channelFormOnOffButtonPictureBox
            // 
            this.channelFormOnOffButtonPictureBox.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.channelFormOnOffButtonPictureBox, "channelFormOnOffButtonPictureBox");
            this.channelFormOnOffButtonPictureBox.Name = "channelFormOnOffButtonPictureBox";
            this.channelFormOnOffButtonPictureBox.TabStop = false;
            this.channelFormOnOffButtonPictureBox.Click += new System.EventHandler(this.onOffpictureBox_Click);
            // 
            // channelFormCloseChannelButtonPictureBox
            // 
            resources.ApplyResources(this.channelFormCloseChannelButtonPictureBox, "channelFormCloseChannelButtonPictureBox");
            this.channelFormCloseChannelButtonPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.channelFormCloseChannelButtonPictureBox.Name = "channelFormCloseChannelButtonPictureBox";
            this.channelFormCloseChannelButtonPictureBox.TabStop = false;
            this.channelFormCloseChannelButtonPictureBox.Click += new System.EventHandler(this.closePictureBox_Click);
            // 
            // m_NameEdit
            // 
            this.m_NameEdit.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.m_NameEdit, "m_NameEdit");
            this.m_NameEdit.Name = "m_NameEdit";
            this.m_ToolTip.SetToolTip(this.m_NameEdit, resources.GetString("m_NameEdit.ToolTip"));
            // 
            // channelFormVolumePictureBox
            // 
            this.channelFormVolumePictureBox.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.channelFormVolumePictureBox, "channelFormVolumePictureBox");
            this.channelFormVolumePictureBox.Name = "channelFormVolumePictureBox";
            this.channelFormVolumePictureBox.TabStop = false;
            // 
            // channelFormHeadsetPictureBox
            // 
            this.channelFormHeadsetPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.channelFormHeadsetPictureBox.BackgroundImage = global::MyVoiceConfTest.Properties.Resources.icon_headset;
            resources.ApplyResources(this.channelFormHeadsetPictureBox, "channelFormHeadsetPictureBox");
            this.channelFormHeadsetPictureBox.Name = "channelFormHeadsetPictureBox";
            this.channelFormHeadsetPictureBox.TabStop = false;
            // 
            // channelFormMicrophonePictureBox
            // 
            this.channelFormMicrophonePictureBox.BackgroundImage = global::MyVoiceConfTest.Properties.Resources.icon_mic;
            resources.ApplyResources(this.channelFormMicrophonePictureBox, "channelFormMicrophonePictureBox");
            this.channelFormMicrophonePictureBox.Name = "channelFormMicrophonePictureBox";
            this.channelFormMicrophonePictureBox.TabStop = false;
            // 
            // channelFormBackgroundPanel
            // 
            this.channelFormBackgroundPanel.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.channelFormBackgroundPanel, "channelFormBackgroundPanel");
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormSpeakOnOffButton);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormAddManikinButton);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormChannelNumberLabel);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormVolumeMeter);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormMicrophonePictureBox);
            this.channelFormBackgroundPanel.Controls.Add(this.m_NameEdit);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormChannelMembersLabel);
            this.channelFormBackgroundPanel.Controls.Add(this.m_ShortcutLabel);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormAddAttendeesButton);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormAttendeesListView);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormHeadsetPictureBox);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormChannelLabel);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormVolumeTrackBar);
            this.channelFormBackgroundPanel.Controls.Add(this.m_NameLabel);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormVolumePictureBox);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormOnOffButtonPictureBox);
            this.channelFormBackgroundPanel.Controls.Add(this.channelFormCloseChannelButtonPictureBox);
            this.channelFormBackgroundPanel.Name = "channelFormBackgroundPanel";
            // 
            // channelFormSpeakOnOffButton
            // 
            this.channelFormSpeakOnOffButton.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.channelFormSpeakOnOffButton, "channelFormSpeakOnOffButton");
            this.channelFormSpeakOnOffButton.ForeColor = System.Drawing.Color.Black;
            this.channelFormSpeakOnOffButton.Name = "channelFormSpeakOnOffButton";
            this.channelFormSpeakOnOffButton.UseVisualStyleBackColor = false;
            this.channelFormSpeakOnOffButton.Click += new System.EventHandler(this.speakPictureBox_Click);
            // 
            // channelFormAddManikinButton
            // 
            resources.ApplyResources(this.channelFormAddManikinButton, "channelFormAddManikinButton");
            this.channelFormAddManikinButton.Name = "channelFormAddManikinButton";
            this.m_ToolTip.SetToolTip(this.channelFormAddManikinButton, resources.GetString("channelFormAddManikinButton.ToolTip"));
            this.channelFormAddManikinButton.UseVisualStyleBackColor = true;
            this.channelFormAddManikinButton.Click += new System.EventHandler(this.channelFormAddManikinButton_Click);
            // 
            // channelFormChannelNumberLabel
            // 
            resources.ApplyResources(this.channelFormChannelNumberLabel, "channelFormChannelNumberLabel");
            this.channelFormChannelNumberLabel.BackColor = System.Drawing.Color.Transparent;
            this.channelFormChannelNumberLabel.ForeColor = System.Drawing.Color.Black;
            this.channelFormChannelNumberLabel.Name = "channelFormChannelNumberLabel";
            // 
            // channelFormVolumeMeter
            // 
            this.channelFormVolumeMeter.BackColor = System.Drawing.Color.Black;
            this.channelFormVolumeMeter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.channelFormVolumeMeter.Enable = true;
            resources.ApplyResources(this.channelFormVolumeMeter, "channelFormVolumeMeter");
            this.channelFormVolumeMeter.Maximum = 100;
            this.channelFormVolumeMeter.Minimum = 0;
            this.channelFormVolumeMeter.Name = "channelFormVolumeMeter";
            this.channelFormVolumeMeter.Orientation = ZalrevelUserControls.customProgressBar.OrientationEnum.Vertical;
            this.channelFormVolumeMeter.progressBarLowerColor = System.Drawing.Color.Green;
            this.channelFormVolumeMeter.progressBarUpperColor = System.Drawing.Color.Lime;
            this.channelFormVolumeMeter.Value = 0;
            // 
            // channelFormAttendeesListView
            // 
            this.channelFormAttendeesListView.AutoArrange = false;
            this.channelFormAttendeesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_ColumnChannelName});
            resources.ApplyResources(this.channelFormAttendeesListView, "channelFormAttendeesListView");
            this.channelFormAttendeesListView.ForeColor = System.Drawing.Color.Black;
            this.channelFormAttendeesListView.FullRowSelect = true;
            this.channelFormAttendeesListView.Name = "channelFormAttendeesListView";
            this.channelFormAttendeesListView.UseCompatibleStateImageBehavior = false;
            this.channelFormAttendeesListView.View = System.Windows.Forms.View.Details;
            this.channelFormAttendeesListView.SelectedIndexChanged += new System.EventHandler(this.m_AttendeesListView_SelectedIndexChanged);
            this.channelFormAttendeesListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.m_AttendeesListView_MouseClick);
            this.channelFormAttendeesListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.m_AttendeesListView_MouseDoubleClick);
            // 
            // m_ColumnChannelName
            // 
            resources.ApplyResources(this.m_ColumnChannelName, "m_ColumnChannelName");
            // 
            // ChannelForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.channelFormBackgroundPanel);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChannelForm";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.ChannelForm_Load);
            this.SizeChanged += new System.EventHandler(this.ChannelForm_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.channelFormVolumeTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormOnOffButtonPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormCloseChannelButtonPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormVolumePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormHeadsetPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelFormMicrophonePictureBox)).EndInit();
            this.channelFormBackgroundPanel.ResumeLayout(false);
            this.channelFormBackgroundPanel.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
