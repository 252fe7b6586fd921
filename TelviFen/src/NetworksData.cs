/*
 * Presents one scanned wireless network to the UI and compares it against a "competing" network
 * given by channel and MAC address. Most properties read straight through to the WirelessDetails.
 * Signal percent, interference and protocols are worked out again via NetworkTools on every read.
 * Two instances count as equal when their MAC strings match.
 */
using System;
using ZalrevelConnectionLib;
using System.Net.NetworkInformation;
using Inssider;

namespace TelviFen
{
    /// <summary>
    /// This plugin is a wrapper around Inssider's WirelessDetails object to provide
    /// friendlier names and also generally abstract the data into an easier format for the UI
    /// </summary>
    public class NetworksData : IEquatable<NetworksData>
    {

        public NetworksData(WirelessDetails details, int competingChannel, PhysicalAddress competingAddress)
        {
            this.competingChannel = competingChannel;
            // The competing MAC is turned into text through Inssider.MacAddress so InterferingText
            // can compare it as a string with MacAddress; a null competingAddress throws here.
            this.competingAddress = new Inssider.MacAddress(competingAddress.GetAddressBytes()).ToString();
            this.details = details;

            //If no signal quality, try converting RSSI to a decent value
            if (this.details.SignalQuality == 0)
            {
                this.details.SignalQuality = (uint)ZalrevelConnectionLib.NetworkTools.GetSignalQualityFromDbm(this.details.Rssi);
            }
        }

        int competingChannel;
        string competingAddress;

        public bool Equals(NetworksData other)
        {
            // Only the MAC text is compared, so SSID, signal and channel changes don't affect
            // equality; other must not be null.
            return this.MacAddress == other.MacAddress;
        }

        #region Properties

        //A string representation of the MAC address
        public string MacAddress
        {
            get { return details.MacAddress.ToString(); }
        }

        public string Ssid
        {
            get { return details.Ssid; }

        }

        public string InfrastructureMode
        {
            get { return details.InfrastructureMode; }
        }

        public int SignalStrengthDBM
        {
            get { return details.Rssi; }
        }

        public string SignalStrengthPercentText
        {
            get
            {
                // The percent is recomputed from RSSI on every read, not taken from
                // details.SignalQuality, so the value the constructor fills in is not what is
                // shown here.
                return this.SignalStrengthPercent.ToString() + " %";
            }
        }

        public string SignalStrengthDBMText
        {
            get
            {
                return this.SignalStrengthDBM + " dBm";
            }
        }

        public int SignalStrengthPercent
        {
            get
            {
                return NetworkTools.GetSignalQualityFromDbm(this.SignalStrengthDBM);
            }
        }

        public int Channel
        {
            get { return (int)details.Channel; }

        }

        public bool IsChannelBonded
        {
            get { return details.isChannelBonded; }
        }

        public string Rates
        {
            get
            {
                return details.BuildRateString();
            }
        }

        public string NetworkType
        {
            get { return details.NetworkType; }
        }


        public bool Interfering
        {
            get
            {
                // Recomputed on every read from the competing channel fixed at construction and
                // this network's current channel.
                return NetworkTools.AreChannelsInterfering(competingChannel, this.Channel);
            }
        }

        public string InterferingText
        {
            get
            {
                // This check comes first, so the competing network itself shows "Current" instead
                // of going through the interference test.
                if (this.MacAddress == competingAddress)
                    return "Current";
                if (!Interfering)
                    return "";
                return "Yes";
            }
        }

        public string Protocols
        {
            get
            {
                return NetworkTools.GetProtocolString(details.Rates, this.Channel, details.isTypeN);
            }

        }

        WirelessDetails details;
        #endregion
    }
}
