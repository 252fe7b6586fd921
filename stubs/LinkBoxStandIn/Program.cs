// Stand-in for the link box (a device, not rebuilt) that the voice-conference program talks to over
// UDP: it listens on an address of this machine (first argument, default 127.0.0.2) at port 15320,
// answers each keep-alive with a packet of its own, and plays a WAV file when told to ("PLAY|file"),
// for the file's length, then reports FINISHED; PAUSE holds and resumes, STOP ends the playing.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class Program
{
    static UdpClient socket;
    static IPEndPoint host;
    static Timer playing;
    static DateTime end;
    static TimeSpan left;

    static void Main(string[] args)
    {
        IPEndPoint local = new IPEndPoint(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.2"), 15320);
        socket = new UdpClient(local);
        Console.WriteLine("Link box stand-in on " + local);
        while (true)
        {
            IPEndPoint from = null;
            string[] message = Encoding.UTF8.GetString(socket.Receive(ref from)).TrimEnd('\n').Split(new[] { '|' }, 2);
            host = from;
            switch (message[0])
            {
                case "KEEPALIVE":
                    Send("ALIVE");
                    break;
                case "PLAY":
                    Console.WriteLine("playing " + message[1]);
                    Play(Duration(message[1]));
                    break;
                case "PAUSE":
                    if (playing != null)
                    {
                        left = end - DateTime.Now;
                        Stop();
                        Console.WriteLine("paused");
                    }
                    else if (left > TimeSpan.Zero)
                    {
                        Play(left);
                        Console.WriteLine("resumed");
                    }
                    break;
                case "STOP":
                    Stop();
                    left = TimeSpan.Zero;
                    Console.WriteLine("stopped");
                    break;
            }
        }
    }

    static void Send(string text)
    {
        byte[] data = Encoding.UTF8.GetBytes(text + "\n");
        socket.Send(data, data.Length, host);
    }

    static void Play(TimeSpan length)
    {
        Stop();
        end = DateTime.Now + length;
        playing = new Timer(state => { Stop(); Send("FINISHED"); Console.WriteLine("finished"); }, null, length, Timeout.InfiniteTimeSpan);
    }

    static void Stop()
    {
        if (playing != null)
            playing.Dispose();
        playing = null;
    }

    /// <summary>The length of a PCM WAV file: its data size over its byte rate.</summary>
    static TimeSpan Duration(string file)
    {
        using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
        {
            reader.ReadBytes(12);
            int byteRate = 0;
            while (true)
            {
                string chunk = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    reader.ReadBytes(8);
                    byteRate = reader.ReadInt32();
                    reader.ReadBytes(size - 12);
                }
                else if (chunk == "data")
                    return TimeSpan.FromSeconds((double)size / byteRate);
                else
                    reader.ReadBytes(size);
            }
        }
    }
}
