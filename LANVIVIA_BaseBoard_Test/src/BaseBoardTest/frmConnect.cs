/*
 * Dialog that asks for the board's IP address, offering the addresses stored under the current
 * user's registry, and opens the given SOM handler's main port to it. The constructor fills the
 * combo box from the stored values: the value named LastUsed becomes the typed text and every
 * other value becomes a list item. On Connect, a parsed address is put into the handler before
 * OpenMainPort runs, and the old address is restored if the port fails to open. On success the
 * list and the last address are written back, and the dialog closes with OK, which the handler's
 * Login reads as success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net;

namespace BaseBoardTest
{
    /// <summary>
    /// Connect form, used if using the Som factory
    /// </summary>
    public class frmConnect : Form
    {
        /// <summary>
        /// Set in the constructor and reused by btnConnect_Click when it saves the addresses.
        /// </summary>
        private string userRoot, keyName;  // Acces these later
        /// <summary>
        /// Holds whichever registry key is being read or written and is reassigned several times
        /// within one method.
        /// </summary>
        private RegistryKey Key;
        private CommHandlerSOM commHandler;

        #region Windows forms designer code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Label label76;
        private System.Windows.Forms.ComboBox cboIPaddress;

        #endregion

        public frmConnect(CommHandlerSOM commHandler)
        {
            this.commHandler = commHandler;
            
            // Initialize form
            InitializeComponent();

            // Get IP addresses already used
            userRoot = "Software";  //Registry.CurrentUser.ToString is "HKEY_CURRENT_USER"
            // Built from Application.ProductName, so each product name keeps its own list of
            // addresses.
            keyName = Application.ProductName.ToString() + "\\" + "UsedIpAddresses";

            Key = Registry.CurrentUser;
            // Opened writable; it is null when nothing has been saved yet, and then the designer's
            // default text and list stay in place.
            Key = Key.OpenSubKey(userRoot + "\\" + keyName, true);


            if (Key != null)
            {
                cboIPaddress.Items.Clear();

                foreach (string s in Key.GetValueNames())
                {
                    if (s == "LastUsed") // Should be in the top of the list
                    {
                        cboIPaddress.Text = Key.GetValue(s).ToString();
                    }
                    else
                    {
                        cboIPaddress.Items.Add(Key.GetValue(s).ToString());
                    }
                }
                Key.Close();
            }
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // Read once, so the status text, the parse, the duplicate check and the saved LastUsed
            // value all use the same text.
            string temp = cboIPaddress.Text;

            lblConnStatus.Text = "Connecting to " + temp + "...";
            lblConnStatus.Refresh();

            IPAddress newIP;
            // Text that does not parse as an IP address stops here, before the handler or the
            // controls are touched, so the user can edit it and try again.
            if (!IPAddress.TryParse(temp, out newIP))
            {
                lblConnStatus.Text = "Connection to " + temp + " failed!";
                return;
            }

            btnConnect.Enabled = false;

            // The previous address is kept so that a failed open leaves the handler as it was.
            IPAddress oldIP = commHandler.IPAddress;
            commHandler.IPAddress = newIP;
            cboIPaddress.Enabled = false;

            if (commHandler.OpenMainPort() == false)
            {
                commHandler.IPAddress = oldIP;
                btnConnect.Enabled = true;
                cboIPaddress.Enabled = true;
                lblConnStatus.Text = "Connection to " + temp + " failed!";
            }

            // OpenMainPort returns the handler's connected flag, so after a failure this block is
            // skipped and the dialog stays open with its controls enabled again.
            if (commHandler.Connected)
            {
                // Save to Registry, if not already there..
                if (cboIPaddress.FindStringExact(temp) < 0)
                {
                    // Only an entry equal to the typed text counts as already present.
                    cboIPaddress.Items.Add(temp);
                }
                Key = Registry.CurrentUser;
                Key = Key.OpenSubKey(keyName, true);

                if (Key == null)
                {
                    Key = Registry.CurrentUser;
                    Key = Key.OpenSubKey(userRoot, true);
                    // Create new key
                    Key.CreateSubKey(keyName).Close();
                }
                using (RegistryKey parent = Key)
                    Key = parent.OpenSubKey(keyName, true);

                UInt16 i = 0;
                // Values are named 0, 1, 2 and so on in list order, so a list of n items
                // overwrites the values 0 to n-1.
                foreach (string s in cboIPaddress.Items)
                {
                    Key.SetValue(i.ToString(), s, RegistryValueKind.String);
                    i++;
                }

                Key.SetValue("LastUsed", temp, RegistryValueKind.String);
                Key.Close();

                // Close the dialog, telling Login that the connection is made
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Exits the whole application instead of closing the dialog with a Cancel result.
            Application.Exit();
        }

        private void frmConnect_Load(object sender, EventArgs e)
        {
            // Clears the designer's placeholder text before the dialog is shown.
            lblConnStatus.Text = "";
        }
        #region Windows forms Dispose & designer code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnConnect = new System.Windows.Forms.Button();
            this.label76 = new System.Windows.Forms.Label();
            this.cboIPaddress = new System.Windows.Forms.ComboBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblConnStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(126, 35);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(69, 24);
            this.btnConnect.TabIndex = 24;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // label76
            // 
            this.label76.AutoSize = true;
            this.label76.Location = new System.Drawing.Point(9, 19);
            this.label76.Name = "label76";
            this.label76.Size = new System.Drawing.Size(57, 13);
            this.label76.TabIndex = 23;
            this.label76.Text = "IP address";
            // 
            // cboIPaddress
            // 
            this.cboIPaddress.FormattingEnabled = true;
            this.cboIPaddress.Items.AddRange(new object[] {
            "203.0.113.55"});
            this.cboIPaddress.Location = new System.Drawing.Point(12, 35);
            this.cboIPaddress.Name = "cboIPaddress";
            this.cboIPaddress.Size = new System.Drawing.Size(108, 21);
            this.cboIPaddress.TabIndex = 25;
            this.cboIPaddress.Text = "192.168.168.1";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(211, 76);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(69, 24);
            this.btnCancel.TabIndex = 26;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblConnStatus
            // 
            this.lblConnStatus.AutoSize = true;
            this.lblConnStatus.Location = new System.Drawing.Point(12, 85);
            this.lblConnStatus.Name = "lblConnStatus";
            this.lblConnStatus.Size = new System.Drawing.Size(72, 13);
            this.lblConnStatus.TabIndex = 27;
            this.lblConnStatus.Text = "lblConnStatus";
            // 
            // frmConnect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 112);
            this.ControlBox = false;
            this.Controls.Add(this.lblConnStatus);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.cboIPaddress);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.label76);
            this.Name = "frmConnect";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect To Manikin";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmConnect_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblConnStatus;
    }
}
