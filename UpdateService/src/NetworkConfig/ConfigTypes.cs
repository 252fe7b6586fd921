using System.Collections.Generic;
using System.Management;
using System.Xml;

namespace NetworkConfig
{
    /// <summary>A job of ConfigManager: checked at start-up and run when a disk arrives.</summary>
    public interface IConfigItem
    {
        /// <summary>Returns true when the machine must restart.</summary>
        bool StartUpCheck();

        /// <summary>Returns the NetworkConfigManager bits (RebootNeeded, BaseConfigWritten) the disk caused.</summary>
        int DiskArrived(string drivePath);
    }

    public delegate void DiskDetectorEventHandler(object sender, DiskDetectorEventArgs e);

    /// <summary>
    /// One IP-enabled network adapter (a Win32_NetworkAdapterConfiguration row): its profile is written
    /// as a NetworkConfig element and applied back through the adapter's WMI methods.
    /// </summary>
    public class Nic
    {
        private readonly ManagementObject adapter;
        private readonly List<string> errors = new List<string>();

        public string Caption { get; private set; }

        public string[] Errors
        {
            get
            {
                string[] errs = errors.ToArray();
                errors.Clear();
                return errs;
            }
        }

        public Nic(ManagementObject adapter)
        {
            this.adapter = adapter;
            Caption = (string)adapter["Caption"];
        }

        private static string Join(object values)
        {
            return values == null ? "" : string.Join(",", (string[])values);
        }

        public void ExportCompleteProfile(XmlWriter xw)
        {
            xw.WriteStartElement("NetworkConfig");
            xw.WriteElementString("PartOfCaptionName", Caption);
            xw.WriteElementString("DHCPEnabled", ((bool)adapter["DHCPEnabled"]).ToString());
            xw.WriteElementString("IPAddress", Join(adapter["IPAddress"]));
            xw.WriteElementString("IPSubnet", Join(adapter["IPSubnet"]));
            xw.WriteElementString("DefaultIPGateway", Join(adapter["DefaultIPGateway"]));
            xw.WriteElementString("DNSServerSearchOrder", Join(adapter["DNSServerSearchOrder"]));
            xw.WriteEndElement();
        }

        public void CreateNewProfile(XmlWriter xw)
        {
            ExportCompleteProfile(xw);
        }

        /// <summary>Reads the rest of a NetworkConfig element (after PartOfCaptionName) and applies it.</summary>
        public void ApplyConfig(XmlReader r)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            while (r.IsStartElement())
            {
                string name = r.Name;
                values[name] = r.ReadElementString();
            }
            string value;
            if (values.TryGetValue("DHCPEnabled", out value) && bool.Parse(value))
            {
                Invoke("EnableDHCP", null);
            }
            else if (values.TryGetValue("IPAddress", out value))
            {
                Invoke("EnableStatic", new object[] { value.Split(','), values["IPSubnet"].Split(',') });
                if (values.TryGetValue("DefaultIPGateway", out value) && value != "")
                    Invoke("SetGateways", new object[] { value.Split(',') });
            }
            if (values.TryGetValue("DNSServerSearchOrder", out value))
                Invoke("SetDNSServerSearchOrder", new object[] { value == "" ? null : value.Split(',') });
        }

        private void Invoke(string method, object[] args)
        {
            object result = adapter.InvokeMethod(method, args);
            if (result != null && (uint)result != 0 && (uint)result != 1)
                errors.Add(Caption + ": " + method + " returned " + result);
        }
    }
}
