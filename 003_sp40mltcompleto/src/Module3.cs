/*
 * Exposes the Inp32 and Out32 exports of inpout32.dll as Inp and Out, taking a port address as a
 * short, with the platform's default calling convention.
 */
using System.Runtime.InteropServices;

namespace sp40_mlt_completo
{
    internal static class Module3
    {
        [DllImport("inpout32.dll", EntryPoint = "Inp32", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Inp(short PortAddress);

        [DllImport("inpout32.dll", EntryPoint = "Out32", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void Out(short PortAddress, short value);
    }
}
