using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BaseBoardTest;
using LANVIVIA_BaseBoard_Test;
using ManikinFunctions;
using ManikinUpdateClient;
using Xunit;

/// <summary>
/// The base-board test program as a person runs it: the board stand-in on loopback, taking the
/// readings the test "operator" types at its console, and FrmMain on a window thread of its own,
/// whose prompts the operator answers.
/// </summary>
public class BaseBoardRig : IDisposable
{
    public ProgramRun Board;
    /// <summary>
    /// Every message box the prompter answered, as "caption: text". It is filled on the prompter
    /// thread while tests read and clear it, hence the lock around every use.
    /// </summary>
    public readonly List<string> Prompts = new List<string>();
    /// <summary>
    /// The start mode of the running program. Restart sets it to null, so the next Use never
    /// matches and launches anew.
    /// </summary>
    string mode;
    Thread ui;
    readonly Thread prompter;
    /// <summary>
    /// Set by Dispose on the test thread and polled by the prompter thread, hence volatile.
    /// </summary>
    volatile bool stopping;
    /// <summary>
    /// Forms already answered. A dialog stays in OpenForms until it closes, so without this it
    /// would be clicked on every 50 ms poll; only the prompter thread touches the set.
    /// </summary>
    readonly HashSet<Form> handled = new HashSet<Form>();

    /// <summary>The operator: given a prompt's caption and text, does what it asks (typing at the board) and names the button.</summary>
    public Func<string, string, string> Operator = (caption, text) => text.Contains("Did test pass") ? "Yes" : "OK";
    /// <summary>
    /// Offered every other unanswered form. Returning true marks the form handled; false leaves it
    /// to be offered again on the next poll.
    /// </summary>
    public Func<Form, bool> FormOperator = form => false;
    /// <summary>The button the operator presses in the connect dialog (after typing 127.0.0.1).</summary>
    public string ConnectWith = "btnConnect";

    public BaseBoardRig()
    {
        StartBoard();
        prompter = new Thread(Prompter) { IsBackground = true };
        prompter.Start();
    }

    /// <summary>Starts the board stand-in (again, after a test has taken the board away).</summary>
    public void StartBoard()
    {
        string folder = Path.Combine(Path.GetTempPath(), "baseboard-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Board = new ProgramRun(Path.Combine(ProgramRun.Bin, "BaseBoardStandIn.exe"), folder);
        Assert.True(Board.WaitFor("Base board stand-in"));
    }

    /// <summary>
    /// Always the latest FrmMain, so it points at a new window after each launch.
    /// </summary>
    public FrmMain Main => FrmMain.Instance;

    /// <summary>Starts the program in the given mode (-som or -sdk), unless it already runs so.</summary>
    public FrmMain Use(string startMode)
    {
        // A running program is reused only if it has the same mode and its window thread is still
        // alive. For example, Use("-som") twice returns the same window, while a later Use("-sdk")
        // closes it and launches anew.
        if (mode == startMode && ui.IsAlive)
            return Main;
        FrmMain before = FrmMain.Instance;
        Launch(startMode);
        // Up to 20 s for a window other than the one before, with its handle created, shown, and
        // with a non-empty title. Comparing against before keeps the closed window from passing
        // the check.
        Assert.True(Wait.Until(() => FrmMain.Instance != before && FrmMain.Instance.IsHandleCreated && FrmMain.Instance.Visible && FrmMain.Instance.Text != "", 20000));
        return Main;
    }

    /// <summary>Starts the program as Program.Main does (after closing one that runs), on a window thread that ends when the program does.</summary>
    public Thread Launch(string startMode)
    {
        if (ui != null && ui.IsAlive)
        {
            FrmMain old = Main;
            // Close has to run on the form's own thread; Invoke waits for it. The Join then gives
            // Application.Run up to 5 s to return.
            old.Invoke(new Action(old.Close));
            ui.Join(5000);
            old.CommHandler.Disconnect(); // as the program's end would: nothing is left on its link to the board
        }
        mode = startMode;
        // Set before the new FrmMain is constructed on the window thread, so that run starts in
        // the requested mode.
        CommHandlerFactory.CreateCommHandlerConfiguration = startMode == "-som" ? CommHandlerFactory.Configuration.ForceRunningOnSOM : CommHandlerFactory.Configuration.ForceRunningOnSDK;
        // Each launch gets its own message loop. Application.Run returns when the form closes,
        // which ends this thread; CancelInTheConnectDialogEndsTheProgram relies on that by joining
        // it.
        ui = new Thread(() => Application.Run(new FrmMain()));
        // Windows Forms windows and their dialogs need a single-threaded apartment.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        return ui;
    }

    /// <summary>The next Use starts the program anew.</summary>
    public void Restart()
    {
        mode = null;
    }

    /// <summary>
    /// Control.Invoke runs the delegate on the window thread and hands back its result, cast here
    /// to T; an exception thrown there reaches the calling test thread.
    /// </summary>
    public T OnWindowThread<T>(Func<T> action) => (T)Main.Invoke(action);

    /// <summary>
    /// The test thread blocks in Invoke for the whole run, while the prompter thread answers the
    /// dialogs RunTest opens, and RunTest's DialogResult is returned.
    /// </summary>
    public DialogResult Run(string test) => OnWindowThread(() => Main.RunTest(test));

    /// <summary>Types at the board and waits for the program to have read it.</summary>
    public void Type(string command, int settle = 700)
    {
        Board.Type(command);
        // The wait is a fixed time, not a check, so the reading must reach the program within
        // settle milliseconds (700 by default).
        Thread.Sleep(settle);
    }

    void Prompter()
    {
        while (!stopping)
        {
            // Forms are polled every 50 ms.
            Thread.Sleep(50);
            Form[] forms;
            // OpenForms is read from this thread while the window thread opens and closes forms. A
            // change during the copy throws InvalidOperationException, and the poll is simply
            // retried.
            try { forms = Application.OpenForms.Cast<Form>().ToArray(); } catch (InvalidOperationException) { continue; }
            foreach (Form form in forms)
            {
                // BeginInvoke needs a window handle, so a form still being created waits for a
                // later poll.
                if (handled.Contains(form) || !form.IsHandleCreated)
                    continue;
                if (form is frmConnect)
                {
                    handled.Add(form);
                    // The button is read now, when the dialog is first seen, so a later change of
                    // ConnectWith cannot alter a click already queued.
                    string button = ConnectWith;
                    // BeginInvoke queues the typing and click on the dialog's thread without
                    // making the prompter wait for it.
                    form.BeginInvoke(new Action(() => { form.Controls["cboIPaddress"].Text = "127.0.0.1"; ((Button)form.Controls[button]).PerformClick(); }));
                }
                else if (form.GetType().Name == "MessageBoxForm")
                {
                    handled.Add(form);
                    // The message text is read through reflection from the form's non-public field
                    // msgbox_text.
                    string text = (string)form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
                    lock (Prompts) Prompts.Add(form.Text + ": " + text);
                    // The operator runs on the prompter thread and may type and sleep before
                    // naming a button. No other form is answered meanwhile.
                    string button = Operator(form.Text, text);
                    // Mnemonic ampersands are stripped before comparing, so "&Yes" matches "Yes".
                    // If no button matches, First throws on the window thread.
                    form.BeginInvoke(new Action(() => form.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick()));
                }
                else if (FormOperator(form))
                    handled.Add(form);
            }
        }
    }

    public void Dispose()
    {
        stopping = true;
        if (ui != null && ui.IsAlive)
            Main.Invoke(new Action(Main.Close));
        Board.Dispose();
    }
}

/// <summary>
/// One BaseBoardRig serves every test of this collection. xUnit runs a collection's tests one after
/// another, so they share the program and the board in turn.
/// </summary>
[CollectionDefinition("BaseBoard")]
public class BaseBoardCollection : ICollectionFixture<BaseBoardRig> { }

[Collection("BaseBoard")]
public class BaseBoardTests
{
    readonly BaseBoardRig rig;

    /// <summary>
    /// xUnit creates a new instance for every test, so this constructor undoes the operator, form
    /// operator and prompts the previous test left behind.
    /// </summary>
    public BaseBoardTests(BaseBoardRig rig)
    {
        this.rig = rig;
        rig.Operator = (caption, text) => text.Contains("Did test pass") ? "Yes" : "OK";
        rig.FormOperator = form => false;
        lock (rig.Prompts) rig.Prompts.Clear();
    }

    /// <summary>The operator's script: prompt text → what is typed at the board before (>) or after (<) the button.</summary>
    void Script(string answer, params string[] steps)
    {
        // Each step has the form "prompt text|>typed" or "prompt text|<typed". For every step
        // whose part before '|' appears in the prompt, '>' types and settles before the button is
        // returned. '<' types 300 ms later on the thread pool, after the button is pressed, for
        // readings the program waits for once the prompt closes. Several steps may match one
        // prompt, and they run in order. Only "Did test pass" prompts get the given answer; all
        // others get OK. A step without '|' throws at parts[1].
        rig.Operator = (caption, text) =>
        {
            foreach (string step in steps)
            {
                string[] parts = step.Split('|');
                if (!text.Contains(parts[0]))
                    continue;
                // Substring(1) drops the '>' or '<' marker. For example, "Apply 100 mmHg|>cuff
                // 100" types "cuff 100".
                if (parts[1].StartsWith(">"))
                    rig.Type(parts[1].Substring(1));
                else
                    ThreadPool.QueueUserWorkItem(s => { Thread.Sleep(300); rig.Board.Type(parts[1].Substring(1)); });
            }
            return text.Contains("Did test pass") ? answer : "OK";
        };
    }

    DialogResult Test(string name, string mode = "-som")
    {
        // Reuses the running program if its mode matches, otherwise launches one.
        rig.Use(mode);
        return rig.Run(name);
    }

    void Passes(string name)
    {
        // Cleared first, so a failure message lists only this run's prompts.
        lock (rig.Prompts) rig.Prompts.Clear();
        Assert.True(Test(name) == DialogResult.Yes, name + " failed; prompts:\n" + string.Join("\n", rig.Prompts));
    }

    [Fact]
    public void ConnectsInBothModes()
    {
        // The -sdk program is closed when -som is asked for, because the modes differ. Each
        // window's title names how it is connected.
        Assert.Equal("LANVIVIA BaseBoard Test - Connected through manikin server application", rig.Use("-sdk").Text);
        Assert.Equal("LANVIVIA BaseBoard Test - Connected to manikin baseboard", rig.Use("-som").Text);
        Assert.True(rig.Board.Printed("host connected on port 5000"));
    }

    [Fact]
    public void SomLoginReportsTheConnectionMade()
    {
        rig.Use("-som");
        Assert.True(rig.OnWindowThread(() =>
        {
            // A second SOM handler, made on the window thread, must log in while the program's own
            // link is open; it is disconnected before its result is returned.
            CommHandlerSOM second = new CommHandlerSOM();
            bool loggedIn = second.Login();
            second.Disconnect();
            return loggedIn;
        }));
    }

    [Fact]
    public void VersionsAreReadFromTheBoards()
    {
        Passes("Versions");
        // The version figures must appear in the prompt, with the tabs the program writes between
        // label and value.
        Assert.Contains(rig.Prompts, p => p.Contains("HW ver: \t\t1.0") && p.Contains("FPGA ver: \t4.2") && p.Contains("SW ver: \t\t3.1"));
        // With no steps, only the final question gets the answer, so "No" must turn the run into a
        // failure.
        Script("No");
        Assert.Equal(DialogResult.No, Test("Versions"));
    }

    [Fact]
    public void OperatorJudgedTestsPassOnYesAndFailOnNo()
    {
        foreach (string test in new[] { "ECG", "Eye position", "Eye blink", "Convulsion", "Head bladders", "Sound types", "Sounds" })
        {
            Script("Yes");
            Assert.Equal(DialogResult.Yes, Test(test));
        }
        // The two data bytes 01-40 read as 0x0140, which is 1 × 256 + 64 = 320.
        Assert.True(rig.Board.Printed("host set class 0x08 msg 0x01 #1 = 01-40")); // HR 320 reached the board
        Assert.True(rig.Board.Printed("host set class 0x05 msg 0x05 #2")); // both eyes blink
        // the sound checks leave every speaker they turned up muted: the rate checks' lung (0x0C) and heart (0x19) speakers too
        foreach (string volume in new[] { "host set class 0x03 msg 0x0C ", "host set class 0x03 msg 0x19 " })
            Assert.True(Wait.Until(() => { lock (rig.Board.Output) return rig.Board.Output.Last(l => l.StartsWith(volume)) == volume + "= 00"; }), volume);
        Script("No");
        Assert.Equal(DialogResult.No, Test("Convulsion"));
    }

    [Fact]
    public void BloodPressureIsMeasuredAtTheCuff()
    {
        // At each prompt the cuff pressure is typed before OK. In the second run, 60 instead of
        // 100 at the first step fails, and the program reports the value it read.
        Script("Yes", "Apply 100 mmHg|>cuff 100", "first heard|>cuff 120", "just is disappearing|>cuff 160");
        Passes("BP");
        Script("Yes", "Apply 100 mmHg|>cuff 60", "first heard|>cuff 120", "just is disappearing|>cuff 160");
        Assert.Equal(DialogResult.No, Test("BP"));
        Assert.Contains(rig.Prompts, p => p.Contains("Value was:60"));
    }

    [Fact]
    public void CompressionsAndThump()
    {
        // '<' because the program reads compressions and the thump only after the prompt closes. A
        // stroke typed as 40 instead of 60 fails.
        Script("Yes", "full compression stroke|<compress 60", "Precordial thump|<thump");
        Passes("Compressions");
        Script("Yes", "full compression stroke|<compress 40", "Precordial thump|<thump");
        Assert.Equal(DialogResult.No, Test("Compressions"));
    }

    [Fact]
    public void BatteriesReportAndCharge()
    {
        // These step texts are matched against the caption, which Wrap below puts in front of the
        // text. Wrap is applied after Script, because Script replaces the operator. A charge
        // reading of 600 550 passes; 600 100 fails.
        Script("Yes", "Battery test - Communication|>battery 1 80 300 1 75 280", "Battery test - Charging|>current 600 550");
        rig.Operator = Wrap(rig.Operator);
        Passes("Battery");
        Script("Yes", "Battery test - Communication|>battery 1 80 300 1 75 280", "Battery test - Charging|>current 600 100");
        rig.Operator = Wrap(rig.Operator);
        Assert.Equal(DialogResult.No, Test("Battery"));
    }

    /// <summary>The battery prompts are told apart by their caption: the script sees caption and text.</summary>
    Func<string, string, string> Wrap(Func<string, string, string> inner) => (caption, text) => inner(caption, caption + " " + text);

    [Fact]
    public void DefibrillationAndPacing()
    {
        // The failing run changes only the first shock, from mono to bi.
        Script("Yes", "10J monophasic|<shock 10 mono", "200J monophasic|<shock 200 mono", "50mA pacing|<pace 50", "70mA pacing|<pace 70");
        Passes("Defib/Pacing");
        Script("Yes", "10J monophasic|<shock 10 bi", "200J monophasic|<shock 200 mono", "50mA pacing|<pace 50", "70mA pacing|<pace 70");
        Assert.Equal(DialogResult.No, Test("Defib/Pacing"));
    }

    [Fact]
    public void RfidTagsAreCounted()
    {
        // One step per prompt: tags added one to three on the arm, removed, then the same on the
        // head.
        string[] good = { "1 RFID tag on the arm|>armtags 1", "2 RFID tags on the arm|>armtags 2", "3 RFID tags on the arm|>armtags 3", "all tags from the arm|>armtags 0",
                          "1 RFID tag on the head|>headtags 1", "2 RFID tags on the head|>headtags 2", "3 RFID tags on the head|>headtags 3", "all tags from the head|>headtags 0" };
        Script("Yes", good);
        Passes("RFID");
        // Reporting 1 head tag where 2 are asked for must fail the run.
        Script("Yes", good.Select(s => s.Replace("headtags 2", "headtags 1")).ToArray());
        Assert.Equal(DialogResult.No, Test("RFID"));
    }

    [Fact]
    public void HeadFunctionsReadNeckAndJaw()
    {
        // The jaw is released before each run, so "Apply jaw thrust" starts from jaw 0.
        rig.Type("jaw 0");
        Script("Yes", "as much forward|>neck 95", "as much backwards|>neck 5", "Apply jaw thrust|>jaw 1");
        Passes("Head functions");
        rig.Type("jaw 0");
        // A neck reading of 60 instead of 95 at the forward prompt fails.
        Script("Yes", "as much forward|>neck 60", "as much backwards|>neck 5", "Apply jaw thrust|>jaw 1");
        Assert.Equal(DialogResult.No, Test("Head functions"));
        rig.Type("jaw 2"); // the released jaw reads other than 0
        Script("Yes", "as much forward|>neck 95", "as much backwards|>neck 5", "Apply jaw thrust|>jaw 1");
        Assert.Equal(DialogResult.No, Test("Head functions"));
    }

    [Fact]
    public void PupilsFollowTheLight()
    {
        // Both readings are put back to 1000 1000 before each run. The failing run gives 2500
        // instead of 4000 for the left eye.
        rig.Type("light 1000 1000");
        Script("Yes", "direct light in the left eye|>light 4000 1000", "direct light in the right eye|>light 1000 4000", "Remove light|>light 1000 1000");
        Passes("Eye pupil");
        rig.Type("light 1000 1000");
        Script("Yes", "direct light in the left eye|>light 2500 1000", "direct light in the right eye|>light 1000 4000", "Remove light|>light 1000 1000");
        Assert.Equal(DialogResult.No, Test("Eye pupil"));
    }

    [Fact]
    public void PulsesArePalpatedAtEachSite()
    {
        string[] sites = { "Left Carotid", "Right Carotid", "Left Radial", "Left Brachial", "Left Femoral", "Right Femoral", "Left Dorsalis", "Left Posterior tibial", "Left Popliteal", "Right Popliteal", "Right Dorsalis", "Right Posterior tibial", "Right Radial" };
        // Each step matches "on <site>", a line break, then the pulse-strength line, and types the
        // site lower-cased with hyphens. For example, "Left Posterior tibial" becomes "palpate
        // left-posterior-tibial".
        string[] script = sites.Select(s => "on " + s + "\nThe pulse strength shall be full|>palpate " + s.ToLower().Replace(' ', '-')).ToArray();
        // The "\n" is replaced with Environment.NewLine so the step matches the prompt's own line
        // break.
        Script("Yes", script.Select(s => s.Replace("\n", Environment.NewLine)).ToArray());
        Passes("Pulses");
        // the program has seen every site palpated: a second run fails on the first site, already palpated
        Assert.Equal(DialogResult.No, Test("Pulses"));
        Assert.Contains(rig.Prompts, p => p.Contains("Pulse is palpated"));
    }

    [Fact]
    public void VentilationFollowsTheAirwayRestriction()
    {
        // Lowering the first figure from 1200 to 800 fails the run.
        Script("Yes", "perform a full ventilation|<ventilate 1200 1200");
        Passes("Ventilation");
        Script("Yes", "perform a full ventilation|<ventilate 800 1200");
        Assert.Equal(DialogResult.No, Test("Ventilation"));
    }

    [Fact]
    public void FlowMeterMeasuresTheInjection()
    {
        rig.Restart(); // a link an earlier test left dead would take the meter's restart command (the SOM handler drops it and reconnects)
        Script("Yes", "Inject 20ml|>inject 20");
        Passes("Flow meter");
        Script("Yes", "Inject 20ml|>inject 15");
        Assert.Equal(DialogResult.No, Test("Flow meter"));
    }

    /// <summary>
    /// Claims only the BP-cuff dialog, pressing the given button. Every other form returns false
    /// and is offered again.
    /// </summary>
    bool ClickOn(Form form, string button)
    {
        if (!(form is frmCalBPcuff))
            return false;
        form.BeginInvoke(new Action(() => ((Button)form.Controls[button]).PerformClick()));
        return true;
    }

    [Fact]
    public void BpCuffIsCalibratedOpenToAirOrCancelled()
    {
        rig.Use("-som");
        // With the cuff at 0, calibration succeeds and the board confirms it.
        rig.Type("cuff 0");
        rig.FormOperator = form => ClickOn(form, "btnCalibrate");
        Assert.True(rig.OnWindowThread(() => rig.Main.CalibrateBPcuff()));
        Assert.True(rig.Board.Printed("cuff calibrated: ok"));
        rig.Type("cuff 40");
        // FormOperator still presses Calibrate, but with the cuff at 40 CalibrateBPcuff returns
        // false.
        Assert.False(rig.OnWindowThread(() => rig.Main.CalibrateBPcuff()));
        rig.FormOperator = form => ClickOn(form, "btnCancel");
        // Cancel also gives false, and the log's last line records it.
        Assert.False(rig.OnWindowThread(() => rig.Main.CalibrateBPcuff()));
        Assert.Contains("BP cuff calibration: cancelled", LastLogLine());
    }

    /// <summary>
    /// Writes the lines to a temporary .hex file with a unique name and returns its path; the file
    /// is not removed.
    /// </summary>
    internal static string HexFile(params string[] lines)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hex");
        File.WriteAllLines(path, lines);
        return path;
    }

    /// <summary>
    /// Builds an Intel HEX record: ':' then the count, the low 16 bits of the address, the type,
    /// the data and a checksum, all as two-digit hex. The checksum is the two's complement of the
    /// byte sum. Example: Record(0, 1) sums to 1, giving FF, so ":00000001FF". A sum that is a
    /// multiple of 256 gives (byte)256 = 00.
    /// </summary>
    internal static string Record(int address, int type, params byte[] data)
    {
        byte[] all = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type }.Concat(data).ToArray();
        return ":" + string.Concat(all.Select(b => b.ToString("X2"))) + ((byte)(256 - all.Sum(b => b) % 256)).ToString("X2");
    }

    internal static string[] Pic24Image(int lines)
    {
        // The image is an extended-address record 0000, then `lines` data records of 16 bytes at
        // 0x4000 + 16 × i, where byte b of record i is i + b, then an end record. For example, 40
        // lines end at address 0x427F.
        return new[] { Record(0, 4, 0, 0) }.Concat(Enumerable.Range(0, lines).Select(i => Record(0x4000 + 16 * i, 0, Enumerable.Range(0, 16).Select(b => (byte)(i + b)).ToArray()))).Concat(new[] { Record(0, 1) }).ToArray();
    }

    [Fact]
    public void BoardIsRebootedAndFlashedOverTheServicePort()
    {
        rig.Use("-som");
        // The reboot is asked for first, and its line from the board awaited, before the 40-line
        // image is uploaded.
        Assert.True(rig.OnWindowThread(() => rig.Main.RebootBoard()));
        Assert.True(rig.Board.WaitFor("board rebooting"));
        string image = HexFile(Pic24Image(40));
        Assert.True(rig.OnWindowThread(() => rig.Main.UploadHex(image)));
        Assert.True(rig.Board.WaitFor("bytes flashed, CRC ok"));
    }

    [Fact]
    public void HexConverterRefusesAnAddressRecordInsideARowAndTakesStartAddresses()
    {
        string[] image = Pic24Image(20);
        Assert.NotEmpty(new iHexConv(HexFile(image)).makePIC24Hrows());
        List<string> broken = image.ToList();
        // Index 5 falls after the header and four data records, so an address record lands before
        // the data at 0x4040; the converter must then return no rows.
        broken.Insert(5, Record(0, 4, 0, 0));
        Assert.Empty(new iHexConv(HexFile(broken.ToArray())).makePIC24Hrows());

        // Uses upper addresses 0x0800 and 0x0801, data 1 2 3 4 at 0 and 5 6 at 0x10, a
        // start-address record (type 5) and an end record.
        string stm = HexFile(Record(0, 4, 0x08, 0x00), Record(0, 0, 1, 2, 3, 4), Record(0, 4, 0x08, 0x01), Record(0x10, 0, 5, 6), Record(0, 5, 0x08, 0, 0, 0), Record(0, 1));
        ArrayList rows = new iHexConv(stm).makeSTM32rows(256);
        // Only the two data records make rows. Each row begins with its full 32-bit address,
        // 0x08000000 and 0x08010010, followed by the data; the start-address record adds none.
        Assert.Equal(2, rows.Count);
        Assert.Equal(new byte[] { 0x08, 0x00, 0x00, 0x00, 1, 2, 3, 4 }, (byte[])rows[0]);
        Assert.Equal(new byte[] { 0x08, 0x01, 0x00, 0x10, 5, 6 }, (byte[])rows[1]);

        // 32-byte records: refused for the 16-byte rows of the PIC24, taken whole for the STM32
        byte[] wide = Enumerable.Range(0, 32).Select(b => (byte)b).ToArray();
        Assert.Empty(new iHexConv(HexFile(Record(0, 4, 0, 0), Record(0x4000, 0, wide), Record(0, 1))).makePIC24Hrows());
        rows = new iHexConv(HexFile(Record(0, 4, 0x08, 0x00), Record(0, 0, wide), Record(0, 1))).makeSTM32rows(256);
        Assert.Equal(new byte[] { 0x08, 0x00, 0x00, 0x00 }.Concat(wide), rows.Cast<byte[]>().Single());
    }

    /// <summary>
    /// Looks in the first FlowLayoutPanel of the main window for the button with exactly this text.
    /// </summary>
    Button MainButton(string text) => rig.Main.Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<Button>().First(b => b.Text == text);

    /// <summary>The Manikin functions button pressed: the window it opens.</summary>
    Form OpenManikinFunctions() => rig.OnWindowThread(() => { MainButton("Manikin functions").PerformClick(); return Application.OpenForms.Cast<Form>().Last(f => f.Text == "Manikin functions"); });

    /// <summary>
    /// The first ListBox of the main window holds the program's log; this is its newest line.
    /// </summary>
    string LastLogLine() => rig.OnWindowThread(() => rig.Main.Controls.OfType<ListBox>().First().Items.Cast<string>().Last());

    [Fact]
    public void ManikinFunctionsAreReadFromTheBoardAndSet()
    {
        cManFuncs functions = new cManFuncs();
        functions.manFuncsValveBoard.hasFourPosResistance = 1;
        functions.manFuncsLegBoard.hasCompressor = 1;
        // A round trip through Serialize and DeSerialize must keep the flags set above and leave
        // the others at 0.
        cManFuncs copy = new cManFuncs().DeSerialize(functions.Serialize());
        Assert.Equal(functions.Serialize(), copy.Serialize());
        Assert.Equal(1, copy.manFuncsValveBoard.hasFourPosResistance);
        Assert.Equal(0, copy.manFuncsLegBoard.hasRightPoplitealPulses);

        rig.Use("-som");
        Func<Form, string, CheckBox> box = (window, name) => window.Controls.Find(name, true).OfType<CheckBox>().Single();
        Form shown = OpenManikinFunctions();
        rig.OnWindowThread(() =>
        {
            Assert.True(box(shown, "hasJawSensor").Checked);
            box(shown, "hasFourPosResistance").Checked = false; // byte 37
            box(shown, "hasCompressor").Checked = false; // byte 41
            shown.Controls.OfType<Button>().Single(b => b.Text == "Set").PerformClick();
            shown.Close();
            return 0;
        });
        // The expected 42 bytes as hex pairs joined by '-': 01 everywhere except bytes 37 and 41,
        // the two boxes cleared.
        string set = string.Join("-", Enumerable.Range(0, 42).Select(i => i == 37 || i == 41 ? "00" : "01"));
        Assert.True(rig.Board.WaitFor("manikin functions set: " + set));
        // "status" makes the board print the functions it holds. Reopening the window then shows
        // what was read back from the board.
        rig.Board.Type("status");
        Assert.True(rig.Board.WaitFor("manikin functions " + set));
        Form again = OpenManikinFunctions();
        Assert.False(rig.OnWindowThread(() => box(again, "hasCompressor").Checked));
        Assert.True(rig.OnWindowThread(() => box(again, "hasRightPostibPulses").Checked));
        rig.OnWindowThread(() => { again.Close(); return 0; });
    }

    [Fact]
    public void WithTheBoardAwayTheButtonsTellWhatStoppedAndTheProgramGoesOn()
    {
        try
        {
            rig.Restart();
            rig.Use("-som");
            Form window = OpenManikinFunctions();
            // The board goes away while the functions window is still open; Set is pressed only
            // once the program has seen the link drop.
            rig.Board.Dispose();
            Assert.True(Wait.Until(() => !rig.Main.CommHandler.Connected));
            rig.OnWindowThread(() => { window.Controls.OfType<Button>().Single(b => b.Text == "Set").PerformClick(); window.Close(); return 0; });
            // The SOM handler ends up with a log line rather than a prompt.
            Assert.EndsWith("Manikin functions not set: the board link did not send them", LastLogLine());

            // the SDK link throws while the board is away
            rig.StartBoard();
            rig.Restart();
            rig.Use("-sdk");
            window = OpenManikinFunctions();
            rig.Board.Dispose();
            Assert.True(Wait.Until(() => !rig.Main.CommHandler.Connected));
            // Presses Calibrate if the cuff dialog appears, so that step goes as far as the link
            // allows.
            rig.FormOperator = form => ClickOn(form, "btnCalibrate");
            lock (rig.Prompts) rig.Prompts.Clear();
            rig.OnWindowThread(() =>
            {
                MainButton("Manikin functions").PerformClick();
                window.Controls.OfType<Button>().Single(b => b.Text == "Set").PerformClick();
                MainButton("Calibrate BP cuff").PerformClick();
                return 0;
            });
            foreach (string stopped in new[] { "Manikin functions", "Set manikin functions", "Calibrate BP cuff" })
                Assert.Contains("LANVIVIA BaseBoard Test: " + stopped + " stopped: No connection to Main board.", rig.Prompts);
            // The window must still be shown after the three failed actions.
            Assert.True(rig.OnWindowThread(() => rig.Main.Visible));
        }
        finally
        {
            // Runs even when an assertion fails, so later tests find a board and launch a fresh
            // program.
            rig.StartBoard();
            rig.Restart();
        }
    }

    [Fact]
    public void EveryButtonShowsInTheWindow()
    {
        FrmMain main = rig.Use("-som");
        // Rectangle.Contains with a rectangle needs the whole button inside. Each button's bounds
        // are mapped through the screen into the main window's client coordinates.
        Button[] hidden = rig.OnWindowThread(() => MainButton("ECG").Parent.Controls.OfType<Button>()
            .Where(b => !main.ClientRectangle.Contains(main.RectangleToClient(b.Parent.RectangleToScreen(b.Bounds)))).ToArray());
        Assert.Empty(hidden);
    }

    [Fact]
    public void CancelInTheConnectDialogEndsTheProgram()
    {
        rig.ConnectWith = "btnCancel";
        try
        {
            // Launch returns the window thread. A join within 20 s means Application.Run returned
            // after Cancel, so the program ended.
            Assert.True(rig.Launch("-som").Join(20000));
        }
        finally
        {
            // Resets ConnectWith, and Restart makes the next Use launch anew.
            rig.ConnectWith = "btnConnect";
            rig.Restart();
        }
    }

    [Fact]
    public void LostSdkLinkShowsTheMessagesAndTheTestsRunAgain()
    {
        // Counts the board's "host connected" lines. The count taken before the launch lets the
        // wait below notice this run's new link.
        Func<int> links = () => { lock (rig.Board.Output) return rig.Board.Output.Count(line => line == "host connected on port 5000"); };
        int before = links();
        rig.Restart();
        rig.Use("-sdk");
        Assert.True(Wait.Until(() => links() > before)); // the board has taken the program's link
        // Messages windows already open are set aside, so only one opened by this run counts.
        Form[] earlier = Application.OpenForms.Cast<Form>().Where(f => f is Common.View.MessagesForm).ToArray(); // an earlier run's
        rig.Board.Type("unplug");
        Func<Form> window = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is Common.View.MessagesForm && !earlier.Contains(f));
        // Reads the list named "messages" in that window.
        Func<ListBox> messages = () => (ListBox)window().Controls["messages"];
        Assert.True(Wait.Until(() => window() != null));
        // The ListBox items are read on the window thread.
        Assert.True(Wait.Until(() => rig.OnWindowThread(() => messages().Items.Cast<string>().Any(m => m.Contains("The connection to the manikin was lost.")))));
        Assert.True(Wait.Until(() => rig.Main.CommHandler.Connected)); // the program logs in again
        Script("Yes", "Inject 20ml|>inject 20");
        lock (rig.Prompts) rig.Prompts.Clear();
        // After the program logs in again, an SDK-mode flow-meter run has to pass; any failure
        // lists the prompts.
        Assert.True(Test("Flow meter", "-sdk") == DialogResult.Yes, string.Join("\n", rig.Prompts));
        rig.Restart();
    }
}

/// <summary>The program's link to the board, against a board of the test's own on another loopback address.</summary>
public class BaseBoardLinkTests
{
    [Fact]
    public void AFrameThatComesInTwoReadsIsReadWhole()
    {
        System.Net.Sockets.TcpListener board = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse("127.0.0.3"), 5000);
        board.Start();
        try
        {
            CommHandlerSOM link = new CommHandlerSOM { IPAddress = System.Net.IPAddress.Parse("127.0.0.3") };
            Assert.True(link.OpenMainPort());
            using (System.Net.Sockets.TcpClient client = board.AcceptTcpClient())
            {
                // one packet (class 0x0A, message 0x01, data 1 2 3) in a frame of 14 bytes, sent as 5 and 9
                byte[] frame = { 0, 14, 0, 3, 1, 0, 0, 0x0A, 0x01, 1, 2, 3, 0, 14 };
                client.GetStream().Write(frame, 0, 5);
                // The rest of the frame is sent 500 ms later from another thread, so GetData has
                // to wait across two reads to return a single packet.
                new Thread(() => { Thread.Sleep(500); client.GetStream().Write(frame, 5, 9); }).Start();
                var packet = Assert.Single(link.GetData());
                Assert.Equal(0x0A, packet.ClassId);
                Assert.Equal(new byte[] { 1, 2, 3 }, packet.Data);
                link.Disconnect();
            }
        }
        finally
        {
            board.Stop();
        }
    }
}
