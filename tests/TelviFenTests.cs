/*
 * Drives the channel window's view model end to end against the update service that the collection
 * fixture runs. The constructor puts the access point on channel 6, starts the model and waits for
 * its first scan and for the adapter to follow. Commands are executed as a click would run them,
 * and Run then polls model.Result, because each command finishes on another thread. A timer keeps
 * reporting user actions so that the model never counts as idle, except where a test sets idle.
 * Dispose restores the static channel set and network list, so the next test starts with every
 * channel and no foreign networks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Inssider;
using TelviFen;
using UpdateService;
using Xunit;
using ZalrevelConnectionLib;

// TelviFen's model as its window joins it, against UpdateService (the access point's channel side)
// and ZalneTra on this machine; the Wi-Fi radio is the stand-in of stubs/Inssider.cs.
[Collection("UpdateService")]
public class TelviFenTests : IDisposable
{
    readonly UpdateServiceProcess service;
    readonly ServerObject server;
    readonly MainViewModel model = new MainViewModel();
    /// <summary>
    /// The tests read this adapter's Channel to see where the radio ended up.
    /// </summary>
    readonly WifiAdapter adapter = WifiAdapter.All()[0];
    readonly Timer user; // the user at the window: a click now and then, unless a test leaves the program idle
    /// <summary>
    /// Volatile because the timer callback reads it on a pool thread while the test thread sets it.
    /// </summary>
    volatile bool idle;

    public TelviFenTests(UpdateServiceProcess service)
    {
        this.service = service;
        server = service.Server();
        // Setting 6 and confirming it at once gives every test the same starting channel, whatever
        // the previous test left on the shared service.
        server.SetChannel(6, 6, 60000);
        server.ConfirmChannelChange(6);
        model.SelectedAdapter = model.AdapterList[0];
        bool scanned = false; // the first scan reconnects the radio, which leaves no channel for a moment
        // Subscribed before Start so that the first AdapterList change cannot be missed.
        model.PropertyChanged += (sender, e) => scanned |= e.PropertyName == "AdapterList";
        model.Start();
        // The timer fires at once and then every 200 ms. The flag is read on each tick, so setting
        // idle stops the clicks from the next tick on.
        user = new Timer(state => { if (!idle) model.NotifyUserAction(); }, null, 0, 200);
        Assert.True(Wait.Until(() => scanned && adapter.Channel == 6));
    }

    public void Dispose()
    {
        user.Dispose();
        model.Dispose();
        // Tests remove channels from this static set; adding 1 to 13 back restores it for the next
        // test.
        WifiAdapter.SupportedChannels.UnionWith(Enumerable.Range(1, 13).Select(c => (uint)c));
        // Cleared under the same lock that the tests take when they add networks.
        lock (Scanner.VisibleNetworks) Scanner.VisibleNetworks.Clear();
    }

    string Run(System.Windows.Input.ICommand command)
    {
        command.Execute(null);
        // Result stays empty until the command ends on its own thread. The status text goes into
        // the failure message to show where it stopped.
        Assert.True(Wait.Until(() => model.Result != "", 30000), "no result; status " + model.ChannelStatus);
        return model.Result;
    }

    string SetChannel(uint channel)
    {
        model.ChannelText = channel.ToString();
        return Run(model.SetChannelCommand);
    }

    static WirelessDetails Network(byte id, uint channel)
    {
        // The id byte makes the MAC address and the SSID unique. The rates 1, 2, 5.5 and 11 Mb/s
        // are all 802.11b rates, which is why such a network's Protocols shows "b".
        return new WirelessDetails { MacAddress = new MacAddress(new byte[] { 2, 0, 0, 0, 0, id }), Ssid = "other" + id, Channel = channel, Rssi = -70, Rates = new List<double> { 1, 2, 5.5, 11 } };
    }

    [Fact]
    public void SetChannelSucceeds()
    {
        Assert.Equal("Success: channel 3", SetChannel(3));
        Assert.Equal(3u, server.GetChannel());
        Thread.Sleep(2000); // confirmed: no fallback
        Assert.Equal(3u, server.GetChannel());
    }

    [Fact]
    public void SetChannelCouldNotBeChangedWhenTheAccessPointDoesNotAnswer()
    {
        // With the service killed, nothing answers the model's request. The fixture's Server()
        // starts the service again for the next test.
        service.Process.Kill();
        service.Process.WaitForExit();
        Assert.Equal("ChannelCouldNotBeChanged", SetChannel(3));
    }

    [Fact]
    public void SetChannelFallsBackWhenTheAdapterCannotFollow()
    {
        // The adapter cannot tune to 9, so after the access point moves it never reconnects, and
        // the model has to put the access point back on 6.
        WifiAdapter.SupportedChannels.Remove(9);
        List<string> trace = new List<string>();
        // Each status change is stamped with seconds.milliseconds and both channels. The trace is
        // shown only when the result is wrong.
        Action<string> tracer = text => { lock (trace) trace.Add(DateTime.Now.ToString("ss.fff") + " " + text + " ap=" + server.GetChannel() + " ad=" + adapter.Channel); };
        ChannelStateBase.StatusChanged += tracer;
        string result = SetChannel(9);
        // StatusChanged is static, so the handler is removed here to keep it from outliving the
        // test.
        ChannelStateBase.StatusChanged -= tracer;
        Assert.True(result == "ChannelCouldNotBeChanged", result + "\n" + string.Join("\n", trace));
        Assert.Equal(6u, server.GetChannel());
        Assert.Equal(6u, adapter.Channel);

        // a timeout while waiting for the adapter starts the fallback as well
        model.ChannelText = "9";
        model.SetChannelCommand.Execute(null);
        Assert.True(Wait.Until(() => model.ChannelStatus == "Reconnecting on channel 9..."));
        Thread.Sleep(1000); // a third of the way to the deadline: the fallback then outlasts the access point's return to 6
        // Raises the timeout event by hand instead of waiting for the real deadline.
        ChannelStateBase.Signal(StateEvent.Timeout);
        Assert.True(Wait.Until(() => model.Result != "", 30000), "no result; status " + model.ChannelStatus);
        Assert.Equal("ChannelCouldNotBeChanged", model.Result);
        Assert.Equal(6u, server.GetChannel());
    }

    [Fact]
    public void SetChannelLosesTheConnectionWhenTheAdapterFindsNoChannel()
    {
        // With no supported channel the adapter cannot reconnect anywhere, not even back on 6.
        WifiAdapter.SupportedChannels.Clear();
        Assert.Equal("LostConnection", SetChannel(9));
    }

    [Fact]
    public void QuickAnalysisMovesAwayFromInterferingNetworks()
    {
        Assert.Equal("ChannelCouldNotBeChanged", Run(model.QuickAnalysisCommand)); // nothing interferes
        Assert.Equal("Not changed: no network interferes with the current channel.", model.ChannelStatus);
        // Networks on 6, 4 and 1 crowd the lower channels, which leaves 11 as the channel the
        // analysis picks.
        lock (Scanner.VisibleNetworks) Scanner.VisibleNetworks.AddRange(new[] { Network(1, 6), Network(2, 4), Network(3, 1) });
        string result = Run(model.QuickAnalysisCommand);
        Assert.Equal("Success: channel 11", result);
        Assert.Equal(11u, server.GetChannel());
    }

    [Fact]
    public void ThoroughAnalysisTestsTheChannelsAndSetsTheFastest()
    {
        string result = Run(model.ThoroughAnalysisCommand);
        Assert.StartsWith("Success: channel ", result);
        // The channel is read back from the result text, because which channel turns out fastest
        // is not known in advance.
        Assert.Equal(uint.Parse(result.Substring("Success: channel ".Length)), server.GetChannel());
    }

    [Fact]
    public void CancelReturnsTheAccessPointToItsChannel()
    {
        // With 9 unsupported, the change stalls at reconnecting, which leaves time to cancel
        // before any result arrives.
        WifiAdapter.SupportedChannels.Remove(9);
        model.ChannelText = "9";
        model.SetChannelCommand.Execute(null);
        Assert.True(Wait.Until(() => model.ChannelStatus == "Reconnecting on channel 9..."));
        Assert.Equal("Interrupted", Run(model.CancelCommand));
        Assert.Equal(6u, server.GetChannel());
    }

    [Fact]
    public void VisibleNetworksAreListedWithTheirInterferenceMarks()
    {
        lock (Scanner.VisibleNetworks) Scanner.VisibleNetworks.AddRange(new[] { Network(1, 8), Network(2, 36) });
        // Waiting until CompetingChannel is 6 lets the model take in the added networks before the
        // window is opened.
        Assert.True(Wait.Until(() => model.Networks.CompetingChannel == 6));
        NetworksViewModel shown = null;
        model.NetworksWindowRequested += networks => shown = networks;
        model.ShowNetworksCommand.Execute(null);
        // Three rows: the two added networks and the network that the adapter is connected to.
        Assert.True(Wait.Until(() => shown.NetworksList.Count == 3));
        // Channel 8 is within reach of 6, so it is marked Yes. Channel 36 lies in the 5 GHz band
        // and gets no mark.
        Assert.Equal("Yes", shown.NetworksList.Single(n => n.Ssid == "other1").InterferingText);
        Assert.Equal("", shown.NetworksList.Single(n => n.Ssid == "other2").InterferingText);
        Assert.Equal("Current", shown.NetworksList.Single(n => n.Ssid == "Manikin").InterferingText);
        Assert.Equal("b", shown.NetworksList.Single(n => n.Ssid == "other1").Protocols);

        // the open window follows a channel change: the networks in view, marked against the new channel
        Assert.Equal("Success: channel 1", SetChannel(1));
        // Both the new network and the changed channel must reach the window that is already open,
        // which shows that it keeps updating.
        lock (Scanner.VisibleNetworks) Scanner.VisibleNetworks.Add(Network(3, 3));
        Assert.True(Wait.Until(() => shown.CompetingChannel == 1 && shown.NetworksList.Count == 4));
        // After the move to 1, channel 8 is out of reach and 3 is within it, so the two marks
        // swap.
        Assert.Equal("", shown.NetworksList.Single(n => n.Ssid == "other1").InterferingText);
        Assert.Equal("Yes", shown.NetworksList.Single(n => n.Ssid == "other3").InterferingText);
    }

    static ProgramRun ZalneTra()
    {
        // Each run gets a fresh, empty temporary folder as its working directory, so runs share no
        // files.
        string folder = Path.Combine(Path.GetTempPath(), "telvifen-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return new ProgramRun(Path.Combine(ProgramRun.Bin, "ZalneTra.exe") + " -cl", folder);
    }

    /// <summary>What the device list's bars (MainView.xaml) show of a device: each binding's path read from it.</summary>
    static List<object> Bars(DeviceData device)
    {
        // The XAML is read from the source tree, four folders above the binary folder, so the test
        // follows the real bindings.
        XDocument view = XDocument.Load(Path.Combine(ProgramRun.Bin, "..", "..", "..", "..", "TelviFen", "src", "MainView.xaml"));
        List<object> shown = new List<object>();
        foreach (XElement bar in view.Descendants().Where(e => e.Name.LocalName == "PerformanceBar"))
        {
            foreach (string property in new[] { "Value", "Text" })
            {
                object value = device;
                // Takes the path inside {Binding ...} and walks it one property at a time with
                // reflection, starting from the device.
                foreach (string name in Regex.Match((string)bar.Attribute(property), @"\{Binding (\S+)\}").Groups[1].Value.Split('.'))
                    value = value.GetType().GetProperty(name).GetValue(value);
                shown.Add(value);
            }
        }
        return shown;
    }

    [Fact]
    public void ZalneTraIsFoundMeasuredShownAndMeasuredAgainAfterItDroppedOut()
    {
        DeviceData device;
        using (ZalneTra())
        {
            // The model is given up to 15 s to find the program and list it as the only device.
            Assert.True(Wait.Until(() => model.DeviceList.Count == 1, 15000));
            device = model.DeviceList[0];
            Assert.Equal(Dns.GetHostName(), device.HostName);
            Assert.True(Wait.Until(() => device.TransferQuality != null && device.PingQuality != null && device.LargePingQuality != null && device.Type == DeviceType.Computer, 20000),
                device.TransferQuality + "|" + device.PingQuality + "|" + device.LargePingQuality + "|" + device.Type);
            Assert.True(device.TransferQuality.Performance > 0, device.TransferQuality.ToString());
            List<object> bars = Bars(device); // ping, large ping, transfer: each a performance and a text
            Assert.Equal(6, bars.Count);
            // Even positions hold the Value bindings and odd positions the Text bindings, because
            // the inner loop adds them in that order.
            Assert.All(bars.Where((value, i) => i % 2 == 0), value => Assert.IsType<double>(value));
            Assert.All(bars.Where((value, i) => i % 2 == 1), value => Assert.False(string.IsNullOrEmpty(value as string)));
            // Index 4 is the value of the third bar, which is the transfer performance in the
            // order given above.
            Assert.True((double)bars[4] > 0);
        }
        // Disposing the run ended the program, so the next transfer measurement fails and its text
        // starts with Failed.
        Assert.True(Wait.Until(() => device.TransferQuality.ToString().StartsWith("Failed"), 15000), device.TransferQuality.ToString());
        using (ZalneTra())
        {
            Assert.True(Wait.Until(() => device.TransferQuality.Performance > 0, 20000), device.TransferQuality.ToString());
            // The device that returns is the same DeviceData object, not a second entry.
            Assert.Same(device, model.DeviceList.Single());
        }
    }

    [Fact]
    public void AnIdleProgramStartsTheDeviceListOver()
    {
        using (ZalneTra())
        {
            Assert.True(Wait.Until(() => model.DeviceList.Count == 1, 15000));
            DeviceData first = model.DeviceList[0];
            int resets = 0;
            model.ResetNowEvent += (sender, e) => Interlocked.Increment(ref resets);
            Thread.Sleep(3000); // longer than the idle interval, with the user active
            Assert.Equal(0, resets);
            Assert.Same(first, model.DeviceList.Single());
            // Counted before going idle, so that the thread count after the resets can be compared
            // with it.
            int threads = ActionThreads();
            idle = true;
            Assert.True(Wait.Until(() => resets > 0));
            Assert.True(Wait.Until(() => model.DeviceList.Count == 1 && model.DeviceList.First() != first, 10000)); // found again from its announcements
            // each reset stops the device's measurements and starts them on a new connection: the old worker thread ends
            Assert.True(Wait.Until(() => resets >= 3 && model.DeviceList.Count == 1, 15000));
            Assert.True(Wait.Until(() => ActionThreads() <= threads, 5000), ActionThreads() + " measurement threads, " + threads + " before the resets");
        }
    }

    /// <summary>The process's threads that run periodic actions (Mono gives each thread its name).</summary>
    static int ActionThreads() => Directory.GetDirectories("/proc/self/task").Count(task => { try { return File.ReadAllText(Path.Combine(task, "comm")).StartsWith("ActionThread"); } catch (IOException) { return false; } });
}

/// <summary>
/// Runs the quality measurements against a connection-service server in this process and checks
/// that removing the client stops its results.
/// </summary>
public class QualityModelTests
{
    [Fact]
    public void RemovedConnectionIsNoLongerMeasured()
    {
        ConnectionServiceServerManager server = new ConnectionServiceServerManager();
        server.StartServer();
        try
        {
            ConnectionServiceClient client = new ConnectionServiceClient(IPAddress.Loopback);
            Assert.True(client.Connect());
            QualityModel quality = new QualityModel();
            int results = 0;
            quality.QualityChanged += (address, value, performance, type, name) => Interlocked.Increment(ref results);
            // Three kinds of measurement run on one client, and every result raises
            // QualityChanged. The handler counts them with Interlocked because it may run on
            // several threads at once.
            quality.AddMeasurement(client, QualityModel.MeasurementType.Transfer, "Transfer", 1024, 10);
            quality.AddMeasurement(client, QualityModel.MeasurementType.TypeCheck, "TypeCheck", 0, 10);
            quality.AddMeasurement(client, QualityModel.MeasurementType.Ping, "Ping", 1, 10);
            Assert.True(Wait.Until(() => results > 5));
            quality.RemoveMeasurement(client);
            // The first 200 ms lets a measurement that is already under way finish. After that,
            // the count must stay still for another 500 ms.
            Thread.Sleep(200);
            int after = results;
            Thread.Sleep(500);
            Assert.Equal(after, results);
        }
        finally
        {
            // Stopped in finally so that a failed assertion does not leave the server running for
            // later tests.
            server.StopServer();
        }
    }
}
