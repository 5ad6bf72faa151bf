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
        int hPrinter;
        short rc;
        string ip_string;
        public string cmd;
        public short is_paper_pre_loaded;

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
                int num = linesPrinted;

                rc = Module2.Sp40wrap_connect(ref hPrinter, 0);       // try with default index

                if (rc != 0)
                {
                    result = "-1";          // printer is not found!!
                }
                else
                {
                    while (true)
                    {
                        string hPrinter_ascii;
                        object pNumberOfBytesWritten;
                        object pNumberOfBytesWritten2;
                        int bytesWritten;
                        hPrinter_ascii = Conversion.Str(hPrinter);
                        int num2 = linesPrinted;
                        for (int i = 1; i <= num2; i++)
                        {
                            out_buffer.Append("\r\n");
                        }
                        pNumberOfBytesWritten2 = Strings.Len(out_buffer.ToString());
                        pNumberOfBytesWritten = Strings.Len(out_buffer.ToString());
                        string header = out_buffer.ToString();
                        bytesWritten = Conversions.ToInteger(pNumberOfBytesWritten);
                        rc = Module2.Sp40wrap_write(Conversions.ToInteger(hPrinter_ascii), ref header, Conversions.ToInteger(pNumberOfBytesWritten2), 
                            ref bytesWritten, -1);
                        pNumberOfBytesWritten = bytesWritten;
                        Module1.Sleep(100);
                        string[] rows = printData.Split("_".ToCharArray());
                        foreach (string row in rows)
                        {
                            if (num >= 30)
                            {
                                break;
                            }
                            string s = (row + "\r\n");
                            pNumberOfBytesWritten2 = Strings.Len(s);
                            pNumberOfBytesWritten = Strings.Len(s);
                            bytesWritten = Conversions.ToInteger(pNumberOfBytesWritten);
                            rc = Module2.Sp40wrap_write(
                    Conversions.ToInteger(hPrinter_ascii),
                     ref s,
                      Conversions.ToInteger(pNumberOfBytesWritten2),
                         ref bytesWritten,
                              -1);
                            pNumberOfBytesWritten = bytesWritten;
                            Module1.Sleep(100);
                            num++;
                        }

                        string s3 = "\u000C";   //form feed
                        pNumberOfBytesWritten2 = Strings.Len(s3);
                        pNumberOfBytesWritten = Strings.Len(s3);
                        bytesWritten = Conversions.ToInteger(pNumberOfBytesWritten);
                        rc = Module2.Sp40wrap_write(
                Conversions.ToInteger(hPrinter_ascii),
                 ref s3,
                  Conversions.ToInteger(pNumberOfBytesWritten2),
                     ref bytesWritten,
                          -1);
                        pNumberOfBytesWritten = bytesWritten;
                        Module1.Sleep(100);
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
                            int extraLinesPrinted = num - linesPrinted;
                            int isPrintingContinueToNextPage = num;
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


        void StringToLines(string multiLineString, System.Collections.ArrayList lines)
        {
            string line;
            using (var reader = new System.IO.StringReader(multiLineString))
                while ((line = reader.ReadLine()) != null)
                    lines.Add(line);
        }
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
