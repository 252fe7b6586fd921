/*
 * Holds one message of a framed binary protocol and converts it to and from bytes. Both parsing
 * constructors and SerializePacket use the same layout. It is a 7-byte header (a big-endian 16-bit
 * data length, then counter, revision, message type, class ID and message ID) followed by exactly
 * that many data bytes. The first constructor builds a packet for sending, and the byte-array
 * constructors rebuild a received one. The ref overload also reports how far it read, so a caller
 * can walk a buffer that holds several packets back to back.
 */
using System;

namespace BaseBoardTest
{
    /// <summary>
    /// This class contains the data structure of our data packets
    /// </summary>
    public class DataPacket
    {
        private byte m_Ctr;
        /// <summary>
        /// Static, so every packet shares one revision: each parsed packet overwrites it, and every
        /// later SerializePacket writes that value, whichever packet it is called on.
        /// </summary>
        private static byte m_Revision;
        private byte m_TypeOfMessage;
        private byte m_ClassID;
        private byte m_MsgID;
        private byte[] m_Data;

        /// <summary>
        /// Stores dataToSend by reference, so later changes to that array show up in
        /// SerializePacket and getData; the revision byte is not set here and comes from the shared
        /// static field.
        /// </summary>
        public DataPacket(byte pckCtr, byte messageType, byte ClassID, byte messageID, byte[] dataToSend)
        {
            m_Ctr = pckCtr;
            m_TypeOfMessage = messageType;
            m_ClassID = ClassID;
            m_MsgID = messageID;
            m_Data = dataToSend;
        }

        /// <summary>
        /// Creates a datapacket object from a serialized datapacket
        /// </summary>
        /// <param name="serializedString">The serialized datapacket to reconstruct</param>
        public DataPacket(byte[] serializedString)
        {
            if (serializedString.Length >= 7)
            {
                // Big-endian length: bytes 0x01, 0x02 give 0x0102 = 258 data bytes.
                ushort dataLength = (ushort)((serializedString[0] << 8));
                dataLength += (serializedString[1]);
                m_Ctr = serializedString[2];
                m_Revision = serializedString[3];
                m_TypeOfMessage = serializedString[4];
                m_ClassID = serializedString[5];
                m_MsgID = serializedString[6];
                
                // Throws when fewer than dataLength bytes follow the header, e.g. a length of 10
                // in a 12-byte array, which has only 5 data bytes.
                if (dataLength > serializedString.Length - 7)
                    throw new Exception("Incomplete DataPacket received");

                // m_Data takes the dataLength bytes after the header; any bytes past them are left
                // unread.
                m_Data = new byte[dataLength];
                for (int i=0; i<dataLength; i++)
                {
                    m_Data[i] = serializedString[7 + i];
                }
            }
            else
            {
                throw new Exception("Incomplete DataPacket received");
            }
        }

        /// <summary>
        /// Creates a datapacket object from a serialized datapacket
        /// This constructor also controlles how many bytes where used.
        /// </summary>
        /// <param name="serializedString">The serialized datapacket to reconstruct</param>
        /// <param name="bytesUsed">Returns the number of bytes used from serializedString</param>
        public DataPacket(byte[] serializedString, ref int bytesUsed)
        {
            if (serializedString.Length >= 7)
            {
                ushort dataLength = (ushort)((serializedString[0] << 8));
                dataLength += (serializedString[1]);
                m_Ctr = serializedString[2];
                m_Revision = serializedString[3];
                m_TypeOfMessage = serializedString[4];
                m_ClassID = serializedString[5];
                m_MsgID = serializedString[6];

                if (dataLength > serializedString.Length - 7)
                    throw new Exception("Incomplete DataPacket received");

                m_Data = new byte[dataLength];
                for (int i=0; i<dataLength; i++)
                {
                    m_Data[i] = serializedString[7 + i];
                }
                // Set only on success, so a throw leaves the caller's value unchanged; a 3-byte
                // payload gives 10.
                bytesUsed = 7 + dataLength;
            }
            else
            {
                throw new Exception("Incomplete DataPacket received");
            }
        }

        public byte[] SerializePacket()
        {
            // The length must fit the two-byte header field; 300 bytes are written as 0x01, 0x2C.
            if (m_Data.Length > 65535)
                throw new Exception("DataPacket m_Data field to long");

            byte[] tx_buffer = new byte[m_Data.Length + 7];
            tx_buffer[0] = (byte)((m_Data.Length & 0xFF00) >> 8);
            tx_buffer[1] = (byte)(m_Data.Length & 0x00FF);
            tx_buffer[2] = m_Ctr;
            tx_buffer[3] = m_Revision;
            tx_buffer[4] = m_TypeOfMessage;
            tx_buffer[5] = m_ClassID;
            tx_buffer[6] = m_MsgID;
            m_Data.CopyTo(tx_buffer, 7);
            return tx_buffer;
        }

        public byte getClassId
        {
            get { return this.m_ClassID; }
        }

        public byte getPacketCtr
        {
            get { return this.m_Ctr; }
        }

        public byte getMsgId
        {
            get { return this.m_MsgID; }
        }

        /// <summary>
        /// Returns the packet's own array, not a copy, so writes through it change what
        /// SerializePacket sends.
        /// </summary>
        public byte[] getData
        {
            get { return this.m_Data; }
        }



    }
}
