namespace DortaDex
{
    /// <summary>
    /// The start of the updater: runs Form1, which reads "autoInitiate" from the command line
    /// itself.
    /// </summary>
    internal static class Program
    {
        [global::System.STAThread]
        private static void Main()
        {
            global::System.Windows.Forms.Application.EnableVisualStyles();
            global::System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            global::System.Windows.Forms.Application.Run(new Form1());
        }
    }
}
