using System;
using ZalrevelSimulatorAPI;
using Zalrevel.SimManSettings.Classes.Communication.Host;
using System.Windows.Forms;
using System.Net.Sockets;
using BaseboardState = ZalrevelSimulatorAPI.Baseboard.BaseboardState;
using BaseboardPacket = ZalrevelSimulatorAPI.Baseboard.BaseboardPacket;

namespace BaseBoardTest
{
    /// <summary>
    /// Communication handler for communicating through manikin server application 
    /// ("ZalrevelSimulatorAPI.lib"/"Manikin.dll") using the SDK
    /// </summary>
    public sealed class CommHandlerSDK : ICommHandler
    {
        /// <summary>
        /// Connected reports the baseboard's own IsConnected, not this field.
        /// </summary>
        private bool connected;

        private ManikinController manikinController;

        public CommHandlerSDK(ManikinController manikinController)
		{
            this.manikinController = manikinController;
            connected = false;
        }

        public void SetState(BaseboardState state, bool enable)
        {
            manikinController.Baseboard.BaseboardSetState(state, enable);
        }

        /// <summary>
        /// Resets the baseboard state in the manikin server
        /// </summary>
        private void ResetBaseboardState()
        {
            // Clears every flag in the low 16 bits first, then sets only the three connection
            // flags. In the other order the second call would clear them again.
            manikinController.Baseboard.BaseboardSetState((BaseboardState)0xFFFF, false);
            manikinController.Baseboard.BaseboardSetState(BaseboardState.ConnectionEstablished | BaseboardState.ConnectionEstablishedBackup | BaseboardState.ForcedFailover, true);
        }

        /// <summary>
        /// Login and connect to main port
        /// </summary>
        public bool Login()
        {
            connected = manikinController.Login();
            // The reset runs whether or not Login succeeded. The value returned is still Login's.
            ResetBaseboardState();

            return connected;
        }

        /// <summary>
        /// Reconnect to main port
        /// </summary>
        public bool Reconnect()
        {
            if (manikinController.Reconnect())
            {
                // After a failed reconnect the baseboard state is left untouched.
                ResetBaseboardState();
                return true;
            }

            return false;
        }

        public void Disconnect()
        {
            // Flags are cleared while the link still exists, then the baseboard is disconnected.
            manikinController.Baseboard.BaseboardSetState((BaseboardState)0xFFFF, false);
            manikinController.Baseboard.Disconnect();
        }

        /// <summary>
        /// Opens service port. Not supported with SDK communication
        /// </summary>
        public bool OpenServicePort()
        {
            // Shows a message on every call and always returns false. CanOpenServicePort is false,
            // so callers can check that first.
            MessageBox.Show("Opening the service port is not available in SDK mode.\nYou will not be able to reboot individual boards or upload hex files.");
            return false;
        }

        /// <summary>
        /// Opens Main port. Not yet supported with SDK communication
        /// </summary>
        public bool OpenMainPort()
        {
            return false;            
        }

        /// <summary>
        /// Is connected with main board?
        /// </summary>
        public bool Connected
        {
            get { return manikinController.Baseboard.IsConnected; }
        }

        #region ICommHandler Members

        /// <summary>
        /// Sends data to manikin baseboard through manikin server application. 
        /// May throw exceptions, client must catch them
        /// </summary>
        public bool SendData(byte ClassId, byte MsgId, byte[] Data)
        {
            // An absent connection throws instead of returning false. When the write happens, true
            // is always returned.
            if (!manikinController.Baseboard.IsConnected)
            {
                throw new Exception("No connection to Main board.");
            }

            // Write data
            manikinController.Baseboard.BaseboardWrite(ClassId, MsgId, Data);


            return true;
        }

        /// <summary>
        /// Simulates data from IO board by manikin server application.
        /// May throw execptions, client must catch them
        /// </summary>
        public bool SimulateData(byte ClassId, byte MsgId, byte[] Data)
        {
            // Same contract as SendData: throws when not connected, otherwise returns true.
            if (!manikinController.Baseboard.IsConnected)
            {
                throw new Exception("No connection to Main board.");
            }

            // Simulate data
            manikinController.Baseboard.BaseboardSimulatePackage(ClassId, MsgId, Data);

            return true;
        }

        /// <summary>
        /// Converts the data to an inspectable text format
        /// </summary>
        /// <param name="classId">Class ID</param>
        /// <param name="msgId">Msg ID</param>
        /// <param name="data">Data</param>
        /// <returns>Human readable string of the data sent</returns>
        private string ToText(byte classId, byte msgId, byte[] data)
        {
            string classIdStr = ((T_SIGNAL)classId).ToString().Substring(2);
            string msgIdStr = msgId.ToString();

            string dataStr = "";
            foreach (byte b in data)
            {
                dataStr += b.ToString("X");
            }

            // Create a neat string to return
            return string.Format("|{0} {1} {2}", classIdStr, msgIdStr, dataStr);
        }

        /// <summary>
        /// Gets data from manikin baseboard through manikin server application.
        /// May throw exceptions, client must catch them
        /// </summary>
        /// <returns>Array of received packets, or an empty array if no packets were received</returns>
        public BaseboardPacket[] GetData()
        {            
            // Uses the same live connection state as SendData.
            if (!Connected)
            {
                throw new Exception("No connection to Main board.");
            }

            // Read data
            return manikinController.Baseboard.BaseboardRead();
        }
        #endregion

        #region ICommHandler Members

        /// <summary>
        /// Access goes through the server application, so other clients can share the manikin.
        /// </summary>
        public bool CanHaveOtherClients
        {
            get { return true; }
        }

        public string ConnectionTitle
        {
            get { return "Connected through manikin server application"; }
        }

        public bool CanOpenServicePort
        {
            get { return false; }
        }

        #endregion
    }
}
