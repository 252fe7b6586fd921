/*
 * Owns the baseboard connection for a Windows Forms application and shows its exceptions to the
 * user. The constructor creates and initializes the baseboard and subscribes to its exception
 * event. Login creates the login controller on first use, and Reconnect depends on it existing.
 * Exceptions raised by the baseboard are moved to the form's UI thread, then added to a messages
 * model displayed in a single messages window.
 */
using System;
using System.Windows.Forms;
using ZalrevelSimulatorAPI;
using ZalrevelSimulatorAPI.Baseboard;
using Common.Controller;
using Common.Model;
using Common.View;

namespace BaseBoardTest
{
    public class ManikinController 
    {
        private IBaseboard baseboard; 
        public IBaseboard Baseboard
        {
            get { return baseboard; }
        }
        private Form applicationForm;

        private LoginController loginController;

        private MessagesModel messagesModel = new MessagesModel();
        private MessagesForm messagesForm;

        public ManikinController(Form applicationForm)
        {
            this.applicationForm = applicationForm;

            baseboard = Tools.CreateBaseboard();
            this.baseboard.Initialize();
            this.baseboard.ExceptionReceived += new ExceptionReceivedDelegate(this.ExceptionReceived);
        }

        public bool Login()
        {
            // Built once and reused, so later Login calls go through the same controller and login
            // model.
            if (this.loginController == null)
            {
                LoginModel lm = new LoginModel(this.baseboard);
                loginController = new LoginController(this.baseboard, lm);
            }

            return this.loginController.Login();
        }

        public bool Reconnect()
        {
            // Before the first Login there is no controller, so this returns false.
            if (this.loginController == null) return false;
            return this.loginController.Reconnect();
        }


        private void ExceptionReceived(ExceptionData data)
        {
            try
            {
                if (this.applicationForm == null) return;
                // The event can arrive on another thread; BeginInvoke queues this same method on
                // the form's thread and returns without waiting for it.
                if (this.applicationForm.InvokeRequired)
                {
                    this.applicationForm.BeginInvoke(new ExceptionReceivedDelegate(this.ExceptionReceived), new object[] { data });
                    return;
                }

                this.ShowMessagesViewer();
                this.messagesModel.Add(data);
            }
            catch (Exception x)
            {
                MessageBox.Show("Exception when showing exception: " + x.Message);
            }
        }

        public void ShowMessagesViewer()
        {
            // A closed form is disposed, so a new one is created over the same messagesModel; an
            // open one is only brought forward.
            if (this.messagesForm == null || this.messagesForm.IsDisposed)
                this.messagesForm = new MessagesForm(this.messagesModel);

            if (this.messagesForm.Visible)
            {
                this.messagesForm.BringToFront();
            }
            else
            {
                this.messagesForm.Show();
            }
        }


    }
}
