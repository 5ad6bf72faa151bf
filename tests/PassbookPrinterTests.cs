/*
 * Starts the service with both passbook printers writing what they are sent to spool files, then
 * calls the printer actions over HTTPS and compares each answer with the spooled bytes. Spooled
 * reads and deletes a spool, so each check sees only the output of its own call, and
 * PassbookPrinterTests' constructor drains both spools before every test. The fixture's printers
 * argument goes into both printers' state variables. The base fixture passes "ready", while
 * NoPassbookPrinterFixture passes "noprinter", and NoPassbookPrinterTests checks that every action
 * then fails and nothing is spooled.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>The service started with both passbook printers' stand-ins spooling to files.</summary>
    public class PassbookFixture : IDisposable
    {
        public static readonly string Epson = Path.Combine(Path.GetTempPath(), "velsaTor-plq20.prn");
        public static readonly string Sp40 = Path.Combine(Path.GetTempPath(), "velsaTor-sp40.prn");
        public readonly HttpClient Http = ServiceProcess.Https();
        private readonly ServiceProcess service;

        public PassbookFixture() : this("ready") { }

        protected PassbookFixture(string printers)
        {
            // Each pair is a variable name and its value, handed to the service process.
            service = new ServiceProcess("velsaTor.exe", ("BLUETOOTH_LOOPBACK_PORT", ServiceProcess.FreePort().ToString()), ("PLQ20_SPOOL", Epson),
                ("SP40_SPOOL", Sp40), ("PLQ20_STATE", printers), ("SP40_STATE", printers));
            // Blocks until the HTTPS port is open, so no test calls before the service listens.
            service.WaitForPort(ServiceProcess.HttpsPort);
        }

        public string Call(string action, string json = null)
        {
            return Http.CallService(action, json);
        }

        /// <summary>What the printer was sent since the last call, with ESC shown as '^'.</summary>
        public static string Spooled(string spool)
        {
            // A missing spool counts as nothing sent. File.Delete doesn't throw for a missing
            // file.
            string text = File.Exists(spool) ? File.ReadAllText(spool).Replace('\x1b', '^') : "";
            File.Delete(spool);
            return text;
        }

        public void Dispose()
        {
            Http.Dispose();
            service.Dispose();
        }
    }

    public sealed class NoPassbookPrinterFixture : PassbookFixture
    {
        public NoPassbookPrinterFixture() : base("noprinter") { }
    }

    public class PassbookPrinterTests : IClassFixture<PassbookFixture>
    {
        /// <summary>
        /// Three rows separated by '_'; each test appends its own fields and the closing brace.
        /// </summary>
        private const string Rows = "{\"printData\":\"01/12 CASH 500_02/12 NEFT 1200_03/12 ATM 300\",";
        private readonly PassbookFixture service;

        public PassbookPrinterTests(PassbookFixture fixture)
        {
            service = fixture;
            // xUnit builds a new instance for each test while sharing the fixture, so this clears
            // output left over from the previous test.
            PassbookFixture.Spooled(PassbookFixture.Epson);
            PassbookFixture.Spooled(PassbookFixture.Sp40);
        }

        private string Epson(string action, string json = null)
        {
            string answer = service.Call(action, json);
            // The answer and the spooled output are joined with '|' so that one assertion covers
            // both.
            return answer + "|" + PassbookFixture.Spooled(PassbookFixture.Epson);
        }

        private string Sp40(string action, string json = null)
        {
            string answer = service.Call(action, json);
            return answer + "|" + PassbookFixture.Spooled(PassbookFixture.Sp40);
        }

        [Fact]
        public void V12_EpsonPassbook()
        {
            Assert.Equal("true|", Epson("OpenPassbookPrinter"));
            Assert.Equal("0|", Epson("CheckPaperStatus"));
            // Font, then 12 CPI and 6 LPI as their own commands; the page starts 2 lines down, 4 are printed.
            Assert.Equal("\"3,3,7\"|^k\u0001^M^3\u001e\r\n\r\n\r\n\r\n\r\n\r\n01/12 CASH 500\r\n02/12 NEFT 1200\r\n03/12 ATM 300\r\n",
                Epson("PrintPassbook", Rows + "\"font\":1,\"cpi\":12,\"lpi\":6,\"linesPrinted\":4,\"maxLinesPassbookCanPrint\":60,\"firstPageVerticalStartIndex\":2,\"bank\":\"NORBENO\"}"));
            // With no lines printed and no start index there are no leading line breaks, and the
            // last number is 0 + 3 = 3. The other font, CPI and LPI change only the command bytes.
            Assert.Equal("\"3,3,3\"|^k\u0000^P^3\u001601/12 CASH 500\r\n02/12 NEFT 1200\r\n03/12 ATM 300\r\n",
                Epson("PrintPassbook", Rows + "\"cpi\":10,\"lpi\":8,\"maxLinesPassbookCanPrint\":60,\"bank\":\"ELRANIX\"}"));
            // Ejecting sends a form feed.
            Assert.Equal("true|\f", Epson("EjectPassBook"));
        }

        [Fact]
        public void V12_EpsonSecondPageLeavesTheHeaderSpaceAndAFullPassbookStops()
        {
            string answer = Epson("PrintPassbook", Rows + "\"cpi\":10,\"lpi\":6,\"linesPrinted\":29,\"isPageBreakAtThirty\":\"true\",\"secondPageheaderSpaceReqd\":\"true\",\"maxLinesPassbookCanPrint\":31,\"firstPageVerticalStartIndex\":3,\"bank\":\"ELRANIX\"}");
            // Only two of the three rows print, so the answer begins "2,3".
            Assert.StartsWith("\"2,3,0\"|", answer);
            Assert.EndsWith("^3\u001e" + new StringBuilder().Insert(0, "\r\n", 32) + "01/12 CASH 500\r\n\r\n\r\n\r\n02/12 NEFT 1200\r\n", answer);
        }

        [Fact]
        public void V13_TvsSp40Passbook()
        {
            Assert.Equal("true|", Sp40("TVSSP40_OpenPassbookPrinter"));
            Assert.Equal("0|", Sp40("TVSSP40_CheckPaperStatus"));
            // 2 lines printed plus 3 rows gives 5. This printer ends the print with a form feed.
            Assert.Equal("\"3,3,5\"|\r\n\r\n01/12 CASH 500\r\n02/12 NEFT 1200\r\n03/12 ATM 300\r\n\f",
                Sp40("TVSSP40_PrintPassbook", Rows + "\"linesPrinted\":2}"));
            Assert.Equal("true|\f", Sp40("TVSSP40_EjectPassBook"));
        }

        [Fact]
        public void V13_TvsSp40StopsAtItsPageBreakAtLineThirty()
        {
            // The library stops at line 30; the third row is left for the next page.
            Assert.Equal("\"2,3,1\"|" + new StringBuilder().Insert(0, "\r\n", 28) + "01/12 CASH 500\r\n02/12 NEFT 1200\r\n\f",
                Sp40("TVSSP40_PrintPassbook", Rows + "\"linesPrinted\":28}"));
        }
    }

    public class NoPassbookPrinterTests : IClassFixture<NoPassbookPrinterFixture>
    {
        private readonly NoPassbookPrinterFixture service;

        public NoPassbookPrinterTests(NoPassbookPrinterFixture fixture)
        {
            service = fixture;
        }

        [Fact]
        public void V12_V13_NoPrinterIsReportedAndNothingIsPrinted()
        {
            const string print = "{\"printData\":\"01/12 CASH 500\",\"cpi\":10,\"lpi\":6,\"maxLinesPassbookCanPrint\":60,\"bank\":\"ELRANIX\"}";
            // With no printer, the status actions answer false or -1, and the print actions answer
            // the string "-1".
            Assert.Equal("false", service.Call("OpenPassbookPrinter"));
            Assert.Equal("-1", service.Call("CheckPaperStatus"));
            Assert.Equal("\"-1\"", service.Call("PrintPassbook", print));
            Assert.Equal("false", service.Call("EjectPassBook"));
            Assert.Equal("false", service.Call("TVSSP40_OpenPassbookPrinter"));
            Assert.Equal("-1", service.Call("TVSSP40_CheckPaperStatus"));
            Assert.Equal("\"-1\"", service.Call("TVSSP40_PrintPassbook", print));
            Assert.Equal("false", service.Call("TVSSP40_EjectPassBook"));
            // Both spools are empty, so nothing reached either printer.
            Assert.Equal("", PassbookFixture.Spooled(PassbookFixture.Epson) + PassbookFixture.Spooled(PassbookFixture.Sp40));
        }
    }
}
