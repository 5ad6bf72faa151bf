using System;
using System.Drawing.Printing;
using ftrScanCom.Properties;
using System.Drawing;

namespace ftrScanCom.Utils
{
    /// <summary>Prints the text with the logo on top on the Everycom receipt printer, the system's default printer.</summary>
    public class EverycomPrinterHelper : IDisposable
    {
        private PrintDocument printDoc;
        private Image logo;
        private int linesPrinted;
        private string[] lines;
        private string _printtext = "";

        public EverycomPrinterHelper(string text, Image logo)
        {
            this._printtext = text;
            this.logo = logo;
            this.printDoc = new PrintDocument();
            // StandardPrintController prints without the page-progress dialog that Windows Forms
            // shows by default.
            this.printDoc.PrintController = new StandardPrintController();
            this.printDoc.DocumentName = "KiMFAST_Web_" + Guid.NewGuid().ToString("N");
            this.printDoc.BeginPrint += new PrintEventHandler(this.OnBeginPrint);
            this.printDoc.PrintPage += new PrintPageEventHandler(this.OnPrintPage);
        }
        public void Print()
        {
            this.printDoc.Print();
        }

        private void OnBeginPrint(object sender, PrintEventArgs e)
        {
            // Splits on '\n' and then trims '\r', so both LF and CRLF text give clean lines. Null
            // content throws here.
            this.lines = this._printtext.Split(new char[] { '\n' });
            int key = 0;
            foreach (string str in this.lines)
                this.lines[key++] = str.TrimEnd(new char[] { '\r' });
        }

        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            int x = e.MarginBounds.Left;
            int y = e.MarginBounds.Top;
            // The header logo goes only on the first page, while no line has been printed yet.
            if (this.linesPrinted == 0)
            {
                e.Graphics.DrawImage(this.logo, x+30, y, 200, 76);
                y += 80;
            }
            Font font = new Font(FontFamily.GenericMonospace, 12f);
            Brush brush = new SolidBrush(Color.Black);
            while (this.linesPrinted < this.lines.Length)
            {
                e.Graphics.DrawString(this.lines[this.linesPrinted++], font, brush, x, y);
                y += 15;
                // When y reaches the bottom margin, the rest of the lines continue on a new page.
                if (y >= e.MarginBounds.Bottom)
                {
                    e.HasMorePages = true;
                    return;
                }
            }
            x = x + 25;
            e.Graphics.DrawImage(Resources.ixveren_logo, x+50, y, 45, 28);
            // Resetting the counter lets the next Print call start again with the header logo.
            this.linesPrinted = 0;
            e.HasMorePages = false;
        }

        public void Dispose()
        {
            this.printDoc.Dispose();
        }
    }
}
