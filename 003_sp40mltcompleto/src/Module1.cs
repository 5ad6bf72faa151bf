/*
 * Holds state shared across the program. It includes the device-interaction flag arrays, a
 * customer detail record, saved retry strings, the interface type and cheque print positions. It
 * also declares Win32 imports for sleeping, reading system metrics and copying files. numver
 * builds the version suffix from the application's assembly version.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Compatibility.VB6;
using System.Runtime.InteropServices;
namespace sp40_mlt_completo
{
	internal sealed class Module1
	{
		public struct cust_detail
		{
			public string msrw_data;
			public string line_num;
			public string msrw_data_vert;
			public string line_num_vert;
		}
		
		public const string PB_AH = "-102050123456789000100010000000";

        public const string PASSBOOK_A = "-102050777777777000100010000000";
        public const string PASSBOOK_C = "-102050555555555000100010000000";

        //Variabili di interazione con i dispositivi
        public static bool[] param = new bool[27];
        /// <summary>
        /// Vertical counterpart of param, with 27 entries indexed 0 to 26.
        /// </summary>
        public static bool[] param_vert = new bool[27];
        public static cust_detail cust_info;
        public const string FREE = "00";
        public static string save_msrw_retry;
        public static string save_micr_retry;
        //variabili di tipo di interfaccia
        public static string interfaccia;
        //variabili utilizzate per la stampa
        public struct pos_cheque
        {
            public double start_up_pass;
            public double gap_up_pass;
            public double start_w_pass;
            public double gap_w_pass;
        }
        public static pos_cheque cheque;

        private static string version;
		
		[DllImport("kernel32", EntryPoint = "Sleep", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern void Sleep(int dwMilliseconds);
		
		[DllImport("User32", EntryPoint = "GetSystemMetrics", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern int GetSystemMetrics(int nIndex);
		
		/// <summary>
		/// ANSI CopyFileA with strings passed by reference. A nonzero bFailIfExists makes the copy
		/// fail when the target exists, and the call returns nonzero on success.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "CopyFileA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern int CopyFile([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpExistingFileName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpNewFileName, int bFailIfExists);
		
		/// <summary>
		/// Builds " - ver. " followed by the major number, a dot and the revision padded to at
		/// least three digits. For example, major 4 and revision 7 give " - ver. 4.007", and
		/// revision 1234 stays "1234".
		/// </summary>
		public static string numver()
		{
			version = "";
			// Str puts a leading space before positive numbers, so Trim removes it.
			version = Strings.Trim(Conversion.Str(sp40_mlt_completo.My.MyProject.Application.Info.Version.Major)) + "." + Support.Format(sp40_mlt_completo.My.MyProject.Application.Info.Version.Revision, "###000");
			return " - ver. " + version;
		}
	}
}
