/*
 * View model for the wireless networks seen on one network interface, with the channel and address
 * of a competing network passed to each entry. UpdateVisibleNetworks merges scan results into
 * NetworksList, and ShowDbm raises PropertyChanged so the view can switch its signal display.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Inssider;
using System.Net.NetworkInformation;
using System.Collections.ObjectModel;

namespace TelviFen
{
    public class NetworksViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private NetworkInterface networkInterface;
        public ObservableCollection<NetworksData> NetworksList { get; private set; }

        public NetworksViewModel(NetworkInterface networkInterface, int competingChannel, PhysicalAddress competingAddress)
        {
            this.networkInterface = networkInterface;
            this.NetworksList = new ObservableCollection<NetworksData>();
            this.CompetingChannel = competingChannel;
            this.CompetingAddress = competingAddress;
        }

        public void UpdateVisibleNetworks(NetworkInterface ni, List<WirelessDetails> list)
        {
            // Results for any other interface, and null or empty lists, leave the current list
            // unchanged. Entries missing from a later scan are not removed here.
            if (ni.Id != this.networkInterface.Id)
            {
                return;
            }

            if (list == null || list.Count == 0)
            {
                return;
            }

            foreach (WirelessDetails wd in list)
            {
                NetworksData data = new NetworksData(wd, this.CompetingChannel, this.CompetingAddress);

                // Removing before adding replaces an entry that compares equal to the new one and
                // moves it to the end; what counts as equal is decided by NetworksData.
                NetworksList.Remove(data);
                NetworksList.Add(data);
            }
        }

        /// <summary>
        /// Read when each entry is built, so changing it affects only networks added or replaced
        /// afterwards.
        /// </summary>
        public int CompetingChannel { get; set; }

        public PhysicalAddress CompetingAddress { get; private set; }

        private bool showDbm = false;
        public bool ShowDbm
        {
            get
            {
                return this.showDbm;
            }

            set
            {
                this.showDbm = value;
                this.OnPropertyChanged("ShowDbm");
            }
        }
    }
}
