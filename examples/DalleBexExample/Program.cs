/*
 * Takes the port from the first argument, 8095 when there is none, and prints each server property
 * change together with the server's last error, then calls the served object and aborts the
 * server.
 */
using System;
using System.Linq;

// Starts DalleBex's remoting server on a port and calls the object it serves.
static class Program
{
    static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8095;
        DalleBex.Server server = new DalleBex.Server();
        server.PropertyChanged += (sender, e) => Console.WriteLine(e.PropertyName + " " + server.getLastError);
        server.startRemoting(port);

        // GetObject only builds a proxy for the URL; the server is first contacted by the
        // getMyVersion call.
        DalleBex.ServerObject remote = (DalleBex.ServerObject)Activator.GetObject(typeof(DalleBex.ServerObject), "tcp://127.0.0.1:" + port + "/DalleBex");
        Console.WriteLine("served object version " + remote.getMyVersion());
        Console.WriteLine("legal channels: " + string.Join(" ", remote.GetLegalChannels(6)));
        remote.QualityTestSend(new byte[] { 1, 2, 3 });
        Console.WriteLine("quality echo: " + string.Join(" ", remote.QualityTestReceive().Select(b => b.ToString())));
        server.Abort();
        return 0;
    }
}
