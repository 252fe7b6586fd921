/*
 * Converts the transport types to bytes or text and back. DataPacket goes to and from XML through
 * one shared XmlSerializer. AliveData becomes an XML string that travels in a packet's
 * ContentsData.mData and is read back from there. SimPacket uses protocol buffers through
 * protobuf-net instead. For the exception types they catch, the deserializers return null or false
 * instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ProtoBuf;

namespace NetCommonLib
{
    /// <summary>
    /// A packet is sent as its XML text in UTF-8; alive data travels as XML in the packet's contents.
    /// </summary>
    public static class DataSerialization
    {
        /// <summary>
        /// Built once in the static initializer, because constructing an XmlSerializer generates
        /// code and is costly.
        /// </summary>
        private static readonly XmlSerializer sPacketSerializer = new XmlSerializer(typeof(DataPacket));
        private static readonly XmlSerializer sAliveSerializer = new XmlSerializer(typeof(AliveData));

        public static byte[] SerializePacket(DataPacket aPacket)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Writing to a Stream without an explicit encoding produces UTF-8, which is the
                // form DeserializePacket reads.
                sPacketSerializer.Serialize(stream, aPacket);
                return stream.ToArray();
            }
        }

        /// <summary>Returns null when the bytes are not a packet.</summary>
        public static DataPacket DeserializePacket(byte[] aData)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new MemoryStream(aData)))
                {
                    DataPacket packet = (DataPacket)sPacketSerializer.Deserialize(reader);
                    // A packet without job data counts as not a packet, so callers get the same
                    // null as for malformed XML.
                    return packet.mJobData == null ? null : packet;
                }
            }
            catch (InvalidOperationException)
            {
                // XmlSerializer wraps errors in the content in InvalidOperationException.
                return null;
            }
            catch (XmlException)
            {
                // Raised by the reader itself for text that is not well-formed XML.
                return null;
            }
        }

        public static string SerializeAliveData(AliveData aAliveData)
        {
            using (StringWriter writer = new StringWriter())
            {
                sAliveSerializer.Serialize(writer, aAliveData);
                return writer.ToString();
            }
        }

        public static AliveData DeserializeAliveData(DataPacket aPacket)
        {
            // The packet must carry contents whose data is alive-data XML; otherwise this call
            // throws.
            using (StringReader reader = new StringReader(aPacket.mContentsData.mData))
            {
                return (AliveData)sAliveSerializer.Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// A datagram of the link box: its packet number and the audio bytes, in protocol-buffer form.
    /// </summary>
    [ProtoContract]
    public class SimPacket
    {
        /// <summary>
        /// Field numbers 1 and 2 identify the fields on the wire; changing them stops other ends
        /// from reading these packets.
        /// </summary>
        [ProtoMember(1)]
        public uint PacketNumber;

        [ProtoMember(2)]
        public byte[] mData;

        public byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Serializer.Serialize(stream, this);
                return stream.ToArray();
            }
        }

        public static bool TryDeserialize(byte[] aData, out SimPacket aPacket)
        {
            aPacket = null;
            try
            {
                aPacket = Serializer.Deserialize<SimPacket>(new MemoryStream(aData));
                // A message without a data field, including empty input, deserializes without
                // error but is still reported as a failure.
                return aPacket.mData != null;
            }
            catch (ProtoException)
            {
                // Malformed or truncated bytes end here, with aPacket left null.
                return false;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }
    }
}
