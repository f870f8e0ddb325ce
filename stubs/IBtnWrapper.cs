// Stand-in for the iButton reader's wrapper library (a device, not available here). No key is
// attached: FindFirstBtn finds nothing on any port, and every member that reads a button throws.
using System;

namespace IBtnWrapperLib
{
    public enum TimerType
    {
        ER,
        RTC
    }

    public interface IIBtnWrapper
    {
        byte[] GetROMSerialNum();
        void ReadFileAtPage(string fileName, ref short numBytes, ref short startPage, out byte[] data);
        void ReadMemoryData(byte pageLsb, byte pageMsb, short size, byte[] data);
    }

    public class MultiBtnWrapper : IIBtnWrapper
    {
        public short PortType { get; set; }
        public short PortNumber { get; set; }

        public void CreateButton()
        { }

        public bool FindFirstBtn(short keyType)
        {
            return false;
        }

        public bool FindNextBtn()
        {
            return false;
        }

        public void OpenNonMotoBtn(int portNum)
        {
            throw new InvalidOperationException("No iButton is attached.");
        }

        public void CloseButton()
        { }

        public byte[] GetROMSerialNum()
        {
            throw new InvalidOperationException("No iButton is attached.");
        }

        public void ReadFileAtPage(string fileName, ref short numBytes, ref short startPage, out byte[] data)
        {
            throw new InvalidOperationException("No iButton is attached.");
        }

        public void ReadMemoryData(byte pageLsb, byte pageMsb, short size, byte[] data)
        {
            throw new InvalidOperationException("No iButton is attached.");
        }
    }
}
