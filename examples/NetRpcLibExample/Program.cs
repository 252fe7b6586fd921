using System;
using System.ServiceModel;
using System.Threading;
using NetCommonLib;
using NetRpcLib.Wcf;

// A duplex client of the manikin service: it opens a session, subscribes to a parameter list and
// prints what the service calls back when a value is set. The service is the stand-in host from stubs/.
class Program : ILanviviaClientCallback
{
    static int Main(string[] args)
    {
        ServiceHost host = ManikinServiceStandIn.Open();
        DuplexChannelFactory<ILanviviaManikinService> factory = new DuplexChannelFactory<ILanviviaManikinService>(
            new InstanceContext(new Program()), new NetTcpBinding(SecurityMode.None), new EndpointAddress(ManikinServiceStandIn.Address));
        ILanviviaManikinService service = factory.CreateChannel();

        AliveData alive = service.GetServerAliveData();
        Console.WriteLine("server " + alive.mSender + " at " + alive.mRPC);
        service.AddSubscription("example-client", (int)FormatterType.XML, true, -1, "ExampleJob", "Vitals");
        service.SetParameterValue("HR", 0, args.Length > 0 ? args[0] : "72");
        Console.WriteLine("HR read back: " + service.GetParameterValue("HR", 0));
        Thread.Sleep(500);
        ((IClientChannel)service).Abort(); // Mono's duplex Close waits for a reply that never comes
        host.Close();
        return 0;
    }

    public void NotifyNewException(ExceptionData aException) { }

    public void NotifyValueHasChanged(string aParameterId, int aParameterType, string aParameterValue)
    {
        Console.WriteLine("callback: " + aParameterId + " = " + aParameterValue);
    }

    public void ParameterListUpdate(DataPacket aPacket)
    {
        Console.WriteLine("callback: parameter list " + aPacket.mJobData.mName + " '" + aPacket.mContentsData.mData + "'");
    }

    public void CompressedParameterListUpdate(CompressedDataPacket aPacket) { }
}
