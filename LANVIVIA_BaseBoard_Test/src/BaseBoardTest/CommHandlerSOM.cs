using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ZalrevelSimulatorAPI;
using BaseboardState = ZalrevelSimulatorAPI.Baseboard.BaseboardState;
using BaseboardPacket = ZalrevelSimulatorAPI.Baseboard.BaseboardPacket;


namespace BaseBoardTest
{
    /// <summary>
    /// Handles communication to Main board
    /// </summary>
    public class CommHandlerSOM : ICommHandler
    {
        #region Variables

        /// <summary>
        /// Dialog used to choose the address to connect to
        /// </summary>
        private frmConnect connectDialog;

        /// <summary>
        /// Used to identify start of package
        /// </summary>
        private const string PREHEADER = "SAPSPROTOCOL://";

        /// <summary>
        /// Used keep track of all bytes in input buffer
        /// </summary>
        private List<byte> inputList;

        /// <summary>
        /// Is connected to main board?
        /// </summary>
        private bool connected;

        /// <summary>
        /// Reference to the TCP IP connection
        /// </summary>
        private TcpClient tcpClient;

        /// <summary>
        /// Used to read and write to the connection
        /// </summary>
        private NetworkStream networkStream;

        /// <summary>
        /// Should we use protocol rev1 (without preheader)
        /// </summary>
        private bool useProtRev1;

        /// <summary>
        /// IP address of server
        /// </summary>
        private IPAddress ipAddress;

        /// <summary>
        /// Port number used
        /// </summary>
        private int port;

        #endregion

        #region Public methods

        /// <summary>
        /// Blocks while the connect dialog is shown. The dialog opens the main port itself.
        /// </summary>
        public bool Login()
        {
            connectDialog = new frmConnect(this);
            return connectDialog.ShowDialog() == DialogResult.OK;
        }
        public bool Reconnect()
        {
            // No reconnect happens here. SendData makes its own reconnect attempt when the link is
            // down.
            return true;
        }

        /// <summary>
        /// Opens main port
        /// </summary>
        public bool OpenMainPort()
        {
            // Main port 5000 and service port 5001 use the same stored address and the same
            // client. While connected, Initialize opens no new socket, so switching ports needs a
            // Disconnect first.
            return Initialize(ipAddress, 5000);
        }

        /// <summary>
        /// Opens service port
        /// </summary>
        public bool OpenServicePort()
        {
            return Initialize(ipAddress, 5001);
        }

        /// <summary>
        /// Has no effect in direct TCP mode.
        /// </summary>
        public void SetState(BaseboardState state, bool enable)
        {
            // does nothing at the moment..
        }

        public bool CanHaveOtherClients
        {
            get { return false; }
        }

        public string ConnectionTitle
        {
            get { return "Connected to manikin baseboard"; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public CommHandlerSOM()
        {
            connected = false;
            useProtRev1 = false;
        }

        /// <summary>
        /// Should we use protocol rev1 (without preheader)
        /// </summary>
        public bool UseProtocolRev1
        {
            get { return useProtRev1; }
            set { useProtRev1 = value; }
        }

        public IPAddress IPAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        #endregion

        #region Private methods

        /// <summary>
        ///  Establish connection to Main board
        /// </summary>
        private bool Initialize(IPAddress ipaddress, int _port)
        {
            // The address and port are stored even if the connect fails, and SendData's reconnect
            // attempts reuse them.
            this.ipAddress = ipaddress;
            this.port = _port;

            // When already connected, the existing socket is kept and only the stored values
            // change.
            if (!connected)
            {
                tcpClient = new TcpClient();
                try
                {
                    tcpClient.Connect(ipaddress, port);
                }
                catch (Exception)
                {
                    // A failed connect closes its socket and waits 1 s before returning false,
                    // which also paces the reconnect attempts from SendData.
                    tcpClient.Close();
                    Thread.Sleep(1000);
                    return connected;
                }
                if (tcpClient.Connected)
                {
                    networkStream = tcpClient.GetStream();
                    connected = true;
                }
                else
                {
                    connected = false;
                }
            }

            // The receive buffer is reset on every call, including failures and calls made while
            // connected. Any partial data is dropped.
            inputList = new List<byte>();

            return connected;
        }

        public void Disconnect()
        {
            // tcpClient is created only in Initialize, so this throws if no connection was ever
            // attempted.
            tcpClient.Close();
            connected = false;
        }

        public bool Connected
        {
            get { return connected; }
            set
            {
                connected = value;
            }
        }

        /// <summary>
        /// Sends data to main port
        /// </summary>
        public bool SendData(byte ClassId, byte MsgId, byte[] Data)
        {
            // When disconnected, one reconnect is attempted and the packet is not sent. False is
            // returned even if the reconnect worked, so the caller has to resend.
            if (!Connected)
            {
                // try to reconnect
                Thread.Sleep(1000);
                Initialize(ipAddress, port);
                return false;
            }

            DataPacket writePacket = new DataPacket(1, 0, ClassId, MsgId, Data);
            try { WriteToStream(writePacket); }
            catch(Exception) {
                // A failed write closes and reopens the link. The packet is not resent, and false
                // is returned, as when disconnected, so the caller has to resend.
                Disconnect();
                Thread.Sleep(1000);
                Initialize(ipAddress, port);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Simulates data on Main port
        /// </summary>
        public bool SimulateData(byte ClassId, byte MsgId, byte[] Data)
        {
            return false;
        }


        /// <summary>
        /// Gets data from main port
        /// </summary>
        public BaseboardPacket[] GetData()
        {
            // A read timeout throws and ends the call with an empty array after about 2 s. Retries
            // only happen when bytes arrived but formed no packet, up to 5 reads.
            List<DataPacket> getPackList = new List<DataPacket>();

            int retryRead = 0;
            do
            {
                try
                {
                    ReadFromStream(2000, ref getPackList);
                }
                catch (Exception)
                {
                    return new BaseboardPacket[0];
                }

                if (getPackList.Count > 0)
                {
                    break; // Get out, we got data
                }
            } while (++retryRead < 5);

            if (getPackList.Count == 0)
            {
                return new BaseboardPacket[0];
            }
            else
            {
                List<BaseboardPacket> ret = new List<BaseboardPacket>();
                foreach (DataPacket pack in getPackList)
		        {
                    BaseboardPacket bpack = new BaseboardPacket();
			        bpack.ClassId = pack.getClassId;
                    bpack.MsgId = pack.getMsgId;
                    bpack.Data = pack.getData;
                    ret.Add(bpack);
		        }
                
                return ret.ToArray();
            }
        }

        /// <summary>
        /// Writes to stream
        /// </summary>
        private void WriteToStream(DataPacket dataPacket)
        {
            byte[] bytes = dataPacket.SerializePacket();
            // The length counts the packet plus the two-byte length written before and after it. A
            // 20-byte packet gives length 24, sent as a 24-byte buffer, or 39 bytes with the
            // 15-byte preheader.
            ushort length = (ushort)(bytes.Length + 4);
            byte[] buffer;
            
            if (UseProtocolRev1)
            {
                // Ordinary protocol rev1
                if (length > 65535)
                {
                    throw new Exception("Serialized DataPacket is too long");
                }

                // Allocate buffer
                buffer = new byte[length];

                // Copy length to first 2 bytes
                buffer[0] = (byte)((length & 0xff00) >> 8);
                // Big-endian: a length of 24 is sent as 0x00, 0x18.
                buffer[1] = (byte)((length & 0xff));

                // Copy serialized packet
                bytes.CopyTo(buffer, 2);

                // Copy length again to last 2 bytes
                buffer[length - 2] = (byte)((length & 0xff00) >> 8);
                buffer[length - 1] = (byte)((length & 0xff));
            }
            else
            {
                if (length + PREHEADER.Length > 65535)
                {
                    throw new Exception("Serialized DataPacket is too long");
                }

                // The preheader is sent in front of the frame but is not counted in the length
                // field.
                buffer = new byte[length + PREHEADER.Length];

                // Copy preheader part
                for (ushort i = 0; i < PREHEADER.Length; i++)
                {
                    // Each character becomes one byte, which works only because the preheader is
                    // plain ASCII.
                    buffer[i] = Convert.ToByte(PREHEADER[i]);
                }

                // Copy length to first 2 bytes (after preheader part)
                buffer[PREHEADER.Length] = (byte)((length & 0xff00) >> 8);
                buffer[1 + PREHEADER.Length] = (byte)((length & 0xff));

                // Copy serialized packet
                bytes.CopyTo(buffer, 2 + PREHEADER.Length);

                // Copy length again to last 2 bytes
                buffer[length - 2 + PREHEADER.Length] = (byte)((length & 0xff00) >> 8);
                buffer[length - 1 + PREHEADER.Length] = (byte)((length & 0xff));
            }

            int count = 0;
            while (count < buffer.Length)
            {
                // Sends chunks of at most 400 bytes with a 450 ms pause after each full chunk. A
                // 1000-byte buffer goes out as 400, 400 and 200, with two pauses of about 0.9 s in
                // total.
                if ((buffer.Length - count) > 400)
                {
                    networkStream.Write(buffer, count, 400);
                    count += 400;
                    System.Threading.Thread.Sleep(450);
                }
                else
                {
                    int writeLength = buffer.Length - count;
                    networkStream.Write(buffer, count, writeLength);
                    count += writeLength;
                }
            }
        }

        /// <summary>
        /// Reads packets from stream
        /// </summary>
        private void ReadFromStream(int timeout, ref List<DataPacket> pPacketList)
        {
            // One Read of up to 4096 bytes per call. A frame is [length][inner packets][length],
            // where the length covers the whole frame. A frame whose rest is still to come is kept
            // for the next read; any inconsistency discards all buffered bytes.
            ushort length = 0;
            int numRead = 0;

            // Read 4096 bytes of data
            byte[] readBuf = new byte[4096];

            // Cleared so the caller sees only the packets from this call.
            pPacketList.Clear();

            // Set read timeout
            networkStream.ReadTimeout = timeout;

            // Read data
            numRead = networkStream.Read(readBuf, 0, readBuf.Length);

            // Copy bytes read to input list
            for (int i = 0; i < numRead; i++)
            {
                inputList.Add(readBuf[i]);
            }

            // Do we have a MSR packet?
            if (inputList.Count > 2)
            {
                // updateOffset is where the current frame starts, so frame-relative bounds still
                // hold for a second frame in the same read.
                int i = 0, updateOffset = 0;
                ushort packetLength;

                while (i < inputList.Count)
                {
                    if (i + 1 >= inputList.Count)
                    {
                        // Half a length field: the frame goes on in the next read
                        inputList.RemoveRange(0, i);
                        return;
                    }

                    // The bytes 0x00 0x18 give a frame length of 24, counting both length fields.
                    length = (ushort)(inputList[i] << 8);
                    length += inputList[i + 1];

                    // If length is this short, it is not a valid packet
                    if (5 > length)
                    {
                        inputList.Clear();
                        return;
                    }

                    // If the packet does not fit in the bytes we have, its rest comes with the next read
                    if (i + length > inputList.Count)
                    {
                        inputList.RemoveRange(0, i);
                        return;
                    }

                    // The trailing copy sits in the frame's last two bytes and must equal the
                    // leading one.
                    packetLength = (ushort)(inputList[i + length - 2] << 8);
                    packetLength += inputList[i + length - 1];

                    // Skips the leading length field; i now points at the first inner packet.
                    i += 2;

                    // If length is this short, it is not a valid packet
                    if (5 > length)
                    {
                        inputList.Clear();
                        return;
                    }

                    // If length is greater than the number of bytes we have and
                    // the sent length != received length packet is defect or broken stream
                    else if (length <= inputList.Count && packetLength == length)
                    {
                        // Do stuff as long as we are done with the entire packet we got
                        while (i < (length + updateOffset-2))
                        {
                            if (i + 1 >= inputList.Count)
                            {
                                inputList.Clear();
                                return;
                            }

                            // Get size of next packet
                            int nextSize = (inputList[i] << 8) | inputList[i + 1];
                            // An inner packet spans its two-byte size field plus 7 bytes. A field
                            // value of 3 gives a 10-byte packet.
                            nextSize += 7;

                            // The next packet must fit inside the enclosing packet
                            if (i + nextSize > length + updateOffset - 2 || i + nextSize > inputList.Count)
                            {
                                inputList.Clear();
                                return;
                            }

                             // Copy serialized bytes to a new buffer
                            byte[] bytes = new byte[nextSize];
                            for (int j = 0; j < nextSize; j++)
                            {
                                // i advances while copying, so it ends on the next inner packet.
                                bytes[j] = inputList[i++];
                            }
                            pPacketList.Add(new DataPacket(bytes));
                        }
                        // Skips the trailing length copy; i now points at the next frame's leading
                        // length.
                        i += 2;
                        updateOffset = i;
                    }
                    else
                    {
                        // The length of the packet did not match the length of links we received
                        // Clear the list and keep your fingers crosed
                        inputList.Clear();
                    }
                }
                // When we're done, remove the serialized messages from the list
                inputList.Clear();
            }
        }

        #endregion

        #region ICommHandler Members

        public bool CanOpenServicePort
        {
            get { return true; }
        }

        #endregion
    }
}
