using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZalrevelConnectionLib
{
    public static class NetworkTools
    {
        /// <summary>The round trip of an ICMP echo with the given payload, in ms; -1 when no answer came in time.</summary>
        public static long Ping(IPAddress address, int bytes, int timeout)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(address, timeout, new byte[Math.Max(bytes, 1)]);
                    return reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
                }
            }
            catch (Exception e)
            {
                Log.WriteLine("Ping " + address + " failed: " + e.Message);
                return -1;
            }
        }

        /// <summary>Signal quality in percent: -100 dBm or less is 0, -50 dBm or more is 100, linear between.</summary>
        public static int GetSignalQualityFromDbm(int dbm)
        {
            return Math.Max(0, Math.Min(100, 2 * (dbm + 100)));
        }

        /// <summary>2.4 GHz channels closer than five apart overlap; 5 GHz channels only interfere with themselves.</summary>
        public static bool AreChannelsInterfering(int channel, int other)
        {
            if (channel <= 14 && other <= 14)
                return Math.Abs(channel - other) < 5;
            return channel == other;
        }

        /// <summary>The 802.11 protocols a network offers, from its rates (Mbps) and band: "a", "b", "g", "b/g", with "/n".</summary>
        public static string GetProtocolString(IEnumerable<double> rates, int channel, bool isTypeN)
        {
            string protocol;
            if (channel > 14)
                protocol = "a";
            else if (rates.All(r => r <= 11))
                protocol = "b";
            else if (rates.Any(r => r <= 11))
                protocol = "b/g";
            else
                protocol = "g";
            return isTypeN ? protocol + "/n" : protocol;
        }
    }

    public enum DeviceType
    {
        Unknown,
        Computer,
        Manikin
    }

    /// <summary>A device found in the network: its host name and the end point of its connection service.</summary>
    public class AliveData
    {
        public string HostName { get; set; }
        public IPEndPoint IPEndPoint { get; set; }
    }

    /// <summary>One result of a link-quality measurement: the text shown and a performance figure.</summary>
    public class QualityData
    {
        public QualityData(object quality, double performance)
        {
            Quality = quality;
            Performance = performance;
        }

        public object Quality { get; private set; }
        public double Performance { get; private set; }

        public override string ToString()
        {
            return Convert.ToString(Quality);
        }
    }

    /// <summary>The running statistics DeviceData keeps of a measurement: no window shows a figure of them, so none is kept.</summary>
    public class QualityStat
    {
        public void Add(QualityData data)
        {
        }
    }

    /// <summary>This host's device type (setting DeviceType) and, through the connection service, other hosts'.</summary>
    public class ComputerInfo
    {
        public static readonly ComputerInfo Instance = new ComputerInfo();

        public DeviceType LocalDeviceType
        {
            get { return Tools.GetAppSettingOrDefault("DeviceType", DeviceType.Computer); }
        }

        public DeviceType GetDeviceType(IPAddress address)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(address, ConnectionServiceClient.Port);
                    byte[] answer = ConnectionServiceClient.Request(client.GetStream(), ConnectionServiceClient.TypeRequest, new byte[0]);
                    return (DeviceType)answer[0];
                }
            }
            catch (Exception e)
            {
                Log.WriteLine("Type check of " + address + " failed: " + e.Message);
                return DeviceType.Unknown;
            }
        }
    }
}
