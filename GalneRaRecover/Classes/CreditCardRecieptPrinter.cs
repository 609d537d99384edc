/*
 * Prints text as a receipt on a named printer through one lazily created shared instance.
 * printString wraps the text in a reader, creates the font and sets up a narrow custom page, then
 * calls Print. The PrintPage handler reads lines from that reader and draws them page by page.
 * Both fields carry per-job state between the two methods and are valid only while Print runs.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Management;
using System.Drawing;
using System.Text;

namespace GalneRa.Recover.Classes
{
    class CreditCardRecieptPrinter
    {
        private StreamReader streamToPrint;
        private System.Drawing.Font printFont;

        protected CreditCardRecieptPrinter()
        {
        }

        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on the first read of Instance; the protected
        /// constructor blocks new from outside the class and its subclasses.
        /// </summary>
        private static readonly Lazy<CreditCardRecieptPrinter> lazyInstance = new Lazy<CreditCardRecieptPrinter>(() =>
            new CreditCardRecieptPrinter());

        public static CreditCardRecieptPrinter Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        public void printString(String printer, String printTxt)
        {
            try
            {
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(printTxt + "\n"));
                streamToPrint = new StreamReader(ms);

                try
                {
                    printFont = new System.Drawing.Font("courier new", 8, FontStyle.Bold);
                    using (PrintDocument pd = new PrintDocument())
                    {
                        pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                        // Sizes are in hundredths of an inch, so the page is about 2.83 by 5
                        // inches; after the 20 top and bottom margins, 460 units of height remain.
                        pd.DefaultPageSettings.PaperSize = new PaperSize("recieptPaper", 283, 500);
                        pd.DefaultPageSettings.Margins = new Margins(0, 0, 20, 20);
                        pd.PrintController = new StandardPrintController();
                        pd.PrinterSettings.PrinterName = printer;

                        pd.Print();
                    }
                }
                finally
                {
                    // The reader and font are released even when Print fails, and the exception
                    // still reaches the caller.
                    streamToPrint.Close();
                    printFont.Dispose();
                }
            }
            catch (Exception)
            {
                throw;  //throw the exception back to main method to handle print failures
            }
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            float linesPerPage = 0;
            float yPos = 0;
            int count = 0;
            float leftMargin = 0;
            float topMargin = 20;
            string line = null;

            // For example, with a 14-unit font, 460 / 14 ≈ 32.9, so the loop draws at most 33
            // lines on this page.
            linesPerPage = ev.MarginBounds.Height / printFont.GetHeight(ev.Graphics);

            // When the page is full, ReadLine is not called, so no line is consumed and lost, and
            // line still holds the last drawn text.
            while (count < linesPerPage && ((line = streamToPrint.ReadLine()) != null))
            {
                yPos = topMargin + (count * printFont.GetHeight(ev.Graphics));
                ev.Graphics.DrawString(line, printFont, Brushes.Black, leftMargin, yPos, new StringFormat());
                count++;
            }

            yPos = topMargin + (count * printFont.GetHeight(ev.Graphics));
            ev.Graphics.DrawLine(new Pen(Color.Black), 0, yPos, 1, yPos);  //add line at the end of the print message

            // A non-null line means the page filled first, so another page is requested; null
            // means the reader is exhausted.
            if (line != null)
                ev.HasMorePages = true;
            else
                ev.HasMorePages = false;
        }
    }
}
