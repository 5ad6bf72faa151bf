/*
 * Drives a passbook printer through the sp40wrap.dll imports in Module2; each public method opens
 * its own connection on printer index 0, does its work and disconnects. Results go back through
 * ref parameters as codes: 0 for success, negative values for failures, and for printing a
 * comma-separated progress string. The fields hPrinter and rc are scratch state overwritten by
 * every call, so operations on one instance are not independent if run concurrently. PrintPassbook
 * and EjectPassBook send text and form-feed bytes with Sp40wrap_write, calling Module1.Sleep(100)
 * between steps.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace sp40_mlt_completo
{
    public class SP40LibClass
    {
        string PB_STD;
        int ret;
        public bool g_initted;
        /// <summary>
        /// Handle filled by Sp40wrap_connect and shared by all methods. OpenPassbookPrinter,
        /// CheckPaperStatus and EjectPassBook reset it to 0 before connecting; PrintPassbook passes
        /// whatever value it already holds.
        /// </summary>
        int hPrinter;
        short rc;
        string ip_string;
        /// <summary>
        /// Public buffer that EjectPassBook overwrites with the form-feed command it sends, so any
        /// value a caller stores here is lost on eject.
        /// </summary>
        public string cmd;
        public short is_paper_pre_loaded;

        /// <summary>
        /// Probes for a printer by connecting on index 0 and, if that works, disconnecting at once.
        /// Result is 0 when the connect returned 0, -1 otherwise, and -9 if an exception was
        /// thrown; the disconnect status does not affect result.
        /// </summary>
        public void OpenPassbookPrinter(ref int result)
        {
            try
            {
                hPrinter = 0;
                rc = Module2.Sp40wrap_connect(ref hPrinter, 0);
                if (rc == 0)       // check for connected passbook printer
                {
                    rc = Module2.Sp40wrap_disconnect(ref hPrinter);
                    result = 0;
                }
                else
                {
                    result = -1;       //printer is not connected
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                result = -9;       //error in exception block
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Uses the same connect-then-disconnect probe and the same 0, -1 and -9 codes as
        /// OpenPassbookPrinter, so result reflects only whether the connect succeeded.
        /// </summary>
        public void CheckPaperStatus(ref int result)
        {
            try
            {
                hPrinter = 0;
                rc = Module2.Sp40wrap_connect(ref hPrinter, 0);          // try with default index
                if (rc == 0)       // check for connected passbook printer
                {
                    rc = Module2.Sp40wrap_disconnect(ref hPrinter);
                    result = 0;
                }
                else
                {
                    result = -1;       //printer is not connected
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                result = -9;       //error in exception block
                ProjectData.ClearProjectError();
            }

        }


        public void PrintPassbook(string printData, int linesPrinted, int totalLinesToBePrinted, ref string result)
        {
            try
            {
                System.Text.StringBuilder out_buffer = new System.Text.StringBuilder();
                int lineNumber = linesPrinted;

                rc = Module2.Sp40wrap_connect(ref hPrinter, 0);       // try with default index

                if (rc != 0)
                {
                    result = "-1";          // printer is not found!!
                }
                else
                {
                    // The body runs once, since every path through it ends in break; the loop only
                    // provides an early exit for the error codes.
                    while (true)
                    {
                        string hPrinter_ascii;
                        int bytesToWrite;
                        int bytesWritten;
                        hPrinter_ascii = Conversion.Str(hPrinter);
                        // One CR LF per line already used, which moves the paper down to the first
                        // free line before any row is written.
                        for (int i = 1; i <= linesPrinted; i++)
                        {
                            out_buffer.Append("\r\n");
                        }
                        bytesToWrite = Strings.Len(out_buffer.ToString());
                        bytesWritten = Strings.Len(out_buffer.ToString());
                        string header = out_buffer.ToString();
                        rc = Module2.Sp40wrap_write(Conversions.ToInteger(hPrinter_ascii), ref header, bytesToWrite, 
                            ref bytesWritten, -1);
                        Module1.Sleep(100);
                        string[] rows = printData.Split("_".ToCharArray());
                        foreach (string row in rows)
                        {
                            if (lineNumber >= 30)
                            {
                                break;
                            }
                            string line = (row + "\r\n");
                            bytesToWrite = Strings.Len(line);
                            bytesWritten = Strings.Len(line);
                            rc = Module2.Sp40wrap_write(
                    Conversions.ToInteger(hPrinter_ascii),
                     ref line,
                      bytesToWrite,
                         ref bytesWritten,
                              -1);
                            Module1.Sleep(100);
                            lineNumber++;
                        }

                        string formFeed = "\u000C";
                        bytesToWrite = Strings.Len(formFeed);
                        bytesWritten = Strings.Len(formFeed);
                        rc = Module2.Sp40wrap_write(
                Conversions.ToInteger(hPrinter_ascii),
                 ref formFeed,
                  bytesToWrite,
                     ref bytesWritten,
                          -1);
                        Module1.Sleep(100);
                        // rc here holds the status of the form-feed write; the statuses of the
                        // header and row writes were overwritten before this point.
                        if (rc != 0)
                        {
                            result = "-3";
                            break;
                        }
                        if (Module2.Sp40wrap_disconnect(ref hPrinter) != 0)
                        {
                            result = "-4";
                            break;
                        }
                        else
                        {
                            int extraLinesPrinted = lineNumber - linesPrinted;
                            int isPrintingContinueToNextPage = lineNumber;
                            if (isPrintingContinueToNextPage == 30) isPrintingContinueToNextPage = 1;

                            result = extraLinesPrinted + "," + totalLinesToBePrinted + "," + isPrintingContinueToNextPage.ToString();
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                result = "-9";
                ProjectData.ClearProjectError();
            }
        }


        /// <summary>
        /// Appends each line of multiLineString to lines. StringReader.ReadLine splits on CR, LF or
        /// CR LF and strips them, so an empty string adds nothing and a trailing newline adds no
        /// empty final line.
        /// </summary>
        void StringToLines(string multiLineString, System.Collections.ArrayList lines)
        {
            string line;
            using (var reader = new System.IO.StringReader(multiLineString))
                while ((line = reader.ReadLine()) != null)
                    lines.Add(line);
        }
        /// <summary>
        /// Connects on index 0, writes one form-feed character, calls Module1.Sleep(100) twenty
        /// times and then disconnects. Result is 0 on success, -1 if connect fails, and -2 if
        /// either the write or the disconnect fails. There is no try/catch here, so exceptions from
        /// the native calls reach the caller.
        /// </summary>
        public void EjectPassBook(ref int result)
        {
            cmd = "";
            cmd += "\u000C";

            hPrinter = 0;
            rc = Module2.Sp40wrap_connect(ref hPrinter, 0);
            string hPrinter_ascii;
            int outlen, inlen;
            if (rc != 0)
            {
                result = -1;
            }
            else
            {
                hPrinter_ascii = Conversion.Str(hPrinter);

                outlen = Strings.Len(cmd);
                inlen = Strings.Len(cmd);

                rc = Module2.Sp40wrap_write(Conversions.ToInteger(hPrinter_ascii), ref cmd, outlen, ref inlen, -1);
                if (rc != 0)
                {
                    result = -2;
                }
                else
                {
                    for (int i = 1; i <= 20; i++)
                    {
                        Module1.Sleep(100);
                    }
                    rc = Module2.Sp40wrap_disconnect(ref hPrinter);
                    if (rc != 0)
                    {
                        result = -2;
                    }
                    else
                    {
                        result = 0;
                    }
                }
            }
        }
    }
}
