using System;

namespace SSLMangrComp.Packets
{
    public enum KeepAliveType
    {
        Request,
        Ack
    }

    /// <summary>
    /// A message of the presence protocol: the message ID comes first, then the dialog ID, low
    /// byte first.
    /// </summary>
    public abstract class PacketBase
    {
        protected byte m_messageID;
        protected ushort m_dialogID;

        public byte MessageID
        {
            get { return m_messageID; }
            set { m_messageID = value; }
        }

        public ushort DialogID
        {
            get { return m_dialogID; }
            set { m_dialogID = value; }
        }

        /// <summary>
        /// True for a packet that came in, false for one that was sent.
        /// </summary>
        public bool IsPacketRecived { get; set; }

        public abstract byte[] getData();
        public abstract string getPacketDescription();
        public abstract string[,] GetAllParameters();
    }
}
