/*
 * Defines what a baseboard connection offers: opening its main or service port, logging in,
 * sending or simulating packets by class and message id, and reading received packets.
 */
using ZalrevelSimulatorAPI.Baseboard;
using System.IO.Ports;

namespace BaseBoardTest
{
    public interface ICommHandler
    {
        bool Connected { get; }
        void Disconnect();
        BaseboardPacket[] GetData();
        bool Login();
        bool Reconnect();
        bool OpenMainPort();
        bool OpenServicePort();
        bool SendData(byte ClassId, byte MsgId, byte[] Data);
        bool SimulateData(byte ClassId, byte MsgId, byte[] Data);
        void SetState(BaseboardState state, bool enable);

        bool CanHaveOtherClients { get; }
        string ConnectionTitle { get; }
        bool CanOpenServicePort { get; }
    }
}
