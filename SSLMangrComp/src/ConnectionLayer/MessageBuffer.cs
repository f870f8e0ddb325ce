using System;

namespace SSLMangrComp.ConnectionLayer
{
    //
    //Class for checking the incomplete packets to see if they are complete and avaliable for proccessing.
    //
    class MessageBuffer
    {
        /// <summary>
        /// This is a circular buffer. sp is the read index and ep is the write index. sp == ep
        /// means empty, so the buffer can never be completely full without looking empty again.
        /// </summary>
        int maxlen;
        int sp, ep;
        protected byte[] buff;

        private byte this[int i]
        {
            get
            {
                lock (buff)
                {
                    if (i >= Length)
                        throw new ApplicationException("Attempt to reach out outside of the buffer");
                    if (i + sp < maxlen)
                        return buff[i + sp];
                    else
                        return buff[i + sp - maxlen];
                }
            }
        }


        //Initiates maxlen.
        public MessageBuffer(int maxlen)
        {
            this.maxlen = maxlen;
            buff = new byte[maxlen];
        }

        public void Add(byte[] msgPart, int length)
        {
            if (msgPart == null || msgPart.Length < length || length < 1)
                return;

            lock (buff)
            {
                // One byte always stays free, so a full buffer never reads as empty (sp == ep).
                if (maxlen - 1 - Length < length)
                    throw new ApplicationException("Message won't fit in buffer.");

                // The copy is split in two when it wraps. For example, with maxlen 10, ep 8 and
                // length 5, 2 bytes go to positions 8–9 and 3 go to positions 0–2, leaving ep at
                // 3.
                Array.Copy(msgPart, 0, buff, ep,
                    maxlen - ep > length ? length : maxlen - ep);
                if (maxlen - ep < length)
                    Array.Copy(msgPart, maxlen - ep, buff, 0,
                        length - (maxlen - ep));


                ep = (ep + length) % maxlen;
            }
        }

        public void Add(byte[] msgPart)
        {
            Add(msgPart, msgPart.Length);
        }

        //Number of bytes currently held in the buffer.
        private int Length
        {
            get
            {
                lock (buff)
                {
                    if (ep < sp)
                        return ep + (maxlen - sp);

                    return ep - sp;
                }
            }
        }

        /// <summary>
        /// Peek returns the next available stream of a given length.
        /// </summary>
        /// <param name="size">Size of the requested stream.</param>
        /// <returns>A chunk of the size specified.</returns>
        private byte[] Peek(int size)
        {
            lock (buff)
            {

                if (size > Length)
                    return null;

                byte[] tmp = new byte[size];
                Array.Copy(buff, sp, tmp, 0,
                    sp + size > maxlen ? maxlen - sp : size);

                if (sp + size > maxlen)
                {
                    int remaining = size - (maxlen - sp);
                    Array.Copy(buff, 0, tmp, maxlen - sp, remaining);
                }

                return tmp;

            }
        }

        private byte[] Get(int size)
        {
            lock (buff)
            {

                if (size > Length)
                {
                    throw new ApplicationException("not enough data in the buffer");
                }

                byte[] tmp = new byte[size];
                Array.Copy(buff, sp, tmp, 0,
                    sp + size > maxlen ? maxlen - sp : size);

                if (sp + size > maxlen)
                {
                    int remaining = size - (maxlen - sp);
                    Array.Copy(buff, 0, tmp, maxlen - sp, remaining);
                    // After a wrapping read the next byte is at index remaining. For example, with
                    // maxlen 10, sp 8 and size 5, sp becomes 3.
                    sp = remaining;
                }
                else
                {
                    sp += size;
                    sp %= maxlen;
                }

                return tmp;
            }
        }

        //Peeks the 2 first bytes of the next desired message to read its length, and then
        //gets the actual message together with the 2 length bytes once enough bytes are avaliable.
        public byte[] GetReliableNotifyMessage()
        {
            lock (buff)
            {
                // Nothing is read until at least 6 bytes are buffered, even though a message may
                // be shorter.
                if (Length < 6)
                {
                    return null;
                }
                // The 2-byte length prefix is read in the machine's byte order and does not
                // include itself. A prefix of 20 therefore needs 22 buffered bytes.
                UInt16 messageLength = BitConverter.ToUInt16(Peek(2), 0);

                if (Length < messageLength + 2) //Not enough yet
                {
                    return null;
                }

                return Get(messageLength + 2);
            }
        }

    }
}
