// Stand-in for the licensed PDF print library (Foxit.PDF.Printing). This is a stand-in, not the real
// library: it holds only what the kiosk's PrintingService uses. The library's licence check stays
// in force: this stand-in knows no valid licence key, so AddLicense accepts none and Print always
// refuses with a LicenseException. There is no setting, variable or path under which it prints.
using System;
using System.ComponentModel;

namespace Foxit.PDF.Printing
{
    /// <summary>
    /// Page orientation of a print job.
    /// </summary>
    public enum OrientationType
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// Scales each page by a factor, 1.0 being actual size.
    /// </summary>
    public class PercentagePageScaling
    {
        public PercentagePageScaling(float scale)
        {
            Scale = scale;
        }

        public float Scale { get; private set; }
    }

    /// <summary>
    /// Holds the orientation type of a print job.
    /// </summary>
    public class Orientation
    {
        public OrientationType Type { get; set; }
    }

    /// <summary>
    /// Settings of a print job.
    /// </summary>
    public class PrintOptions
    {
        public PrintOptions()
        {
            Copies = 1;
            Orientation = new Orientation();
            Color = true;
        }

        public int Copies { get; set; }
        public PercentagePageScaling Scaling { get; set; }
        public Orientation Orientation { get; private set; }
        public bool Color { get; set; }
    }

    /// <summary>
    /// Prints one PDF file to one printer, once a valid licence key has been added. None can be.
    /// </summary>
    public class PrintJob
    {
        private readonly string printer;
        private readonly string filePath;

        public PrintJob(string printer, string filePath)
        {
            this.printer = printer;
            this.filePath = filePath;
            PrintOptions = new PrintOptions();
        }

        public PrintOptions PrintOptions { get; private set; }

        /// <summary>
        /// Adds a licence key. This stand-in knows no valid key, so the key is not kept and the
        /// library stays unlicensed.
        /// </summary>
        public static void AddLicense(string licenseKey)
        {
        }

        /// <summary>
        /// Always refuses: no valid licence key was added.
        /// </summary>
        public void Print()
        {
            throw new LicenseException(typeof(PrintJob), this,
                "Foxit.PDF.Printing: no valid licence key was added, so '" + filePath
                + "' was not printed to '" + printer + "'.");
        }
    }
}
