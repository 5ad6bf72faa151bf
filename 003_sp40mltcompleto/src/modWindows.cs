/*
 * Wraps ANSI Win32 calls from kernel32, user32 and shell32 for deleting and moving files, picking
 * folders, querying directories and measuring forms. The directory helpers share one pattern: pass
 * a space-filled buffer by reference, then cut it to the length the API returns or to its first
 * NUL. Form sizes are converted between pixels and twips with the VB6 compatibility Support class.
 * Window handles and shell pointers are declared as int.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Compatibility.VB6;

namespace sp40_mlt_completo
{
    internal static class modWindows
    {
        private const int BIF_RETURNONLYFSDIRS = 1;

        /// <summary>
        /// Laid out sequentially for SHBrowseForFolderA. Pointer fields such as pidlRoot and lpfn
        /// are int, and any field not set stays zero from default().
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BROWSEINFO
        {
            public int hOwner;
            public int pidlRoot;
            public string pszDisplayName;
            public string lpszTitle;
            public int ulFlags;
            public int lpfn;
            public int lParam;
            public int iImage;
        }

        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Both return true on success; MoveFileA takes the existing name first and the new name
        /// second.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "DeleteFileA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool DeleteFile([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);

        [DllImport("kernel32", EntryPoint = "MoveFileA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool MoveFile([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName1);

        [DllImport("User32", EntryPoint = "GetClientRect", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetClientRect(int hwnd, ref RECT lpRect);

        [DllImport("shell32.dll", EntryPoint = "SHGetPathFromIDListA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int SHGetPathFromIDList(int pidl, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszPath);

        [DllImport("shell32.dll", EntryPoint = "SHBrowseForFolderA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int SHBrowseForFolder(ref BROWSEINFO lpBrowseInfo);

        [DllImport("kernel32", EntryPoint = "GetWindowsDirectoryA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetWindowsDirectory_k32([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer, int nBufferLength);

        [DllImport("kernel32", EntryPoint = "GetCurrentDirectoryA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetCurrentDirectory_k32(int nBufferLength, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer);

        [DllImport("kernel32", EntryPoint = "SetCurrentDirectoryA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int SetCurrentDirectory_k32([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer);

        [DllImport("shell32.dll", EntryPoint = "ShellExecuteA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int ShellExecute(int hwnd, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpOperation, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFile, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpParameters, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpDirectory, int nShowCmd);

        [DllImport("kernel32", EntryPoint = "GetTempPathA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetTempPath(ref int nSize, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer);

        /// <summary>
        /// Blocks the calling thread for dwMilliseconds.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "Sleep", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void Sleep(int dwMilliseconds);

        /// <summary>
        /// Reads the client area in pixels through GetClientRect, then scales bottom and right to
        /// twips; for example, 300 px at 15 twips per pixel becomes 4500. If GetClientRect returns
        /// 0, bottom and right are first set from the form's outer Height and Width converted to
        /// twips and then pass through the same scaling.
        /// </summary>
        public static RECT GetFormRect(ref Form frm)
        {
            RECT result = default(RECT);
            if (GetClientRect(frm.Handle.ToInt32(), ref result) == 0)
            {
                result.bottom = (int)System.Math.Round(Support.PixelsToTwipsY(frm.Height));
                result.right = (int)System.Math.Round(Support.PixelsToTwipsX(frm.Width));
            }
            result.bottom = (int)System.Math.Round(result.bottom * Support.TwipsPerPixelY());
            result.right = (int)System.Math.Round(result.right * Support.TwipsPerPixelX());
            return result;
        }

        /// <summary>
        /// Subtracts the client height from the outer form height, both in twips, which leaves the
        /// title bar and borders. Example: Height 330 px at 15 twips per pixel is 4950 twips; with
        /// a 4500-twip client area the result is 450.
        /// </summary>
        public static int GetFormBarHeigth(ref Form frm)
        {
            RECT formRect = GetFormRect(ref frm);
            // "Round" fits the double to an int.
            return (int)System.Math.Round(Support.PixelsToTwipsY(frm.Height) - formRect.bottom);
        }

        /// <summary>
        /// Shows the folder dialog limited to file-system folders, then converts the chosen item to
        /// a path in a 1024-space buffer. The text is cut at the first NUL written by
        /// SHGetPathFromIDListA. If the dialog is cancelled or the item has no path, gotPath is 0
        /// and the result is an empty string.
        /// </summary>
        public static string BrowseForFolder(int hwnd, string szDialogTitle)
        {
            string result = "";
            BROWSEINFO browseInfo = default(BROWSEINFO);
            browseInfo.hOwner = hwnd;

            browseInfo.lpszTitle = szDialogTitle;
            browseInfo.ulFlags = BIF_RETURNONLYFSDIRS;

            int pidl, gotPath;
            string szPath = Strings.Space(1024);
            pidl = SHBrowseForFolder(ref browseInfo);
            gotPath = SHGetPathFromIDList(pidl, ref szPath);
            if (gotPath != 0)
                result = Strings.Left(szPath, Strings.InStr(szPath, Conversions.ToString('\0'), CompareMethod.Binary) - 1);
            return result;
        }

        /// <summary>
        /// Overwrites folder only when a path was chosen, so on cancel the caller's value is kept
        /// and false is returned.
        /// </summary>
        public static bool SetFolder(int hwnd, ref string folder, [Optional, DefaultParameterValue("Seleziona cartella:")] ref string title)
        {
            bool result = false;
            string text = BrowseForFolder(hwnd, title);
            if (Operators.CompareString(text, "", false) != 0)
            {
                folder = text;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns the first length characters of the 1024-space buffer; a length of 0 means the
        /// call failed and gives an empty string.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            string result = "";
            string text = Strings.Space(1024);
            int length = GetCurrentDirectory_k32(1024, ref text);
            if (length > 0)
                result = Strings.Left(text, length);
            return result;
        }

        public static bool SetCurrentDirectory(ref string value)
        {
            return SetCurrentDirectory_k32(ref value) != 0;
        }

        /// <summary>
        /// Same buffer-and-cut pattern as GetCurrentDirectory, except that this API takes the
        /// buffer first and its size second.
        /// </summary>
        public static string GetWindowsDirectory()
        {
            string result = "";
            string text = Strings.Space(1024);
            int length = GetWindowsDirectory_k32(ref text, 1024);
            if (length > 0)
                result = Strings.Left(text, length);
            return result;
        }

        /// <summary>
        /// Returns the first length characters of a 250-space buffer, or "." when length is
        /// negative.
        /// </summary>
        public static string GetTempDir()
        {
            int length;
            string text = Strings.Space(250);
            int nSize = 251;
            length = GetTempPath(ref nSize, ref text);
            return Conversions.ToString(Interaction.IIf(length < 0, ".", Strings.Left(text, length)));
        }
    }
}
