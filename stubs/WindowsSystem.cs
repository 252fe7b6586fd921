// Stand-ins for the Windows system pieces the update service drives, none of which exists here:
// the computer-name API (SystemInformation: it never renames this machine), WASAPI sound output
// (WASAPISoundPlayer: it checks the file and reports what it would play), USB volume eject
// (UsbEject.Library: this machine has no USB sticks), the device manager (UpdateService.Library.Device,
// Wifi.Library.NetAdapterDeviceClass: no adapters to restart) and the Wi-Fi access point's channel
// setter (Wifi.Library.AccessPoint: it keeps the channel in memory, starting on channel 6).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace NetworkConfig
{
    static class SystemInformation
    {
        public static bool GetDnsComputerName(out string name)
        {
            name = Environment.MachineName;
            return true;
        }

        public static bool SetDnsComputerName(string name)
        {
            Console.WriteLine("SystemInformation: computer name '" + name + "' requested; this machine is not renamed");
            return false;
        }
    }

    static class WASAPISoundPlayer
    {
        public static void Play(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (new string(reader.ReadChars(4)) != "RIFF")
                    throw new InvalidDataException(path + " is not a WAV file");
            }
            Console.WriteLine("WASAPISoundPlayer: playing " + path);
        }
    }
}

namespace UsbEject.Library
{
    public class Volume
    {
        public bool IsUsb { get; set; }
        public string LogicalDrive { get; set; }

        public string Eject(bool allowUI) => null;
    }

    public class VolumeDeviceClass
    {
        public IEnumerable<Volume> Devices => new List<Volume>();
    }
}

namespace UpdateService.Library
{
    public class Device
    {
        public string Description { get; set; }

        public void Restart()
        {
        }
    }
}

namespace Wifi.Library
{
    public class NetAdapterDeviceClass
    {
        public IEnumerable DevicesByDevice => new List<UpdateService.Library.Device>();
    }

    public static class AccessPoint
    {
        private static uint channel = 6;

        public static uint? Channel => channel;

        public static void SetChannel(uint newChannel)
        {
            channel = newChannel;
            Console.WriteLine("AccessPoint: channel " + newChannel);
        }
    }
}
