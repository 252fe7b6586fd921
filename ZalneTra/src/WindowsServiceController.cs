/*
 * Creates a new ZalneTra instance and either hands it to the service control manager through
 * ServiceBase.Run or starts it directly from a console.
 */
using System.ServiceProcess;

namespace ZalneTra
{
    public class WindowsServiceController
    {
        public WindowsServiceController()
        {
        }

        public void Run()
        {
            ZalneTra service = new ZalneTra();
            ServiceBase.Run(service);
        }

        public void RunFromCommandLine()
        {
            ZalneTra service = new ZalneTra();
            service.RunFromCommandLine();
        }
    }
}
