/*
 * Opens a TCP remoting channel on the given port and publishes the type DalleBex.ServerObject as a
 * singleton well-known service under the URI "DalleBex". Success or failure is reported through
 * PropertyChanged under the names "RemotingStarted" or "RemotingErrorOccurred", and on failure the
 * message is kept for getLastError. Abort unregisters the channel that startRemoting made.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ComponentModel;

namespace DalleBex
{
    public class Server:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with event names rather than property names, so listeners must
        /// compare against "RemotingStarted" and "RemotingErrorOccurred".
        /// </summary>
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
                // The false argument registers the channel without asking for channel security.
                ChannelServices.RegisterChannel(channel,false);
                // Singleton mode means every client call reaches one shared ServerObject instance.
                RemotingConfiguration.RegisterWellKnownServiceType(Type.GetType("DalleBex.ServerObject"), "DalleBex",WellKnownObjectMode.Singleton);
                NotifyPropertyChanged("RemotingStarted");
            }
            catch (Exception err)
            {
                // A channel made before the failure stops listening, so that its port is free for another try.
                if (channel != null)
                {
                    channel.StopListening(null);
                    channel = null;
                }
                m_LastError = err.Message;
                NotifyPropertyChanged("RemotingErrorOccurred");
            } 
        }
        private TcpChannel channel;
        private string m_LastError;
        public string getLastError
        {
            get { return m_LastError; }
        }
        public void Abort()
        {
            // Without a channel (remoting never started) there is nothing to stop.
            if (channel != null)
                ChannelServices.UnregisterChannel(channel);
        }
    }
}
