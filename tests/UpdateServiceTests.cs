/*
 * Starts the update service as a separate process and calls it the ways its clients do: .NET
 * remoting on port 8086, a UDP discovery request on 8087, the network-configuration client class
 * and, for a stop, mono-service with a TERM signal. UpdateServiceProcess is the xUnit collection
 * fixture, so every class in the UpdateService collection shares one running service. Server()
 * starts the service again whenever a test has killed it, which lets tests end the process freely.
 * Effects on the machine are observed through the service's printed output, the tool log, the
 * write-filter state file and the registry. The last classes test parts directly in this process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LanviviaWin7WifiAPClient;
using Microsoft.Win32;
using UpdateService;
using Xunit;

/// <summary>
/// UpdateService.exe started as the README says (-cl, the Windows tools' stand-ins first on PATH), in a
/// working folder of its own; it is started again when a test ended it.
/// </summary>
public class UpdateServiceProcess : IDisposable
{
    public static readonly string Bin = ProgramRun.Bin;
    /// <summary>
    /// A GUID in the folder name keeps two fixtures or two test runs from sharing files.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "updateservice-" + Guid.NewGuid().ToString("N"));
    ProgramRun run;

    public UpdateServiceProcess()
    {
        // The tmp folder must exist before the first start, because Start points TMPDIR at it.
        Directory.CreateDirectory(Path.Combine(Folder, "tmp"));
    }

    /// <summary>
    /// Null until Server() has started the service for the first time.
    /// </summary>
    public Process Process => run?.Process;
    public List<string> Output => run.Output;

    public ProgramRun Start(string waitFor = "RemotingStarted")
    {
        // The environment pairs point the write-filter state, the tool log and temporary files
        // into this fixture's folder, where the tests read them.
        ProgramRun started = new ProgramRun(Path.Combine(Bin, "UpdateService.exe") + " -cl", Folder, "EWFMGR_STATE", Path.Combine(Folder, "ewf"), "STANDIN_TOOL_LOG", Path.Combine(Folder, "tools.log"), "TMPDIR", Path.Combine(Folder, "tmp"));
        // When the awaited line, RemotingStarted by default, never appears, the assertion fails
        // with the service's whole output.
        Assert.True(started.WaitFor(waitFor), "not started: " + string.Join("\n", started.Output));
        return started;
    }

    public bool Printed(string text) => run.Printed(text);

    public ServerObject Server()
    {
        // A killed or exited service is restarted here, which is why a test may end the service
        // without breaking the tests after it.
        if (run == null || run.Process.HasExited)
            run = Start();
        // Only one channel named tcp can be registered in the process, so it is registered on
        // first use only.
        if (ChannelServices.GetChannel("tcp") == null)
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
        // Returns a remoting proxy; nothing reaches the service until a method is called on it.
        return (ServerObject)Activator.GetObject(typeof(ServerObject), "tcp://127.0.0.1:8086/UpdateService");
    }

    /// <summary>
    /// Empty until some tool has run and written the log.
    /// </summary>
    public string ToolLog => File.Exists(Path.Combine(Folder, "tools.log")) ? File.ReadAllText(Path.Combine(Folder, "tools.log")) : "";

    public void Dispose()
    {
        run?.Dispose();
    }
}

[CollectionDefinition("UpdateService")]
public class UpdateServiceCollection : ICollectionFixture<UpdateServiceProcess> { }

[Collection("UpdateService")]
public class UpdateServiceTests
{
    readonly UpdateServiceProcess service;
    readonly ServerObject server;

    public UpdateServiceTests(UpdateServiceProcess service)
    {
        this.service = service;
        server = service.Server();
    }

    /// <summary>Asks until the service answers (its responder starts just after remoting).</summary>
    public static string Discover(UdpClient client)
    {
        // The request is sent to 8087 again on every poll, since the first requests may arrive
        // before the responder listens.
        byte[] request = Encoding.ASCII.GetBytes("ANY_LANVIVIA_UPDATESERVICE?");
        IPEndPoint from = null;
        string answer = null;
        // Each Receive gives up after 500 ms with a SocketException, which ends that poll so that
        // the request is sent again. After 15 s without an answer, the result is null.
        client.Client.ReceiveTimeout = 500;
        Wait.Until(() =>
        {
            client.Send(request, request.Length, "127.0.0.1", 8087);
            try { answer = Encoding.ASCII.GetString(client.Receive(ref from)); } catch (SocketException) { }
            return answer != null;
        }, 15000);
        return answer;
    }

    [Fact]
    public void DiscoveryRequestIsAnsweredWithTheHostName()
    {
        // The client binds the fixed port 8088 on loopback. The stop test binds the same port,
        // which works because the collection runs its tests one at a time.
        using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8088)))
            Assert.Equal(Dns.GetHostName(), Discover(client));
    }

    [Fact]
    public void FirmwareUpdateChecksTheCrcAndRaisesTheVersion()
    {
        // An unknown module name is refused, and only then is a known module selected for the
        // update.
        Assert.False(server.SetModule("NoSuchBoard"));
        Assert.True(server.SetModule("Headboard"));
        string before = server.GetVersion();
        Assert.Equal("1.0", server.GetBootLoaderVer());
        // the rows and the CRC as the base-board program's hex converter makes them
        ManikinUpdateClient.iHexConv hex = new ManikinUpdateClient.iHexConv(BaseBoardTests.HexFile(BaseBoardTests.Pic24Image(24)));
        System.Collections.ArrayList rows = hex.makePIC24Hrows();
        Assert.True(server.InitializeUpdate());
        foreach (byte[] row in rows)
            Assert.True(server.TransferData(row));
        // A CRC that is off by one is refused. The correct CRC that follows still succeeds, so the
        // refusal did not spoil the rows already transferred.
        Assert.False(server.EndUpdate((ushort)(hex.getDataCRC() + 1)));   // wrong CRC
        Assert.True(server.EndUpdate(hex.getDataCRC()));
        Assert.NotEqual(before, server.GetVersion());

        Assert.True(server.SetModule("Baseboard"));
        // With a file size of 8 bytes, one 4-byte row is half the file, hence the 50%.
        server.setBaseBoardFileSize(8);
        Assert.True(server.InitializeUpdate());
        Assert.True(server.TransferData(new byte[4]));
        Assert.Equal("50%", server.GetProgressStatus());
        // After the abort, the transfer that had started accepts no more data.
        server.abortOperations();
        Assert.False(server.TransferData(new byte[4]));
        server.Disconnect();
    }

    [Fact]
    public void RebootsNeverReachThisMachineAndTheCommitFlagIsStored()
    {
        server.rebootBaseBoard();
        server.rebootSOM(); // AllowSOMReboot is false: only the board reboots
        // Both calls print a board reboot. The tool log must show no Shutdown, because this
        // machine is never restarted.
        Assert.True(Wait.Until(() => service.Output.Count(l => l.Contains("MainBoard: reboot")) >= 2));
        Assert.DoesNotContain("Shutdown", service.ToolLog);
        server.setRebootCommitFlag();
        // The flag is read straight from the registry as the integer 1.
        Assert.Equal(1, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Zalrevel Medical\SimMan3G").GetValue("RebootAndCommit"));
    }

    [Fact]
    public void WriteFilterStateAndCommands()
    {
        // The write filter starts out active. A commit shows up as COMMIT in the state file named
        // by EWFMGR_STATE.
        Assert.True(server.isEWFActive());
        server.EWFCommit();
        Assert.Contains("COMMIT", File.ReadAllText(Path.Combine(service.Folder, "ewf")));
        Assert.True(server.DisableEWF());
        Assert.True(server.EnableEWF());
        Assert.True(server.CommitanddisableEWF());
    }

    [Fact]
    public void InstallAndVersionQueries()
    {
        // The service reports the version of the assembly that defines ServerObject.
        Assert.Equal(typeof(ServerObject).Assembly.GetName().Version.ToString(), server.getMyVersion());
        Assert.Equal("1.0.0/1.0.1", server.GetSOMImageVersion());
        RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\LANVIVIA SOM install");
        uninstall.SetValue("DisplayVersion", "2.1.0");
        string marker = Path.Combine(service.Folder, "uninstalled");
        string uninstaller = Path.Combine(service.Folder, "uninstall.sh");
        // The uninstaller writes its first argument to a marker file, so the test can see how the
        // service called it.
        File.WriteAllText(uninstaller, "#!/bin/sh\necho \"$1\" > " + marker + "\n");
        Process.Start("chmod", "+x " + uninstaller).WaitForExit();
        uninstall.SetValue("UninstallString", uninstaller);
        uninstall.Close(); // written through to the registry files that the service reads
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            key.SetValue("Install", 1);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\SimSW LANVIVIA SOM install"))
            key.SetValue("DisplayVersion", "3.0.1");

        Assert.Equal("2.1.0", server.GetOldInstallationVersion());
        Assert.Equal("3.0.1", server.GetSimSWInstallationVersion());
        Assert.True(server.IsDotNet4Installed());
        Assert.True(server.UninstallLegacyVersion());
        // The service passes /S as the uninstaller's first argument.
        Assert.Equal("/S", File.ReadAllText(marker).Trim());
        server.RunOldInstallation(true);
        Assert.True(server.IsRunningOldInstallation());
    }

    [Fact]
    public void NetworkConfigurationAndPresets()
    {
        string profile = server.GetNetworkConfiguration();
        // The profile carries this machine's name as its ComputerName.
        Assert.Contains("<ComputerName>" + Environment.MachineName + "</ComputerName>", profile);
        // an element the service does not know is skipped, so is an adapter this machine lacks, and the name is never applied to this machine
        server.SetNetworkConfiguration("<ComputerConfiguration><Unknown>x</Unknown><NetworkConfig><PartOfCaptionName>No such adapter</PartOfCaptionName><DHCPEnabled>True</DHCPEnabled></NetworkConfig><ComputerName>renamed</ComputerName></ComputerConfiguration>");
        // The rename only shows as a printed request. The test waits for that line because the
        // service prints it after the call has returned.
        Assert.True(Wait.Until(() => service.Printed("computer name 'renamed' requested")));

        // The slash in lab/1 is stored as an underscore, yet the preset is read back under the
        // name as given.
        server.SetNetworkConfigurationPreset("lab/1", profile, new List<string>());
        Assert.Contains("lab_1", server.GetNetworkConfigurationPresets());
        Assert.Equal(profile, server.GetNetworkConfigurationPreset("lab/1", new List<string>()));
        // Presets named in the list survive the call and every other preset is removed. Here lab_1
        // is kept, and the next call, whose list is empty, drops it.
        server.SetNetworkConfigurationPreset("lab 2", "<x/>", new List<string> { "lab_1" });
        Assert.Equal(new[] { "lab 2", "lab_1" }, server.GetNetworkConfigurationPresets().OrderBy(n => n));
        server.SetNetworkConfigurationPreset("lab 2", "<x/>", new List<string>());
        Assert.Equal(new[] { "lab 2" }, server.GetNetworkConfigurationPresets());
    }

    [Fact]
    public void ChannelIsSetConfirmedFallenBackCycledAndCancelled()
    {
        // The legal channels depend on the band of the channel asked about: channel 6 gives 1 to
        // 11, and channel 36 gives a list of 21.
        Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }, server.GetLegalChannels(6));
        Assert.Equal(21, server.GetLegalChannels(36).Length);

        // The arguments are channel, fallback and timeout in ms. Confirming within the 5 s keeps
        // channel 1.
        server.SetChannel(1, 6, 5000);
        Assert.True(server.ConfirmChannelChange(1));
        Assert.Equal(1u, server.GetChannel());

        // 300 ms without a confirm returns the access point to the fallback, channel 1.
        server.SetChannel(11, 1, 300);
        Assert.Equal(11u, server.GetChannel());
        Assert.True(Wait.Until(() => server.GetChannel() == 1)); // no confirm: back to the fallback

        // Each confirm moves the cycle on to the next channel.
        server.CycleChannels(new uint[] { 3, 4 }, 300);
        Assert.Equal(3u, server.GetChannel());
        server.ConfirmChannelChange(3);
        Assert.Equal(4u, server.GetChannel());
        Assert.True(Wait.Until(() => server.GetChannel() == 1)); // after the last: back where it started

        server.SetChannel(9, 1, 5000);
        // Cancelling returns to the fallback 1 at once, without waiting out the 5 s.
        server.CancelChannelOperations();
        Assert.Equal(1u, server.GetChannel());
    }

    [Fact]
    public void QualityEchoAndDings()
    {
        // 5000 bytes that count from 0 to 255 over and over, so a reordered or truncated echo
        // would show.
        byte[] payload = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
        Assert.True(server.QualityTestSend(payload));
        Assert.Equal(payload, server.QualityTestReceive());

        server.PlayDings(2);
        // Each ding appears as a printed line ending in ding.wav, one line per count.
        Assert.Equal(2, service.Output.Count(l => l.EndsWith("ding.wav")));
        // A Windows-style path is accepted as well.
        Assert.True(server.PlaySound(@"c:\windows\media\chimes.wav"));
        string alarm = Path.Combine(service.Folder, "Sounds", "Alarm.wav"); // a path with capitals plays as given
        Directory.CreateDirectory(Path.GetDirectoryName(alarm));
        File.Copy(Path.Combine(UpdateServiceProcess.Bin, "ding.wav"), alarm);
        Assert.True(server.PlaySound(alarm));
        Assert.False(server.PlaySound("/no/such/sound.wav"));
    }

    [Fact]
    public void RunScriptDecryptsAndReportsTheInterpretersError()
    {
        // Encrypt is reached by reflection on the service's assembly and gives a script that the
        // service can decrypt.
        string encrypted = (string)typeof(ServerObject).Assembly.GetType("UpdateService.ScriptRunner").GetMethod("Encrypt").Invoke(null, new object[] { "echo hello" });
        string result, error;
        server.RunScript(encrypted, 5000, out result, out error);
        Assert.Contains("ScriptRunner.Run() #1", error); // no Windows command interpreter here
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(service.Folder, "tmp"))); // the script and its temporary file are gone
        // Text that was never encrypted still comes back with an error rather than ending the
        // call.
        server.RunScript("not encrypted", 5000, out result, out error);
        Assert.NotNull(error);
    }

    [Fact]
    public void ASecondInstanceReportsTheRemotingErrorWithItsMessage()
    {
        // This second instance starts while the fixture's service holds the port, so its remoting
        // fails; disposing the run ends it.
        using (ProgramRun second = service.Start(waitFor: "RemotingErrorOccurred"))
            Assert.DoesNotContain(second.Output, l => l.Trim() == "RemotingErrorOccurred"); // the message is stored before the event
    }

    [Fact]
    public void NetworkConfigurationClientReadsWritesAndListsChannels()
    {
        LANVIVIANetworkConfiguration client = new LANVIVIANetworkConfiguration();
        List<string> changed = new List<string>();
        // Records every property that the client reports as changed.
        client.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        Assert.True(client.Connect(IPAddress.Loopback));
        client.GetNetworkConfiguration();
        Assert.Equal(new[] { "NetworkConfiguration" }, changed); // the property a view binds to
        Assert.Contains("<ComputerName>", client.NetworkConfiguration);
        client.SetNetworkConfiguration("<ComputerConfiguration><ComputerName>from-client</ComputerName></ComputerConfiguration>");
        Assert.True(Wait.Until(() => service.Printed("computer name 'from-client' requested")));
        // Channel 1 gives the eleven channels, the same list as in the server-side test.
        Assert.Equal(11, client.GetLegalChannels(1).Length);
    }

    [Fact]
    public void NetworkConfigurationClientFailsWhenNothingAnswers()
    {
        service.Process.Kill();
        service.Process.WaitForExit();
        // After 3 s, every open form is closed, so a window left open by the failed Connect cannot
        // keep the test from ending.
        Thread dismiss = new Thread(() =>
        {
            Thread.Sleep(3000);
            // BeginInvoke runs Close on each form's own thread, as Windows Forms requires.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.BeginInvoke(new Action(form.Close));
        });
        dismiss.Start();
        Assert.False(new LANVIVIANetworkConfiguration().Connect(IPAddress.Loopback));
        dismiss.Join();
    }

    [Fact]
    public void CommitAndRebootCommitsTheFilterAndEndsTheService()
    {
        LANVIVIANetworkConfiguration client = new LANVIVIANetworkConfiguration();
        Assert.True(client.Connect(IPAddress.Loopback));
        try
        {
            client.CommitAndReboot();
        }
        catch (Exception)
        {
            // the service ends before it answers
        }
        // The service must exit on its own within 20 s with code 0. By then it must have released
        // the address, scheduled a forced restart in 5 s and committed the write filter.
        Assert.True(service.Process.WaitForExit(20000));
        Assert.Equal(0, service.Process.ExitCode);
        Assert.Contains("ipconfig.exe /release", service.ToolLog);
        Assert.Contains("shutdown.exe -f -r -t 5", service.ToolLog);
        Assert.Contains("COMMIT", File.ReadAllText(Path.Combine(service.Folder, "ewf")));
    }
}

public class UpdateServiceConfigItemTests
{
    [Fact]
    public void UsbStickGetsTheBaseConfigAndALogFolder()
    {
        string stick = Path.Combine(Path.GetTempPath(), "stick-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(stick);
        // On an empty stick, DiskArrived reports BaseConfigWritten and writes a configuration that
        // holds a ComputerName element.
        Assert.Equal(NetworkConfig.NetworkConfigManager.BaseConfigWritten, new NetworkConfig.NetworkConfigManager().DiskArrived(stick + "/"));
        Assert.Contains("<ComputerName>", File.ReadAllText(Path.Combine(stick, "BaseNetworkConfig.xml")));
        // The log collector returns 0 and creates the logReports folder on the stick.
        Assert.Equal(0, new LogCollectorManager().DiskArrived(stick + "/"));
        Assert.True(Directory.Exists(Path.Combine(stick, "logReports")));
    }

    [Fact]
    public void ABatteryStatusWithEveryFieldZeroMeansMainsPower()
    {
        // Ten zero bytes decode as mains power, while nine bytes give Unknown, so the length is
        // checked before the fields are read.
        Assert.Equal(UpdateService.T_BATTERIES_STAT.ManikinPowerEnum.AC, UpdateService.T_BATTERIES_STAT.FromData(new byte[10]).ManikinPower);
        Assert.Equal(UpdateService.T_BATTERIES_STAT.ManikinPowerEnum.Unknown, UpdateService.T_BATTERIES_STAT.FromData(new byte[9]).ManikinPower);
    }
}

public class DalleBexTests
{
    [Fact]
    public void ServerPublishesTheUpdateServiceObjectAndReportsErrorsWithTheirMessage()
    {
        DalleBex.Server server = new DalleBex.Server();
        List<string> events = new List<string>();
        server.PropertyChanged += (s, e) => events.Add(e.PropertyName + ":" + server.getLastError);
        // Unregistering frees the name, so that startRemoting can register its own channel on port
        // 8099.
        if (ChannelServices.GetChannel("tcp") != null) // a client channel of another test holds the name
            ChannelServices.UnregisterChannel(ChannelServices.GetChannel("tcp"));
        server.startRemoting(8099);
        // getLastError is empty on success, so the recorded text ends with the colon.
        Assert.Equal(new[] { "RemotingStarted:" }, events);
        DalleBex.ServerObject remote = (DalleBex.ServerObject)Activator.GetObject(typeof(DalleBex.ServerObject), "tcp://127.0.0.1:8099/DalleBex");
        Assert.Equal(11, remote.GetLegalChannels(6).Length);
        Assert.True(remote.QualityTestSend(new byte[] { 1 }));

        DalleBex.Server second = new DalleBex.Server();
        second.PropertyChanged += (s, e) => events.Add(e.PropertyName + ":" + second.getLastError);
        // Starting on the same port again must fail, and the event must carry a non-empty message.
        second.startRemoting(8099);
        Assert.StartsWith("RemotingErrorOccurred:", events[1]);
        Assert.NotEqual("RemotingErrorOccurred:", events[1]);
        // Abort stops the first server; the second one failed to start.
        server.Abort();
    }
}

[Collection("UpdateService")]
public class UpdateServiceStopTests
{
    readonly UpdateServiceProcess service;

    public UpdateServiceStopTests(UpdateServiceProcess service)
    {
        this.service = service;
    }

    [Fact]
    public void StoppingTheServiceSaysGoodbyeToTheClientsThatAsked()
    {
        // The fixture's service may already be gone; otherwise it is killed so that this test's
        // own instance can take the ports.
        if (service.Process != null && !service.Process.HasExited)
        {
            service.Process.Kill(); // the ports are this test's
            service.Process.WaitForExit();
        }
        using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8088)))
        {
            string folder = Path.Combine(service.Folder, "stop");
            Directory.CreateDirectory(folder);
            // mono-service writes the process id to the lock file given with -l, and --no-daemon
            // keeps the service in the foreground.
            Process.Start("mono-service", "-l:" + folder + "/lock -d:" + folder + " --no-daemon " + Path.Combine(UpdateServiceProcess.Bin, "UpdateService.exe"));
            // A discovery answer shows that the service is up. The timeout is then raised to 10 s
            // for the goodbye.
            Assert.Equal(Dns.GetHostName(), UpdateServiceTests.Discover(client));
            client.Client.ReceiveTimeout = 10000;
            string pid = File.ReadAllText(Path.Combine(folder, "lock")).Trim();
            // mono-service catches TERM only once OnStart has returned; before that, TERM ends it unheard
            Assert.True(Wait.Until(() => (Convert.ToUInt64(File.ReadAllLines("/proc/" + pid + "/status").First(l => l.StartsWith("SigCgt:")).Substring(7).Trim(), 16) & 0x4000) != 0));
            Process.Start("kill", "-TERM " + pid).WaitForExit();
            IPEndPoint from = null;
            // This client asked through discovery, so when the service stops it sends the client
            // the host name followed by :REMOVE.
            Assert.Equal(Dns.GetHostName() + ":REMOVE", Encoding.ASCII.GetString(client.Receive(ref from)));
        }
    }
}
