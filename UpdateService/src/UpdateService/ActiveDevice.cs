namespace UpdateService
{
    /// <summary>A board or installer that ServerObject updates: the rows of an image go to it in order.</summary>
    public abstract class ActiveDevice
    {
        public abstract string GetVer();
        public abstract string GetBootLoaderVer();
        public abstract bool InitializeUpdate();
        public abstract bool TransferData(byte[] data);
        public abstract bool EndUpdate();
        public abstract bool EndUpdate(ushort crc);
        public abstract string GetProgressStatus();
        public abstract void Disconnect();
    }

    /// <summary>The node boards behind the base board.</summary>
    public enum ActiveModule
    {
        DrugEvent,
        ValveControl,
        Headboard,
        LegBoard,
        CompressorBoard,
        PulseBoard
    }
}
