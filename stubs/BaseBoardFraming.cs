// Part of the stand-ins for the manikin's base board and the simulator SDK: the frames of the board's
// TCP link as the test program's CommHandlerSOM writes and reads them. From the host: an optional
// "SAPSPROTOCOL://", then a frame; from the board: frames. A frame is its length (2 bytes, big-endian,
// counting both length fields), packets, and the length again. A packet is the data length (2 bytes),
// a counter, the protocol revision, a message type, the class id, the message id and the data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZalrevelSimulatorAPI.Baseboard
{
    public class BaseboardPacket
    {
        public byte ClassId { get; set; }
        public byte MsgId { get; set; }
        public byte[] Data { get; set; }
    }

    public static class BaseboardFraming
    {
        public const string PreHeader = "SAPSPROTOCOL://";

        public static byte[] Frame(IEnumerable<BaseboardPacket> packets, bool preHeader)
        {
            MemoryStream body = new MemoryStream();
            foreach (BaseboardPacket packet in packets)
            {
                byte[] data = packet.Data ?? new byte[0];
                body.Write(new byte[] { (byte)(data.Length >> 8), (byte)data.Length, 1, 0, 0, packet.ClassId, packet.MsgId }, 0, 7);
                body.Write(data, 0, data.Length);
            }
            int length = (int)body.Length + 4;
            MemoryStream frame = new MemoryStream();
            if (preHeader)
                frame.Write(Encoding.ASCII.GetBytes(PreHeader), 0, PreHeader.Length);
            frame.WriteByte((byte)(length >> 8));
            frame.WriteByte((byte)length);
            body.WriteTo(frame);
            frame.WriteByte((byte)(length >> 8));
            frame.WriteByte((byte)length);
            return frame.ToArray();
        }

        /// <summary>Reads one frame (skipping a pre-header) and returns its packets; null when the link closed.</summary>
        public static List<BaseboardPacket> ReadFrame(Stream stream)
        {
            byte[] head = ReadExactly(stream, 2);
            if (head == null)
                return null;
            if (head[0] == (byte)'S' && head[1] == (byte)'A')
            {
                if (ReadExactly(stream, PreHeader.Length - 2) == null || (head = ReadExactly(stream, 2)) == null)
                    return null;
            }
            int length = (head[0] << 8) | head[1];
            byte[] rest = ReadExactly(stream, length - 2);
            if (rest == null)
                return null;
            List<BaseboardPacket> packets = new List<BaseboardPacket>();
            int i = 0;
            while (i + 7 <= rest.Length - 2)
            {
                int dataLength = (rest[i] << 8) | rest[i + 1];
                byte[] data = new byte[dataLength];
                Array.Copy(rest, i + 7, data, 0, dataLength);
                packets.Add(new BaseboardPacket { ClassId = rest[i + 5], MsgId = rest[i + 6], Data = data });
                i += 7 + dataLength;
            }
            return packets;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new BinaryReader(stream).ReadBytes(count); // fewer bytes only when the stream ended
            return buffer.Length == count ? buffer : null;
        }
    }
}
