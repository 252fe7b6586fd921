/*
 * Runs the ZalneTra executable as an external process, once in console mode and once under
 * mono-service, and tests it over the network. The console test checks its UDP announcement and
 * concurrent speed roundtrips. The service test checks that a TERM signal ends all serving. Folder
 * gives each run its own temporary directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Xunit;
using ZalrevelConnectionLib;

public class ZalneTraTests
{
    static string Folder()
    {
        // A new GUID-named folder on every call keeps runs from sharing files or lock files.
        string folder = Path.Combine(Path.GetTempPath(), "zalnetra-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void ConsoleModeAnnouncesItselfAndEchoesSpeedTests()
    {
        using (UdpClient listener = new UdpClient())
        {
            // ReuseAddress lets this bind to port 15200 even when other sockets use the same port.
            listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Client.Bind(new IPEndPoint(IPAddress.Any, 15200));
            // With a 10-second timeout, Receive throws instead of hanging if no announcement
            // arrives.
            listener.Client.ReceiveTimeout = 10000;
            using (ProgramRun zalneTra = new ProgramRun(Path.Combine(ProgramRun.Bin, "ZalneTra.exe") + " -cl", Folder()))
            {
                Assert.True(zalneTra.WaitFor("OnStart started done."));
                IPEndPoint from = null;
                // The announcement must be exactly four newline-separated lines, ending with
                // 15201.
                Assert.Equal("ZALREVEL_ALIVE\nZalneTra\n" + Dns.GetHostName() + "\n15201", Encoding.UTF8.GetString(listener.Receive(ref from)));

                // several clients at once, each gets its own payload back
                ConnectionServiceClient[] clients = Enumerable.Range(0, 3).Select(i => new ConnectionServiceClient(IPAddress.Loopback)).ToArray();
                Assert.All(clients, c => Assert.True(c.Connect()));
                byte[][] answers = new byte[3][];
                // Each payload is 128 KiB plus the thread's index (131072, 131073, 131074 bytes),
                // so replies sent to the wrong client would fail the comparison.
                Thread[] threads = Enumerable.Range(0, 3).Select(i => new Thread(() => answers[i] = clients[i].SpeedRoundtrip(DataTools.CreateVerifiableBytes(128 * 1024 + i)))).ToArray();
                foreach (Thread t in threads) t.Start();
                foreach (Thread t in threads) t.Join();
                for (int i = 0; i < 3; i++)
                    Assert.True(DataTools.Equals(DataTools.CreateVerifiableBytes(128 * 1024 + i), answers[i]));
                Assert.Equal(DeviceType.Computer, ComputerInfo.Instance.GetDeviceType(IPAddress.Loopback));
            }
        }
    }

    [Fact]
    public void ServiceModeStopsServingOnStop()
    {
        string folder = Folder();
        Process service = Process.Start("mono-service", "-l:" + folder + "/lock -d:" + folder + " --no-daemon " + Path.Combine(ProgramRun.Bin, "ZalneTra.exe"));
        ConnectionServiceClient client = new ConnectionServiceClient(IPAddress.Loopback);
        // Connect is retried for up to 15 seconds while the service starts listening.
        Assert.True(Wait.Until(() => client.Connect(), 15000));
        Assert.Equal(new byte[] { 1, 2, 3 }, client.SpeedRoundtrip(new byte[] { 1, 2, 3 }));
        // The lock file named with -l holds the service's process id, which receives TERM.
        Process.Start("kill", "-TERM " + File.ReadAllText(Path.Combine(folder, "lock")).Trim()).WaitForExit();
        Assert.True(service.WaitForExit(10000));
        // After the stop, the open connection must fail on its next roundtrip and a new connection
        // must be refused.
        Assert.ThrowsAny<Exception>(() => client.SpeedRoundtrip(new byte[] { 4 }));
        Assert.False(new ConnectionServiceClient(IPAddress.Loopback).Connect());
    }
}
