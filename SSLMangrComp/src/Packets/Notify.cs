/*
 * Parses and rebuilds the presence server's Notify message, which ConnectionManager matches to an
 * active subscription by dialog ID. The constructor reads fields at fixed offsets from
 * lengthbytes, while getData writes the same layout from index 0 with no length prefix.
 */
using System;
using System.Net;
using System.Text;

namespace SSLMangrComp.Packets
{
    /// <summary>
    /// The presence server's answer to a subscription: entity type, entity value (1-byte length,
    /// then ASCII) and the radio's IPv4 address in network order.
    /// </summary>
    public class Notify : PacketBase
    {
        public EntitiesTypes EntityType { get; private set; }
        public string EntityValue { get; private set; }
        public IPAddress IPAddr { get; private set; }

        /// <summary>
        /// lengthbytes is the offset of the message ID. Data too short for its lengths throws.
        /// </summary>
        public Notify(byte[] data, UInt16 lengthbytes)
        {
            // Reading this byte throws if data holds fewer than lengthbytes+5 bytes. The check
            // below then requires the 5 header bytes, the value and 4 IP bytes: with lengthbytes 2
            // and a 2-byte value, data needs 2+5+2+4 = 13 bytes.
            int valueLength = data[lengthbytes + 4];
            if (data.Length < lengthbytes + 5 + valueLength + 4)
                throw new ArgumentException("Notify packet is truncated.");

            m_messageID = data[lengthbytes];
            // Low byte first, so the bytes 0x34 then 0x12 give dialog ID 0x1234.
            m_dialogID = (ushort)(data[lengthbytes + 1] + data[lengthbytes + 2] * 0x100);
            EntityType = (EntitiesTypes)data[lengthbytes + 3];
            EntityValue = Encoding.ASCII.GetString(data, lengthbytes + 5, valueLength);
            byte[] ip = new byte[4];
            Array.Copy(data, lengthbytes + 5 + valueLength, ip, 0, 4);
            IPAddr = new IPAddress(ip);
        }

        public override byte[] getData()
        {
            byte[] value = Encoding.ASCII.GetBytes(EntityValue);
            byte[] data = new byte[5 + value.Length + 4];
            data[0] = m_messageID;
            data[1] = (byte)(m_dialogID % 0x100);
            data[2] = (byte)(m_dialogID / 0x100);
            data[3] = (byte)EntityType;
            data[4] = (byte)value.Length;
            value.CopyTo(data, 5);
            IPAddr.GetAddressBytes().CopyTo(data, 5 + value.Length);
            return data;
        }

        public override string getPacketDescription()
        {
            return "Notify " + EntityValue + " at " + IPAddr;
        }

        public override string[,] GetAllParameters()
        {
            return new string[,] { { "Message ID", m_messageID.ToString() }, { "Dialog ID", m_dialogID.ToString() },
                                   { "Entity type", EntityType.ToString() }, { "Entity value", EntityValue },
                                   { "IP address", IPAddr.ToString() } };
        }
    }
}
