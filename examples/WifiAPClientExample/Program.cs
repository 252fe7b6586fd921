using System;
using System.Net;
using LanviviaWin7WifiAPClient;

// Connects to a running UpdateService, reads its network configuration, writes it back and lists
// the legal Wi-Fi channels. Arguments: [address, default 127.0.0.1] [current channel, default 6].
static class Program
{
    static int Main(string[] args)
    {
        LANVIVIANetworkConfiguration configuration = new LANVIVIANetworkConfiguration();
        if (!configuration.Connect(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1")))
            return 1;
        configuration.GetNetworkConfiguration();
        Console.WriteLine(configuration.NetworkConfiguration);
        configuration.SetNetworkConfiguration(configuration.NetworkConfiguration);
        Console.WriteLine("written back");
        Console.WriteLine("legal channels: " + string.Join(" ", configuration.GetLegalChannels(args.Length > 1 ? uint.Parse(args[1]) : 6)));
        return 0;
    }
}
