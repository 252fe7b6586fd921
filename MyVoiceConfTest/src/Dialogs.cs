/*
 * Small Windows Forms dialogs for the voice-conference test program. SimpleForm places each
 * control below the previous one and makes the window taller as it goes. The subclasses then
 * connect their controls to handlers on the main VoiceConferenceForm, or write straight to the
 * VoiceManager and ConfigManager singletons. Several dialogs call HideOnClose, so the main window
 * can show the same instance again with its state kept. The debug, graph and statistics windows
 * use UI-thread timers to read the engine at fixed intervals. customProgressBar is a level meter
 * that paints a clamped value as a gradient bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VoiceConf;
using VoiceConfTypes;
using WaveLib.MixerLib;

namespace MyVoiceConfTest
{
    /// <summary>A small fixed dialog with its controls stacked from the top.</summary>
    public class SimpleForm : Form
    {
        /// <summary>
        /// This is the y coordinate of the next control. It starts at a 12-pixel top margin, and
        /// every Add and AddButtons call moves it down.
        /// </summary>
        private int next = 12;

        /// <summary>
        /// The height of 40 is only a starting value; each Add call resets the height to fit the
        /// controls added so far.
        /// </summary>
        protected SimpleForm(string title, int width)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(width, 40);
        }

        /// <summary>
        /// Each control is placed at the 12-pixel left margin and spans the width minus 24 (12 on
        /// each side). next then moves down by the height plus an 8-pixel gap, and the form grows
        /// to next + 4. Example: a 16-high label at y 12 sets next to 36 and the height to 40; a
        /// 40-high trackbar then goes at y 36, next becomes 84 and the height 88.
        /// </summary>
        protected T Add<T>(T control, int height = 24) where T : Control
        {
            control.Location = new Point(12, next);
            control.Size = new Size(ClientSize.Width - 24, height);
            Controls.Add(control);
            next += height + 8;
            ClientSize = new Size(ClientSize.Width, next + 4);
            return control;
        }

        /// <summary>
        /// The two 80-wide buttons sit side by side against the right margin. On a 320-wide form,
        /// OK spans x 136 to 216 and Cancel spans 228 to 308. They go on the current row, and next
        /// moves down 32. OK is returned so that callers can attach their own Click handler.
        /// </summary>
        protected Button AddButtons(string ok, string cancel)
        {
            Button okButton = new Button { Text = ok, DialogResult = DialogResult.OK, Width = 80 };
            Button cancelButton = new Button { Text = cancel, DialogResult = DialogResult.Cancel, Width = 80 };
            okButton.Location = new Point(ClientSize.Width - 184, next);
            cancelButton.Location = new Point(ClientSize.Width - 92, next);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            // With these set, Enter presses OK and Escape presses Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // its DialogResult ends only a dialog shown with ShowDialog; one shown with Show is closed here
            cancelButton.Click += (sender, e) => { if (!Modal) Close(); };
            next += 32;
            ClientSize = new Size(ClientSize.Width, next + 4);
            return okButton;
        }

        /// <summary>A dialog the main window keeps: closing only hides it.</summary>
        protected void HideOnClose()
        {
            FormClosing += (sender, e) =>
            {
                // Only a close started by the user is cancelled. A close caused by application
                // exit, by the owner closing or by Windows shutting down goes through, so these
                // forms do not block the program from ending. Close() called from code also counts
                // as UserClosing, so the Cancel button only hides the form as well.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }
    }

    /// <summary>Speaker and microphone volumes and mutes, and the sound quality.</summary>
    public class ConfigurationForm : SimpleForm
    {
        public TrackBar InstructorSpeakerVolumeTB, InstructorMicVolumeTB;
        public CheckBox InstructorSpeakerMuteCheckBox, InstructorMicMuteCheckBox;
        private readonly ComboBox soundQuality;
        private readonly Label linkBoxLabel;

        public ConfigurationForm(VoiceConferenceForm main) : base("Configurations", 320)
        {
            Add(new Label { Text = "Speaker volume" }, 16);
            // The volume trackbars are public with a 0 to 100 range. The main window's Scroll
            // handlers receive the events and can read the values directly.
            InstructorSpeakerVolumeTB = Add(new TrackBar { Name = "InstructorSpeakerVolumeTB", Minimum = 0, Maximum = 100 }, 40);
            InstructorSpeakerMuteCheckBox = Add(new CheckBox { Name = "InstructorSpeakerMuteCheckBox", Text = "Mute speaker" });
            Add(new Label { Text = "Microphone volume" }, 16);
            InstructorMicVolumeTB = Add(new TrackBar { Name = "InstructorMicVolumeTB", Minimum = 0, Maximum = 100 }, 40);
            InstructorMicMuteCheckBox = Add(new CheckBox { Name = "InstructorMicMuteCheckBox", Text = "Mute microphone" });
            Add(new Label { Text = "Sound quality" }, 16);
            soundQuality = Add(new ComboBox { Name = "soundQuality", DropDownStyle = ComboBoxStyle.DropDownList });
            soundQuality.Items.AddRange(new object[] { "Low", "Medium", "High" });
            linkBoxLabel = Add(new Label { Name = "linkBoxLabel" }, 16);
            InstructorSpeakerVolumeTB.Scroll += main.trkSpeakerVolume_Scroll;
            InstructorMicVolumeTB.Scroll += main.trkMicVolume_Scroll;
            // Click is used rather than CheckedChanged. Click is raised only by the user, and by
            // then the CheckBox has already toggled Checked. So the main window can set Checked
            // from code without calling the mute handlers again.
            InstructorSpeakerMuteCheckBox.Click += (sender, e) => main.InstructorSpeakerMute(InstructorSpeakerMuteCheckBox.Checked);
            InstructorMicMuteCheckBox.Click += (sender, e) => main.muteMicrophoneCheckBox_CheckedChanged();
            // The handler also runs when setSoundQuality changes the index. That write goes to the
            // registry through ConfigManager and raises soundQualityChange.
            soundQuality.SelectedIndexChanged += (sender, e) => ConfigManager.sGet().SoundQualitySetting = soundQuality.SelectedIndex;
            HideOnClose();
        }

        public void setSoundQuality(int quality)
        {
            // The value is clamped to the three items: -1 becomes 0 (Low) and 5 becomes 2 (High).
            // That keeps SelectedIndex from ever being out of range.
            soundQuality.SelectedIndex = Math.Max(0, Math.Min(2, quality));
        }

        public void ConnectedToLinkBoxSimulator()
        {
            linkBoxLabel.Text = "Connected to a link box simulator";
        }
    }

    /// <summary>The stations to add to a channel; Add hands the selected ones to the channel window.</summary>
    public class AddAttendeesForm : SimpleForm
    {
        /// <summary>
        /// This is the channel window that receives the chosen stations. While it is null, Add only
        /// hides the dialog.
        /// </summary>
        public ChannelForm m_Callee;
        private readonly ListView list;
        private Dictionary<string, ClientInfo> attendees = new Dictionary<string, ClientInfo>();
        /// <summary>
        /// The keys are lower-case names and the values are network names. Fill skips any client
        /// that matches either one.
        /// </summary>
        private Dictionary<string, string> excluded = new Dictionary<string, string>();

        public AddAttendeesForm(VoiceConferenceForm main) : base("Add attendees", 360)
        {
            list = Add(new ListView { Name = "attendeesListView", View = View.Details, FullRowSelect = true }, 160);
            list.Columns.Add("Name", 140);
            list.Columns.Add("Type", 90);
            list.Columns.Add("IP", 100);
            AddButtons("Add", "Close").Click += (sender, e) =>
            {
                // The selection is handed over before Hide is called. Nothing is passed when no
                // row is selected.
                if (m_Callee != null && list.SelectedItems.Count > 0)
                    m_Callee.addAttendeeListView(list.SelectedItems);
                Hide();
            };
            HideOnClose();
        }

        public void displayAttendees(Dictionary<string, ClientInfo> clients)
        {
            // The caller's dictionary is kept by reference, not copied. Later changes to it appear
            // the next time Fill runs.
            attendees = clients;
            Fill();
        }

        public void excludeFromList(Dictionary<string, string> trivialToNetworkName)
        {
            excluded = trivialToNetworkName;
            Fill();
        }

        /// <summary>
        /// The list is rebuilt from scratch each time, so any selection the user made is lost.
        /// </summary>
        private void Fill()
        {
            list.Items.Clear();
            foreach (ClientInfo client in attendees.Values)
            {
                // A client is left out when its lower-cased name is an excluded key, or when its
                // exact name is one of the excluded values.
                if (excluded.ContainsKey(client.Name.ToLower()) || excluded.ContainsValue(client.Name))
                    continue;
                ListViewItem item = new ListViewItem(new[] { client.Name, client.Type, client.IP });
                // SubItems[0] is the item itself, so the Tag holds the name that the channel
                // window reads from the selected items.
                item.SubItems[0].Tag = client.Name;
                list.Items.Add(item);
            }
        }

        public void updateAttendees()
        {
            // The request goes to the channel window only while this dialog is on screen and has a
            // callee. A hidden dialog is refreshed by the next displayAttendees call instead.
            if (Visible && m_Callee != null)
                m_Callee.updateAttendeesList();
        }

        public void updateManikinAttendees()
        {
            if (Visible && m_Callee != null)
                m_Callee.updateManikinAttendeesList();
        }
    }

    /// <summary>The button under the channels that makes a new instructor channel.</summary>
    public class ButtonsForm : Form
    {
        public ButtonsForm(VoiceConferenceForm main)
        {
            // A borderless 300 by 36 strip. Its button text comes from Translator, which falls
            // back to the key when no text exists.
            FormBorderStyle = FormBorderStyle.None;
            ClientSize = new Size(300, 36);
            Button create = new Button { Name = "createChannelButton", Text = Translator.resTranslate("CreateChannel"), Location = new Point(6, 6), Size = new Size(160, 24) };
            create.Click += main.emptyChannelButton_Click;
            Controls.Add(create);
        }
    }

    /// <summary>The engine's view for testing: channels, peers and the log of traces.</summary>
    public class DebugForm : SimpleForm
    {
        public DebugForm(VoiceConferenceForm main) : base("Debug", 420)
        {
            TextBox text = Add(new TextBox { Name = "debugText", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical }, 240);
            Timer timer = new Timer { Interval = 1000 };
            // Every second the whole text is rebuilt from the VoiceManager singleton. It shows
            // header lines first, then one line per channel (members with on/off, plus the heard
            // quality when it is not null), then the live instructors and manikins.
            timer.Tick += (sender, e) =>
            {
                VoiceManager vM = VoiceManager.sGet();
                text.Lines = new[] { "Station: " + vM.localMachineName + " (" + vM.myType + ")", "Active channel: " + vM.getActiveChannel(),
                    "Microphone: " + vM.Mic.Device + "; speech on: " + vM.masterSpeaker.Device + "; last file: " + vM.player.Output }
                    .Concat(vM.getChannels().Select(c => new { c, heard = vM.HeardQuality(c.Key) }).Select(h => "Channel " + h.c.Key + ": " + string.Join(", ", h.c.Value.Values.Select(a => a.getName() + (a.isOnline() ? " (on)" : " (off)"))) +
                        (h.heard == null ? "" : "; heard at " + h.heard)))
                    .Concat(vM.getAliveInstructors().Keys.Select(k => "Instructor " + k)).Concat(vM.getAliveManikins().Keys.Select(k => "Manikin " + k)).ToArray();
            };
            timer.Start();
            // This WinForms timer ticks on the UI thread. Disposing it when the form closes stops
            // the ticks from reading the engine into a closed window.
            FormClosed += (sender, e) => timer.Dispose();
        }
    }

    /// <summary>The level of each channel over the last minute.</summary>
    public class GraphForm : SimpleForm
    {
        /// <summary>
        /// Each channel name has a queue of level samples. A sample every 250 ms, capped at 240,
        /// keeps exactly one minute.
        /// </summary>
        private readonly Dictionary<string, Queue<int>> history = new Dictionary<string, Queue<int>>();

        public GraphForm(VoiceConferenceForm main) : base("Graph", 420)
        {
            PictureBox graph = Add(new PictureBox { Name = "graph", BackColor = Color.White }, 200);
            Timer timer = new Timer { Interval = 250 };
            timer.Tick += (sender, e) =>
            {
                // Only current channels get new samples. A channel that goes away keeps its old
                // history and is still drawn.
                foreach (string channel in VoiceManager.sGet().getChannels().Keys)
                {
                    if (!history.ContainsKey(channel))
                        history[channel] = new Queue<int>();
                    history[channel].Enqueue(VoiceManager.sGet().volumeMeter.GetVolume(channel));
                    if (history[channel].Count > 240)
                        history[channel].Dequeue();
                }
                graph.Invalidate();
            };
            graph.Paint += (sender, e) =>
            {
                // Colours follow the order of the dictionary and repeat after four channels, so a
                // fifth channel is blue again.
                Color[] colors = { Color.Blue, Color.Green, Color.Red, Color.Orange };
                int c = 0;
                foreach (Queue<int> levels in history.Values)
                {
                    // x is the sample index scaled to the width; y is flipped, so 0 sits at the
                    // bottom and 100 at the top. Example: on a 396-by-200 box, sample 120 at level
                    // 25 becomes the point (198, 150). Both use integer division.
                    Point[] points = levels.Select((v, i) => new Point(i * graph.Width / 240, graph.Height - v * graph.Height / 100)).ToArray();
                    // DrawLines needs at least two points, so a channel with a single sample is
                    // not drawn.
                    if (points.Length > 1)
                        e.Graphics.DrawLines(new Pen(colors[c++ % colors.Length]), points);
                }
            };
            timer.Start();
            FormClosed += (sender, e) => timer.Dispose();
        }
    }

    /// <summary>Counts of what the engine knows, refreshed each second until Stop.</summary>
    public class statisticsForm : SimpleForm
    {
        /// <summary>
        /// The timer is a field so that Stop can reach it. Nothing else stops the refresh, not even
        /// closing the form.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 1000 };

        public statisticsForm(VoiceManager vM) : base("Statistics", 320)
        {
            Label label = Add(new Label { Name = "statistics" }, 80);
            timer.Tick += (sender, e) => label.Text = "Channels: " + vM.getChannels().Count + "\nActive channel: " + vM.getActiveChannel() +
                "\nInstructors: " + vM.getAliveInstructors().Count + "\nManikins: " + vM.getAliveManikins().Count;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }
    }

    /// <summary>The sound devices, the audio-routing pan, audio routing and the virtual manikin.</summary>
    public class DeviceConfigurationForm : SimpleForm
    {
        public DeviceConfigurationForm(DeviceConfiguration configuration) : base("Select device", 320)
        {
            Add(new Label { Text = "Microphone (input device)" }, 16);
            ComboBox input = Add(new ComboBox { Name = "inputDevice", DropDownStyle = ComboBoxStyle.DropDownList });
            Add(new Label { Text = "Speech (output device)" }, 16);
            ComboBox output = Add(new ComboBox { Name = "outputDevice", DropDownStyle = ComboBoxStyle.DropDownList });
            Add(new Label { Text = "Audio routing device and pan" }, 16);
            ComboBox route = Add(new ComboBox { Name = "audioRouteDevice", DropDownStyle = ComboBoxStyle.DropDownList });
            ComboBox pan = Add(new ComboBox { Name = "pan", DropDownStyle = ComboBoxStyle.DropDownList });
            CheckBox routing = Add(new CheckBox { Name = "audioRouting", Text = "Audio routing", Checked = configuration.EnableAudioRoute });
            CheckBox virtualManikin = Add(new CheckBox { Name = "virtualManikin", Text = "Virtual manikin", Checked = configuration.IsVirtualManikin });
            input.Items.AddRange(AudioDevice.All);
            output.Items.AddRange(AudioDevice.All);
            route.Items.AddRange(AudioDevice.All);
            input.SelectedItem = configuration.InputDevice;
            output.SelectedItem = configuration.OutputDevice;
            route.SelectedItem = configuration.AudioRouteOutputDevice;
            // The pan choices are the names of the DevicePan.Pan values. The current pan is
            // selected by its string.
            pan.Items.AddRange(Enum.GetNames(typeof(DevicePan.Pan)));
            pan.SelectedItem = configuration.audioRouteDevicePan.PanString;
            // OK applies the changes in a fixed order. Each device setter calls its handlers, even
            // for an unchanged device. The pan is then saved through ConfigManager so the next
            // DeviceConfiguration restores it. The two flags call their handlers only when they
            // change. Cancel changes nothing.
            AddButtons("OK", "Cancel").Click += (sender, e) =>
            {
                configuration.SetInputDevice((AudioDevice)input.SelectedItem);
                configuration.SetOutputDevice((AudioDevice)output.SelectedItem);
                configuration.SetAudioRouteOutputDevice((AudioDevice)route.SelectedItem);
                configuration.audioRouteDevicePan.PanString = (string)pan.SelectedItem;
                ConfigManager.sGet().AudioRoutePanSetting = configuration.audioRouteDevicePan.PanString;
                configuration.EnableAudioRoute = routing.Checked;
                configuration.IsVirtualManikin = virtualManikin.Checked;
                Close();
            };
        }
    }

    public class ManualConnectDialog : SimpleForm
    {
        private readonly TextBox host, ip;

        public ManualConnectDialog() : base("Connect manually", 300)
        {
            Add(new Label { Text = "Host name" }, 16);
            host = Add(new TextBox { Name = "host" });
            Add(new Label { Text = "IP address" }, 16);
            ip = Add(new TextBox { Name = "ip" });
            // No handler is attached here. The caller reads ResultHost and ResultIP after
            // ShowDialog returns OK.
            AddButtons("Connect", "Cancel");
        }

        public string ResultHost => host.Text.Trim();
        public string ResultIP => ip.Text.Trim();
    }

    public class LinkBoxConnectDialog : SimpleForm
    {
        public LinkBoxConnectDialog(VoiceConferenceForm main) : base("Connect to link box", 300)
        {
            Add(new Label { Text = "Link box address" }, 16);
            TextBox address = Add(new TextBox { Name = "address" });
            // The trimmed address goes to the main window on OK. The button's OK result then ends
            // the dialog when it is modal.
            AddButtons("Connect", "Cancel").Click += (sender, e) => main.ConnectToLinkBox(address.Text.Trim());
        }
    }

    /// <summary>The volume at which one attendee is heard, shown at the pointer.</summary>
    public class VolumeSliderForm : Form
    {
        public VolumeSliderForm(string networkName, string displayName)
        {
            Text = displayName;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(200, 50);
            // The slider always starts at full volume, whatever the volume currently is.
            TrackBar volume = new TrackBar { Name = "volume", Minimum = 0, Maximum = 100, Value = 100, Dock = DockStyle.Fill };
            // The 0 to 100 slider is scaled to a 0 to 1 gain for this attendee's network name: 75
            // becomes 0.75.
            volume.Scroll += (sender, e) => VoiceManager.sGet().SetChannelVolume(networkName, volume.Value / 100f);
            Controls.Add(volume);
            // The window closes as soon as it loses focus, so a click anywhere else dismisses it.
            Deactivate += (sender, e) => Close();
        }

        public void Popup(Control owner)
        {
            // The owner is the form that holds the given control. StartPosition is Manual, so the
            // caller sets Location.
            Show(owner.FindForm());
        }
    }

    public class ChangeAttendeeName : SimpleForm
    {
        public TextBox changeAttendeeNameFormNewAttendeeNameTextBox;

        public ChangeAttendeeName() : base("Change attendee name", 300)
        {
            Add(new Label { Text = "New name" }, 16);
            changeAttendeeNameFormNewAttendeeNameTextBox = Add(new TextBox { Name = "newName" });
            AddButtons("OK", "Cancel");
        }
    }

    /// <summary>Greys a channel window while the channel is off; its on/off button stays above it, to be clicked.</summary>
    public class InactiveOverlay
    {
        private readonly Panel panel;
        private readonly Control onOffButton;

        public InactiveOverlay(ChannelForm owner)
        {
            // A gray panel with alpha 160 covers the whole background panel. It starts hidden.
            panel = new Panel { Name = "inactiveOverlay", BackColor = Color.FromArgb(160, Color.Gray), Dock = DockStyle.Fill, Visible = false };
            owner.channelFormBackgroundPanel.Controls.Add(panel);
            onOffButton = owner.channelFormOnOffButtonPictureBox;
        }

        public bool Visible => panel.Visible;

        public void Show()
        {
            panel.Visible = true;
            panel.BringToFront();
            onOffButton.BringToFront();
        }

        public void Hide()
        {
            panel.Visible = false;
        }
    }

    public class ListViewDoubleBuffered : ListView
    {
        public ListViewDoubleBuffered()
        {
            // DoubleBuffered is protected on Control, which is why a subclass is needed to turn it
            // on. This stops flicker when items are redrawn.
            DoubleBuffered = true;
        }
    }
}

namespace ZalrevelUserControls
{
    /// <summary>A level bar, filled from the lower to the upper colour.</summary>
    public class customProgressBar : Control
    {
        public enum OrientationEnum { Horizontal, Vertical }

        private int value;

        public bool Enable { get; set; }
        public int Maximum { get; set; } = 100;
        public int Minimum { get; set; }
        public OrientationEnum Orientation { get; set; }
        public Color progressBarLowerColor { get; set; } = Color.LimeGreen;
        public Color progressBarUpperColor { get; set; } = Color.Red;
        public BorderStyle BorderStyle { get; set; }

        public customProgressBar()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// The setter clamps to Minimum..Maximum and repaints. With the default 0..100, setting 130
        /// stores 100. Changing Minimum or Maximum later does not clamp the stored value again.
        /// </summary>
        public int Value
        {
            get { return value; }
            set
            {
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // part is the filled share of the range. It is 0 when the range is empty, which avoids
            // dividing by zero. Example: value 30 with range 0..120 gives 0.25.
            float part = Maximum == Minimum ? 0 : (float)(value - Minimum) / (Maximum - Minimum);
            // A vertical bar fills from the bottom up: at height 200 and part 0.25 it is the strip
            // from y 150, 50 high. A horizontal bar fills from the left.
            Rectangle bar = Orientation == OrientationEnum.Vertical
                ? new Rectangle(0, (int)(Height * (1 - part)), Width, (int)(Height * part))
                : new Rectangle(0, 0, (int)(Width * part), Height);
            if (bar.Width > 0 && bar.Height > 0)
            {
                // The gradient spans the whole control, not just the bar, so each colour stays
                // fixed in place. A low bar shows mostly the lower colour. An angle of 270 runs
                // the gradient upward for a vertical bar.
                using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle, progressBarLowerColor, progressBarUpperColor, Orientation == OrientationEnum.Vertical ? 270f : 0f))
                    e.Graphics.FillRectangle(brush, bar);
            }
            if (BorderStyle != BorderStyle.None)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Gray, ButtonBorderStyle.Solid);
        }
    }
}
