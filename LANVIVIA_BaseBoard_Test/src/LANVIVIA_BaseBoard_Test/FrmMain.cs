/*
 * Drives a manikin base board from a Windows Forms window. Once the window is shown it logs in
 * through an ICommHandler. A reader thread then decodes every incoming packet into public
 * properties, while a second thread asks every 200 ms for the values the board sends only on
 * request. Hardware tests are built from a name-to-factory table, and commands such as heart and
 * breath rate go straight out through CommHandler. Reboot and hex upload pause both threads, move
 * the link to the service port and exchange boot messages through a locked queue that Decode
 * fills. Calibration and the manikin-function window send a request and poll a field that Decode
 * sets, giving up after five seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BaseBoardTest;
using ManikinFunctions;
using ManikinUpdateClient;
using Zalrevel.SimManSettings.Classes.Communication.Host;
using ZalrevelSimulatorAPI.Baseboard;

namespace LANVIVIA_BaseBoard_Test
{
    /// <summary>Pupil sizes in millimetres, as the iris commands take them.</summary>
    public enum eyePupilSizeLevel
    {
        /// <summary>
        /// Each value is the size itself in millimetres, so casting to a number gives the
        /// millimetres.
        /// </summary>
        mm1 = 1,
        mm5 = 5,
        mm8 = 8
    }

    /// <summary>
    /// The main window: it connects to the base board, reads it on a background thread into the values
    /// the tests read, and runs each hardware test, the BP cuff calibration, the board reboot and hex
    /// upload and the manikin functions.
    /// </summary>
    public class FrmMain : Form
    {
        public enum EYELID_Eye { LEFT = 0, RIGHT = 1, BOTH = 2 }
        public enum EYELID_Displacement { OPEN = 0, HALF = 1, CLOSED = 2 }
        /// <summary>
        /// Each member equals the T_EYE_TYPES message id it stands for, so a cast to byte gives the
        /// message to send.
        /// </summary>
        public enum EYELID_ISC { REQ_SET_EYELID = T_EYE_TYPES.M_SET_EYELID_POSITION, REQ_SET_BLINK = T_EYE_TYPES.M_DO_EYELID_BLINK }

        /// <summary>
        /// Milliseconds between request rounds; it is also the reader's pause while paused, after
        /// an error, and after a reconnect that reported success.
        /// </summary>
        private const int RequestInterval = 200;
        /// <summary>
        /// Milliseconds the reader waits after a failed reconnect before trying again.
        /// </summary>
        private const int ReconnectInterval = 1000;

        /// <summary>
        /// Set in the constructor to the last FrmMain created, for code that holds no reference to
        /// the window.
        /// </summary>
        public static FrmMain Instance { get; private set; }
        public ICommHandler CommHandler { get; private set; }

        /// <summary>
        /// Maps a test name to a factory, so each run builds a new test object and reads its
        /// TestResult; InitializeComponent makes one button per key.
        /// </summary>
        private readonly Dictionary<string, Func<DialogResult>> tests = new Dictionary<string, Func<DialogResult>>();
        private readonly ListBox resultList = new ListBox { Dock = DockStyle.Fill };
        /// <summary>
        /// Set by OnFormClosing and read by both background loops at each turn; volatile, so they
        /// see the change without a lock.
        /// </summary>
        private volatile bool closing;
        /// <summary>
        /// loggingIn is true only while Login runs; exitAsked records an Application.Exit that
        /// arrived meanwhile, so OnShown closes the window afterwards.
        /// </summary>
        private bool loggingIn, exitAsked;
        /// <summary>
        /// True while the service port is in use; both loops then stay off the link.
        /// </summary>
        private volatile bool readerPaused;
        private readonly object bootLock = new object();
        /// <summary>
        /// Boot answers handed from Decode to Boot; bootLock guards the queue.
        /// </summary>
        private readonly Queue<BaseboardPacket> bootAnswers = new Queue<BaseboardPacket>();
        /// <summary>
        /// Records which boards have answered a version request; SendRequests keeps asking the
        /// rest.
        /// </summary>
        private T_VERSIONS_STAT versionsStat;
        /// <summary>
        /// Version answers keyed by response id, stored as text: bytes 2, 1, 3, 7 become "2.1 3.7".
        /// Locked because the reader writes it and the window reads it.
        /// </summary>
        private readonly Dictionary<int, string> versions = new Dictionary<int, string>();
        /// <summary>
        /// The last heart rate sent; the board is never asked for it.
        /// </summary>
        private int hr;
        /// <summary>
        /// Null until the board answers a cuff calibration; CalibrateBPcuff clears it and waits for
        /// a value.
        /// </summary>
        private byte? calibrationResult;

        #region values read from the board
        public ushort BP { get; private set; }
        public byte CompVal { get; private set; }
        public bool PrecThumb { get; set; }
        public T_BATTERIES_STAT BatteriesStat { get; set; }
        public short Batt1Curr { get; set; }
        public short Batt2Curr { get; set; }
        public ushort DefibEnergy { get; set; }
        public string DefibType { get; set; }
        public string PacingCapt { get; set; }
        public string ArmTagIds { get; private set; }
        public string HeadTagIds { get; private set; }
        public ushort Necktilt { get; private set; }
        public ushort Jawthrust { get; private set; }
        public int LightSenValL { get; private set; }
        public int LightSenValR { get; private set; }
        public ushort VentR { get; private set; }
        public ushort VentL { get; private set; }
        public T_PULSE_STATE PulseState { get; private set; }
        public uint InjVol { get; private set; }
        public cManFuncs ManikinFunctions { get; private set; }
        #endregion

        public FrmMain()
        {
            Instance = this;
            // Text values start empty rather than null, so tests can show or compare them before
            // any packet arrives.
            DefibType = PacingCapt = ArmTagIds = HeadTagIds = "";
            AddTests();
            InitializeComponent();

            // Created last and given this window; nothing talks to the board until OnShown logs
            // in.
            CommHandler = CommHandlerFactory.CreateCommHandler(this);
        }

        /// <summary>
        /// Logs in once this window is shown, so that the connect dialog's Cancel (Application.Exit) ends the
        /// program.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Marks the login, so OnFormClosing can tell the connect dialog's Cancel from a normal
            // close.
            loggingIn = true;
            bool loggedIn = CommHandler.Login();
            loggingIn = false;
            // A Cancel during login was held back; now that Login has returned, the window closes
            // and the program ends.
            if (exitAsked)
            {
                Close();
                return;
            }
            Text = "LANVIVIA BaseBoard Test - " + (loggedIn || CommHandler.Connected ? CommHandler.ConnectionTitle : "not connected");

            // The reader starts only after login; as a background thread it does not keep the
            // process alive.
            new Thread(ReadBoard) { IsBackground = true, Name = "Board reader" }.Start();
        }

        private void AddTests()
        {
            // Each entry builds its test object only when run, so every click gets a fresh test.
            tests["Versions"] = () => new test_versions().TestResult;
            tests["ECG"] = () => new test_ECG().TestResult;
            tests["BP"] = () => new test_BP().TestResult;
            tests["Compressions"] = () => new test_comp().TestResult;
            tests["Battery"] = () => new test_Battery().TestResult;
            tests["Defib/Pacing"] = () => new test_DefibPacing().TestResult;
            tests["RFID"] = () => new test_RFID().TestResult;
            tests["Head functions"] = () => new test_headFunctions().TestResult;
            tests["Eye position"] = () => new test_eyePosition().TestResult;
            tests["Eye blink"] = () => new test_eyeblink().TestResult;
            tests["Eye pupil"] = () => new test_eyePupil().TestResult;
            tests["Convulsion"] = () => new test_Convulsion().TestResult;
            tests["Head bladders"] = () => new test_headBladders().TestResult;
            tests["Pulses"] = () => new test_pulses().TestResult;
            tests["Sound types"] = () => new test_soundTypes().TestResult;
            tests["Sounds"] = () => new test_sounds().TestResult;
            tests["Ventilation"] = () => new test_vent().TestResult;
            tests["Flow meter"] = () => new test_FlowMeter().TestResult;
        }

        /// <summary>
        /// Builds one button per test, then four fixed buttons. With 18 tests that is 22 buttons,
        /// so the panel has (22 + 2) / 3 = 8 rows and is 8 * 32 + 6 = 262 pixels high. resultList
        /// is added first, so the top panel docks before the list fills the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, FlowDirection = FlowDirection.LeftToRight };
            foreach (string name in tests.Keys)
            {
                string test = name;
                buttons.Controls.Add(NewButton(test, () => RunTest(test)));
            }
            buttons.Controls.Add(NewButton("Calibrate BP cuff", () => CalibrateBPcuff()));
            buttons.Controls.Add(NewButton("Reboot board", () => RebootBoard()));
            buttons.Controls.Add(NewButton("Upload hex file...", () =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Intel hex (*.hex)|*.hex" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        UploadHex(dialog.FileName);
                }
            }));
            buttons.Controls.Add(NewButton("Manikin functions", () => ShowManikinFunctions()));
            // three buttons a row, each 250 wide and 26 high with a margin of 3 around it
            buttons.Height = (buttons.Controls.Count + 2) / 3 * 32 + 6;
            Controls.Add(resultList);
            Controls.Add(buttons);
            ClientSize = new Size(800, 640);
            StartPosition = FormStartPosition.CenterScreen;
        }

        private static Button NewButton(string text, Action click)
        {
            Button button = new Button { Text = text, Width = 250, Height = 26 };
            // Every click goes through Catch, so an exception shows a message box named after the
            // button and the window stays up.
            button.Click += (sender, e) => Catch(text, click);
            return button;
        }

        /// <summary>Runs a button's action; what the board link throws (the SDK one, when the board is away) is shown, and the program goes on.</summary>
        private static void Catch(string name, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                MessageBox.Show(name + " stopped: " + e.Message, "LANVIVIA BaseBoard Test");
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (loggingIn && e.CloseReason == CloseReason.ApplicationExitCall)
            {
                // The connect dialog's Cancel. Under Mono the quit would go to the dialog's loop and this window
                // would be gone with no loop left to end, so the dialog closes now and this window once the login
                // has returned.
                e.Cancel = exitAsked = true;
                // Closes only forms on this thread, since InvokeRequired is true for forms made on
                // another thread. ToArray copies the list because closing a form changes
                // OpenForms.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form != this && !form.InvokeRequired).ToArray())
                    dialog.Close();
                return;
            }
            // Any other close stops both background loops at their next turn.
            closing = true;
            base.OnFormClosing(e);
        }

        private void Log(string text)
        {
            // Touches the ListBox, so it must run on the window's thread; TopIndex scrolls to the
            // newest line.
            resultList.Items.Add(DateTime.Now.ToString("HH:mm:ss") + "  " + text);
            resultList.TopIndex = resultList.Items.Count - 1;
        }

        /// <summary>Runs one hardware test and shows its pass or fail.</summary>
        public DialogResult RunTest(string name)
        {
            // No stays as the result when the test throws, so a throwing test is logged as FAIL.
            DialogResult result = DialogResult.No;
            Catch(name + " test", () => result = tests[name]());
            // Anything other than Yes, including No or Cancel, is logged as FAIL.
            Log(name + ": " + (result == DialogResult.Yes ? "PASS" : "FAIL"));
            return result;
        }

        #region commands
        /// <summary>
        /// Setting sends the rate to the board; getting returns the last value sent.
        /// </summary>
        public int HR
        {
            get { return hr; }
            set { SetHeartRate(value); }
        }

        public void SetHeartRate(int rate)
        {
            hr = rate;
            // The rate goes out as two bytes, high byte first: 72 gives {0, 72}, and 300 gives {1,
            // 44}.
            CommHandler.SendData((byte)T_SIGNAL.C_PAT_VITAL_DATA, (byte)T_PAT_VITAL_DATA.M_SET_HEART_RATE, new byte[] { (byte)(rate >> 8), (byte)rate });
        }

        public void SetBreathRate(int rate)
        {
            // Sent as one byte, so only the low byte of the rate goes out: 260 is sent as 4.
            CommHandler.SendData((byte)T_SIGNAL.C_BREATHING, (byte)T_BREATHING.M_SET_BREATHING_RATE, new byte[] { (byte)rate });
        }
        #endregion

        #region versions
        /// <summary>
        /// Returns one space-separated field of the stored answer: field 0 is the hardware version,
        /// field 1 the software version. Returns "?" when that board has not answered.
        /// </summary>
        private string Version(T_REQ_VERSION_CMD response, int part)
        {
            string text;
            lock (versions)
            {
                if (!versions.TryGetValue((int)response, out text))
                    return "?";
            }
            string[] parts = text.Split(' ');
            return part < parts.Length ? parts[part] : "?";
        }

        public string GetBBHWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_BASE_B, 0); }
        public string GetBBSWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_BASE_B, 1); }
        /// <summary>
        /// Only the second field of the FPGA answer is read.
        /// </summary>
        public string GetBBFPGAFwVer() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_FPGA, 1); }
        public string GetHBHWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_HEAD_B, 0); }
        public string GetHBSWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_HEAD_B, 1); }
        public string GetVBHWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_VALVE_B, 0); }
        public string GetVBSWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_VALVE_B, 1); }
        public string GetIVBHWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_DRUG_EV_B, 0); }
        public string GetIVBSWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_DRUG_EV_B, 1); }
        public string GetLBHWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_LEG_B, 0); }
        public string GetLBSWver() { return Version(T_REQ_VERSION_CMD.M_RESP_VERSION_LEG_B, 1); }
        #endregion

        #region reading the board
        /// <summary>
        /// Decodes what the board sends. It never waits for the window's thread, which may be held by a
        /// test; the requests go out from a thread of their own, since reading blocks while nothing comes.
        /// </summary>
        private void ReadBoard()
        {
            // The request thread starts from here, so it runs only once the reader runs; both stop
            // on the same closing flag.
            new Thread(RequestValues) { IsBackground = true, Name = "Board requests" }.Start();
            while (!closing)
            {
                try
                {
                    // While the service port is in use, the reader leaves the link to Boot.
                    if (readerPaused)
                    {
                        Thread.Sleep(RequestInterval);
                        continue;
                    }
                    // A failed reconnect waits ReconnectInterval; a successful one waits
                    // RequestInterval before reading.
                    if (!CommHandler.Connected)
                    {
                        // the SOM handler says yes at once: it reconnects in SendData instead
                        Thread.Sleep(CommHandler.Reconnect() ? RequestInterval : ReconnectInterval);
                        continue;
                    }
                    // Each packet is decoded on this thread, so the properties change off the
                    // window's thread.
                    foreach (BaseboardPacket packet in CommHandler.GetData())
                        Decode(packet);
                }
                catch (Exception e)
                {
                    // Errors go to debug output only and the loop waits RequestInterval, so a lost
                    // link is retried instead of ending the reader.
                    System.Diagnostics.Debug.WriteLine("Board reader: " + e.Message);
                    Thread.Sleep(RequestInterval);
                }
            }
        }

        /// <summary>Asks the board, every RequestInterval, for the values that it only sends when asked.</summary>
        private void RequestValues()
        {
            while (!closing)
            {
                try
                {
                    // Skipped while the service port is in use or the link is down; the reader
                    // thread does the reconnecting.
                    if (!readerPaused && CommHandler.Connected)
                        SendRequests();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine("Board requests: " + e.Message);
                }
                // The sleep follows every round, including after an error, so at most one round of
                // requests goes out per RequestInterval.
                Thread.Sleep(RequestInterval);
            }
        }

        private bool Request(T_SIGNAL group, byte msg, params byte[] data)
        {
            // Returns whether SendData sent the message; polling ignores this, and only the
            // manikin-function Set checks it.
            return CommHandler.SendData((byte)group, msg, data);
        }

        private void SendRequests()
        {
            // Each answer arrives later through GetData and Decode; nothing here waits for it.
            Request(T_SIGNAL.C_BP, (byte)T_BP_SUB_SIG.M_REQ_CUFF_PRESS);
            Request(T_SIGNAL.C_HEAD, (byte)T_HEAD_TYPES.M_REQ_NECK_TILT);
            Request(T_SIGNAL.C_MOUTH, (byte)T_MOUTH_TYPES.M_REQ_JAW_POSITION);
            Request(T_SIGNAL.C_EYE, (byte)T_EYE_TYPES.M_REQ_IRIS_LIGHT_SENSOR_VALUE);
            Request(T_SIGNAL.C_DRUG_EVENT, (byte)T_DRUG_EVENT_DATA.M_REQ_ARM_TAG_ID_ALL);
            Request(T_SIGNAL.C_DRUG_EVENT, (byte)T_DRUG_EVENT_DATA.M_REQ_HEAD_TAG_ID_ALL);
            Request(T_SIGNAL.C_DRUG_EVENT, (byte)T_DRUG_EVENT_DATA.M_REQ_ACK_VOLUME);
            Request(T_SIGNAL.C_CPR, (byte)T_CPR_TYPES.M_REQ_VENT_SAMPLES);
            Request(T_SIGNAL.C_POWER, (byte)T_POWER.M_BATTERY_REQ_STATUS);
            // the versions, until every board has answered
            if (!versionsStat.verBBrecieved) Request(T_SIGNAL.C_VERSION, (byte)T_REQ_VERSION_CMD.M_REQ_VERSION_BASE_B);
            if (!versionsStat.verFPGArecieved) Request(T_SIGNAL.C_VERSION, (byte)T_REQ_VERSION_CMD.M_REQ_VERSION_FPGA);
            if (!versionsStat.verHeadBrecieved) Request(T_SIGNAL.C_VERSION, (byte)T_REQ_VERSION_CMD.M_REQ_VERSION_HEAD_B);
            if (!versionsStat.verValveBrecieved) Request(T_SIGNAL.C_VERSION, (byte)T_REQ_VERSION_CMD.M_REQ_VERSION_VALVE_B);
            if (!versionsStat.verIVBrecieved) Request(T_SIGNAL.C_VERSION, (byte)T_REQ_VERSION_CMD.M_REQ_VERSION_DRUG_EV_B);
            if (!versionsStat.verLegBrecieved) Request(T_SIGNAL.C_VERSION, (byte)T_REQ_VERSION_CMD.M_REQ_VERSION_LEG_B);
        }

        private static ushort Word(byte[] data, int index)
        {
            // Reads a big-endian word: bytes 0x01, 0x2C at index give 300. Needs index + 1 to be
            // inside data.
            return (ushort)((data[index] << 8) | data[index + 1]);
        }

        private static string Hex(byte[] data)
        {
            // Writes two upper-case hex digits per byte with no separator: {0x0A, 0xFF} gives
            // "0AFF", and an empty array gives an empty string.
            StringBuilder text = new StringBuilder();
            foreach (byte b in data)
                text.Append(b.ToString("X2"));
            return text.ToString();
        }

        /// <summary>Takes one packet from the board into the values the tests read.</summary>
        public void Decode(BaseboardPacket packet)
        {
            // A packet without data becomes an empty array, so the Length checks below hold;
            // messages that index into it still need their bytes.
            byte[] d = packet.Data ?? new byte[0];
            // Classes and messages not listed here are dropped.
            switch ((T_SIGNAL)packet.ClassId)
            {
                case T_SIGNAL.C_BP:
                    // The first byte of a calibration answer is kept for CalibrateBPcuff, which
                    // counts only 1 as success.
                    if (packet.MsgId == (byte)T_BP_SUB_SIG.M_CUFF_PRESS) BP = Word(d, 0);
                    else if (packet.MsgId == (byte)T_BP_SUB_SIG.M_CALIB_CUFF_RESULT) calibrationResult = d[0];
                    break;
                case T_SIGNAL.C_HEAD:
                    if (packet.MsgId == (byte)T_HEAD_TYPES.M_NECK_TILT) Necktilt = Word(d, 0);
                    break;
                case T_SIGNAL.C_MOUTH:
                    if (packet.MsgId == (byte)T_MOUTH_TYPES.M_JAW_POSITION) Jawthrust = Word(d, 0);
                    break;
                case T_SIGNAL.C_EYE:
                    if (packet.MsgId == (byte)T_EYE_TYPES.M_IRIS_LIGHT_SENSOR_VALUE)
                    {
                        // The left sensor is in bytes 0–1, the right in bytes 2–3.
                        LightSenValL = Word(d, 0);
                        LightSenValR = Word(d, 2);
                    }
                    break;
                case T_SIGNAL.C_DRUG_EVENT:
                    // Tag ids are stored as hex text, for example "0AFF".
                    if (packet.MsgId == (byte)T_DRUG_EVENT_DATA.M_ARM_TAG_ID_ALL) ArmTagIds = Hex(d);
                    else if (packet.MsgId == (byte)T_DRUG_EVENT_DATA.M_HEAD_TAG_ID_ALL) HeadTagIds = Hex(d);
                    else if (packet.MsgId == (byte)T_DRUG_EVENT_DATA.M_ACK_VOLUME) InjVol = (uint)((d[0] << 24) | (d[1] << 16) | (d[2] << 8) | d[3]);
                    break;
                case T_SIGNAL.C_CPR:
                    // Only the last compression sample is kept.
                    if (packet.MsgId == (byte)T_CPR_TYPES.M_COMPR_SAMPLES) CompVal = d[d.Length - 1];
                    else if (packet.MsgId == (byte)T_CPR_TYPES.M_PREC_THUMB) PrecThumb = true;
                    else if (packet.MsgId == (byte)T_CPR_TYPES.M_VENT_SAMPLES)
                    {
                        VentR = Word(d, 0);
                        VentL = Word(d, 2);
                    }
                    break;
                case T_SIGNAL.C_POWER:
                    if (packet.MsgId == (byte)T_POWER.M_BATTERIES_STATUS)
                    {
                        // Ten bytes: for each battery a connection byte, then charge and
                        // time-to-empty words; battery 2 starts at byte 5.
                        T_BATTERIES_STAT stat = new T_BATTERIES_STAT();
                        stat.Batt1ConnStat = d[0];
                        stat.Batt1RelativeChargeState = Word(d, 1);
                        stat.Batt1TimeToEmpty = Word(d, 3);
                        stat.Batt2ConnStat = d[5];
                        stat.Batt2RelativeChargeState = Word(d, 6);
                        stat.Batt2TimeToEmpty = Word(d, 8);
                        BatteriesStat = stat;
                    }
                    else if (packet.MsgId == (byte)T_POWER.M_BATTERY_CURRENT)
                    {
                        // Byte 0 picks the battery (0 the first, anything else the second). The
                        // word is read as signed, so 0xFF, 0x9C gives -100.
                        if (d[0] == 0) Batt1Curr = (short)Word(d, 1);
                        else Batt2Curr = (short)Word(d, 1);
                    }
                    break;
                case T_SIGNAL.C_ECG:
                    if (packet.MsgId == (byte)T_ECG.M_DEFIB_OCCURRED)
                    {
                        // Byte 2 is the waveform (0 for monophasic, anything else biphasic); bytes
                        // 0–1 hold the energy.
                        DefibType = d[2] == 0 ? "Monophasic" : "Biphasic";
                        DefibEnergy = Word(d, 0);
                    }
                    else if (packet.MsgId == (byte)T_ECG.M_ACCEPTED_PACING_OCCURRED) PacingCapt = "Pacing captured";
                    else if (packet.MsgId == (byte)T_ECG.M_NOT_ACCEPTED_PACING_OCCURRED) PacingCapt = "Pacing not captured";
                    break;
                case T_SIGNAL.C_PULSE:
                    // A pulse counts as palpated when its first byte is non-zero; an empty message
                    // counts as not palpated.
                    DecodePulse(packet.MsgId, d.Length > 0 && d[0] != 0);
                    break;
                case T_SIGNAL.C_VERSION:
                    DecodeVersion((T_REQ_VERSION_CMD)packet.MsgId, d);
                    break;
                case T_SIGNAL.C_MANIKIN_FUNCTIONS:
                    if (packet.MsgId == (byte)T_MANIKIN_FUNCTIONS.M_MANIKIN_FUNCTIONS)
                        ManikinFunctions = new cManFuncs().DeSerialize(d);
                    break;
                case T_SIGNAL.C_BOOT:
                    // Boot answers are only queued here, and Boot takes them out. PulseAll wakes
                    // any thread waiting on bootLock.
                    lock (bootLock)
                    {
                        bootAnswers.Enqueue(packet);
                        Monitor.PulseAll(bootLock);
                    }
                    break;
            }
        }

        private void DecodePulse(byte msg, bool palpated)
        {
            // Reads PulseState, sets the one flag for the checked site and stores it back; an
            // unknown message returns before the store, leaving the state unchanged.
            T_PULSE_STATE state = PulseState;
            switch ((T_PULSE)msg)
            {
                case T_PULSE.M_CHK_LEFT_CAROTID: state.lCarPalpated = palpated; break;
                case T_PULSE.M_CHK_RIGHT_CAROTID: state.rCarPalpated = palpated; break;
                case T_PULSE.M_CHK_LEFT_RADIAL: state.lRadPalpated = palpated; break;
                case T_PULSE.M_CHK_LEFT_BRACHIAL: state.lBraPalpated = palpated; break;
                case T_PULSE.M_CHK_LEFT_FEMORAL: state.lFemPalpated = palpated; break;
                case T_PULSE.M_CHK_RIGHT_FEMORAL: state.rFemPalpated = palpated; break;
                case T_PULSE.M_CHK_LEFT_DORSAL: state.lDorPalpated = palpated; break;
                case T_PULSE.M_CHK_LEFT_POSTIB: state.lPosPalpated = palpated; break;
                case T_PULSE.M_CHK_LEFT_POP: state.lPopPalpated = palpated; break;
                case T_PULSE.M_CHK_RIGHT_POP: state.rPopPalpated = palpated; break;
                case T_PULSE.M_CHK_RIGHT_DORSAL: state.rDorPalpated = palpated; break;
                case T_PULSE.M_CHK_RIGHT_POSTIB: state.rPosPalpated = palpated; break;
                case T_PULSE.M_CHK_RIGHT_RADIAL: state.rRadPalpated = palpated; break;
                default: return;
            }
            PulseState = state;
        }

        /// <summary>A version answer is the hardware version (major, minor) and the software version (major, minor).</summary>
        private void DecodeVersion(T_REQ_VERSION_CMD response, byte[] d)
        {
            // A shorter answer is ignored, so that board stays unanswered and is asked again.
            if (d.Length < 4)
                return;
            lock (versions)
                versions[(int)response] = d[0] + "." + d[1] + " " + d[2] + "." + d[3];
            // Marking the board as answered stops SendRequests from asking for its version.
            switch (response)
            {
                case T_REQ_VERSION_CMD.M_RESP_VERSION_BASE_B: versionsStat.verBBrecieved = true; break;
                case T_REQ_VERSION_CMD.M_RESP_VERSION_FPGA: versionsStat.verFPGArecieved = true; break;
                case T_REQ_VERSION_CMD.M_RESP_VERSION_HEAD_B: versionsStat.verHeadBrecieved = true; break;
                case T_REQ_VERSION_CMD.M_RESP_VERSION_VALVE_B: versionsStat.verValveBrecieved = true; break;
                case T_REQ_VERSION_CMD.M_RESP_VERSION_DRUG_EV_B: versionsStat.verIVBrecieved = true; break;
                case T_REQ_VERSION_CMD.M_RESP_VERSION_LEG_B: versionsStat.verLegBrecieved = true; break;
            }
        }
        #endregion

        #region BP cuff calibration
        /// <summary>Shows the cuff pressure until the operator calibrates (cuff open to air) or cancels.</summary>
        public bool CalibrateBPcuff()
        {
            using (frmCalBPcuff dialog = new frmCalBPcuff())
            {
                dialog.Text = "Calibrate BP cuff";
                // Shown modeless and kept responsive by DoEvents, so the label can follow BP while
                // the reader thread updates it.
                dialog.Show(this);
                // The loop also ends if the dialog is closed another way; that counts as cancel,
                // because calibrateBtnClicked stays false.
                while (dialog.Visible && !dialog.calibrateBtnClicked && !dialog.cancelBtnClicked)
                {
                    dialog.Controls["lblCuffPress"].Text = "Cuff pressure: " + BP + " mmHg. Open the cuff to air and calibrate.";
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                bool calibrate = dialog.calibrateBtnClicked;
                dialog.Close();
                if (!calibrate)
                {
                    Log("BP cuff calibration: cancelled");
                    return false;
                }
            }
            // Cleared before the request, so an earlier answer cannot count for this one.
            calibrationResult = null;
            Request(T_SIGNAL.C_BP, (byte)T_BP_SUB_SIG.M_CALIB_CUFF);
            DateTime end = DateTime.Now.AddSeconds(5);
            // Polls the value Decode sets for up to five seconds; no answer leaves it null, which
            // is a FAIL.
            while (calibrationResult == null && DateTime.Now < end)
                Thread.Sleep(50);
            bool ok = calibrationResult == 1;
            Log("BP cuff calibration: " + (ok ? "PASS" : "FAIL"));
            MessageBox.Show(ok ? "The BP cuff is calibrated." : "The BP cuff calibration failed.", "BP cuff calibration");
            return ok;
        }
        #endregion

        #region reboot and hex upload over the service port
        /// <summary>Runs an action on the service port (the reader paused), then goes back to the main port.</summary>
        private bool OnServicePort(Func<bool> action)
        {
            if (!CommHandler.CanOpenServicePort)
            {
                CommHandler.OpenServicePort(); // says why not
                return false;
            }
            // Pausing first keeps both background loops off the link while it moves between ports.
            readerPaused = true;
            try
            {
                CommHandler.Disconnect();
                if (!CommHandler.OpenServicePort())
                    return false;
                // Old boot answers are dropped, so the action sees only answers to its own
                // messages.
                lock (bootLock)
                    bootAnswers.Clear();
                return action();
            }
            finally
            {
                // Runs on every path, including failure, a throw or an early return, so the main
                // port comes back and the loops resume.
                CommHandler.Disconnect();
                CommHandler.OpenMainPort();
                readerPaused = false;
            }
        }

        /// <summary>Sends a boot message and waits for the board's boot answer (T_BOOT_RESP first).</summary>
        private byte[] Boot(T_BOOT_TYPES message, byte[] data)
        {
            // Cleared so an answer left over from an earlier message cannot be taken for this one.
            lock (bootLock)
                bootAnswers.Clear();
            CommHandler.SendData((byte)T_SIGNAL.C_BOOT, (byte)message, data);
            DateTime end = DateTime.Now.AddSeconds(5);
            while (DateTime.Now < end)
            {
                // While the reader is paused, this thread reads the link itself, and Decode queues
                // the C_BOOT packets.
                foreach (BaseboardPacket packet in CommHandler.GetData())
                    Decode(packet);
                lock (bootLock)
                {
                    // Only the first queued answer is taken, and its Data is returned.
                    if (bootAnswers.Count > 0)
                        return bootAnswers.Dequeue().Data;
                }
            }
            // Null after five seconds without an answer.
            return null;
        }

        private bool BootOk(T_BOOT_TYPES message, byte[] data)
        {
            byte[] answer = Boot(message, data);
            // True only when the first byte of the answer is BOOT_RESP_SUCCESS; no answer or an
            // empty one gives false.
            return answer != null && answer.Length > 0 && answer[0] == (byte)T_BOOT_RESP.BOOT_RESP_SUCCESS;
        }

        public bool RebootBoard()
        {
            // Logs PASS only when the board answered the reboot message with success.
            bool ok = OnServicePort(() => BootOk(T_BOOT_TYPES.M_BASE_B_REBOOT, new byte[0]));
            Log("Reboot board: " + (ok ? "PASS" : "FAIL"));
            return ok;
        }

        /// <summary>Flashes a PIC24 hex file into the base board: enter boot, erase, one row at a time, the CRC, exit.</summary>
        public bool UploadHex(string path)
        {
            iHexConv hex = new iHexConv(path);
            ArrayList rows = hex.makePIC24Hrows();
            // An empty row list fails without touching the service port.
            bool ok = rows.Count > 0 && OnServicePort(() =>
            {
                if (!BootOk(T_BOOT_TYPES.M_BASE_B_ENTER_BOOT, new byte[0]) || !BootOk(T_BOOT_TYPES.M_BASE_B_ERASE_FLASH, new byte[0]))
                    return false;
                foreach (byte[] row in rows)
                {
                    byte[] answer;
                    // The row is sent again as long as the board asks for a retransmit; any other
                    // answer, or none, ends the loop.
                    do
                    {
                        answer = Boot(T_BOOT_TYPES.M_BASE_B_PROG_DATA, row);
                    } while (answer != null && answer.Length > 0 && answer[0] == (byte)T_BOOT_RESP.BOOT_RESP_REQ_RETRANSMIT);
                    // Anything other than success, including no answer, stops the upload.
                    if (answer == null || answer[0] != (byte)T_BOOT_RESP.BOOT_RESP_SUCCESS)
                        return false;
                }
                ushort crc = hex.getDataCRC();
                // The exit message carries the hex file's CRC, high byte first: 0xBEEF goes as
                // {0xBE, 0xEF}.
                return BootOk(T_BOOT_TYPES.M_BASE_B_EXIT_BOOT, new byte[] { (byte)(crc >> 8), (byte)crc });
            });
            Log("Upload " + System.IO.Path.GetFileName(path) + " (" + rows.Count + " rows): " + (ok ? "PASS" : "FAIL"));
            return ok;
        }
        #endregion

        #region manikin functions
        /// <summary>
        /// Asks the board which functions the manikin has and shows them as check boxes, one column a board;
        /// Set sends the checked functions to the board.
        /// </summary>
        public Form ShowManikinFunctions()
        {
            // Cleared so only a new answer ends the wait.
            ManikinFunctions = null;
            Request(T_SIGNAL.C_MANIKIN_FUNCTIONS, (byte)T_MANIKIN_FUNCTIONS.M_GET_MANIKIN_FUNCTIONS);
            DateTime end = DateTime.Now.AddSeconds(5);
            // Waits up to five seconds, polling the property Decode sets.
            while (ManikinFunctions == null && DateTime.Now < end)
                Thread.Sleep(50);
            cManFuncs functions = ManikinFunctions;
            if (functions == null)
            {
                Log("Manikin functions: no answer");
                return null;
            }
            Form window = new Form { Text = "Manikin functions", ClientSize = new Size(760, 460), StartPosition = FormStartPosition.CenterParent };
            FlowLayoutPanel columns = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            List<Action> take = new List<Action>();
            // Columns appear in this order: base, head, IV, valve, leg; each reads its board
            // object by reflection.
            foreach (object board in new object[] { functions.manFuncsBaseBoard, functions.manFuncsHeadBoard, functions.manFuncsIVBoard, functions.manFuncsValveBoard, functions.manFuncsLegBoard })
            {
                FlowLayoutPanel column = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
                // The heading is the board object's type name without its leading "cManFuncs".
                column.Controls.Add(new Label { Text = board.GetType().Name.Substring("cManFuncs".Length), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                foreach (System.Reflection.FieldInfo field in board.GetType().GetFields())
                {
                    // the has... flags; another byte (the left popliteal pulse's configuration) is sent back as read
                    if (field.FieldType != typeof(byte) || !field.Name.StartsWith("has"))
                        continue;
                    // Each check box's closure below holds its own field and board.
                    System.Reflection.FieldInfo flag = field;
                    object owner = board;
                    // The box text is the field name without "has"; the box is checked when the
                    // byte is non-zero.
                    CheckBox box = new CheckBox { Name = flag.Name, Text = flag.Name.Substring(3), AutoSize = true, Checked = (byte)flag.GetValue(owner) != 0 };
                    // Nothing changes until Set; each action then writes its box back into the
                    // board object as 1 or 0.
                    take.Add(() => flag.SetValue(owner, (byte)(box.Checked ? 1 : 0)));
                    column.Controls.Add(box);
                }
                columns.Controls.Add(column);
            }
            Button set = new Button { Text = "Set", Dock = DockStyle.Bottom };
            set.Click += (sender, e) => Catch("Set manikin functions", () =>
            {
                // Writes the boxes into the shown functions object before it is serialized, so
                // each Set sends the current state of every box.
                take.ForEach(action => action());
                bool sent = Request(T_SIGNAL.C_MANIKIN_FUNCTIONS, (byte)T_MANIKIN_FUNCTIONS.M_SET_MANIKIN_FUNCTIONS, functions.Serialize());
                Log(sent ? "Manikin functions set" : "Manikin functions not set: the board link did not send them");
            });
            window.Controls.Add(columns);
            window.Controls.Add(set);
            // Modeless: the method returns the window at once, or null when the board did not
            // answer.
            window.Show(this);
            return window;
        }
        #endregion
    }
}
