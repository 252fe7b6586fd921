using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.ComponentModel;
using System.Runtime.Remoting;



// Servern er et .NET Remoting objekt som publiserer gjennom TCP kanal ved oppstart.
// Her setter den opp hva som ska publiseres. Forutner i tillegg klassen INotifyPropertyChanged. Se NotifyPropertyChanged metoden.

namespace UpdateService
{
    class Server : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public void startRemoting(int port)
        {
            try
            {
                channel = new TcpChannel(port);
                // Register the TCP Channel so that our client can talk to us
                ChannelServices.RegisterChannel(channel, false);

                // Register the published remoting services
                RemotingConfiguration.RegisterWellKnownServiceType(Type.GetType("UpdateService.ServerObject"), "UpdateService", WellKnownObjectMode.Singleton);
                RemotingConfiguration.RegisterWellKnownServiceType(Type.GetType("UpdateService.TransferFileToFS"), "TransferFileToFS", WellKnownObjectMode.SingleCall);
                NotifyPropertyChanged("RemotingStarted");
            }
            catch (Exception e)
            {
                m_LastError = e.Message;
                NotifyPropertyChanged("RemotingErrorOccurred");
            }
        }

        private volatile bool _ShouldStop;
        private TcpChannel channel;

        private string m_LastError;

        public string getLastError
        {
            get { return m_LastError; }
        }

        // Kjøres som egen Thread.
        // I denne threaden "lytter" serveren etter meldinger som spør etter ip-adresse. Besvares med ip-adresse og maskinnavn.

        public void RespondToAliveRequests()
        {
            udpClient = new UdpClient(Convert.ToInt32(ConfigurationManager.AppSettings.Get("BroadCastReceivePort")));
            byte[] serverName = Encoding.ASCII.GetBytes(Dns.GetHostName());
            List<IPAddress> ipaddresses = new List<IPAddress>();
            while (!_ShouldStop)
            {
                try
                {
                    IPEndPoint returnEp = new IPEndPoint(IPAddress.Any, 0);
                    byte[] returnMessage = udpClient.Receive(ref returnEp);

                    if (Encoding.ASCII.GetString(returnMessage).Equals("ANY_LANVIVIA_UPDATESERVICE?"))
                    {
                        returnEp.Port = Convert.ToInt32(ConfigurationManager.AppSettings.Get("BroadCastResponsePort"));
                        udpClient.Send(serverName, serverName.Length, returnEp);

                        bool addToList = false;

                        foreach (IPAddress ipaddr in ipaddresses)
                        {
                            if (ipaddr.Equals(returnEp.Address))
                            {
                                addToList = true;
                                break;
                            }
                        }
                        if (!addToList)
                        {
                            ipaddresses.Add(returnEp.Address);
                        }

                    }
                }
                catch (Exception e)
                {
                    if (!_ShouldStop)
                        System.Console.WriteLine(e.Message);
                }
                System.Threading.Thread.Sleep(50);
            }
            // Abort has closed udpClient to end the receive: the goodbyes go out on a socket of their own.
            using (UdpClient removeClient = new UdpClient())
            foreach (IPAddress ipaddr in ipaddresses)
            {
                byte[] message = Encoding.ASCII.GetBytes(Dns.GetHostName() + ":REMOVE");
                IPEndPoint returnEp = new IPEndPoint(ipaddr, Convert.ToInt32(ConfigurationManager.AppSettings.Get("BroadCastResponsePort")));
                removeClient.Send(message, message.Length, returnEp);
            }

            udpClient.Close();
        }

        UdpClient udpClient;
        public void Abort()
        {
            _ShouldStop = true;
            udpClient.Close();
            // Without a channel (remoting could not start) there is no channel to stop.
            if (channel != null)
                ChannelServices.UnregisterChannel(channel);
        }
    }
}
