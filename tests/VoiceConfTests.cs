/*
 * Integration tests that drive running voice-conference stations. Station A lives in this process
 * on an STA window thread; station B, and in some tests C or D, runs as a separate program. Every
 * test shares VoiceConfRig through the xUnit collection fixture, so the WAV files, config
 * overrides, second process and window are built only once. Each test's constructor then resets
 * routing, manikin and link-box state. PipeController attaches to a station's named pipe, sends a
 * packet and waits for its reply. UI work always goes through rig.On, while a background loop
 * answers dialogs and message boxes as they appear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MyVoiceConfTest;
using VoiceConf;
using Xunit;

/// <summary>
/// Station A of the voice conference runs in this process on a window thread of its own (so that its
/// windows and engine can be looked at); station B, a manikin, runs as a second instance of the program.
/// </summary>
public class VoiceConfRig : IDisposable
{
    /// <summary>
    /// Static, so tests can build paths without the rig instance. The GUID in "N" format (32 hex
    /// digits, no dashes) gives each run its own folder.
    /// </summary>
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "voiceconf-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// A 3 s tone. It is the microphone input of both stations and the long file in the pause test.
    /// </summary>
    public readonly string Tone = Path.Combine(Folder, "tone.wav");
    /// <summary>
    /// A 0.8 s tone, for tests that need playback to finish quickly.
    /// </summary>
    public readonly string Short = Path.Combine(Folder, "short.wav");
    /// <summary>
    /// Assigned on the window thread. Other threads use it only after the constructor has seen the
    /// form created and visible.
    /// </summary>
    public VoiceConferenceForm Main;
    public ProgramRun StationB;
    /// <summary>
    /// Text of every message box the background loop has answered. Both that loop and the tests
    /// lock on this list itself.
    /// </summary>
    public readonly List<string> Prompts = new List<string>();
    readonly Thread ui;
    /// <summary>
    /// volatile so the polling loop sees the write made by Dispose on another thread.
    /// </summary>
    volatile bool stopping;

    public VoiceConfRig()
    {
        // Every file and log of the run goes under Folder, so it must exist before the WAVs are
        // written and before station B starts.
        Directory.CreateDirectory(Folder);
        // At 8000 Hz, 3.0 s gives 24000 samples (48000 data bytes) and 0.8 s gives 6400 samples
        // (12800 bytes).
        Wav(Tone, 3.0, 8000);
        Wav(Short, 0.8, 8000);
        // Set before the window thread starts, so station A comes up on port 15300 with pipes vcaA
        // and vcaALive. The tests later address station A by these values.
        ConfigManager.SetOverrides(new[] { "LocalName=stationa", "VoicePort=15300", "FilePipeName=vcaA", "LivePipeName=vcaALive", "MicrophoneWav=" + Tone });
        // Station B gets its own port and pipe names, so both stations run side by side. The
        // trailing pair points TMPDIR at Folder, which is where StationBLog reads its log files.
        StationB = new ProgramRun(Path.Combine(ProgramRun.Bin, "MyVoiceConfTest.exe") + " LocalName=stationb VoicePort=15301 FilePipeName=vcaB LivePipeName=vcaBLive IsManikin=true MicrophoneWav=" + Tone, Folder, "TMPDIR", Folder); // its log of its own
        // Started before the window exists; tests later push key events through
        // KeyboardListener.Raise.
        KeyboardListener.Start();
        // The form gets its own message loop, so tests can block on Invoke without stalling it.
        ui = new Thread(() => { Main = new VoiceConferenceForm(); Application.Run(Main); });
        // Windows Forms needs a single-threaded apartment, and the apartment must be set before
        // Start.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        // Control.Invoke needs a window handle, so nothing may call On until the handle exists. Up
        // to 20 s are allowed for start-up.
        Assert.True(Wait.Until(() => Main != null && Main.IsHandleCreated && Main.Visible, 20000));
        // A background thread, so it never keeps the test process alive.
        new Thread(AnswerPrompts) { IsBackground = true }.Start();
    }

    /// <summary>A 16-bit mono PCM WAV of a 440 Hz tone.</summary>
    public static void Wav(string path, double seconds, int rate)
    {
        // The count is truncated, so a fractional sample is dropped.
        int samples = (int)(seconds * rate);
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            // The RIFF size is the data bytes plus 36: the 4-byte "WAVE" tag, the 24-byte fmt
            // chunk and the 8-byte data header. For the 3 s tone that is 48036. BinaryWriter
            // writes each ASCII char as one byte.
            w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray());
            // fmt chunk of 16 bytes: format 1 (PCM), 1 channel, the sample rate, byte rate rate*2
            // (16000 at 8000 Hz), block align 2, and 16 bits per sample.
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            // Data chunk length in bytes, two per mono 16-bit sample.
            w.Write("data".ToCharArray()); w.Write(samples * 2);
            // Amplitude 8000 of a possible 32767, so the tone never clips.
            for (int i = 0; i < samples; i++)
                w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
        }
    }

    /// <summary>What the operator does with a dialog when it opens (true: done with it).</summary>
    public Func<Form, bool> FormOperator = form => false;

    /// <summary>
    /// Polls every 100 ms. Ordinary dialogs are offered to FormOperator on every pass until it
    /// returns true, so a dialog it declines is offered again later. Message boxes are recorded and
    /// confirmed exactly once.
    /// </summary>
    void AnswerPrompts()
    {
        // Used only on this thread, so it needs no lock.
        HashSet<Form> seen = new HashSet<Form>();
        while (!stopping)
        {
            Thread.Sleep(100);
            Form[] forms;
            // OpenForms can change under the enumeration while another thread opens or closes a
            // window. That pass is then skipped and retried.
            try { forms = Application.OpenForms.Cast<Form>().ToArray(); } catch (InvalidOperationException) { continue; }
            // Message boxes are left out here because the second loop handles them.
            foreach (Form form in forms.Where(f => f.GetType().Name != "MessageBoxForm" && f.IsHandleCreated && !seen.Contains(f)))
            {
                if (FormOperator(form))
                    seen.Add(form);
            }
            // HashSet.Add returns false for a box already handled, so each box is taken once.
            foreach (Form form in forms.Where(f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && seen.Add(f)))
            {
                // The box's text is read from its non-public msgbox_text field, so tests can
                // assert on the prompt shown.
                string text = (string)form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
                lock (Prompts) Prompts.Add(text);
                // The click is posted with BeginInvoke, so it runs on the box's own thread.
                // Mnemonic ampersands are stripped before matching "OK" or "Yes".
                form.BeginInvoke(new Action(() => form.Controls.OfType<Button>().First(b => new[] { "OK", "Yes" }.Contains(b.Text.Replace("&", ""))).PerformClick()));
            }
        }
    }

    /// <summary>
    /// Runs the function on the window thread, blocks until it returns, and casts the boxed result.
    /// Every read or write of controls goes through here.
    /// </summary>
    public T On<T>(Func<T> action) => (T)Main.Invoke(action);
    public void On(Action action) => Main.Invoke(action);

    /// <summary>
    /// Returns null when no channel window has that name, which is why tests poll it.
    /// </summary>
    public ChannelForm Channel(string name) => On(() => Main.MdiChildren.OfType<ChannelForm>().FirstOrDefault(c => c.getChannelName() == name));

    /// <summary>Station B's log lines (its ClientWarningManager log file).</summary>
    public string StationBLog()
    {
        // The files are under Folder because station B was started with TMPDIR set to it.
        string folder = Path.Combine(Folder, "Zalrevel Simulation", "ClientLogs");
        // A file still being written can throw IOException. It is read as empty, so a polling
        // caller simply tries again. All VC_ files are joined, so a search covers every one.
        return string.Join("\n", Directory.GetFiles(folder, "VC_*").Select(f => { try { return File.ReadAllText(f); } catch (IOException) { return ""; } }));
    }

    public void Dispose()
    {
        // Stops the answering loop first, so it does not touch forms that are closing.
        stopping = true;
        StationB.Dispose();
        // Close must run on the form's own thread. It ends Application.Run, which lets the thread
        // finish.
        Main.Invoke(new Action(Main.Close));
        // Waits at most 10 s, so a hung window cannot stall the whole run.
        ui.Join(10000);
    }
}

/// <summary>A controller on one of a station's pipes, collecting what the station sends.</summary>
public class PipeController : IDisposable
{
    public readonly MessagePipe Pipe;
    /// <summary>
    /// Filled on the pipe's callback thread and read by WaitFor, so every access locks the list.
    /// </summary>
    public readonly List<PipeMessagePacket> Received = new List<PipeMessagePacket>();

    public PipeController(string name)
    {
        // The local named-pipe prefix. WhenListening relies on this constructor throwing while the
        // station's pipe does not exist yet.
        Pipe = new MessagePipe(@"\\.\pipe\" + name, false);
        // Every incoming packet is kept, so replies and unrequested notices can be looked up later
        // in any order.
        Pipe.MessageReceived += (server, client, message) => { lock (Received) Received.Add(message); };
    }

    /// <summary>Connects as soon as the station's pipe listens.</summary>
    public static PipeController WhenListening(string name)
    {
        PipeController control = null;
        // Retries for up to 20 s, treating any exception as "not listening yet".
        Assert.True(Wait.Until(() => { try { control = new PipeController(name); return true; } catch (Exception) { return false; } }, 20000));
        return control;
    }

    /// <summary>
    /// Returns the first packet that matches, or null after the timeout. Tests use the null to show
    /// that something did not arrive.
    /// </summary>
    public PipeMessagePacket WaitFor(Func<PipeMessagePacket, bool> match, int milliseconds = 10000)
    {
        PipeMessagePacket found = null;
        // The assignment happens inside the lock, so the packet found is the one later removed.
        Wait.Until(() => { lock (Received) return (found = Received.FirstOrDefault(match)) != null; }, milliseconds);
        if (found != null)
            lock (Received) Received.Remove(found);
        return found;
    }

    public void Dispose()
    {
        Pipe.Stop();
    }

    public PipeMessagePacket Send(PipeMessagePacket message)
    {
        Pipe.SendMessage(message);
        // && binds tighter than ||. A reply counts when it is an Ack or Nack whose Value is the
        // command's Id (sending "Volume" waits for Id=Ack, Value=Volume), or when it is any Error
        // at all.
        return WaitFor(m => (m.Id == "Ack" || m.Id == "Nack") && m.Value == message.Id || m.Id == "Error");
    }
}

/// <summary>
/// Classes in this collection share one VoiceConfRig, and xUnit runs them one after another, never
/// in parallel.
/// </summary>
[CollectionDefinition("VoiceConf")]
public class VoiceConfCollection : ICollectionFixture<VoiceConfRig> { }

[Collection("VoiceConf")]
public class VoiceConfTests
{
    readonly VoiceConfRig rig;

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test.
    /// </summary>
    public VoiceConfTests(VoiceConfRig rig)
    {
        this.rig = rig;
        // each test starts from a plain instructor station: no IA or link-box setup, no routing, no virtual manikin
        typeof(VoiceConferenceForm).GetField("iaManikinChannelName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(rig.Main, null);
        // These settings belong to state the window thread also uses, so they are changed there.
        rig.On(() =>
        {
            VoiceManager.sGet().getDeviceConfiguration().EnableAudioRoute = false;
            VoiceManager.sGet().getDeviceConfiguration().IsVirtualManikin = false;
            VoiceManager.sGet().setSenderIsManikinWithSecondGenLinkbox(false);
        });
        // Drops any dialog handler a previous test left behind.
        rig.FormOperator = form => false;
    }

    [Fact]
    public void TwoStationsFindEachOtherAndShareChannelStatusAndAudio()
    {
        VoiceManager vM = VoiceManager.sGet();
        // Station B must first be found as a live manikin; its channel window follows from that.
        Assert.True(Wait.Until(() => vM.getAliveManikins().ContainsKey("stationb"), 15000));
        Assert.True(Wait.Until(() => rig.Channel("stationb") != null, 15000), "no manikin channel window");
        ChannelForm channel = rig.Channel("stationb");
        rig.On(() => channel.turnOnChannel());
        // Station B's log proves that the "on" status crossed the network.
        Assert.True(Wait.Until(() => rig.StationBLog().Contains("channel stationb from stationa: on"), 10000), "station B did not hear of the channel");
        // the manikin speaks on its channel: station A hears it and its level meter shows it
        Assert.True(Wait.Until(() => vM.volumeMeter.GetVolume("stationb") > 0, 10000), "no audio from station B");
        // Find with true searches nested controls, and First throws if the meter is missing.
        var meter = (ZalrevelUserControls.customProgressBar)channel.Controls.Find("channelFormVolumeMeter", true).First();
        // The meter's value is read on the window thread.
        Assert.True(Wait.Until(() => rig.On(() => meter.Value) > 0, 5000));
        rig.On(() => channel.turnOffChannel());
        // Lets audio already in flight drain before the level is expected to fall to zero.
        Thread.Sleep(300);
        Assert.True(Wait.Until(() => vM.volumeMeter.GetVolume("stationb") == 0, 2000));
    }

    [Fact]
    public void PipeCommandsAreAnsweredOnTheirOwnPipe()
    {
        using PipeController control = new PipeController("vcaA");
        using PipeController live = new PipeController("vcaALive");
        // A "Volume" of 40 must reach the master speaker: the next lines read 40 back.
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Volume", Value = "40" }).Id);
        uint volume = 0;
        VoiceManager.sGet().masterSpeaker.GetMasterSpeakerVolume(ref volume);
        Assert.Equal(40u, volume);
        // An unknown command is refused, not ignored.
        Assert.Equal("Nack", control.Send(new PipeMessagePacket { Id = "NoSuchCommand" }).Id);
        // the missing value is told on the pipe the command came on
        Assert.Equal("Nack", live.Send(new PipeMessagePacket { Id = "OpenMicToSpeaker" }).Id);
        // A file that does not exist is refused with Nack; the existing short file below is
        // accepted.
        Assert.Equal("Nack", control.Send(new PipeMessagePacket { Id = "Start", File = "/no/such.wav" }).Id);
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Start", File = rig.Short }).Id);
        // Playback end is reported on the control pipe, and only the packet with Revision "0"
        // counts.
        Assert.NotNull(control.WaitFor(m => m.Id == "PlayFinished" && m.Revision == "0", 5000));
        // Setup in "Virtual" mode must open the virtual-manikin channel window.
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "Virtual" }).Id);
        Assert.True(Wait.Until(() => rig.Channel(VoiceManager.sGet().getVirtualManikinChannelName()) != null));
    }

    [Fact]
    public void ShutdownOverThePipeEndsTheProgram()
    {
        // Station C gets its own working folder, apart from station B's files.
        string folder = Path.Combine(VoiceConfRig.Folder, "c");
        Directory.CreateDirectory(folder);
        using (ProgramRun stationC = new ProgramRun(Path.Combine(ProgramRun.Bin, "MyVoiceConfTest.exe") + " LocalName=stationc VoicePort=15302 FilePipeName=vcaC LivePipeName=vcaCLive", folder))
        {
            // Returns only once station C's pipe accepts a connection.
            PipeController control = PipeController.WhenListening("vcaC");
            Thread.Sleep(1500); // the window is shown
            // Until now station C was not a manikin; it is started without IsManikin.
            Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "SOM" }).Id); // station C becomes a manikin
            // Station A must see station C as a live manikin, which shows the setup took effect
            // over the network.
            Assert.True(Wait.Until(() => VoiceManager.sGet().getAliveManikins().ContainsKey("stationc"), 10000));
            Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Shutdown" }).Id);
            // The process must exit within 15 s of the Ack.
            Assert.True(stationC.Process.WaitForExit(15000), "the program did not end");
        }
    }

    [Fact]
    public void LinkBoxIsConnectedReportsItsStatusAndPlays()
    {
        using (ProgramRun linkBox = new ProgramRun(Path.Combine(ProgramRun.Bin, "LinkBoxStandIn.exe") + " 127.0.0.2", VoiceConfRig.Folder))
        {
            // Waits for the program's start-up line before station A tries to reach it.
            Assert.True(linkBox.WaitFor("Link box stand-in"));
            using PipeController control = new PipeController("vcaA");
            // The VS2 setup names the link box by the address it was started on.
            Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "VS2", Host = "127.0.0.2" }).Id);
            // Station A reports the link-box channel online on its control pipe.
            Assert.NotNull(control.WaitFor(m => m.Id == "LinkStatus" && m.Mode == "ManikinLinkBoxChannel" && m.Value == "Online", 10000));
            Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Start", File = rig.Short }).Id);
            // The link-box program prints the file it plays, which shows the audio reached it.
            Assert.True(linkBox.WaitFor("playing " + rig.Short, 5000));
            Assert.NotNull(control.WaitFor(m => m.Id == "PlayFinished", 5000));

            // a third station joins the link-box channel: the app-routing sender then sends without speaking
            string channel = VoiceManager.sGet().getLinkBox2ndGenChannelName();
            // Bound to port 15309, the same port the HELLO message announces, so station A's
            // replies come back here.
            using (UdpClient stationZ = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15309)))
            {
                // Each Receive gives up after 500 ms with a SocketException, which the poll below
                // counts as "not yet".
                stationZ.Client.ReceiveTimeout = 500;
                // A HELLO followed by a CHANNEL message naming the link-box channel, sent straight
                // to station A's voice port 15300.
                foreach (string message in new[] { "HELLO|stationz|Instructor|15309", "CHANNEL|" + channel + "|1|stationz|stationz:Instructor:127.0.0.1" })
                {
                    // Each message is UTF-8 and ends with a newline.
                    byte[] data = Encoding.UTF8.GetBytes(message + "\n");
                    stationZ.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 15300));
                }
                // More than two entries in the channel's attendee list shows the joining station
                // was added.
                Assert.True(Wait.Until(() => rig.On(() => rig.Channel(channel).channelFormAttendeesListView.Items.Count) > 2));
                IPEndPoint from = null;
                // Polls for up to 10 s for a datagram that starts with "AUDIO|" and this channel's
                // name.
                Assert.True(Wait.Until(() => { try { return Encoding.UTF8.GetString(stationZ.Receive(ref from)).StartsWith("AUDIO|" + channel + "|"); } catch (SocketException) { return false; } }, 10000));
                // Restored so later tests do not send when no one speaks.
                rig.On(() => VoiceManager.sGet().setShouldSendWhenNotSpeaking(false));
            }
            // Ending the link-box program must make station A report it offline.
            linkBox.Dispose();
            Assert.NotNull(control.WaitFor(m => m.Id == "LinkStatus" && m.Mode == "ManikinLinkBoxChannel" && m.Value == "Offline", 10000));
            // Closes the link-box channel so later tests start without it.
            rig.On(() => rig.Channel(VoiceManager.sGet().getLinkBox2ndGenChannelName()).closeForm());
        }
    }

    /// <summary>A click where the control lies: it reaches the topmost control at that point, as the window system's would.</summary>
    static void ClickWhere(Control control)
    {
        // Left and Top are relative to the parent, so the parent turns the centre into screen
        // coordinates.
        Point centre = control.Parent.PointToScreen(new Point(control.Left + control.Width / 2, control.Top + control.Height / 2));
        Control hit = control.FindForm();
        // Walks down from the form to the deepest child at that point. A control lying over the
        // target, such as an overlay, takes the click instead.
        for (Control child; (child = hit.GetChildAtPoint(hit.PointToClient(centre))) != null;)
            hit = child;
        // OnClick is protected, so it is called through reflection on whatever control was hit.
        typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(hit, new object[] { EventArgs.Empty });
    }

    /// <summary>The last line of station B's log that holds the text, or null.</summary>
    string LastOfStationB(string text) => rig.StationBLog().Split('\n').LastOrDefault(line => line.Contains(text));

    ChannelForm NewInstructorChannel()
    {
        // Counts the channel windows before the new one is made.
        int before = rig.On(() => rig.Main.MdiChildren.OfType<ChannelForm>().Count());
        // Calls the main window's "empty channel" handler directly, with no sender.
        rig.On(() => rig.Main.emptyChannelButton_Click(null, EventArgs.Empty));
        // Takes the last channel window in MdiChildren as the new one.
        return rig.On(() => rig.Main.MdiChildren.OfType<ChannelForm>().Last());
    }

    [Fact]
    public void InstructorChannelsAreMadeNumberedTurnedOnAndRemoved()
    {
        ChannelForm first = NewInstructorChannel();
        ChannelForm second = NewInstructorChannel();
        // Each new instructor channel gets a name of its own.
        Assert.NotEqual(first.getChannelName(), second.getChannelName());
        rig.On(() => second.turnOnChannel());
        // Turning the channel on registers it with the voice manager under its name.
        Assert.True(VoiceManager.sGet().getChannels().ContainsKey(second.getChannelName()));

        // an attendee added twice is listed once
        ListView pick = rig.On(() => (ListView)rig.Main.attendeesForm.Controls["attendeesListView"]);
        rig.On(() =>
        {
            // m_Callee is pointed at the second channel before the attendees window is shown and
            // used.
            rig.Main.attendeesForm.m_Callee = second;
            // A single station is offered, so Items[0] below is that station.
            rig.Main.attendeesForm.displayAttendees(new Dictionary<string, VoiceConfTypes.ClientInfo> { { "stationz", new VoiceConfTypes.ClientInfo { Name = "stationz", Type = "Instructor", IP = "127.0.0.1" } } });
            rig.Main.attendeesForm.Show();
            pick.Items[0].Selected = true;
            second.addAttendeeListView(pick.SelectedItems);
            // The second add of the same selection is the duplicate under test.
            second.addAttendeeListView(pick.SelectedItems);
            rig.Main.attendeesForm.Hide();
        });
        // Counts rows by text, so a duplicate row would give 2.
        Assert.Equal(1, rig.On(() => second.channelFormAttendeesListView.Items.Cast<ListViewItem>().Count(i => i.Text == "stationz")));

        // after the first is removed the others are numbered again, with the same label text
        string label = rig.On(() => second.channelFormChannelNumberLabel.Text);
        // Closing the first channel must remove its window.
        rig.On(() => first.closeForm());
        Assert.Null(rig.Channel(first.getChannelName()));
        // After renumbering, the label keeps the "Channel number " prefix.
        Assert.StartsWith("Channel number ", rig.On(() => second.channelFormChannelNumberLabel.Text));
        // removeChannel is the other way to delete a channel, and it must remove the window too.
        rig.On(() => rig.Main.removeChannel(second.getChannelName()));
        Assert.Null(rig.Channel(second.getChannelName()));
    }

    [Fact]
    public void AChannelIsSwitchedOffAndOnAgainWithItsOwnButton()
    {
        ChannelForm channel = NewInstructorChannel();
        PictureBox onOff = channel.channelFormOnOffButtonPictureBox;
        rig.On(() => channel.turnOnChannel());
        // The channel starts on, so this click turns it off and greys it.
        rig.On(() => ClickWhere(onOff));
        Assert.False(rig.On(() => channel.m_OnOffChecked));
        Assert.True(rig.On(() => channel.inactiveOverlay.Visible)); // the window is greyed
        // The overlay now covers the button, so this click only turns the channel back on if it
        // reaches the right control through that overlay.
        rig.On(() => ClickWhere(onOff));
        Assert.True(rig.On(() => channel.m_OnOffChecked));
        Assert.False(rig.On(() => channel.inactiveOverlay.Visible));

        // a double click on the station's own row renames nothing: the button still finds the station's entry
        ListView attendees = channel.channelFormAttendeesListView;
        // Answers the rename dialog by typing "me" and pressing OK. Returning true marks the
        // dialog as handled.
        rig.FormOperator = form =>
        {
            if (!(form is ChangeAttendeeName))
                return false;
            form.BeginInvoke(new Action(() => { form.Controls["newName"].Text = "me"; form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick(); }));
            return true;
        };
        rig.On(() =>
        {
            // The row double-clicked is the one for this station itself.
            attendees.FocusedItem = attendees.Items.Cast<ListViewItem>().First(i => i.Text == "stationa");
            // OnMouseDoubleClick is protected, so reflection raises it with a left double click at
            // (5, 5).
            typeof(Control).GetMethod("OnMouseDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(attendees, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
        });
        Assert.Contains("stationa", rig.On(() => attendees.Items.Cast<ListViewItem>().Select(i => i.Text).ToList()));
        // Two clicks give off and then on again, so the button still works after the rename
        // attempt.
        rig.On(() => ClickWhere(onOff));
        rig.On(() => ClickWhere(onOff));
        Assert.True(rig.On(() => channel.m_OnOffChecked));
        rig.On(() => rig.Main.removeChannel(channel.getChannelName()));
    }

    [Fact]
    public void SpeakingOnAChannelIsToldOnTheLivePipeAndClosedChannelsForgetTheirKey()
    {
        using PipeController live = new PipeController("vcaALive");
        ChannelForm channel = NewInstructorChannel();
        rig.On(() => channel.turnOnChannel());
        // The shortcut label holds a key name inside parentheses. The parentheses are trimmed and
        // the rest is parsed as a Keys name.
        Keys key = (Keys)Enum.Parse(typeof(Keys), rig.On(() => channel.m_ShortcutLabel.Text).Trim('(', ')'));
        // Raised on the window thread, as a real key press would arrive.
        rig.On(() => KeyboardListener.Raise(KeyboardListener.WM_KEYDOWN, key));
        // The live pipe reports the channel name, "=", and True while the microphone is open.
        Assert.NotNull(live.WaitFor(m => m.Id == "MicOpenStatus" && m.Value == channel.getChannelName() + "=True"));
        // While the key is held, this channel is the active one.
        Assert.Equal(channel.getChannelName(), VoiceManager.sGet().getActiveChannel());
        rig.On(() => KeyboardListener.Raise(KeyboardListener.WM_KEYUP, key));
        Assert.NotNull(live.WaitFor(m => m.Id == "MicOpenStatus" && m.Value == channel.getChannelName() + "=False"));

        // Once the channel is removed, its shortcut must open nothing. Null after 1 s shows no
        // status came.
        rig.On(() => rig.Main.removeChannel(channel.getChannelName()));
        rig.On(() => KeyboardListener.Raise(KeyboardListener.WM_KEYDOWN, key));
        Assert.Null(live.WaitFor(m => m.Id == "MicOpenStatus", 1000));
        // Releases the key, so no key stays down for the next test.
        rig.On(() => KeyboardListener.Raise(KeyboardListener.WM_KEYUP, key));
    }

    static ToolStripMenuItem Menu(VoiceConferenceForm main, string name)
    {
        // Searches only the drop-down items of the top-level menus. First throws when no item has
        // that name.
        return main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).First(i => i.Name == name);
    }

    [Fact]
    public void MenuWindowsHelpAboutAndConfiguration()
    {
        // Opens the debug, graph, about and configuration windows from their menu items.
        foreach (string item in new[] { "debugToolStripMenuItem", "graphToolStripMenuItem", "menuItemAboutLANVIVIACommunicationCentre", "configurationsToolStripMenuItem2" })
            rig.On(() => Menu(rig.Main, item).PerformClick());
        // The three windows must be open and visible; the About window is then found by its title.
        Assert.True(Wait.Until(() => new[] { "DebugForm", "GraphForm", "ConfigurationForm" }.All(n => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == n && f.Visible))));
        Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text == "About");

        ConfigurationForm config = rig.Main.configForm;
        // Setting Value in code does not raise Scroll, so the handler is called by hand.
        rig.On(() => { config.InstructorSpeakerVolumeTB.Value = 25; rig.Main.trkSpeakerVolume_Scroll(null, EventArgs.Empty); });
        uint volume = 0;
        VoiceManager.sGet().masterSpeaker.GetMasterSpeakerVolume(ref volume);
        // A slider value of 25 must become master volume 25.
        Assert.Equal(25u, volume);
        // The mute is undone right away, so later tests keep their sound.
        rig.On(() => rig.Main.InstructorSpeakerMute(true));
        Assert.True(VoiceManager.sGet().isSpeakerMuted());
        rig.On(() => rig.Main.InstructorSpeakerMute(false));

        // without the documentation viewer Help shows nothing, and the program goes on
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Zalrevel Medical\Zalrevel DOcumentation Viewer", false);
        rig.On(() => Menu(rig.Main, "helpToolStripMenuItem4").PerformClick());
        // The main window must still be shown after Help fails to find the viewer.
        Assert.True(rig.On(() => rig.Main.Visible));

        string log = Path.Combine(VoiceConfRig.Folder, "tools.log");
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Zalrevel Medical\Zalrevel DOcumentation Viewer"))
            key.SetValue("Path", ProgramRun.StubsBin);
        // Processes started afterwards inherit this variable; the check below expects the viewer's
        // command line in tools.log.
        Environment.SetEnvironmentVariable("STANDIN_TOOL_LOG", log);
        rig.On(() => Menu(rig.Main, "helpToolStripMenuItem4").PerformClick());
        // The viewer must be launched with the help topic for this window.
        Assert.True(Wait.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("DocumentationViewer.exe doc=voiceConferenceHelp")));
    }

    void ConnectManually(string address)
    {
        // The handler is installed before the menu click, so the dialog is answered as soon as it
        // appears. The host is always "stationb", and only the address changes.
        rig.FormOperator = form =>
        {
            if (!(form is ManualConnectDialog))
                return false;
            form.BeginInvoke(new Action(() =>
            {
                form.Controls["host"].Text = "stationb";
                form.Controls["ip"].Text = address;
                form.Controls.OfType<Button>().First(b => b.Text == "Connect").PerformClick();
            }));
            return true;
        };
        rig.On(() => Menu(rig.Main, "connectManuallyToolStripMenuItem").PerformClick());
    }

    [Fact]
    public void ManualConnectReachesAnotherStationWhichIsHeardAndRefusesABadAddress()
    {
        // Earlier prompts are cleared, so only this test's prompts are searched.
        lock (rig.Prompts) rig.Prompts.Clear();
        // One octet is above 255, so this is not a valid IPv4 address.
        ConnectManually("10.0.0.300");
        Assert.True(Wait.Until(() => { lock (rig.Prompts) return rig.Prompts.Contains("The given hostname/IP address is not valid"); }));
        // The refusal must leave the program running.
        Assert.True(rig.On(() => rig.Main.Visible));

        // With station B's port, the connection must reach station B.
        ConnectManually("127.0.0.1:15301");
        string ip = "";
        // GetPreferredIP fills ip through the ref and returns true once station B is known.
        Assert.True(Wait.Until(() => VoiceManager.sGet().GetPreferredIP("stationb", ref ip)));
        Assert.Equal("127.0.0.1", ip);
        Assert.True(Wait.Until(() => VoiceManager.sGet().getConnectedManikins().Contains("stationb")));
        // station B connects back to this station by its address: its speech still comes here
        Assert.True(Wait.Until(() => LastOfStationB("Connecting back, adding fake bonjour data. Host: stationa") != null, 10000));
        // Gives station B's return connection time to settle before its channel is expected.
        Thread.Sleep(1500);
        Assert.True(Wait.Until(() => rig.Channel("stationb") != null, 15000));
        // Station B's speech must still reach station A over the manual connection.
        rig.On(() => rig.Channel("stationb").turnOnChannel());
        Assert.True(Wait.Until(() => VoiceManager.sGet().volumeMeter.GetVolume("stationb") > 0, 10000), "no audio from station B");
    }

    [Fact]
    public void AudioRoutingAndVirtualManikinChannelsFollowTheDeviceConfiguration()
    {
        DeviceConfiguration devices = VoiceManager.sGet().getDeviceConfiguration();
        // Each flag is switched on the window thread, and its channel window must appear or
        // disappear to match.
        rig.On(() => devices.EnableAudioRoute = true);
        Assert.True(Wait.Until(() => rig.Channel(VoiceManager.sGet().getAudioRoutingChannelName()) != null));
        rig.On(() => devices.EnableAudioRoute = false);
        Assert.True(Wait.Until(() => rig.Channel(VoiceManager.sGet().getAudioRoutingChannelName()) == null));
        rig.On(() => devices.IsVirtualManikin = true);
        Assert.True(Wait.Until(() => rig.Channel(VoiceManager.sGet().getVirtualManikinChannelName()) != null));
        rig.On(() => devices.IsVirtualManikin = false);
        Assert.True(Wait.Until(() => rig.Channel(VoiceManager.sGet().getVirtualManikinChannelName()) == null));
    }

    [Fact]
    public void PlayingIsPausedResumedAndStopped()
    {
        using PipeController control = new PipeController("vcaA");
        // The 3 s tone is used, so there is time to pause it mid-play.
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Start", File = rig.Tone }).Id); // 3 s
        Thread.Sleep(500);
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Pause" }).Id);
        // About 2.5 s of the tone remain, so waiting 3.5 s would catch a playback that did not
        // really pause.
        Assert.Null(control.WaitFor(m => m.Id == "PlayFinished", 3500));
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Pause" }).Id); // goes on
        // The remaining 2.5 s must finish within 4 s.
        Assert.NotNull(control.WaitFor(m => m.Id == "PlayFinished", 4000));
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Start", File = rig.Short }).Id);
        // The 0.8 s file is stopped at once, and the 1.5 s wait below shows no end notice follows
        // a stop.
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Stop" }).Id);
        Assert.Null(control.WaitFor(m => m.Id == "PlayFinished", 1500));
    }

    [Fact]
    public void AStationWhoseNameHasCapitalsKeepsItsChannelThroughTheIaSetup()
    {
        string folder = Path.Combine(VoiceConfRig.Folder, "d");
        Directory.CreateDirectory(folder);
        // Used below to pick only log files written during this test.
        DateTime started = DateTime.Now;
        // The local name has capitals, which is what this test is about.
        using (ProgramRun stationD = new ProgramRun(Path.Combine(ProgramRun.Bin, "MyVoiceConfTest.exe") + " LocalName=StationD VoicePort=15303 FilePipeName=vcaD LivePipeName=vcaDLive", folder))
        {
            // Station D's pipe is listened for before any command is sent.
            using (PipeController control = PipeController.WhenListening("vcaD"))
            {
                // answered once the window is shown
                Assert.True(Wait.Until(() => control.Send(new PipeMessagePacket { Id = "Setup", Mode = "IA", Host = "stationb", IP = "127.0.0.1" })?.Id == "Ack", 30000));
                // The IA setup reports station B's channel online.
                Assert.NotNull(control.WaitFor(m => m.Id == "LinkStatus" && m.Mode == "ManikinChannel" && m.Value == "Online", 15000));
                Thread.Sleep(3000); // station B answers: the channel's members are listed anew
                Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "IA", Host = "nobody" }).Id); // station B's channel is switched off and closed
            }
            // Station D has no TMPDIR of its own, so its log is looked for in the system temp
            // folder. Single requires exactly one new file with its name.
            string log = Directory.GetFiles(Path.Combine(Path.GetTempPath(), "Zalrevel Simulation", "ClientLogs"), "VC_*").Where(f => File.GetLastWriteTime(f) >= started).Select(File.ReadAllText).Single(text => text.Contains("LocalName=StationD"));
            Assert.DoesNotContain("bad message", log); // the channel's members were listed without a fault
        }
    }

    [Fact]
    public void SetupModesForTheInstructorApplicationAndTheSimulator()
    {
        using PipeController control = new PipeController("vcaA");
        // Station B's channel must exist before it is set up as the manikin.
        Assert.True(Wait.Until(() => rig.Channel("stationb") != null, 15000), "no channel for station B");
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "IA", Host = "stationb", IP = "127.0.0.1" }).Id);
        Assert.NotNull(control.WaitFor(m => m.Id == "LinkStatus" && m.Mode == "ManikinChannel" && m.Value == "Online"));
        // After the IA setup the manikin's channel is turned on.
        Assert.True(rig.On(() => rig.Channel("stationb").m_OnOffChecked), "station B's channel is off");

        // Cleared again, so the SimMan setup below starts with no IA manikin channel.
        typeof(VoiceConferenceForm).GetField("iaManikinChannelName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(rig.Main, null);
        // The value is deleted with false, so no exception is thrown when it was never stored.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MyVoiceConfTest"))
            key.DeleteValue("AudioRoutePan", false); // no pan chosen yet
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "SimMan" }).Id); // audio routing to the simulator, panned right
        Assert.True(Wait.Until(() => rig.Channel(VoiceManager.sGet().getAudioRoutingChannelName()) != null), "no audio-routing channel");
        // With no stored pan, SimMan routes audio to the right.
        Assert.Equal("RIGHT", VoiceManager.sGet().getDeviceConfiguration().audioRouteDevicePan.PanString);
        // An unknown setup mode is refused.
        Assert.Equal("Nack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "Other" }).Id);
        // Audio routing is turned off again, so later tests start without it.
        rig.On(() => VoiceManager.sGet().getDeviceConfiguration().EnableAudioRoute = false);
    }

    [Fact]
    public void AfterTheIaSetupTheMicrophoneOpensToTheManikin()
    {
        using PipeController control = new PipeController("vcaA");
        using PipeController live = new PipeController("vcaALive");
        Assert.True(Wait.Until(() => rig.Channel("stationb") != null, 15000), "no channel for station B");
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "IA", Host = "stationb", IP = "127.0.0.1" }).Id);
        Assert.NotNull(control.WaitFor(m => m.Id == "LinkStatus" && m.Mode == "ManikinChannel" && m.Value == "Online"));
        // the microphone opens only on a channel that lists the manikin: its answer to the channel has come
        var members = (Dictionary<string, string>)typeof(ChannelForm).GetField("networkTrivialNameDictionary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rig.Channel("stationb"));
        // Read on the window thread, which is the thread that updates it.
        Assert.True(Wait.Until(() => rig.On(() => members.ContainsValue("stationb"))));
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "OpenMicToSpeaker", Value = "true" }).Id);
        Assert.NotNull(live.WaitFor(m => m.Id == "MicOpenStatus" && m.Value == "stationb=True"));
        // Counts the lines already present, so only lines written after the microphone opens
        // count.
        int heard = rig.StationBLog().Split('\n').Count(line => line.Contains("heard on channel stationb"));
        Assert.True(Wait.Until(() => rig.StationBLog().Split('\n').Count(line => line.Contains("heard on channel stationb")) > heard, 10000), "the manikin did not hear the instructor");
        // The microphone is closed again, and the live pipe reports False.
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "OpenMicToSpeaker", Value = "false" }).Id);
        Assert.NotNull(live.WaitFor(m => m.Id == "MicOpenStatus" && m.Value == "stationb=False"));
    }

    [Fact]
    public void SpeakButtonAndPipeOpenTheMicrophone()
    {
        using PipeController live = new PipeController("vcaALive");
        using PipeController control = new PipeController("vcaA");
        ChannelForm channel = NewInstructorChannel();
        rig.On(() => channel.turnOnChannel());
        // The speak button toggles: the first click opens the microphone, the second closes it.
        rig.On(() => channel.channelFormSpeakOnOffButton.PerformClick());
        Assert.NotNull(live.WaitFor(m => m.Id == "MicOpenStatus" && m.Value == channel.getChannelName() + "=True"));
        rig.On(() => channel.channelFormSpeakOnOffButton.PerformClick());
        Assert.NotNull(live.WaitFor(m => m.Id == "MicOpenStatus" && m.Value == channel.getChannelName() + "=False"));
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "OpenMicToSpeaker", Value = "true" }).Id);
        // The name of the channel opened by the pipe command is not fixed here, so only the
        // "=True" ending is checked.
        Assert.NotNull(live.WaitFor(m => m.Id == "MicOpenStatus" && m.Value.EndsWith("=True")));
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "OpenMicToSpeaker", Value = "false" }).Id);
        Assert.NotNull(live.WaitFor(m => m.Id == "MicOpenStatus" && m.Value.EndsWith("=False")));
        // The channel is removed so later tests start without it.
        rig.On(() => rig.Main.removeChannel(channel.getChannelName()));
    }

    [Fact]
    public void SpeechGoesAtTheChosenSoundQualityWhichIsKept()
    {
        ComboBox quality = rig.On(() => (ComboBox)rig.Main.configForm.Controls["soundQuality"]);
        rig.On(() => quality.SelectedIndex = 0);
        // kept: a new start reads it back
        typeof(ConfigManager).GetField("soundQuality", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ConfigManager.sGet(), -1);
        // With the cached field at -1, the property can only give 0 by reading the kept choice
        // back.
        Assert.Equal(0, ConfigManager.sGet().SoundQualitySetting);

        Assert.True(Wait.Until(() => rig.Channel("stationb") != null, 15000));
        ChannelForm channel = rig.Channel("stationb");
        rig.On(() => channel.turnOnChannel());
        rig.On(() => channel.channelFormSpeakOnOffButton.PerformClick());
        // On failure the message shows the latest "heard" line. Index 0 must produce the Low
        // quality text.
        Assert.True(Wait.Until(() => (LastOfStationB("heard on channel stationb") ?? "").EndsWith("quality Low (8-bit, 4 kHz)"), 10000), LastOfStationB("heard on channel"));
        // Index 2 must produce the High quality text in the next speech station B hears.
        rig.On(() => quality.SelectedIndex = 2);
        Assert.True(Wait.Until(() => (LastOfStationB("heard on channel stationb") ?? "").EndsWith("quality High (16-bit, 8 kHz)"), 10000), LastOfStationB("heard on channel"));
        // A second click closes the microphone.
        rig.On(() => channel.channelFormSpeakOnOffButton.PerformClick());
    }

    [Fact]
    public void TheChosenDevicesTakeTheMicrophoneTheSpeechAndTheRoutedFiles()
    {
        // The device dialog is answered with the second input device, the second routing device,
        // pan LEFT and audio routing on, then OK.
        rig.FormOperator = form =>
        {
            if (!(form is DeviceConfigurationForm))
                return false;
            form.BeginInvoke(new Action(() =>
            {
                ((ComboBox)form.Controls["inputDevice"]).SelectedIndex = 1;
                ((ComboBox)form.Controls["audioRouteDevice"]).SelectedIndex = 1;
                ((ComboBox)form.Controls["pan"]).SelectedItem = "LEFT";
                ((CheckBox)form.Controls["audioRouting"]).Checked = true;
                form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            }));
            return true;
        };
        rig.On(() => Menu(rig.Main, "selectDeviceToolStripMenuItem").PerformClick());
        // With routing switched on in the dialog, the audio-routing channel window must appear.
        Assert.True(Wait.Until(() => rig.Channel(VoiceManager.sGet().getAudioRoutingChannelName()) != null));
        VoiceManager vM = VoiceManager.sGet();
        // Index 1 in each list gives the device names checked here.
        Assert.Equal("Headset (stand-in)", vM.Mic.Device.Name);
        Assert.Equal("Sound card (stand-in)", vM.masterSpeaker.Device.Name);

        using PipeController control = new PipeController("vcaA");
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Start", File = rig.Short }).Id);
        Assert.NotNull(control.WaitFor(m => m.Id == "PlayFinished", 5000));
        // With routing on, the file plays on the routing device with the chosen pan.
        Assert.Equal("short.wav on Headset (stand-in), pan LEFT", vM.player.Output); // routed
        rig.On(() => vM.getDeviceConfiguration().EnableAudioRoute = false);
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Start", File = rig.Short }).Id);
        Assert.NotNull(control.WaitFor(m => m.Id == "PlayFinished", 5000));
        // With routing off, it plays on the speaker device, and no pan is given.
        Assert.Equal("short.wav on Sound card (stand-in)", vM.player.Output);

        // the chosen pan is kept: the simulator's setup leaves it, and a new start reads it back
        Assert.Equal("Ack", control.Send(new PipeMessagePacket { Id = "Setup", Mode = "SimMan" }).Id);
        // Unlike the case with no stored pan, SimMan keeps the pan already chosen.
        Assert.Equal("LEFT", vM.getDeviceConfiguration().audioRouteDevicePan.PanString);
        // A fresh DeviceConfiguration reads the stored pan back.
        Assert.Equal("LEFT", new DeviceConfiguration().audioRouteDevicePan.PanString);
        rig.On(() => vM.getDeviceConfiguration().EnableAudioRoute = false);
        // The first input device is restored, so later tests hear the usual input.
        rig.On(() => vM.getDeviceConfiguration().SetInputDevice(WaveLib.MixerLib.AudioDevice.All[0]));
    }

    [Fact]
    public void CancelClosesTheDialogsTheMainWindowLeavesOpenAndAppliesNothing()
    {
        DeviceConfiguration devices = VoiceManager.sGet().getDeviceConfiguration();
        // Kept as a reference, so Assert.Same can show the device object was not replaced.
        WaveLib.MixerLib.AudioDevice input = devices.InputDevice;
        Form cancelled = null;
        rig.FormOperator = form =>
        {
            if (!(form is DeviceConfigurationForm))
                return false;
            form.BeginInvoke(new Action(() =>
            {
                ((ComboBox)form.Controls["inputDevice"]).SelectedIndex = 1 - ((ComboBox)form.Controls["inputDevice"]).SelectedIndex;
                ((CheckBox)form.Controls["audioRouting"]).Checked = true;
                form.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();
                // Set inside the posted action, so it becomes non-null only after Cancel has been
                // pressed.
                cancelled = form;
            }));
            return true;
        };
        rig.On(() => Menu(rig.Main, "selectDeviceToolStripMenuItem").PerformClick());
        // The cancelled dialog must be disposed, not merely hidden.
        Assert.True(Wait.Until(() => cancelled != null && cancelled.IsDisposed), "Select device is still open");
        Assert.Same(input, devices.InputDevice);
        // The constructor left routing off, and Cancel must not have turned it on.
        Assert.False(devices.EnableAudioRoute);

        ChannelForm channel = NewInstructorChannel();
        // The add-attendees button must show the shared attendees window.
        rig.On(() => channel.channelFormAddAttendeesButton.PerformClick());
        Assert.True(rig.On(() => rig.Main.attendeesForm.Visible));
        rig.On(() => rig.Main.attendeesForm.Controls.OfType<Button>().First(b => b.Text == "Close").PerformClick());
        // Close hides the window; the assertion checks only that it is no longer visible.
        Assert.False(rig.On(() => rig.Main.attendeesForm.Visible));
        rig.On(() => rig.Main.removeChannel(channel.getChannelName()));
    }
}
