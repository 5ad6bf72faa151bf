/*
 * Appends timestamped lines to hourly text log files under a fixed folder, creating the folder and
 * the file when they are missing, and echoes each line to the console.
 */
namespace BrimeBex
{
    using System;
    using System.Linq;
    using Microsoft.Win32;
    using System.Globalization;
    using System.IO;

    public class AppLogs
    {
        public void WriteLog(string strLog)
        {
            FileStream logFileStream = null;
            DirectoryInfo logDirectoryInfo = null;
            FileInfo logFileInfo;

            string strLogFilePath = "C:\\JalnonorServiceSDK_Logs\\";
            // The file name changes every hour: hh is the 12-hour clock and tt the AM/PM
            // designator of the current culture, so where the culture supplies a designator,
            // morning and afternoon hours go to separate files.
            strLogFilePath = strLogFilePath + "Log_" + DateTime.Now.ToString("dd_MM_yyyy_hh_tt") + ".txt";
            logFileInfo = new FileInfo(strLogFilePath);
            logDirectoryInfo = new DirectoryInfo(logFileInfo.DirectoryName);
            if (!logDirectoryInfo.Exists) logDirectoryInfo.Create();
            if (!logFileInfo.Exists)
            {
                logFileStream = logFileInfo.Create();
            }
            else
            {
                logFileStream = new FileStream(strLogFilePath, FileMode.Append);
            }
            StreamWriter log = new StreamWriter(logFileStream);
            // Entry times use the invariant culture and a 24-hour clock with milliseconds, unlike
            // the culture-dependent file name.
            string date = DateTime.Now.ToString("dd_MMM_yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
            log.WriteLine(date + " >> " + strLog);
            Console.WriteLine(strLog);
            // Closing the writer also closes the FileStream, so the next call can open the file
            // again for appending.
            log.Close();
        }
        private void WriteToFile(string text)
        {
            using (StreamWriter writer = new StreamWriter("C:\\ServiceLog.txt", true))
            {
                writer.WriteLine(string.Format(text, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt")));
                writer.Close();
            }
        }
    }
}
