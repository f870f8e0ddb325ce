using System;

namespace SSLMangrComp.Packets
{
    public static class PacketFactory
    {
        /// <summary>
        /// lengthbytes is the offset of the message-ID byte, which comes after any length prefix (0
        /// for UDP). The method returns null for an unknown ID, a Notify that fails to parse or a
        /// keep-alive that is cut short.
        /// </summary>
        public static PacketBase GetPacket(byte[] data, UInt16 lengthbytes)
        {
              PacketBase pb = null;
              switch (data[lengthbytes])
              { 
                  case 2:
                  case 4:
                      try
                      {
                          pb = new Notify(data, lengthbytes);
                      }
                      catch (Exception e)
                      {
                          Console.Write("Invalid Notify packet recived!\n\nDetails: " + e.Message, "Error");
                          pb = null;
                      }
                      break;
                  case 11:
                               
                      // A keep-alive too short to hold its dialog ID gives null, like a bad Notify.
                      if (data.Length < lengthbytes + 3)
                          break;
                      KeepAlive ka = new KeepAlive();
                      ka.MessageID = data[lengthbytes];
                      // The dialog ID is read from the two bytes after the message ID, in the
                      // machine's byte order. getData writes it low byte first.
                      ka.DialogID = BitConverter.ToUInt16(data, lengthbytes + 1);
                      pb = ka;
                      break;
              }
              return pb;
        }
    }
}
