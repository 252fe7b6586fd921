/*
 * Wraps a remoting client so that a remote device's network configuration can be read, written and
 * committed with a reboot, and keeps the last profile read or written in a bindable property.
 * Connect must return true before any other method is called, because each one calls through
 * remClient, which stays null until then and after a failed attempt.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace LanviviaWin7WifiAPClient
{
    public class LANVIVIANetworkConfiguration : INetworkConfiguration, INotifyPropertyChanged
    {
        //  Additional member attributes
        private NetworkConfigurationRemotingClient remClient;
        /// <summary>
        /// Set by Connect even when the connection then fails.
        /// </summary>
        private IPAddress m_ServerIP;

        //Interface implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // The null check means nothing is raised when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Return true if the connection can be established, and then the member "remClient" should be valid
        /// </summary>
        public bool Connect(IPAddress serverIP)
        {
            m_ServerIP = serverIP;

            try
            {
                remClient = new NetworkConfigurationRemotingClient(m_ServerIP);
            }
            catch (Exception e)
            {
                // The error is shown to the user in a dialog instead of being rethrown, so the
                // caller sees only the false result.
                MessageBox.Show("Some error occurred when connecting to the manikin." + Environment.NewLine + "Check your network and try again." + Environment.NewLine + "Details:" + e.Message, "Connection Error");
                
                // Cleared so that a failed reconnect does not leave an earlier client in use.
                remClient = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Stays empty until GetNetworkConfiguration or SetNetworkConfiguration runs.
        /// </summary>
        private string networkConfiguration = "";
        public string NetworkConfiguration
        {
            get { return networkConfiguration; }
        }

        public void GetNetworkConfiguration()
        {
            networkConfiguration = remClient.GetNetworkConfiguration();
            // Only this method notifies bindings; SetNetworkConfiguration changes the field
            // without raising PropertyChanged.
            NotifyPropertyChanged("NetworkConfiguration");
        }

        public void SetNetworkConfiguration(string profile)
        {
            // The local copy is updated before the remote call, so it holds the new profile even
            // if that call throws.
            networkConfiguration = profile;
            remClient.SetNetworkConfiguration(profile);
        }

        public void CommitAndReboot()
        {
            remClient.CommitAndReboot();
        }

        public uint[] GetLegalChannels(uint currentChannel)
        {
            return remClient.GetLegalChannels(currentChannel);
        }
    }
}
