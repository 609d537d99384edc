/*
 * Plain data holder with public fields for printing: file path, printer, retries, URL, copies,
 * orientation.
 */
namespace GalneRa.Recover.Classes
{
    public class GBPrintSettings
    {
        public string filePath;
        public string printer;
        public int retryCount;
        public string url;
        public int Copies;
        public string orientation;
    }
}
