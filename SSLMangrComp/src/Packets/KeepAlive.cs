/*
 * Represents a keep-alive message whose message-ID byte also gives its kind, and writes it as
 * three bytes: the ID, then the dialog ID low byte first.
 */
using System;

namespace SSLMangrComp.Packets
{
    public class KeepAlive : PacketBase
    {
        public KeepAliveType T
        {
            get
            {
                // 10 reads as Request; any other ID, 11 included, reads as Ack.
                if (m_messageID == 10)
                {
                    return KeepAliveType.Request;
                }
                else
                {
                    return KeepAliveType.Ack;
                }
            }
            set
            {
                m_messageID = (value == KeepAliveType.Request) ? (byte)10 :
                                                               (byte)11;
            }
        }

        public override byte[] getData()
        {
            byte[] Buffer = new byte[3];
            Buffer[0] = m_messageID;
            Buffer[1] = (byte)(m_dialogID % 0x100);
            // Example: dialog ID 4660 (0x1234) gives 0x34 above and (4660 - 52) / 256 = 18, that
            // is 0x12, here, so the buffer is {ID, 0x34, 0x12}.
            Buffer[2] = (byte)((m_dialogID - (m_dialogID % 0x100)) / 0x100);
            return Buffer;
        }

        public override string getPacketDescription()
        {
            return "KeepAlive " + T.ToString();
        }

        public override string[,] GetAllParameters()
        {
            string[,] rs = new String[3, 2];
            int index = 0;
            rs[index, 0] = "Message ID";
            rs[index++, 1] = this.m_messageID.ToString();
            rs[index, 0] = "Dialog ID";
            rs[index++, 1] = this.m_dialogID.ToString();
            rs[index, 0] = "Type";
            rs[index++, 1] = this.T.ToString();
            return rs;
        }
    }
}
