// Stand-in for ShellLib's ShellFileOperation (the Windows shell's SHFileOperation), which no package
// registry serves: the same copy, move, rename and delete of files, done with File.*.
using System;
using System.IO;

namespace ShellLib
{
    public class ShellFileOperation
    {
        public enum FileOperations
        {
            FO_MOVE = 1,
            FO_COPY = 2,
            FO_DELETE = 3,
            FO_RENAME = 4,
        }

        public FileOperations Operation;
        public IntPtr OwnerWindow;
        public string[] SourceFiles;
        public string[] DestFiles;

        /// <summary>Runs the operation on each source file (to the destination of the same
        /// position); false when any of them fails.</summary>
        public bool DoOperation()
        {
            try
            {
                for (int i = 0; i < SourceFiles.Length; i++)
                {
                    switch (Operation)
                    {
                        case FileOperations.FO_COPY:
                            File.Copy(SourceFiles[i], DestFiles[i], true);
                            break;
                        case FileOperations.FO_DELETE:
                            File.Delete(SourceFiles[i]);
                            break;
                        default:
                            File.Move(SourceFiles[i], DestFiles[i]);
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
