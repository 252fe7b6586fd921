/*
 * Hosts the service: the constructor sends library log messages to the event log, OnStart creates
 * the alive model and starts the connection server, and OnStop reverses both. RunFromCommandLine
 * reuses OnStart without the service control manager and then blocks forever.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using ZalrevelConnectionLib;

namespace ZalneTra
{
    class ZalneTra : ServiceBase
    {
        private System.ComponentModel.IContainer components;

        private ConnectionServiceServerManager server = new ConnectionServiceServerManager();

        private AliveModel aliveModel;

        private string name;
        // used only for the event log
        public ZalneTra()
        {
            Log.LogOutput += new Action<string>(Log_LogOutput);
            // Explicitly name the service.
            this.InitializeComponent();

            // Log_LogOutput uses this value as the event source, so it must be set before any log
            // message arrives.
            this.name = this.ServiceName;
            this.EventLog.Log = this.name;
            this.EventLog.Source = this.name;
        }

        void Log_LogOutput(string message)
        {
            System.Diagnostics.EventLog.WriteEntry(this.name, message, System.Diagnostics.EventLogEntryType.Information);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                Log.WriteLine("OnStart starting...");

                // An exception is logged and passed on, so that a start without a working server
                // is reported as failed.
                aliveModel = new AliveModel("ZalneTra", true, false);
                server.StartServer();

                Log.WriteLine("OnStart started done.");

            }
            catch (Exception e)
            {
                Log.WriteLine("OnStart Exception: " + e.Message);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                Log.WriteLine("OnStart stopping...");

                // The model is dropped before the server stops, and a failure in StopServer is
                // only logged here, not rethrown as in OnStart.
                aliveModel = null;
                server.StopServer();

                Log.WriteLine("OnStart stop done.");

            }
            catch (Exception e)
            {
                Log.WriteLine("OnStop Exception: " + e.Message);
            }
        }

        void InitializeComponent()
        {
            // 
            // ZalneTra
            // 
            this.AutoLog = false;
            this.ServiceName = "ZalneTra";

        }

        public void RunFromCommandLine()
        {
            Log.LogOutput += new Action<string>(CommandLine_LogOutput);

            // OnStart ignores its arguments, so null is passed. The console handler added above
            // runs alongside the event-log handler from the constructor, so each message goes to
            // both.
            OnStart(null);
            // Nothing in this path calls OnStop, so the server keeps running until the process is
            // ended.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        void CommandLine_LogOutput(string message)
        {
            System.Console.WriteLine(message);
        }



    }
}
