using System;
using System.Collections.Generic;
using System.Text;

namespace SSLMangrComp.Packets
{
    /// <summary>
    /// A subscription: after the dialog ID, the header of the derived packet, the expiry in
    /// seconds (4 bytes), the entity type (1 byte), then the entity values and the events, each a
    /// 1-byte length and ASCII text. Numbers are little-endian.
    /// </summary>
    public abstract class SubscriptionPacket : PacketBase
    {
        private readonly int m_expiry;
        private readonly EntitiesTypes m_entitiesType;
        private readonly string m_entitieValues;
        private readonly string m_events;

        public SubscriptionType Type { get; set; }

        protected SubscriptionPacket(byte messageID, ushort dialogID, int expiry, EntitiesTypes entitiesType, string entitieValues, string events)
        {
            m_messageID = messageID;
            m_dialogID = dialogID;
            m_expiry = expiry;
            m_entitiesType = entitiesType;
            m_entitieValues = entitieValues;
            m_events = events;
        }

        /// <summary>
        /// Bytes that follow the dialog ID, before the expiry.
        /// </summary>
        protected virtual void AddHeader(List<byte> data)
        { }

        public override byte[] getData()
        {
            List<byte> data = new List<byte>();
            AddLittleEndian(data, m_messageID, 1);
            AddLittleEndian(data, m_dialogID, 2);
            AddHeader(data);
            AddLittleEndian(data, m_expiry, 4);
            AddLittleEndian(data, (int)m_entitiesType, 1);
            AddText(data, m_entitieValues);
            AddText(data, m_events);
            return data.ToArray();
        }

        protected static void AddLittleEndian(List<byte> data, int value, int count)
        {
            for (int i = 0; i < count; i++)
                data.Add((byte)(value >> (8 * i)));
        }

        private static void AddText(List<byte> data, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? "");
            if (bytes.Length > byte.MaxValue)
                throw new ArgumentException("Text is longer than 255 bytes.");
            data.Add((byte)bytes.Length);
            data.AddRange(bytes);
        }

        public override string getPacketDescription()
        {
            return Type + " subscription for " + m_entitieValues;
        }

        public override string[,] GetAllParameters()
        {
            return new string[,] { { "Message ID", m_messageID.ToString() }, { "Dialog ID", m_dialogID.ToString() },
                                   { "Expiry", m_expiry.ToString() }, { "Entity type", m_entitiesType.ToString() },
                                   { "Entity values", m_entitieValues }, { "Events", m_events } };
        }
    }

    /// <summary>
    /// Message ID 1, sent over UDP; the Notify comes back to the sender's address and port.
    /// </summary>
    public class UnreliableSubscriptionPacket : SubscriptionPacket
    {
        public UnreliableSubscriptionPacket(ushort dialogID, int expiry, EntitiesTypes entitiesType, string entitieValues, string events)
            : base(1, dialogID, expiry, entitiesType, entitieValues, events)
        { }
    }

    /// <summary>
    /// Message ID 3, sent over TLS; it carries the port of the TLS listener that takes the Notify.
    /// </summary>
    public class ReliableSubscriptionPacket : SubscriptionPacket
    {
        private readonly int m_listenerPort;

        public ReliableSubscriptionPacket(ushort dialogID, int listenerPort, int expiry, EntitiesTypes entitiesType, string entitieValues, string events)
            : base(3, dialogID, expiry, entitiesType, entitieValues, events)
        {
            m_listenerPort = listenerPort;
        }

        protected override void AddHeader(List<byte> data)
        {
            AddLittleEndian(data, m_listenerPort, 2);
        }
    }
}
