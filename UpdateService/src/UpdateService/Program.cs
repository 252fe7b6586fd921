using System;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;

namespace UpdateService
{
    static class Program
    {
        /// <summary>Set while an update reboots the manikin; cleared again before a commit and reboot.</summary>
        public static volatile bool UpdateRunning;

        static void Main(string[] args)
        {
            try
            {
                // Console mode only when "-cl" is the sole argument; otherwise it runs as a service.
                if (args.Length == 1 && args[0] == "-cl")
                {
                    Service1.Get().RunFromCommandLine();
                }
                else
                {
                    ServiceBase.Run(Service1.Get());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception : " + e.Message);
            }
        }
    }

    /// <summary>
    /// The service: it publishes ServerObject over remoting on the configured port, answers the UDP
    /// discovery requests and runs the USB-stick jobs of ConfigManager.
    /// </summary>
    class Service1 : ServiceBase
    {
        private static Service1 sThis;
        public SystemMonitor SystemMonitor = new SystemMonitor();
        private Server server;
        private Thread responder;
        private NetworkConfig.ConfigManager configManager;

        public static Service1 Get()
        {
            if (sThis == null)
                sThis = new Service1();
            return sThis;
        }

        private Service1()
        {
            this.ServiceName = "UpdateService";
        }

        protected override void OnStart(string[] args)
        {
            server = new Server();
            server.PropertyChanged += (sender, e) => Console.WriteLine(e.PropertyName + " " + server.getLastError);
            server.startRemoting(int.Parse(ConfigurationManager.AppSettings["RemotingPort"]));
            responder = new Thread(server.RespondToAliveRequests);
            responder.IsBackground = true;
            responder.Start();
            try
            {
                configManager = new NetworkConfig.ConfigManager();
            }
            catch (Exception e)
            {
                // Under Mono the WMI queries behind the disk watcher are not implemented.
                Console.WriteLine("USB-stick jobs are not running: " + e.Message);
            }
        }

        protected override void OnStop()
        {
            server.Abort();
            responder.Join(1000); // it says goodbye to the clients that asked
            if (configManager != null)
                configManager.Dispose();
        }

        public void RunFromCommandLine()
        {
            OnStart(null);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    class SystemMonitor
    {
        /// <summary>Whether the old installation is the one to run.</summary>
        public bool RunOldInstallation { get; set; }
    }

    /// <summary>Published beside ServerObject as "TransferFileToFS"; no caller uses a member of it.</summary>
    public class TransferFileToFS : MarshalByRefObject
    {
    }
}
