/*
 * Path and file helpers built on Visual Basic string functions, whose positions start at 1 and
 * where 0 means not found. Name splitting looks for a backslash first and falls back to a forward
 * slash only when there is none. FileExists, DirExist and MakeDir query the file system and turn
 * any exception into false, so callers never see an error from them.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace sp40_mlt_completo
{
    internal static class modFileSystem
    {
        /// <summary>
        /// Returns the text after the last dot, e.g. "scan.001.jpg" gives "jpg"; with no dot the
        /// result is empty, and a dot in a folder name counts too.
        /// </summary>
        public static string GetExtension(ref string filename)
        {
            string functionReturnValue = default(string);
            int pos = default(int);

            pos = Strings.InStrRev(filename, ".", -1, CompareMethod.Binary);
            if (pos > 0)
                functionReturnValue = Strings.Mid(filename, pos + 1);
            else
                functionReturnValue = "";

            return functionReturnValue;
        }

        /// <summary>
        /// Returns the text after the last separator, so C:\img\a.jpg gives a.jpg; a path with no
        /// separator comes back unchanged.
        /// </summary>
        public static string GetFileName(ref string Path)
        {
            string functionReturnValue = default(string);
            int pos = default(int);

            pos = Strings.InStrRev(Path, "\\", -1, Microsoft.VisualBasic.CompareMethod.Binary);
            if (pos == 0)
                pos = Strings.InStrRev(Path, "/", -1, CompareMethod.Binary);
            if (pos > 0)
                functionReturnValue = Strings.Mid(Path, pos + 1);
            else
                functionReturnValue = Path;

            return functionReturnValue;
        }

        /// <summary>
        /// An existing directory path is returned as it is; otherwise the result is everything
        /// before the last separator, without it, so C:\img\a.jpg gives C:\img, and a bare name
        /// gives ".".
        /// </summary>
        public static string GetDirectory(ref string Path)
        {
            string functionReturnValue = default(string);
            int pos = default(int);

            if (modFileSystem.DirExist(ref Path))
                functionReturnValue = Path;
            else
            {
                pos = Strings.InStrRev(Path, "\\", -1, CompareMethod.Binary);
                if (pos == 0)
                    pos = Strings.InStrRev(Path, "/", -1, CompareMethod.Binary);
                if (pos > 0)
                    functionReturnValue = Strings.Left(Path, pos - 1);
                else
                    functionReturnValue = ".";
            }

            return functionReturnValue;
        }

        public static bool FileExists(ref string filename)
        {
            bool functionReturnValue = default(bool);

            try
            {
                // Attributes with the Directory bit give false; a missing path makes GetAttr
                // throw, which leaves the default false.
                functionReturnValue = (FileSystem.GetAttr(filename) & FileAttribute.Directory) == 0;
            }
            catch (Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }

        /// <summary>
        /// path2 is returned outright when IsAbsolute accepts it or path1 is empty, and one leading
        /// backslash is then dropped from path2. The joining separator is "/" if path1 contains any
        /// "/", otherwise a backslash: C:\img + a.jpg gives C:\img\a.jpg, and scans/x + a.jpg gives
        /// scans/x/a.jpg.
        /// </summary>
        public static string ConcatPaths(string path1, string path2)
        {
            if (IsAbsolute(ref path2) | Operators.CompareString(path1, "", false) == 0)
                return path2;
            else if (Operators.CompareString(path2, "", false) == 0)
                return path1;
            if (Operators.CompareString(Strings.Left(path2, 1), "\\", false) == 0)
                path2 = Strings.Mid(path2, 2);

            string lastChar = Strings.Right(path1, 1);
            if (Operators.CompareString(lastChar, "\\", false) == 0 | Operators.CompareString(lastChar, "/", false) == 0 | Strings.Len(path1) == 0 | Strings.Len(path2) == 0)
                return path1 + path2;
            else
                return path1 + (Strings.InStr(path1, "/", CompareMethod.Binary) > 0 ? "/" : "\\") + path2;
        }

        /// <summary>
        /// Counts as absolute a leading dot, a leading double backslash or any colon, so ./out
        /// comes back unchanged from ConcatPaths, while a single leading backslash is not absolute.
        /// </summary>
        public static bool IsAbsolute(ref string Path)
        {
            return Operators.CompareString(Strings.Left(Path, 1), ".", false) == 0 | Operators.CompareString(Strings.Left(Path, 2), "\\\\", false) == 0 | Strings.InStr(Path, ":", CompareMethod.Binary) > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static bool DirExist(ref string NomeDir)
        {
            bool functionReturnValue = default(bool);

            try
            {
                // Dir returns the first match for the attribute mask, and any non-empty name
                // counts as existing; with the Directory bit set, Dir also reports ordinary files.
                if (Operators.CompareString(NomeDir, "", false) != 0)
                    functionReturnValue = Operators.CompareString(FileSystem.Dir(NomeDir, FileAttribute.ReadOnly | FileAttribute.Hidden | FileAttribute.System | FileAttribute.Directory), "", false) != 0;
                else
                    functionReturnValue = false;
            }
            catch (Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                functionReturnValue = false;
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Success is judged by DirExist afterwards, so a directory that already exists, for which
        /// MkDir throws, still yields true.
        /// </summary>
        public static bool MakeDir(ref string Path)
        {
            bool functionReturnValue = default(bool);

            try
            {
                FileSystem.MkDir(Path);
                functionReturnValue = modFileSystem.DirExist(ref Path);
            }
            catch (Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                functionReturnValue = modFileSystem.DirExist(ref Path);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
            return functionReturnValue;
        }
    }
}
