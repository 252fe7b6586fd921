// Stand-in for the simulator SDK (ZalrevelSimulatorAPI) and its user-interface library (Common.*),
// through which the base-board test program reaches the board by way of the manikin server
// application. Neither the SDK nor the server is here: this IBaseboard talks to the board itself
// (the board stand-in) over the board's TCP link, at the setting BaseboardAddress (127.0.0.1) port
// 5000. The login connects it; a lost link is reported as an SDK exception.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ZalrevelSimulatorAPI;
using ZalrevelSimulatorAPI.Baseboard;

namespace ZalrevelSimulatorAPI.Baseboard
{
    [Flags]
    public enum BaseboardState : uint
    {
        ConnectionEstablished = 1,
        ConnectionEstablishedBackup = 2,
        ForcedFailover = 4
    }
}

namespace ZalrevelSimulatorAPI
{
    public class ExceptionData
    {
        public DateTime Time { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return Time.ToString("HH:mm:ss") + " " + Message;
        }
    }

    public delegate void ExceptionReceivedDelegate(ExceptionData data);

    public interface IBaseboard
    {
        void Initialize();
        event ExceptionReceivedDelegate ExceptionReceived;
        bool IsConnected { get; }
        void BaseboardSetState(BaseboardState state, bool enable);
        void Disconnect();
        void BaseboardWrite(byte classId, byte msgId, byte[] data);
        void BaseboardSimulatePackage(byte classId, byte msgId, byte[] data);
        BaseboardPacket[] BaseboardRead();
    }

    public static class Tools
    {
        public static IBaseboard CreateBaseboard()
        {
            return new SimulatorBaseboard();
        }
    }

    internal class SimulatorBaseboard : IBaseboard
    {
        private readonly List<BaseboardPacket> received = new List<BaseboardPacket>();
        private TcpClient client;

        public event ExceptionReceivedDelegate ExceptionReceived;

        public void Initialize()
        {
        }

        public bool IsConnected
        {
            get { return client != null && client.Connected; }
        }

        public bool Connect()
        {
            try
            {
                client = new TcpClient { NoDelay = true };
                client.Connect(ConfigurationManager.AppSettings["BaseboardAddress"] ?? "127.0.0.1", 5000);
            }
            catch (Exception e)
            {
                Report("Cannot connect to the manikin: " + e.Message);
                return false;
            }
            TcpClient current = client;
            new Thread(() => Read(current)) { IsBackground = true, Name = "SDK baseboard" }.Start();
            return true;
        }

        private void Read(TcpClient current)
        {
            try
            {
                List<BaseboardPacket> packets;
                while ((packets = BaseboardFraming.ReadFrame(current.GetStream())) != null)
                {
                    lock (received)
                    {
                        received.AddRange(packets);
                        Monitor.PulseAll(received);
                    }
                }
            }
            catch (Exception)
            {
            }
            if (current == client)
            {
                current.Close();
                Report("The connection to the manikin was lost.");
            }
        }

        private void Report(string message)
        {
            ExceptionReceivedDelegate handler = ExceptionReceived;
            if (handler != null)
                handler(new ExceptionData { Time = DateTime.Now, Message = message });
        }

        public void BaseboardSetState(BaseboardState state, bool enable)
        {
            // The server's link states (fail-over) do not exist here: one direct link to the board stand-in.
        }

        public void Disconnect()
        {
            TcpClient current = client;
            client = null;
            if (current != null)
                current.Close();
        }

        public void BaseboardWrite(byte classId, byte msgId, byte[] data)
        {
            byte[] frame = BaseboardFraming.Frame(new[] { new BaseboardPacket { ClassId = classId, MsgId = msgId, Data = data } }, true);
            lock (this)
                client.GetStream().Write(frame, 0, frame.Length);
        }

        /// <summary>A packet as if the board had sent it.</summary>
        public void BaseboardSimulatePackage(byte classId, byte msgId, byte[] data)
        {
            lock (received)
            {
                received.Add(new BaseboardPacket { ClassId = classId, MsgId = msgId, Data = data });
                Monitor.PulseAll(received);
            }
        }

        /// <summary>What the board sent since the last read, waiting up to a second for something.</summary>
        public BaseboardPacket[] BaseboardRead()
        {
            lock (received)
            {
                if (received.Count == 0)
                    Monitor.Wait(received, 1000);
                BaseboardPacket[] packets = received.ToArray();
                received.Clear();
                return packets;
            }
        }
    }
}

namespace Common.Model
{
    public class LoginModel
    {
        public LoginModel(IBaseboard baseboard)
        {
            Baseboard = baseboard;
        }

        public IBaseboard Baseboard { get; private set; }
    }

    public class MessagesModel
    {
        public readonly List<ExceptionData> Messages = new List<ExceptionData>();

        public event Action<ExceptionData> Added;

        public void Add(ExceptionData data)
        {
            Messages.Add(data);
            Action<ExceptionData> handler = Added;
            if (handler != null)
                handler(data);
        }
    }
}

namespace Common.Controller
{
    public class LoginController
    {
        private readonly Common.Model.LoginModel model;

        public LoginController(IBaseboard baseboard, Common.Model.LoginModel model)
        {
            this.model = model;
        }

        public bool Login()
        {
            return ((SimulatorBaseboard)model.Baseboard).Connect();
        }

        public bool Reconnect()
        {
            model.Baseboard.Disconnect();
            return Login();
        }
    }
}

namespace Common.View
{
    public class MessagesForm : Form
    {
        public MessagesForm(Common.Model.MessagesModel model)
        {
            Text = "Messages";
            ListBox list = new ListBox { Dock = DockStyle.Fill, Name = "messages" };
            foreach (ExceptionData data in model.Messages)
                list.Items.Add(data.ToString());
            Action<ExceptionData> added = data => list.Items.Add(data.ToString());
            model.Added += added;
            FormClosed += (sender, e) => model.Added -= added;
            Controls.Add(list);
            ClientSize = new System.Drawing.Size(420, 200);
        }
    }
}
