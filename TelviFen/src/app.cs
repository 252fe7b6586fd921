/*
 * Starts the application and reports errors as a last resort. Startup names the UI thread, hooks
 * the AppDomain's unhandled exceptions, then builds MainView, assigns a new MainViewModel as its
 * DataContext and shows it. Exceptions from startup, the AppDomain and the dispatcher all go to
 * ShowException, which shows the whole inner-exception chain and lets the user quit or continue.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;
using ZalrevelConnectionLib;

namespace TelviFen
{
    public partial class App : Application
    {
        TextWriterTraceListener[] listeners;

        public static void ShowException(Exception ex)
        {
            String message = null;
            if (ex == null)
            {
                message = "App.ShowException called with null Exception";
            }
            else
            {
                // Each pass puts the current exception in front of the text so far, so the
                // innermost exception appears first: for outer A with inner B the text is
                // "Exception: B..." followed by "Exception: A...".
                do
                {
                    message = "Exception: " + ex.Message + "\n" + ex.StackTrace +
                        (message != null ? "\n\n" + message : null);
                    ex = ex.InnerException;
                } while (ex != null);
            }
            MessageBoxResult result = MessageBox.Show(message + "\n\nPress Ok to terminate, Cancel to continue...",
                "TelviFen " + Tools.ProgramVersion() + " - Exception caught", MessageBoxButton.OKCancel);
            Log.WriteLine(message);
            if (result != MessageBoxResult.Cancel)
            {
                // OK, or closing the box, exits with code 9; only Cancel returns to the caller.
                Environment.Exit(9);
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                ShowException((Exception)e.ExceptionObject);
                return;
            }
            else
            {
                // A thrown object that is not an Exception is wrapped, with its ToString text as
                // the message.
                ShowException(new Exception(e.ExceptionObject.ToString()));
            }
        }

        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowException(e.Exception);
            // Marking the exception handled keeps the dispatcher running when the user picks
            // Cancel.
            e.Handled = true;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Thread.CurrentThread.Name = "GUI thread";

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try
            {
                var mainView = new MainView();
                var vm = new MainViewModel();
                // DataContext is set before Show, so MainView finds the model when its content
                // first renders.
                mainView.DataContext = vm;
                mainView.Show();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void SetDebugListener()
        {
            listeners = new TextWriterTraceListener[]
                {
                    new TextWriterTraceListener(Environment.GetEnvironmentVariable("TMP") + Path.DirectorySeparatorChar +
                        "TelviFen-debug.txt")
                    ,
                    new TextWriterTraceListener(Console.Out)
                };
            Debug.Listeners.AddRange(listeners);
            Log.LogOutput += Debug_LogOutput;
        }

        void Debug_LogOutput(string message)
        {
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Removes every Debug listener, not only the ones SetDebugListener added.
            Debug.Listeners.Clear();
        }
    }
}
