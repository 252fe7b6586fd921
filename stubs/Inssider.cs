// Stand-in for the Wi-Fi radio that TelviFen reads: the network scanner (Inssider's WirelessDetails,
// MacAddress and its scan) and this computer's Wi-Fi adapter (its channel, signal and reconnects).
// There is no Wi-Fi here. The stand-in radio sees the networks put in Scanner.VisibleNetworks and the
// manikin's access point; the adapter is connected to that access point through the gateway
// (setting Gateway, this machine in runs), finds it on whatever channel its update service reports,
// and can use only the channels in SupportedChannels.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace Inssider
{
    public class MacAddress
    {
        private readonly byte[] bytes;

        public MacAddress(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public override string ToString()
        {
            return string.Join(":", bytes.Select(b => b.ToString("X2")));
        }
    }

    public class WirelessDetails
    {
        public MacAddress MacAddress { get; set; }
        public string Ssid { get; set; }
        public string InfrastructureMode { get; set; }
        public int Rssi { get; set; }
        public uint SignalQuality { get; set; }
        public uint Channel { get; set; }
        public bool isChannelBonded { get; set; }
        public bool isTypeN { get; set; }
        public string NetworkType { get; set; }
        public List<double> Rates { get; set; }

        public string BuildRateString()
        {
            return string.Join("/", Rates.Select(r => r.ToString()));
        }
    }

    public static class Scanner
    {
        /// <summary>The networks around, other than the manikin's.</summary>
        public static readonly List<WirelessDetails> VisibleNetworks = new List<WirelessDetails>();

        public static List<WirelessDetails> Scan(WifiAdapter adapter)
        {
            List<WirelessDetails> networks;
            lock (VisibleNetworks)
                networks = new List<WirelessDetails>(VisibleNetworks);
            if (adapter.Channel != 0)
                networks.Add(new WirelessDetails { MacAddress = new MacAddress(adapter.Bssid.GetAddressBytes()), Ssid = "Manikin", InfrastructureMode = "Infrastructure", Rssi = adapter.SignalDbm, Channel = adapter.Channel, NetworkType = "WPA2", Rates = new List<double> { 6, 12, 24, 54 }, isTypeN = true });
            return networks;
        }
    }

    public class WifiAdapter
    {
        private static readonly List<WifiAdapter> adapters = new List<WifiAdapter> { new WifiAdapter() };

        /// <summary>The channels this adapter can use.</summary>
        public static readonly HashSet<uint> SupportedChannels = new HashSet<uint>(Enumerable.Range(1, 13).Select(c => (uint)c));

        public static IList<WifiAdapter> All()
        {
            return adapters;
        }

        private WifiAdapter()
        {
            Interface = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            Gateway = IPAddress.Parse(ConfigurationManager.AppSettings["Gateway"] ?? "127.0.0.1");
            Bssid = new PhysicalAddress(new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E });
            SignalDbm = -55;
        }

        /// <summary>The radio finds the access point on the channel its update service reports; 0 when it does not answer.</summary>
        private uint FindAccessPoint()
        {
            try
            {
                return TelviFen.MainViewModel.Server(Gateway).GetChannel();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public NetworkInterface Interface { get; private set; }
        public string Name => "Wi-Fi (stand-in)";
        public IPAddress Gateway { get; private set; }
        public PhysicalAddress Bssid { get; private set; }
        public int SignalDbm { get; private set; }
        public uint Channel { get; private set; }

        /// <summary>Connects again to the access point; returns its channel, or 0 when the deadline passed first.</summary>
        public uint Reconnect(DateTime deadline)
        {
            lock (this) // one reconnect at a time: the scan's and a channel operation's
                return Connect(deadline);
        }

        private uint Connect(DateTime deadline)
        {
            Channel = 0;
            do
            {
                uint channel = FindAccessPoint();
                if (channel != 0 && SupportedChannels.Contains(channel))
                {
                    Channel = channel;
                    return channel;
                }
                Thread.Sleep(100);
            } while (DateTime.Now < deadline);
            return 0;
        }
    }
}
