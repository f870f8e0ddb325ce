// Stand-in for the flash key decryption library of the hardware-key check (not available here):
// it always refuses.
using System;

namespace FLASHKEYCRYPTOLib
{
    public class FlashkeyCryptoClass
    {
        public void Init(ref object sd, ref object sd2)
        {
            throw new NotSupportedException("Flash key decryption is not available.");
        }

        public void Decrypt(ref object encData, ref object decData)
        {
            throw new NotSupportedException("Flash key decryption is not available.");
        }
    }
}
