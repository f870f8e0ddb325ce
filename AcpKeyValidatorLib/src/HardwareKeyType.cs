/*
 * Key kinds; each nonzero value is a distinct bit, and zero means unknown.
 */
namespace AcpKeyValidatorLib
{
    public enum HardwareKeyType
    {
        UNKOWN = 0x00,
        DEPOT_KEY = 0x01,
        LABTOOL_KEY = 0x02,
        FTR_KEY = 0x04,
        ADVANCED_SYSTEM_KEY = 0x08
    }
}
