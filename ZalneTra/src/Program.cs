using System;
using System.Collections.Generic;
using ZalrevelConnectionLib;
using System.IO;
using System.Diagnostics;

namespace ZalneTra
{
    class Program
    {
        private static TextWriterTraceListener[] listeners;

        static void SetDebugListener()
        {
            // If TMP is unset, the path becomes "\ZalneTra-debug.txt", at the root of the current
            // drive.
            listeners =  new TextWriterTraceListener[] {
				new TextWriterTraceListener(Environment.GetEnvironmentVariable("TMP") + Path.DirectorySeparatorChar + "ZalneTra-debug.txt"),
				new TextWriterTraceListener(Console.Out)
            };
            Debug.Listeners.AddRange(listeners);
            Log.LogOutput += new Action<string>(Debug_LogOutput);
        }

        static void Debug_LogOutput(string message)
        {
        }


        static void Exit()
        {
            // Removes every Debug listener, not only those added by SetDebugListener.
            Debug.Listeners.Clear();
        }

        static void Main(string[] args)
        {
            try
            {
                // To install the service use
                // C:\Windows\Microsoft.NET\Framework\v2.0.50727>installutil.exe "Path to .exe"
                // To remove the service use the
                // C:\Windows\Microsoft.NET\Framework\v2.0.50727>installutil.exe /u "Path to .exe"
                // The path to the .exe should be
                // the path to the installed .exe, i.e. c:\Program Files\Zalrevel\ZalneTra.exe"

                if (args.Length == 1 && args[0] == "-cl")
                {
                    // Console mode only when "-cl" is the sole argument; any other arguments run
                    // as a service.
                    WindowsServiceController cs = new WindowsServiceController();
                    cs.RunFromCommandLine();
                }
                else
                {
                    WindowsServiceController cs = new WindowsServiceController();
                    cs.Run();
                }
            }
            catch (Exception e)
            {
                // Catches exceptions from either mode; the console is shown first so the message
                // can be seen.
                ConsoleManager.Show();
                System.Console.WriteLine("Exception : " + e.Message);
            }
        }
    }
}
