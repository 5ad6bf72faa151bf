namespace BrimeBex
{
    /// <summary>
    /// The terminal's modes, numbered as Setup's IBC_MODE_* mode numbers.
    /// </summary>
    public enum BaudMode
    {
        IBC_MODE_PRINTER = 1,
        IBC_MODE_FPSC = 2,
        IBC_MODE_PSCP = 3,
        IBC_MODE_SCP = 4,
        IBC_MODE_SAM = 8
    }
}
