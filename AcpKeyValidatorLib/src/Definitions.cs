/*
 * Holds the constants the validator relies on. These are byte offsets and sizes within the
 * decrypted depot, lab tool and FTR data, the layout of the 80-byte authentication buffer, and
 * timekeeping register positions. They also include the expected model bytes, the CRC lookup table
 * and the required FTR strings.
 */
namespace AcpKeyValidatorLib
{
    internal static class Definitions
    {
        #region RTC & ET related offsets
        public const ushort RTCREGISTERSIZE = 5;
        public const ushort RTCREGPOS = 2;

        public const ushort RTCALRMREGSIZE = 5;
        public const ushort RTCALRMREGPOS = 16;

        public const ushort ETREGISTERSIZE = 5;
        public const ushort ETREGPOS = 7;

        public const ushort ETALRMREGSIZE = 5;
        public const ushort ETALRMREGPOS = 21;

        public const ushort STATUSREGPOS = 0;
        public const ushort CNTRLREGPOS = 1;

        /// <summary>
        /// These are the first two arguments to ReadMemoryData for the 30-byte timekeeping block;
        /// STATUSREGPOS and CNTRLREGPOS index into that block.
        /// </summary>
        public const byte TIMEKEEPINGPGLSB = 0;
        public const byte TIMEKEEPINGPGMSB = 2;
        public const short TIMEKEEPINGPGSIZE = 30;

        public const short FKeyStartPage = 8;
        #endregion

        public const int KEYSERNOSIZE = 8;
        public const ushort ACBUFFERSIZE = 80;

        #region Depot, LabTool related constants
        public const ushort FKEY_DATE_CODE_SIZE = 6;
        /// <summary>
        /// The chain works out to model and date code at 0/10, plus 1 at 16/26, shifted left 4 at
        /// 32/42, plain again at 48/58, and plus 13 at 64/74. It ends at 80, which equals
        /// ACBUFFERSIZE.
        /// </summary>
        public const ushort MOD_NUM_1_OFF = (0);
        public const ushort DATE_CODE_1_OFF = (MOD_NUM_1_OFF + DPT_KEY_MOD_NO_SIZE);
        public const ushort MOD_NUM_PLUS_1_OFF = (DATE_CODE_1_OFF + FKEY_DATE_CODE_SIZE);
        public const ushort DATE_CODE_PLUS_1_OFF = (MOD_NUM_PLUS_1_OFF + DPT_KEY_MOD_NO_SIZE);
        public const ushort MOD_NUM_ROL_4_OFF = (DATE_CODE_PLUS_1_OFF + FKEY_DATE_CODE_SIZE);
        public const ushort DATE_CODE_ROL_4_OFF = (MOD_NUM_ROL_4_OFF + DPT_KEY_MOD_NO_SIZE);
        /// <summary>
        /// C# constants may refer to ones declared later, so MOD_NUM_2_OFF (48) resolves here; a
        /// cycle among them would not compile.
        /// </summary>
        public const ushort DATE_CODE_2_OFF = (MOD_NUM_2_OFF + DPT_KEY_MOD_NO_SIZE);
        public const ushort MOD_NUM_PLUS_13_OFF = (DATE_CODE_2_OFF + FKEY_DATE_CODE_SIZE);
        public const ushort MOD_NUM_2_OFF = (DATE_CODE_ROL_4_OFF + FKEY_DATE_CODE_SIZE);
        public const ushort DATE_CODE_PLUS_13_OFF = (MOD_NUM_PLUS_13_OFF + DPT_KEY_MOD_NO_SIZE);

        /// <summary>
        /// Depot and lab tool layout: model 0–9, date 10–15, serial 16–23, AC 24–33 and access byte
        /// 34. The CRC check covers 45 bytes, with the CRC in the last one.
        /// </summary>
        public const ushort DPT_KEY_MOD_NO_SIZE = 10;
        public const ushort DPT_KEY_MOD_NUM_OFFSET = 0;
        public const ushort DPT_KEY_DATE_CODE_OFFSET = 10;
        public const ushort DPT_KEY_SER_NO_OFFSET = 16;
        public const ushort DPT_KEY_AC_OFFSET = 24;
        public const ushort DPT_KEY_FUNC_OFFSET = 34;
        public const ushort DPT_FUNC_NUM_OF_BYTES = 10;
        public const ushort DPT_NOT_ENC_DATA_SIZE = 45;
        public const ushort DPT_KEY_AC_SIZE = 10;
        public const short DptKeyType = 255;

        public const byte LABTOOL_FULL_ACCESS = 0xFF;
        public const byte LABTOOL_LIMITED_ACCESS = 0xFE;
        #endregion

        #region FTR Key Constants
        /// <summary>
        /// FTR offsets count from decrypted byte 3: version at 0, model at 1–10 and serial at
        /// 11–18.
        /// </summary>
        public const ushort FTR_KEY_VER_NUM_SIZE = 0x01;
        public const ushort FTR_KEY_VER_NUM_OFFSET = 000;
        public const ushort FTR_KEY_MOD_NO_SIZE = 10;
        public const ushort FTR_KEY_MOD_NUM_OFFSET = FTR_KEY_VER_NUM_OFFSET + FTR_KEY_VER_NUM_SIZE;
        public const ushort FTR_KEY_SER_NO_OFFSET = FTR_KEY_MOD_NUM_OFFSET + FTR_KEY_MOD_NO_SIZE;
        public const short FtrKeyType = 4;
        #endregion

        public static readonly byte[] dptKeyModNo = new byte[]{0x4D, 0x4F, 0x54, 0x44, 0x50, 0x54, 0x46, 0x4C, 0x4B, 0x59};//"MOTDPTFLKY"
        public static readonly byte[] labKeyModNo = new byte[]{ 0x4D, 0x4F, 0x54, 0x4C, 0x41, 0x42, 0x46, 0x4C, 0x4B, 0x59 }; //MOTLABFLKY
        public static readonly byte[] ftrKeyModNo = new byte[] { 0x4D, 0x4F, 0x54, 0x46, 0x54, 0x52, 0x53, 0x4B, 0x45, 0x59 }; //MOTFTRSKEY

        public static readonly byte[] ucharFtrKeyFileName = new byte[]{ 0x6d, 0x66, 0x74, 0x72, 0x00 }; //mftr
        public static byte ucharFtrFileExtension = 0x01;

        /// <summary>
        /// calculateCRC8 indexes this only with a 3-bit value, so it must keep eight entries.
        /// </summary>
        public static readonly byte[] crcTbl = new byte[]{ 0x00, 0x99, 0xAC, 0x35, 0xC7, 0x5E, 0x6B, 0xF2 };


        public const byte MSB1 = 0x80;

        public const string FTR_ID_DATA = "243f6a88";
        public const string STRING_CLSID_MCOM_PAT_P_RADIO = "{0xBDC2E9CD,0x75B9,0x4158,{0xB3,0x2C,0x20,0x4E,0x0E,0x98,0xE0,0x09}}";

    }
}
