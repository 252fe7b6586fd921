using System;
using System.ComponentModel;
using System.Configuration;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using UpdateService;

namespace LanviviaWin7WifiAPClient
{
    public interface INetworkConfiguration : INotifyPropertyChanged
    {
        bool Connect(IPAddress serverIP);
        string NetworkConfiguration { get; }
        void GetNetworkConfiguration();
        void SetNetworkConfiguration(string profile);
        void CommitAndReboot();
        uint[] GetLegalChannels(uint currentChannel);
    }

    /// <summary>
    /// Remoting client of the update service's ServerObject at tcp://ip:RemotingPort/UpdateService, the
    /// port coming from the application's settings. The constructor makes one call, so that it throws
    /// when nothing answers.
    /// </summary>
    public class NetworkConfigurationRemotingClient
    {
        private readonly ServerObject server;

        public NetworkConfigurationRemotingClient(IPAddress serverIP)
        {
            // The lock is on the type, so two clients built at the same moment cannot both find no
            // channel and both register one. The channel table is per process, and a second
            // registration under the same name would throw.
            lock (typeof(NetworkConfigurationRemotingClient))
            {
                if (ChannelServices.GetChannel("tcp") == null)
                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
            }
            // int.Parse throws when the RemotingPort setting is missing or is not a number, so a
            // bad configuration fails here, before any proxy exists.
            int port = int.Parse(ConfigurationManager.AppSettings["RemotingPort"]);
            // Activator.GetObject only builds a proxy and does not contact the server. The call on
            // the next line is the first real network round trip.
            server = (ServerObject)Activator.GetObject(typeof(ServerObject), "tcp://" + serverIP + ":" + port + "/UpdateService");
            server.getMyVersion();
        }

        public string GetNetworkConfiguration()
        {
            return server.GetNetworkConfiguration();
        }

        public void SetNetworkConfiguration(string profile)
        {
            server.SetNetworkConfiguration(profile);
        }

        public uint[] GetLegalChannels(uint currentChannel)
        {
            return server.GetLegalChannels(currentChannel);
        }

        public void CommitAndReboot()
        {
            server.CommitAndReboot();
        }
    }
}
