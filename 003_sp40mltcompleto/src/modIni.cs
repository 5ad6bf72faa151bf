/*
 * Reads and writes Windows INI values through the kernel32 private-profile functions. Every public
 * method substitutes the shared DEF_INI path when given an empty file name, and the integer and
 * boolean readers and writers are layered on the string and integer primitives.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace sp40_mlt_completo
{
    internal static class modIni
    {
        /// <summary>
        /// Shared default INI path, assigned outside this class; it must be set before any method
        /// here is called with an empty file name.
        /// </summary>
        public static string DEF_INI;


        /// <summary>
        /// VBByRefStr passes each string by reference, which lets the API's writes into the return
        /// buffer reach the caller's string.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetPrivateProfileString([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpApplicationName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpKeyName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpDefault, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpReturnedString, int nSize, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern System.Int64 WritePrivateProfileString([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpApplicationName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpKeyName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpReturnedString, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetPrivateProfileInt([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpApplicationName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpKeyName, int nDefault, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);

        public static int GetIntParam(ref string section, ref string keyword, ref int @default, [Optional, DefaultParameterValue("")] ref string fileIni)
        {
            // definire qui fileini come default fileIni; se non definito usare file comune
            string iniFile = Conversions.ToString(Interaction.IIf(Operators.CompareString(fileIni, "", false) == 0, DEF_INI, fileIni));
            // Windows returns the default when the key or the file is missing.
            return GetPrivateProfileInt(ref section, ref keyword, @default, ref iniFile);
        }

        internal static string GetStringParam(ref string section, ref string keyword, ref string @default, [Optional, DefaultParameterValue("")] ref string fileIni)
        {
            // A 300-character buffer, so longer values come back truncated; the call returns the
            // number of characters copied, which Mid uses to cut off the padding before trimming.
            string data = Strings.Space(300);
            long size = 0L;
            string iniFile = Conversions.ToString(Interaction.IIf(Operators.CompareString(fileIni, "", false) == 0, DEF_INI, fileIni));
            size = GetPrivateProfileString(ref section, ref keyword, ref @default, ref data, data.Length, ref iniFile);
            return Strings.Trim(Strings.Mid(data, 1, Convert.ToInt32(size)));
        }

        // Function GetBoolParam
        public static bool GetBoolParam(ref string section, ref string keyword, ref bool @default, [Optional, DefaultParameterValue("0")] ref string fileIni)
        {
            // definire qui fileini come default fileIni; se non definito usare file comune
            int defaultValue = Conversions.ToInteger(Interaction.IIf(@default, 1, 0));
            // The default is passed as 1 or 0, and any non-zero integer read, such as 2, counts as
            // true.
            return GetIntParam(ref section, ref keyword, ref defaultValue, ref fileIni) != 0;
        }

        public static int WriteStringParam(ref string section, ref string keyword, ref string value, [Optional, DefaultParameterValue("")] ref string fileIni)
        {
            int WR_ERROR = 0;
            string iniFile = Conversions.ToString(Interaction.IIf(Operators.CompareString(fileIni, "", false) == 0, DEF_INI, fileIni));
            // The API's result is discarded, so the return value is 0 in every case.
            WritePrivateProfileString(ref section, ref keyword, ref value, ref iniFile);
            return WR_ERROR;
        }

        public static int WriteIntParam(ref string section, ref string keyword, ref int value, [Optional, DefaultParameterValue("")] ref string fileIni)
        {
            // Written as plain decimal text, e.g. 300 becomes "300".
            string text = Strings.Trim(Conversions.ToString(value));
            return WriteStringParam(ref section, ref keyword, ref text, ref fileIni);
        }

        public static int WriteBoolParam(ref string section, ref string keyword, ref bool value, [Optional, DefaultParameterValue("")] ref string fileIni)
        {
            // Written as "1" or "0", which GetBoolParam reads back as true or false.
            string text = Conversions.ToString(Interaction.IIf(value, "1", "0"));
            return WriteStringParam(ref section, ref keyword, ref text, ref fileIni);
        }
    }
}
