/*
 * Builds a read-only text box that fills the window, then reads today's debug log into it once,
 * when the form is constructed. The shown text does not refresh, and a read failure shows the
 * exception message instead.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace GalneRa.Recover
{
    /// <summary>
    /// Shows today's debug log, read-only, from terminalAdmin_form's "Show logfile".
    /// </summary>
    public class LogViewerForm : Form
    {
        private TextBox txtLog;

        public LogViewerForm()
        {
            txtLog = new TextBox();
            txtLog.Dock = DockStyle.Fill;
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Both;
            // With word wrap off and both scroll bars on, each log entry keeps its own line and
            // long lines scroll sideways.
            txtLog.WordWrap = false;
            Controls.Add(txtLog);
            Text = "Log";
            Width = 1000;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            TopMost = true;

            // The file name takes the local date at construction, so only that day's file is read.
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebugLogs", "DebugLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            try
            {
                // Shared read, so the log can go on being written while it is shown.
                using (StreamReader reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    txtLog.Text = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // A missing file, such as when nothing was logged today, shows the error text in
                // the box rather than failing the dialog.
                txtLog.Text = ex.Message;
            }
        }
    }
}
