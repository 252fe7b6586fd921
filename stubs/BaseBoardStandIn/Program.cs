// Stand-in for the manikin's base board (a device, not rebuilt): it listens on 127.0.0.1:5000 (main
// port) and 5001 (service port), speaks the board's frames, keeps what the host's commands set,
// answers the host's requests and boot commands from its state, and takes at its console the
// readings a person would cause on the manikin (type "help").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZalrevelSimulatorAPI.Baseboard;

static class Program
{
    static readonly object sync = new object();
    static readonly List<NetworkStream> hosts = new List<NetworkStream>();
    static readonly SortedDictionary<string, string> hostSettings = new SortedDictionary<string, string>();
    static ushort cuff, neck, jaw, lightLeft = 1000, lightRight = 1000, ventRight, ventLeft;
    static int armTags, headTags, pacingThreshold;
    static uint volume;
    static byte[] battery = new byte[10];
    static short current1, current2;
    static readonly Dictionary<byte, byte> restriction = new Dictionary<byte, byte> { { 0, 0 }, { 1, 0 } };
    static readonly List<byte> flashed = new List<byte>();
    static byte[] functions = Enumerable.Repeat((byte)1, 42).ToArray(); // the manikin's functions: it starts with all of them
    static bool inBoot;

    static readonly Dictionary<byte, string> versions = new Dictionary<byte, string>
    {
        { 0x02, "1.0 2.3" }, { 0x04, "1.1 1.4" }, { 0x06, "2.0 3.1" }, { 0x08, "1.0 1.9" }, { 0x0a, "1.2 2.0" }, { 0x0c, "0.0 4.2" }
    };

    static readonly string[] pulseSites =
    {
        null, "left-carotid", "right-carotid", "left-radial", "left-brachial", "left-femoral", "right-femoral", null, null, null, null, null,
        "left-dorsalis", "left-posterior-tibial", "left-popliteal", "right-popliteal", "right-dorsalis", "right-posterior-tibial", "right-radial"
    };

    static void Main(string[] args)
    {
        Listen(5000);
        Listen(5001);
        Console.WriteLine("Base board stand-in on 127.0.0.1:5000 and :5001. Type help for the commands.");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Command(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                Console.WriteLine("? " + e.Message);
            }
        }
        Thread.Sleep(Timeout.Infinite); // no console: keep serving
    }

    static void Listen(int port)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => Serve(client, port)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static void Serve(TcpClient client, int port)
    {
        NetworkStream stream = client.GetStream();
        lock (sync)
            hosts.Add(stream);
        Console.WriteLine("host connected on port " + port);
        try
        {
            List<BaseboardPacket> packets;
            while ((packets = BaseboardFraming.ReadFrame(stream)) != null)
            {
                foreach (BaseboardPacket packet in packets)
                    Handle(stream, packet);
            }
        }
        catch (Exception)
        {
        }
        lock (sync)
            hosts.Remove(stream);
        client.Close();
        Console.WriteLine("host left port " + port);
    }

    static void Send(NetworkStream stream, byte classId, byte msgId, params byte[] data)
    {
        byte[] frame = BaseboardFraming.Frame(new[] { new BaseboardPacket { ClassId = classId, MsgId = msgId, Data = data } }, false);
        lock (stream)
            stream.Write(frame, 0, frame.Length);
    }

    /// <summary>An event the manikin causes: sent to every connected host.</summary>
    static void Push(byte classId, byte msgId, params byte[] data)
    {
        NetworkStream[] streams;
        lock (sync)
            streams = hosts.ToArray();
        foreach (NetworkStream stream in streams)
        {
            try
            {
                Send(stream, classId, msgId, data);
            }
            catch (Exception)
            {
            }
        }
    }

    static byte[] Word(int value)
    {
        return new[] { (byte)(value >> 8), (byte)value };
    }

    static byte[] Tags(int count, byte first)
    {
        return Enumerable.Range(0, count * 12).Select(i => (byte)(first + i / 12 * 16 + i % 12)).ToArray();
    }

    static ushort Crc(IEnumerable<byte> data)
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

    static void Handle(NetworkStream host, BaseboardPacket p)
    {
        byte[] d = p.Data;
        lock (sync)
        {
            switch ((p.ClassId << 8) | p.MsgId)
            {
                case 0x1405: Send(host, 0x14, 0x06, Word(cuff)); return;
                case 0x1401: Send(host, 0x14, 0x07, (byte)(cuff == 0 ? 1 : 0)); Console.WriteLine("cuff calibrated: " + (cuff == 0 ? "ok" : "failed, cuff not open to air")); return;
                case 0x0A01: Send(host, 0x0A, 0x02, Word(neck)); return;
                case 0x0F02: Send(host, 0x0F, 0x03, Word(jaw)); return;
                case 0x0509: Send(host, 0x05, 0x0A, Word(lightLeft).Concat(Word(lightRight)).ToArray()); return;
                case 0x021A: Send(host, 0x02, 0x18, Tags(armTags, 0xA0)); return;
                case 0x021B: Send(host, 0x02, 0x19, Tags(headTags, 0x10)); return;
                case 0x0201: Send(host, 0x02, 0x02, (byte)(volume >> 24), (byte)(volume >> 16), (byte)(volume >> 8), (byte)volume); return;
                case 0x0205: volume = 0; Console.WriteLine("injected volume cleared"); return;
                case 0x1302: Send(host, 0x13, 0x03, Word(ventRight).Concat(Word(ventLeft)).ToArray()); return;
                case 0x1217: Send(host, 0x12, 0x27, battery); return;
                case 0x120F: Send(host, 0x12, 0x10, new[] { d[0] }.Concat(Word(d[0] == 0 ? current1 : current2)).ToArray()); return;
                case 0x0404: pacingThreshold = (d[0] << 8) | d[1]; break;
                case 0x1001: restriction[d[0]] = d[1]; break;
                case 0x1801: Send(host, 0x18, 0x02, functions); return;
                case 0x1812: functions = d; Console.WriteLine("manikin functions set: " + BitConverter.ToString(d)); return;
                case 0x060F: Console.WriteLine("board reset"); return;
            }
            if (p.ClassId == 0x01 && versions.ContainsKey((byte)(p.MsgId + 1)))
            {
                string[] v = versions[(byte)(p.MsgId + 1)].Replace(' ', '.').Split('.');
                Send(host, 0x01, (byte)(p.MsgId + 1), v.Select(byte.Parse).ToArray());
                return;
            }
            if (p.ClassId == 0x07)
            {
                Boot(host, p.MsgId, d);
                return;
            }
            string key = "class 0x" + p.ClassId.ToString("X2") + " msg 0x" + p.MsgId.ToString("X2") + (d.Length > 1 ? " #" + d[0] : "");
            hostSettings[key] = BitConverter.ToString(d);
            Console.WriteLine("host set " + key + " = " + BitConverter.ToString(d));
        }
    }

    static void Boot(NetworkStream host, byte msg, byte[] d)
    {
        byte ok = 1;
        switch (msg)
        {
            case 5: inBoot = true; flashed.Clear(); Console.WriteLine("boot: entered"); break;
            case 25: flashed.Clear(); Console.WriteLine("boot: flash erased"); break;
            case 10: if (inBoot) flashed.AddRange(d); else ok = 0; break;
            case 20:
                ok = (byte)(inBoot && Crc(flashed) == ((d[0] << 8) | d[1]) ? 1 : 0);
                inBoot = false;
                Console.WriteLine("boot: " + flashed.Count + " bytes flashed, CRC " + (ok == 1 ? "ok" : "wrong"));
                break;
            case 30: Send(host, 0x07, 35, 2, 1, 0); return;
            case 45:
                Send(host, 0x07, 15, 1);
                Console.WriteLine("board rebooting");
                NetworkStream[] streams = hosts.ToArray();
                new Thread(() => { Thread.Sleep(200); foreach (NetworkStream s in streams) s.Close(); }).Start();
                return;
        }
        Send(host, 0x07, 15, ok);
    }

    /// <summary>A series of samples from 0 up to the top and back, one every 20 ms.</summary>
    static void Stroke(int top, Action<int> sample)
    {
        for (int i = 0; i <= 20; i++)
        {
            sample(top * (10 - Math.Abs(10 - i)) / 10);
            Thread.Sleep(20);
        }
    }

    static void Command(string[] a)
    {
        if (a.Length == 0)
            return;
        lock (sync)
        {
            switch (a[0])
            {
                case "cuff": cuff = ushort.Parse(a[1]); break;
                case "neck": neck = ushort.Parse(a[1]); break;
                case "jaw": jaw = ushort.Parse(a[1]); break;
                case "light": lightLeft = ushort.Parse(a[1]); lightRight = ushort.Parse(a[2]); break;
                case "armtags": armTags = int.Parse(a[1]); break;
                case "headtags": headTags = int.Parse(a[1]); break;
                case "inject": volume += (uint)(double.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture) * 1000); break;
                case "battery":
                    battery = a.Length == 7 ? new[] { byte.Parse(a[1]) }.Concat(Word(int.Parse(a[2]))).Concat(Word(int.Parse(a[3]))).Concat(new[] { byte.Parse(a[4]) }).Concat(Word(int.Parse(a[5]))).Concat(Word(int.Parse(a[6]))).ToArray() : new byte[10];
                    break;
                case "current": current1 = short.Parse(a[1]); current2 = short.Parse(a[2]); break;
                case "status":
                    Console.WriteLine("cuff " + cuff + ", neck " + neck + ", jaw " + jaw + ", light " + lightLeft + "/" + lightRight + ", tags arm " + armTags + " head " + headTags + ", volume " + volume + " uL, battery " + BitConverter.ToString(battery) + ", currents " + current1 + "/" + current2);
                    Console.WriteLine("manikin functions " + BitConverter.ToString(functions));
                    foreach (KeyValuePair<string, string> setting in hostSettings)
                        Console.WriteLine("  " + setting.Key + " = " + setting.Value);
                    return;
                case "help":
                    Console.WriteLine("cuff <mmHg> | neck <0-100> | jaw <0|1> | light <left> <right> | armtags <n> | headtags <n> | inject <ml>\n" +
                        "battery <conn1> <charge1 %> <time1> <conn2> <charge2 %> <time2> | battery off | current <mA1> <mA2>\n" +
                        "compress <depth> | thump | ventilate <right> <left> | shock <joules> <mono|bi> | pace <mA>\n" +
                        "palpate <site> (e.g. left-carotid, right-posterior-tibial) | unplug (the hosts' links drop) | status | help");
                    return;
            }
        }
        switch (a[0])
        {
            case "compress": Stroke(int.Parse(a[1]), v => Push(0x13, 0x01, (byte)v)); break;
            case "thump": Push(0x13, 0x06, 1); break;
            case "ventilate":
                int right = int.Parse(a[1]), left = int.Parse(a[2]);
                // an airway restriction of 2 halves the volume, 3 closes the airway
                Func<byte, int, int> through = (side, v) => restriction[side] >= 3 ? 0 : restriction[side] == 2 ? v / 2 : v;
                Stroke(1000, v => { ventRight = (ushort)(through(0, right) * v / 1000); ventLeft = (ushort)(through(1, left) * v / 1000); Push(0x13, 0x03, Word(ventRight).Concat(Word(ventLeft)).ToArray()); });
                break;
            case "shock": Push(0x04, 0x07, Word(int.Parse(a[1])).Concat(new[] { (byte)(a[2] == "mono" ? 0 : 1) }).ToArray()); break;
            case "pace": Push(0x04, (byte)(int.Parse(a[1]) >= pacingThreshold ? 0x05 : 0x06)); break;
            case "palpate": Push(0x83, (byte)Array.IndexOf(pulseSites, a[1]), 1); break;
            case "unplug":
                lock (sync)
                {
                    foreach (NetworkStream stream in hosts)
                        stream.Close();
                }
                break;
            default:
                if (!new[] { "cuff", "neck", "jaw", "light", "armtags", "headtags", "inject", "battery", "current" }.Contains(a[0]))
                    Console.WriteLine("? unknown command; type help");
                return;
        }
    }
}
