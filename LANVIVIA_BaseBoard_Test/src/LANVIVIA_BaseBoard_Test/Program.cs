/*
 * Picks the communication handler configuration from the command line, then runs the main form as
 * the application's window. An exception that reaches Main is shown in a message box, and then the
 * program ends.
 */
using System;
using System.Windows.Forms;

namespace LANVIVIA_BaseBoard_Test
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            try
            {
                // Flags are matched case-insensitively. The first -som or -sdk found wins because
                // of the break, and other arguments are ignored, which leaves the factory's
                // default configuration in place.
                foreach (String arg in args)
                {
                    if (arg.ToLower() == "-som")
                    {
                        BaseBoardTest.CommHandlerFactory.CreateCommHandlerConfiguration =
                            BaseBoardTest.CommHandlerFactory.Configuration.ForceRunningOnSOM;
                        break;
                    }
                    else if (arg.ToLower() == "-sdk")
                    {
                        BaseBoardTest.CommHandlerFactory.CreateCommHandlerConfiguration =
                            BaseBoardTest.CommHandlerFactory.Configuration.ForceRunningOnSDK;
                        break;
                    }
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FrmMain());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message);
            }

        }
    }
}
