// Stand-in for the manikin's boards behind the update service (the base board, its node boards, the
// board link) and for the Windows installers of the SOM computer. They are hardware and installers,
// not rebuilt: each board keeps its version, takes the rows of an image, reports its progress and
// checks the CRC-16/CCITT (initial 0xFFFF) of what it received.
using System;
using System.Collections.Generic;
using System.Net;

namespace UpdateService
{
    public abstract class StandInBoard : ActiveDevice
    {
        private static readonly Dictionary<string, string> versions = new Dictionary<string, string>();
        private readonly string name;
        private readonly List<byte> received = new List<byte>();
        private long fileSize;
        private bool updating;

        protected StandInBoard(string name)
        {
            this.name = name;
            lock (versions)
            {
                if (!versions.ContainsKey(name))
                    versions[name] = "1.0.0";
            }
        }

        public void setFileSize(long size)
        {
            fileSize = size;
        }

        public override string GetVer()
        {
            lock (versions)
                return versions[name];
        }

        public override string GetBootLoaderVer() => "1.0";

        public override bool InitializeUpdate()
        {
            received.Clear();
            updating = true;
            return true;
        }

        public override bool TransferData(byte[] data)
        {
            if (!updating || ServerObject.abortedOperations)
                return false;
            received.AddRange(data);
            return true;
        }

        public override bool EndUpdate()
        {
            return EndUpdate(Crc(received));
        }

        /// <summary>A good image becomes the board's new version: its minor number goes up.</summary>
        public override bool EndUpdate(ushort crc)
        {
            if (!updating || crc != Crc(received))
                return false;
            updating = false;
            lock (versions)
            {
                Version version = new Version(versions[name]);
                versions[name] = new Version(version.Major, version.Minor + 1, 0).ToString();
            }
            return true;
        }

        public override string GetProgressStatus()
        {
            return fileSize > 0 ? (received.Count * 100 / fileSize) + "%" : received.Count + " bytes";
        }

        public override void Disconnect()
        {
            updating = false;
        }

        private static ushort Crc(List<byte> data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }

    public class MainBoard : StandInBoard
    {
        public MainBoard(IPAddress ip, int mainPort, int servicePort, int bootloaderPort) : base("Baseboard")
        {
        }

        public void Reboot()
        {
            Console.WriteLine("MainBoard: reboot");
        }
    }

    public class NodeDevice : StandInBoard
    {
        public NodeDevice(ActiveModule module, IPAddress ip, int servicePort) : base(module.ToString())
        {
        }
    }

    public class SOM_installation : StandInBoard
    {
        public SOM_installation() : base("SOM")
        {
        }

        public object StartInstall() => "SOM";
    }

    public class DotNet_installation : StandInBoard
    {
        public DotNet_installation() : base("DotNet")
        {
        }

        public object StartInstall() => "DotNet";
    }

    public class BaseboardClient
    {
        public static readonly BaseboardClient Instance = new BaseboardClient();

        public void Disconnect()
        {
            Console.WriteLine("BaseboardClient: disconnected");
        }
    }
}
