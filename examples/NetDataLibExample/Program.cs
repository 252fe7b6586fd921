/*
 * Chooses the role from the first argument: "announce" runs until the process is killed, and
 * anything else, or no argument, runs one discovery and exits with 0.
 */
using System;
using System.Net;
using System.Threading;
using NetCommonLib;
using NetDataLib;

// Two processes: "announce" sends alive data and a data job "Vitals"; "discover" finds it through the
// ClientFacade, lists its connections and receives the data job on the announced link.
static class Program
{
    /// <summary>
    /// The vitals are sent to this one string, and it is also announced as the link in the alive
    /// data, so a discoverer reaches the sender.
    /// </summary>
    const string DataLink = "udp://127.0.0.1:16000/";

    static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "announce")
            Announce();
        else
            Discover();
        return 0;
    }

    static void Announce()
    {
        UdpSender aliveSender = new UdpSender();
        aliveSender.Connect(new Uri("udp://224.168.100.9:15000/"));
        DataTransmitJob alive = new DataTransmitJob("ALIVE", aliveSender.SendDataPacket, null, null, FormatterType.XML, false, 1000, false);
        alive.SetSendData(new ContentsData
        {
            mData = DataSerialization.SerializeAliveData(new AliveData
            {
                mSender = "example-manikin",
                mRPC = "net.tcp://0.0.0.0:15021/LanviviaServices/ManikinService/Binary",
                mLink = new[] { DataLink }
            })
        });

        UdpSender dataSender = new UdpSender();
        dataSender.Connect(new Uri(DataLink));
        int heartRate = 60;
        DataTransmitJob vitals = new DataTransmitJob("Vitals", dataSender.SendDataPacket,
            (ref ContentsData contents) =>
            {
                // heartRate rises by one on each call of this callback, so the values read HR=60,
                // HR=61 and so on.
                contents.mData = "HR=" + heartRate++;
                contents.mOrderIsCritical = false; // a receiver that joins late takes the values as they come
            }, null, FormatterType.XML, false, 500, false);
        Console.WriteLine("announcing example-manikin; sending Vitals to " + DataLink);
        // This loop never ends; both jobs are called every 100 ms.
        while (true)
        {
            alive.Send(false);
            vitals.Send(false);
            Thread.Sleep(100);
        }
    }

    static void Discover()
    {
        ClientFacade facade = ClientFacade.sGet();
        facade.RequestAliveData();
        // The two-second wait gives announcers time to answer before the names are read.
        Thread.Sleep(2000);
        foreach (string name in facade.GetServerAliveNamesNoOlderThan(ClientFacade.mServerAliveObsolescence))
            Console.WriteLine("found: " + name);
        foreach (string entry in facade.updateManikinConnectionList("example-manikin", IPAddress.Any))
            Console.WriteLine("connection: " + entry);

        // A null udp link means no announced connection was found.
        string link = facade.getConnectionDataUri("udp");
        if (link == null)
        {
            Console.WriteLine("no manikin found");
            return;
        }
        // The handler prints each packet and returns 0; the three-second sleep keeps the process
        // alive long enough to receive some packets before Main returns.
        facade.AddReceiveJob(link, "Vitals", packet =>
        {
            Console.WriteLine("Vitals from " + packet.mSenderIp + ": " + packet.mContentsData.mData);
            return 0;
        }, false, FormatterType.XML);
        Thread.Sleep(3000);
    }
}
