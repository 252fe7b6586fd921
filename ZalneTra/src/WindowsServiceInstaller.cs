/*
 * Registers the ZalneTra service with installutil. The RunInstaller attribute lets the tool find
 * this class, and the constructor builds one service installer and one process installer and adds
 * both to Installers, so the service starts automatically under LocalSystem.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace ZalneTra
{
    /// <summary>
    /// RunIntaller must be set to true for this to be invoked.
    /// </summary>
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer
    {
        private IContainer components;

        private ServiceInstaller serviceInstaller;

        private ServiceProcessInstaller serviceProcessInstaller;

        public WindowsServiceInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name must match ServiceName in ZalneTra. LocalSystem takes no credentials,
        /// hence the null user name and password.
        /// </summary>
        void InitializeComponent()
        {
            this.serviceInstaller = new ServiceInstaller();
            this.serviceProcessInstaller = new ServiceProcessInstaller();

            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "Provides remote management and information for SimMan software";
            this.serviceInstaller.DisplayName = "ZalneTra";
            this.serviceInstaller.ServiceName = "ZalneTra";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // WindowsServiceInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceInstaller,
            this.serviceProcessInstaller});


        }

    }
}
