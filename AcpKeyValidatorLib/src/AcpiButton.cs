/*
 * Reads a key button's ROM serial number and an encrypted data file through the button wrapper. It
 * decrypts the file with a seed built from the serial number, plus two 4-byte counters for family
 * 0x18 keys, and checks the plaintext against an expected layout. Depot and lab tool keys share
 * one layout, checked by CRC, model bytes, reversed serial bytes and an authentication code
 * computed from model and date bytes. FTR keys are checked by a length-prefixed CRC, a running
 * timer, model and serial bytes and required hex text. ReadKeyData must run first, because every
 * validator reads the fields it fills.
 */
using System;
using System.Collections;

namespace AcpKeyValidatorLib
{
    public class AcpiButton
    {
        /// <summary>
        /// Eight ROM bytes as returned by the wrapper; byte 0 is copied to ukeyFamily, and the
        /// validators and seed builder work on the reversed order.
        /// </summary>
        private byte[] serialNum;
        private byte ukeyFamily;
        /// <summary>
        /// Contents of the key file with its leading version byte removed; stays null if the file
        /// read returns no buffer.
        /// </summary>
        private byte[] keyData;
        private int wcc0;
        private int wcc1;
        private HardwareKeyType keyType;

        /// <summary>
        /// Formats bytes from index 7 down to 0 as two lowercase hex digits each, giving 16
        /// characters; for bytes 01 02 … 08 the text starts with 0807. Null until ReadKeyData has
        /// run.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                string sn = null;
                if (serialNum != null)
                {
                    for (int index = 7; index >= 0; index-- )
                    {
                        sn += String.Format("{0:x2}", serialNum[index]);
                    }
                }
                return sn;
            }
        }

        public HardwareKeyType KeyType
        {
            get { return keyType; }
        }
       
        /// <summary>
        /// The serial number is read before the file, so it is set even if the file read throws.
        /// The first file byte is dropped, so an 80-byte buffer leaves 79 bytes in keyData.
        /// </summary>
        private void ReadKeyData(IBtnWrapperLib.IIBtnWrapper ibtnWapper, string fileName, ref short pNumBytes, ref short nStartPage)
        {
            serialNum = ibtnWapper.GetROMSerialNum();
            ukeyFamily = serialNum[0];
            byte[] dataBuffer = null;
            ibtnWapper.ReadFileAtPage(fileName, ref pNumBytes, ref nStartPage, out dataBuffer);
            if (dataBuffer != null)
            {
                byte version = dataBuffer[0];
                keyData = new byte[dataBuffer.Length - 1];
                Array.Copy(dataBuffer, 1, keyData, 0, (dataBuffer.Length - 1));
            }
        }

        /// <summary>
        /// Reads 80 bytes from page 0 and validates them as a depot key. Any exception during the
        /// read or validation is reported as false, and keyType changes only on success.
        /// </summary>
        public bool IsDepot(IBtnWrapperLib.IIBtnWrapper ibtnWapper, out bool bFullAccess)
        {
            string fileName = "MOTF.0";
            short pNumBytes = 80;
            short nStartPage = 0;
            bool isDepotKey = false;
            bFullAccess = true;
            try
            {
                ReadKeyData(ibtnWapper, fileName, ref pNumBytes, ref nStartPage);
                if (validateDepotKey(ibtnWapper, true, HardwareKeyType.DEPOT_KEY, out bFullAccess))
                {
                    isDepotKey = true;
                    keyType = HardwareKeyType.DEPOT_KEY;
                }
            }
            catch (Exception)
            {
                isDepotKey = false;
            }
            return isDepotKey;
        }

        /// <summary>
        /// Reads the same file as IsDepot. It differs only in the expected model bytes and in
        /// taking the access level from the decrypted data.
        /// </summary>
        public bool IsLabTool(IBtnWrapperLib.IIBtnWrapper ibtnWapper, out bool bFullAccess)
        {
            string fileName = "MOTF.0";
            short pNumBytes = 80;
            short nStartPage = 0;
            bFullAccess = false;
            bool isLabTool = false;
            try
            {
                ReadKeyData(ibtnWapper, fileName, ref pNumBytes, ref nStartPage);
                if (validateDepotKey(ibtnWapper, true, HardwareKeyType.LABTOOL_KEY, out bFullAccess))
                {
                    isLabTool = true;
                    keyType = HardwareKeyType.LABTOOL_KEY;
                }
            }
            catch (Exception)
            {
                isLabTool = false;
            }
            return isLabTool;
        }

        /// <summary>
        /// Uses a different file, a larger 400-byte read and the FTR validation; the caller sets
        /// the access flag itself because FTR keys carry none.
        /// </summary>
        public bool IsFTR(IBtnWrapperLib.IIBtnWrapper ibtnWapper)
        {
            string fileName = "MFTR.1";
            short pNumBytes = 400;
            short nStartPage = 0;
            bool isFTRKey = false;
            try
            {
                ReadKeyData(ibtnWapper, fileName, ref pNumBytes, ref nStartPage); 
                if (ValidateFtrKey(ibtnWapper, true))
                {
                    isFTRKey = true;
                    keyType = HardwareKeyType.FTR_KEY;
                }
            }
            catch (Exception)
            {
                isFTRKey = false;
            }
            return isFTRKey;
        }

        /// <summary>
        /// Each check runs only if all earlier ones passed: CRC, model bytes, serial bytes, then
        /// authentication code; the access flag is set last. The decrypted layout is model 0–9,
        /// date code 10–15, reversed serial 16–23, AC 24–33, access byte 34 and CRC at 44.
        /// </summary>
        private bool validateDepotKey(IBtnWrapperLib.IIBtnWrapper ibtnWapper, bool bEncrypted, HardwareKeyType ktype, out bool bFullAccess)
        {
            byte[] ucharAcKeyData = null;
            bool isValidatedDepotKey = true;
            bFullAccess = false;
            if ((keyData == null) || (keyData.Length < 1) || (serialNum == null))
            {
                isValidatedDepotKey = false;
            }
            else if (bEncrypted)
            {
                // If decryption yields null, reading its Length throws, and IsDepot and IsLabTool
                // turn that exception into false.
                byte[] decData = DecryptData(ibtnWapper, keyData);
                ucharAcKeyData = new byte[decData.Length];
                System.Array.Copy(decData, ucharAcKeyData, decData.Length);
            }
            else
            {
                ucharAcKeyData = new byte[keyData.Length];
                System.Array.Copy(keyData, ucharAcKeyData, keyData.Length);
            }
            if (isValidatedDepotKey)
            {
                // The CRC byte sits at index 44 and covers bytes 0 through 43; if the CRC8 of
                // those 44 bytes is 0x5A, index 44 must hold 0x5A.
                int sizeData = Definitions.DPT_NOT_ENC_DATA_SIZE;
                byte crc = this.calculateCRC8(ucharAcKeyData, (sizeData - 1), 0);
                if (crc != ucharAcKeyData[sizeData - 1])
                {
                    isValidatedDepotKey = false;
                }
            }
            if (isValidatedDepotKey)
            {
                byte[] ucharModelNo = new byte[Definitions.DPT_KEY_MOD_NO_SIZE];
                if (ktype == HardwareKeyType.DEPOT_KEY)
                {
                    System.Array.Copy(Definitions.dptKeyModNo, ucharModelNo, Definitions.DPT_KEY_MOD_NO_SIZE);
                }
                else if (ktype == HardwareKeyType.LABTOOL_KEY)
                {
                    System.Array.Copy(Definitions.labKeyModNo, ucharModelNo, Definitions.DPT_KEY_MOD_NO_SIZE);
                }
                int idx = 0;
                for (int cmp = (0 + Definitions.DPT_KEY_MOD_NUM_OFFSET); cmp < (Definitions.DPT_KEY_MOD_NUM_OFFSET + Definitions.DPT_KEY_MOD_NO_SIZE); cmp++)
                {
                    if (ucharAcKeyData[cmp] != ucharModelNo[idx++])
                    {
                        isValidatedDepotKey = false;
                        break;
                    }
                }
                byte[] ucharSD = new byte[Definitions.KEYSERNOSIZE]; 
                if (isValidatedDepotKey)
                {
                    // The stored serial is the ROM serial reversed, the same order SerialNumber
                    // prints.
                    System.Array.Copy(serialNum, ucharSD, Definitions.KEYSERNOSIZE);
                    System.Array.Reverse(ucharSD);
                    idx = 0;
                    for (int cmp = (0 + Definitions.DPT_KEY_SER_NO_OFFSET); cmp < (Definitions.DPT_KEY_SER_NO_OFFSET + Definitions.KEYSERNOSIZE); cmp++)
                    {
                        if (ucharAcKeyData[cmp] != ucharSD[idx++])
                        {
                            isValidatedDepotKey = false;
                            break;
                        }
                    }
                }
                if (isValidatedDepotKey)
                {
                    byte[] ucharDateCode = new byte[Definitions.FKEY_DATE_CODE_SIZE];
                    idx = 0;
                    for (int cmp = (0 + Definitions.DPT_KEY_DATE_CODE_OFFSET); cmp < (Definitions.DPT_KEY_DATE_CODE_OFFSET + Definitions.FKEY_DATE_CODE_SIZE); cmp++)
                    {
                        ucharDateCode[idx++] = ucharAcKeyData[cmp];
                    }
                    byte[] ucharACBuffer = new byte[Definitions.ACBUFFERSIZE];
                    // The 80-byte buffer is built from the expected model bytes and the key's own
                    // date code; the model check above has already made the key's model bytes
                    // equal to the expected ones.
                    createDptACBuffer(ref ucharACBuffer, ucharModelNo, ucharDateCode);
                    byte[] ucharKeySerNo = new byte[Definitions.DPT_KEY_MOD_NO_SIZE];
                    int cmp1;
                    for (cmp1 = 0; cmp1 < Definitions.DPT_KEY_MOD_NO_SIZE; cmp1++)
                    {
                        ucharKeySerNo[cmp1] = 0;
                    }
                    // Only the first four reversed-serial bytes go into the 10-byte mask. Bytes 4
                    // to 9 stay zero, so AC bytes 4–9 are the raw CRC results.
                    System.Array.Copy(ucharSD, ucharKeySerNo, 4);
                    // calculate AC
                    byte[] ucharAC = new byte[Definitions.DPT_KEY_AC_SIZE];
                    // iCrcCalcs is 8, so each of the 10 AC bytes is a CRC chained over 8 buffer
                    // bytes.
                    this.calcAC(ref ucharAC, ucharACBuffer, ucharKeySerNo, Definitions.KEYSERNOSIZE);
                    idx = 0;
                    for (int cmp = (0 + Definitions.DPT_KEY_AC_OFFSET); cmp < (Definitions.DPT_KEY_AC_OFFSET + Definitions.DPT_KEY_AC_SIZE); cmp++)
                    {
                        if (ucharAcKeyData[cmp] != ucharAC[idx++])
                        {
                            isValidatedDepotKey = false;
                            break;
                        }
                    }
                }
            }
            // get access type Full or Limited

            if (isValidatedDepotKey)
            {
                if (ktype == HardwareKeyType.DEPOT_KEY)
                {
                    bFullAccess = true;
                }
                else if (ktype == HardwareKeyType.LABTOOL_KEY)
                {
                    if ((ucharAcKeyData != null) && (ucharAcKeyData.Length > 0))
                    {
                        // A lab tool key is full access for 0xFF and limited for 0xFE at offset
                        // 34; any other value leaves the flag false, the same as limited.
                        if (ucharAcKeyData[Definitions.DPT_KEY_FUNC_OFFSET] == Definitions.LABTOOL_FULL_ACCESS)
                        {
                            bFullAccess = true;
                        }
                        else if (ucharAcKeyData[Definitions.DPT_KEY_FUNC_OFFSET] == Definitions.LABTOOL_LIMITED_ACCESS)
                        {
                            bFullAccess = false;
                        }
                    }
                }
            }
            return isValidatedDepotKey;
        }

        /// <summary>
        /// Folds each of the first sizeData bytes into a running value that starts at the seed
        /// crc8, so calls can be chained one byte at a time, as calcAC does. Each step mixes the
        /// byte XOR the previous value with shifts and nibble masks. It then XORs in the crcTbl
        /// entry chosen by the low three bits of that XOR. With sizeData 0 it returns 0, not the
        /// seed.
        /// </summary>
        private byte calculateCRC8(byte[] data, int sizeData, byte crc8)
        {
            byte tmpData;
            byte ucharData = 0;
            int idx = 0;
            for (idx = 0; idx < sizeData; ++idx)
            {
                tmpData = data[idx];
                tmpData ^= crc8;
                crc8 = tmpData;
                // Together with the next shift this gives the value shifted right by two, with bit
                // 6 set when bit 7 was set; for example 0x84 becomes 0xC2 and then 0x61.
                if ((tmpData & Definitions.MSB1) != 0)
                {
                    tmpData = (byte)((tmpData >> 1) | Definitions.MSB1);
                }
                else
                {
                    tmpData >>= 1;
                }
                tmpData >>= 1;
                tmpData ^= crc8;
                ucharData = tmpData;
                tmpData <<= 1;
                tmpData &= 0xF0;
                if ((ucharData & Definitions.MSB1) != 0)
                {
                    ucharData = (byte)((ucharData >> 1) | Definitions.MSB1);
                    ucharData ^= 0xFF;
                }
                else
                {
                    ucharData >>= 1;
                }
                ucharData &= 0x0F;
                // The high and low nibbles do not overlap, so this addition acts as a bitwise OR.
                tmpData += ucharData;

                ucharData = crc8;
                ucharData &= 0x07;
                // After the swap, ucharData holds the combined nibble value and tmpData the 3-bit
                // index, which keeps the lookup within the table's eight entries.
                swap(ref ucharData, ref tmpData);
                tmpData = Definitions.crcTbl[tmpData];

                ucharData ^= tmpData;
                crc8 = ucharData;
            }
            return ucharData;
        }

        /// <summary>
        /// Fills five 16-byte groups of model bytes (10) followed by date bytes (6): plain, plus 1,
        /// shifted left 4, plain again, then plus 13. This ends exactly at byte 80. The byte casts
        /// wrap, so 0xF5 + 13 gives 0x02 and 0x3A shifted left by 4 gives 0xA0.
        /// </summary>
        private void createDptACBuffer(ref byte[] ptrACBuffer, byte[] ptrModNo, byte[] ptrDateCode)
        {
            System.Array.Copy(ptrModNo, 0, ptrACBuffer, 0, Definitions.DPT_KEY_MOD_NO_SIZE);
            System.Array.Copy(ptrDateCode, 0, ptrACBuffer, Definitions.DPT_KEY_MOD_NO_SIZE, Definitions.FKEY_DATE_CODE_SIZE);
            byte tmpVal = 0;
            for (int cmp = 0; cmp < Definitions.DPT_KEY_MOD_NO_SIZE; cmp++)
            {
                tmpVal = (byte)(ptrModNo[cmp] + 1);
                ptrACBuffer[cmp + Definitions.MOD_NUM_PLUS_1_OFF] = tmpVal;
            }
            for (int cmp = 0; cmp < Definitions.FKEY_DATE_CODE_SIZE; cmp++)
            {
                tmpVal = (byte)(ptrDateCode[cmp] + 1);
                ptrACBuffer[cmp + Definitions.DATE_CODE_PLUS_1_OFF] = tmpVal;
            }
            for (int cmp = 0; cmp < Definitions.DPT_KEY_MOD_NO_SIZE; cmp++)
            {
                tmpVal = (byte)(ptrModNo[cmp] << 4);
                ptrACBuffer[cmp + Definitions.MOD_NUM_ROL_4_OFF] = tmpVal;
            }
            for (int cmp = 0; cmp < Definitions.FKEY_DATE_CODE_SIZE; cmp++)
            {
                tmpVal = (byte)(ptrDateCode[cmp] << 4);
                ptrACBuffer[cmp + Definitions.DATE_CODE_ROL_4_OFF] = tmpVal;
            }

            System.Array.Copy(ptrModNo, 0, ptrACBuffer, Definitions.MOD_NUM_2_OFF, Definitions.DPT_KEY_MOD_NO_SIZE);
            System.Array.Copy(ptrDateCode, 0, ptrACBuffer, Definitions.DATE_CODE_2_OFF, Definitions.FKEY_DATE_CODE_SIZE);

            for (int cmp = 0; cmp < Definitions.DPT_KEY_MOD_NO_SIZE; cmp++)
            {
                tmpVal = (byte)(ptrModNo[cmp] + 13);
                ptrACBuffer[cmp + Definitions.MOD_NUM_PLUS_13_OFF] = tmpVal;
            }
            for (int cmp = 0; cmp < Definitions.FKEY_DATE_CODE_SIZE; cmp++)
            {
                tmpVal = (byte)(ptrDateCode[cmp] + 13);
                ptrACBuffer[cmp + Definitions.DATE_CODE_PLUS_13_OFF] = tmpVal;
            }
        }

        /// <summary>
        /// For AC byte cmp, it chains calculateCRC8 from seed 0 over the buffer bytes at positions
        /// tmp[cmp*iCrcCalcs] through tmp[cmp*iCrcCalcs + iCrcCalcs − 1], then XORs the result with
        /// serialNo[cmp]. With 10 AC bytes and iCrcCalcs 8 this uses all 80 table entries; AC byte
        /// 2, for example, uses entries 16 to 23. Every entry must be below 80 to stay inside the
        /// buffer.
        /// </summary>
        private void calcAC(ref byte[] AC, byte[] ACBuffer, byte[] serialNo, int iCrcCalcs)
        {
            byte[] tmp = new byte[] {0x16, 0x3d, 0x03, 0x2d, 0x35, 0x07, 0x21, 0x41, 0x4b, 0x32,
                                0x2e, 0x17, 0x28, 0x05, 0x08, 0x4E, 0x45, 0x40, 0x43, 0x01,
                                0x13, 0x46, 0x09, 0x0D, 0x36, 0x39, 0x2B, 0x33, 0x31, 0x1A,
                                0x3B, 0x12, 0x3E, 0x14, 0x25, 0x38, 0x0F, 0x1C, 0x4A, 0x1B,
                                0x27, 0x42, 0x0A, 0x47, 0x48, 0x1E, 0x02, 0x4D, 0x44, 0x11,
                                0x4F, 0x04, 0x2A, 0x3F, 0x2C, 0x15, 0x24, 0x2F, 0x0E, 0x1D,
                                0x0C, 0x06, 0x3A, 0x29, 0x22, 0x26, 0x1F, 0x20, 0x19, 0x30,
                                0x49, 0x10, 0x18, 0x37, 0x3C, 0x23, 0x0B, 0x34, 0x4C, 0x00};
            byte res;
            byte[] tmpbuf = new byte[1];
            for (int cmp = 0; cmp < Definitions.DPT_KEY_AC_SIZE; cmp++)
            {
                res = 0;
                for (int cmp1 = 0; cmp1 < iCrcCalcs; cmp1++)
                {
                    tmpbuf[0] = ACBuffer[tmp[cmp * iCrcCalcs + cmp1]];
                    res = this.calculateCRC8(tmpbuf, 1, res);
                }
                AC[cmp] = (byte)(res ^ serialNo[cmp]);
            }
        }

        /// <summary>
        /// XOR swap: with x = 5 and y = 3 it gives x = 6, then y = 5, then x = 3. The two
        /// references must be different variables, since passing one variable twice would zero it.
        /// </summary>
        private void swap(ref byte xVal, ref byte yVal)
        {
            xVal = (byte)(xVal ^ yVal);
            yVal = (byte)(yVal ^ xVal);
            xVal = (byte)(xVal ^ yVal);
        }

        /// <summary>
        /// Seeds the crypto object with the reversed serial and, for family 0x18 keys, the 8-byte
        /// counter seed, then returns a copy of the decrypted output. It returns null when no seed
        /// could be built. Both seeds are zeroed after use.
        /// </summary>
        private byte[] DecryptData(IBtnWrapperLib.IIBtnWrapper ibtnWapper, byte[] encData)
        {
            if (encData == null)
                throw new NullReferenceException();
            byte[] sd;
            byte[] sd2;
            byte[] decData = null;
            // bEncrypt is false here, so the counters are used as read, without the increment
            // GenSd applies when it is true.
            if (GenSd(ibtnWapper, out sd, out sd2, false))
            {
                if (sd != null)
                {
                    FLASHKEYCRYPTOLib.FlashkeyCryptoClass crypter = new FLASHKEYCRYPTOLib.FlashkeyCryptoClass();

                    object objSd = sd;
                    if (sd2 == null)
                        sd2 = new byte[0];
                    object objSd2 = sd2;
                    crypter.Init(ref objSd, ref objSd2);

                    object objEncData = encData;
                    object objDecData = new byte[0];
                    crypter.Decrypt(ref objEncData, ref objDecData);
                    byte[] output = (byte[])objDecData;
                    decData = new byte[output.Length];
                    System.Array.Copy(output, 0, decData, 0, output.Length);
                    //memset SD and SD2
                    System.Array.Clear(sd, 0, sd.Length);
                    if (sd2 != null)
                        System.Array.Clear(sd2, 0, sd2.Length);
                }
            }
            return decData;
        }

        /// <summary>
        /// The primary seed is the serial reversed, so ROM bytes 18 … AA become AA … 18. Only
        /// family 0x18 keys get a second seed, filled from the counters at pages 8 and 9. It fails
        /// if the serial is not 8 bytes or either counter read fails; other families succeed with
        /// sd2 null.
        /// </summary>
        private bool GenSd(IBtnWrapperLib.IIBtnWrapper ibtnWapper, out byte[] sd, out byte[] sd2, bool bEncrypt)
        {
            bool bRetVal = false;
            sd = null;
            sd2 = null;
            if ((serialNum != null) && (serialNum.Length == 8))
            {
                sd = new byte[8];
                System.Array.Copy(serialNum, sd, 8);
                System.Array.Reverse(sd);
                sd2 = null;

                if (ukeyFamily == 0x18)
                {
                    sd2 = new byte[8];
                    byte[] value = null;
                    bool bGetWCCVal = GetWCCVal(ibtnWapper, 8, out value);
                    if (bGetWCCVal)
                    {
                        int iData;
                        if (bEncrypt)
                        {
                            // Treats the four bytes as a little-endian 32-bit counter and adds
                            // one, so FF FF 00 00 becomes 00 00 01 00.
                            iData = (int)(value[3] << 24);
                            iData += (int)(value[2] << 16);
                            iData += (int)(value[1] << 8);
                            iData += (int)(value[0]);
                            ++iData;
                            value[3] = (byte)(iData >> 24);
                            value[2] = (byte)(iData >> 16);
                            value[1] = (byte)(iData >> 8);
                            value[0] = (byte)(iData);
                        }
                        for (int cmp = 0; cmp < 4; cmp++)
                        {
                            sd2[cmp] = value[cmp];
                        }
                        byte[] valWCC1 = null;
                        ushort page = 9;
                        bGetWCCVal = GetWCCVal(ibtnWapper, page, out valWCC1);
                        if (bGetWCCVal)
                        {
                            if (bEncrypt)
                            {
                                int iDataCpy = (int)(valWCC1[3] << 24);
                                iDataCpy += (int)(valWCC1[2] << 16);
                                iDataCpy += (int)(valWCC1[1] << 8);
                                iDataCpy += (int)(valWCC1[0]);
                                ++iDataCpy;
                                valWCC1[3] = (byte)(iDataCpy >> 24);
                                valWCC1[2] = (byte)(iDataCpy >> 16);
                                valWCC1[1] = (byte)(iDataCpy >> 8);
                                valWCC1[0] = (byte)(iDataCpy);
                            }
                            for (int cmp = 4; cmp < 8; cmp++)
                            {
                                sd2[cmp] = valWCC1[cmp - 4];
                            }
                            bRetVal = true;
                        }
                    }
                }
                else
                {
                    bRetVal = true;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// The decrypted data holds a CRC8 at byte 0 and a big-endian length at bytes 1–2, then the
        /// payload. The payload holds a version byte, model bytes at 1–10 and reversed serial at
        /// 11–18. The checks run in order: family, CRC over the first length payload bytes, timer,
        /// model, serial, then required hex text.
        /// </summary>
        private bool ValidateFtrKey(IBtnWrapperLib.IIBtnWrapper spIBtn, bool bEncrypted)
        {
            byte[] sum = null;
            byte[] decData = null;
            bool isValidatedFtrKey = true;
            if ((keyData == null) || (keyData.Length < 1) || (serialNum == null))
            {
                isValidatedFtrKey = false;
            }
            else if ((ukeyFamily != Definitions.FtrKeyType))
            {
                isValidatedFtrKey = false;
            }
            else if (bEncrypted)
            {
                byte[] decryptedData = DecryptData(spIBtn, keyData);
                decData = new byte[decryptedData.Length];
                System.Array.Copy(decryptedData, decData, decryptedData.Length);
            }
            else
            {
                decData = new byte[keyData.Length];
                System.Array.Copy(keyData, decData, keyData.Length);
            }
            if (isValidatedFtrKey)
            {
                byte chksum = decData[0];
                // Bytes 0x01 and 0x2C give length 300. A length longer than the payload makes
                // calculateCRC8 read past the array and throw, which IsFTR reports as false.
                int length = (decData[1] << 8);
                length += decData[2];
                sum = new byte[decData.Length - 3];
                System.Array.Copy(decData, 3, sum, 0, (decData.Length - 3));

                byte _chksum = calculateCRC8(sum, length, 0);
                if (_chksum != chksum)
                {
                    isValidatedFtrKey = false;
                }
            }
            if (isValidatedFtrKey)
            {
                // The ER timer is tried first and RTC only if ER is not set; either one passes.
                bool bIsTimerSet = IsTimerSet(spIBtn, IBtnWrapperLib.TimerType.ER);
                if (!bIsTimerSet)
                    bIsTimerSet = IsTimerSet(spIBtn, IBtnWrapperLib.TimerType.RTC);
                if (!bIsTimerSet)
                {
                    isValidatedFtrKey = false;
                }
            }
            if (isValidatedFtrKey)
            {
                byte[] ucharModelNo = new byte[Definitions.FTR_KEY_MOD_NO_SIZE];
                System.Array.Copy(Definitions.ftrKeyModNo, ucharModelNo, Definitions.FTR_KEY_MOD_NO_SIZE);
                int idx = 0;
                for (int cmp = Definitions.FTR_KEY_MOD_NUM_OFFSET; cmp < (Definitions.FTR_KEY_MOD_NUM_OFFSET +
                                                                        Definitions.FTR_KEY_MOD_NO_SIZE); cmp++)
                {
                    if (sum[cmp] != ucharModelNo[idx++])
                    {
                        isValidatedFtrKey = false;
                        break;
                    }
                }
                byte[] ucharSD = new byte[Definitions.KEYSERNOSIZE];
                if (isValidatedFtrKey)
                {
                    System.Array.Copy(serialNum, ucharSD, Definitions.KEYSERNOSIZE);
                    System.Array.Reverse(ucharSD);
                    idx = 0;
                    int len = Definitions.FTR_KEY_SER_NO_OFFSET + Definitions.KEYSERNOSIZE;
                    for (int cmp = Definitions.FTR_KEY_SER_NO_OFFSET; cmp < len; cmp++)
                    {
                        if (sum[cmp] != ucharSD[idx++])
                        {
                            isValidatedFtrKey = false;
                            break;
                        }
                    }
                }
            }
            if (isValidatedFtrKey)
            {
                // The whole decrypted buffer, header included, becomes lowercase hex text, and
                // each required string must appear somewhere in it. The local keyData here hides
                // the field of the same name.
                string strCustomData = "";
                string keyData = "";
                for (int index = 0; index < decData.Length; index++)
                {
                    keyData = String.Format("{0:x2}", decData[index]);
                    strCustomData += keyData;
                }
                strCustomData = strCustomData.ToLower();
                ArrayList arrayData = GetFTRKeyCustomData();
                string strData = "";

                for (int index = 0; index < arrayData.Count; index++)
                {
                    strData = (string)arrayData[index];
                    strData = strData.ToLower();
                    if (!(strCustomData.Contains(strData)))
                    {
                        isValidatedFtrKey = false;
                        break;
                    }
                }
            }

            return isValidatedFtrKey;
        }

        /// <summary>
        /// Reads the 30-byte timekeeping block and tests its status byte and control byte. ER needs
        /// status bit 0x08 clear and control bit 0x10 set. RTC needs status bit 0x10 clear and
        /// control bits 0x50 equal to 0x10, so control 0x50 fails RTC but passes the ER control
        /// test. Read errors count as not set.
        /// </summary>
        private bool IsTimerSet(IBtnWrapperLib.IIBtnWrapper spIBtn, IBtnWrapperLib.TimerType t_type)
        {
            bool isTimerSet = false;
            byte tregmask = 0;
            byte tvalregmask = 0;
            byte tregval = 0;
            byte tvalregval = 0;
            byte[] timeKeepMem = new byte[Definitions.TIMEKEEPINGPGSIZE];
            try
            {
                spIBtn.ReadMemoryData(Definitions.TIMEKEEPINGPGLSB, Definitions.TIMEKEEPINGPGMSB, Definitions.TIMEKEEPINGPGSIZE, timeKeepMem);
                if (t_type == IBtnWrapperLib.TimerType.ER)
                {
                    tregmask = 0x08;
                    tvalregmask = 0x10;
                    tregval = 0;
                    tvalregval = 0x10;
                }
                else
                {
                    tregmask = 0x10;
                    tvalregmask = 0x50;
                    tregval = 0;
                    tvalregval = 0x10;
                }
                byte statusVal = timeKeepMem[Definitions.STATUSREGPOS];
                byte ctrlVal = timeKeepMem[Definitions.CNTRLREGPOS];
                if (((statusVal & tregmask) == tregval) && ((ctrlVal & tvalregmask) == tvalregval))
                {
                    isTimerSet = true;
                }
            }
            catch (Exception)
            { isTimerSet = false; }
            return isTimerSet;
        }

        /// <summary>
        /// Maps pages 8 to 15 to start addresses 0x60 + 4 × (page − 8), so page 9 maps to 0x64, and
        /// reads 4 bytes there. Any other page falls back to 0x60. On a read failure the buffer is
        /// set to null and false is returned.
        /// </summary>
        private bool GetWCCVal(IBtnWrapperLib.IIBtnWrapper spIBtn, ushort nPageNo, out byte[] ptrWCCVal)
        {
            bool retVal = true;
            byte areaSelect = 2;
            byte bStartPageNo = 0;
            short noBytes = 4;
            ptrWCCVal = new byte[noBytes];
            ushort page = nPageNo;
            switch (page)
            {
                case 8:
                    bStartPageNo = 0x60;
                    break;
                case 9:
                    bStartPageNo = 0x64;
                    break;
                case 10:
                    bStartPageNo = 0x68;
                    break;
                case 11:
                    bStartPageNo = 0x6C;
                    break;
                case 12:
                    bStartPageNo = 0x70;
                    break;
                case 13:
                    bStartPageNo = 0x74;
                    break;
                case 14:
                    bStartPageNo = 0x78;
                    break;
                case 15:
                    bStartPageNo = 0x7C;
                    break;
                default: bStartPageNo = 0x60;
                    break;
            }
            try
            {
                spIBtn.ReadMemoryData(bStartPageNo, areaSelect, noBytes, ptrWCCVal);
            }
            catch (Exception)
            {
                ptrWCCVal = null;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Returns two required strings: the CLSID constant parsed as a Guid and written as 32 hex
        /// digits without dashes, and the ID constant. Case does not matter, because ValidateFtrKey
        /// lowercases both sides.
        /// </summary>
        private ArrayList GetFTRKeyCustomData()
        {
            ArrayList arrayData = new ArrayList();
            Guid clsid = new Guid(Definitions.STRING_CLSID_MCOM_PAT_P_RADIO);
            string strGuid = clsid.ToString();
            strGuid = strGuid.Replace("-", "");
            strGuid = strGuid.ToUpper();
            arrayData.Add(strGuid);
            arrayData.Add(Definitions.FTR_ID_DATA); //ID data
            return arrayData;
        }
    }
}
