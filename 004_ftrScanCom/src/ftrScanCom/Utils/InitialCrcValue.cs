/*
 * Names three 16-bit initial values: zero, 0xFFFF and 0x1D0F.
 */
namespace ftrScanCom.Utils
{
    public enum InitialCrcValue
    {
        Zeros = 0x0000,
        NonZero1 = 0xFFFF,
        NonZero2 = 0x1D0F
    }
}
