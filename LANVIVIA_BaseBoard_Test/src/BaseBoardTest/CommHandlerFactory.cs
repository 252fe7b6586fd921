using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BaseBoardTest
{
    /// <summary>
    /// Static factory which will create the communication handler depending
    /// on the running environment. Can be forced into specific versions if needed
    /// </summary>
    public static class CommHandlerFactory
    {
        /// <summary>
        /// Available configurations for the factory 
        /// </summary>
        public enum Configuration { ChooseAutomatically, ForceRunningOnSOM, ForceRunningOnSDK };

        /// <summary>
        /// Defaults to ChooseAutomatically, the first member of the enum.
        /// </summary>
        private static Configuration configuration;

        /// <summary>
        /// Read on every CreateCommHandler call, so it has to be set before the call.
        /// </summary>
        public static Configuration CreateCommHandlerConfiguration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        /// <summary>
        /// Checks if the utility is running on an SOM
        /// </summary>
        private static bool IsRunningOnSOM
        {
            get
            {
                // A missing key or value means not on SOM. Only a value that converts to the
                // integer 1 counts, and a non-numeric string makes Convert.ToInt32 throw.
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Zalrevel Medical\\SimMan3G");

                if (registryKey == null)
                {
                    return false;
                }

                Object value = registryKey.GetValue("RunningOnSOM");
                registryKey.Close();

                if (value == null)
                {
                    return false;
                }

                if (Convert.ToInt32(value) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates the proper kind of communication handler depending on the running environment and/or forcing configuration
        /// </summary>
        /// <param name="form">Form to be used as reference in the SDK based communication handler</param>
        public static ICommHandler CreateCommHandler(Form form)
        {
            bool runningOnSOM = false;

            // Any configuration not matched below leaves runningOnSOM false, which picks the SDK
            // handler.
            if (configuration == Configuration.ChooseAutomatically)
            {
                runningOnSOM = IsRunningOnSOM;
            }
            else if (configuration == Configuration.ForceRunningOnSOM)
            {
                runningOnSOM = true;
            }
            else if (configuration == Configuration.ForceRunningOnSDK)
            {
                runningOnSOM = false;
            }

            if (runningOnSOM)
            {
                // On SOM the manikin board is reached directly over TCP.
                return new CommHandlerSOM();
            }
            else
            {
                // Otherwise access goes through the server application, with the form handed to
                // ManikinController.
                return new CommHandlerSDK(new ManikinController(form));
            }
        }
    }
}
