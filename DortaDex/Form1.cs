/*
 * A splash form counts down about ten seconds, then a background thread updates files in the
 * application's base directory and finally starts the companion executable. The update step asks a
 * web service for a list of files. Each file whose local MD5 already matches is skipped. The
 * others are downloaded to a temporary name, checked against the listed checksum and then moved
 * into place. The UI thread owns every control, so the worker thread reaches them only through
 * Invoke or BeginInvoke. The autoInitiate flag is read from the command line at load and passed on
 * to the launched process.
 */
#pragma warning disable 1591

namespace DortaDex
{
    /// <summary>
    /// Its fields are shared by the UI thread and the download thread. The worker only reads
    /// autoInitiate, which is written once in Load before the timer starts.
    /// </summary>
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class Form1 : global::System.Windows.Forms.Form
    {
        
        /// <summary>
        /// The countdown runs from 100 toward 0. Each timer tick lowers it by one, and reaching 0
        /// starts the download thread.
        /// </summary>
        private int ticks = 100;
        
        /// <summary>
        /// Set only when the first command-line argument is the literal autoInitiate. It is then
        /// forwarded as the argument of whichever process this form starts.
        /// </summary>
        private bool autoInitiate = false;
        /// <summary>
        /// Container for components that need disposing, including Timer1, which is created with it
        /// in InitializeComponent.
        /// </summary>
        private global::System.ComponentModel.IContainer components;

        [global::System.Runtime.CompilerServices.AccessedThroughProperty("ProgressBar1")]
        private global::System.Windows.Forms.ProgressBar _ProgressBar1;

        [global::System.Runtime.CompilerServices.AccessedThroughProperty("Label1")]
        private global::System.Windows.Forms.Label _Label1;

        [global::System.Runtime.CompilerServices.AccessedThroughProperty("Timer1")]
        private global::System.Windows.Forms.Timer _Timer1;

        [global::System.Runtime.CompilerServices.AccessedThroughProperty("txtLog")]
        private global::System.Windows.Forms.RichTextBox _txtLog;

        [global::System.Runtime.CompilerServices.AccessedThroughProperty("Panel1")]
        private global::System.Windows.Forms.Panel _Panel1;

        [global::System.Runtime.CompilerServices.AccessedThroughProperty("PictureBox1")]
        private global::System.Windows.Forms.PictureBox _PictureBox1;
        
        #region "Metoder"
        /// <summary>
        /// The Load handler is attached before the controls exist, which is fine because Load is
        /// only raised once the form is shown.
        /// </summary>
        public Form1()
        {
            this.Load += new global::System.EventHandler(this.Form1_Load);
            this.InitializeComponent();
        }
        
        private void Button1_Click(object sender, global::System.EventArgs e)
        {
        }

        
        /// <summary>
        /// Index 0 of GetCommandLineArgs is the program itself, so a length above 1 means a user
        /// argument exists. StrComp uses binary comparison by default, so autoInitiate must match
        /// in exact case.
        /// </summary>
        private void Form1_Load(object sender, global::System.EventArgs e)
        {
            if ((global::System.Environment.GetCommandLineArgs().Length > 1))
            {
                if ((global::Microsoft.VisualBasic.Strings.StrComp(global::System.Environment.GetCommandLineArgs()[1], "autoInitiate") == 0))
                {
                    this.autoInitiate = true;
                }
            }
            this.Label1.Text = "Waiting 10 secs.. allowing program to shutdown....";
            this.Timer1.Start();
        }
        
        /// <summary>
        /// Scales the received bytes to a whole percentage for the progress bar. For example, 512
        /// of 2048 bytes gives 25.0, which is truncated to 25.
        /// </summary>
        private void ProgressChanged(object sender, global::System.Net.DownloadProgressChangedEventArgs e)
        {
            double _percentage = (((double)e.BytesReceived / e.TotalBytesToReceive) * 100);
            this.ProgressBar1.Value = (int)global::System.Math.Truncate(_percentage);
        }
        
        /// <summary>
        /// Starts the companion executable from the base directory, forwarding autoInitiate if set,
        /// and then closes this form. It is attached to each WebClient's DownloadFileCompleted
        /// event.
        /// </summary>
        private void DownloadComplete(object sender, global::System.ComponentModel.AsyncCompletedEventArgs e)
        {
            global::System.Diagnostics.ProcessStartInfo info = new global::System.Diagnostics.ProcessStartInfo(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "GalneRaRecover.exe"));
            if (this.autoInitiate)
            {
                info.Arguments = "autoInitiate";
            }
            global::System.Diagnostics.Process process = new global::System.Diagnostics.Process();
            process.StartInfo = info;
            process.Start();
            this.Close();
        }
        
        /// <summary>
        /// With the WinForms default interval of 100 ms, 100 ticks take about ten seconds, which
        /// matches the label text. Trace: after the first tick ticks is 99, so (100-99)/100*100
        /// gives 1%. At ticks 0 the bar is forced to 100.
        /// </summary>
        private void Timer1_Tick(object sender, global::System.EventArgs e)
        {
            this.ticks = (this.ticks - 1);
            double _percentage = (((100 - this.ticks) / 100d) * 100d);
            this.ProgressBar1.Value = (int)global::System.Math.Truncate(_percentage);
            if ((this.ticks == 0))
            {
                this.ProgressBar1.Value = 100;
                this.Timer1.Stop();
                // The download runs off the UI thread so the form stays responsive. Marking the
                // thread as background means it does not keep the process alive if the form
                // closes.
                global::System.Threading.Thread _downloadThread = new global::System.Threading.Thread(new global::System.Threading.ThreadStart(this.DownloadNewClient));
                _downloadThread.IsBackground = true;
                _downloadThread.Start();
            }
        }

        /// <summary>
        /// Runs on the worker thread and ends the whole process with Environment.Exit when it
        /// finishes. The order is: fetch the list, update each file with retries, then launch the
        /// companion executable or report that it is missing.
        /// </summary>
        private void DownloadNewClient()
        {
            Config _cfg = new Config();
            this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                {
                    this.Label1.Text = "Getting list of files to download...";
                }));
            GalneRa.Recover.Terminal.Updater_v3 _updater = new GalneRa.Recover.Terminal.Updater_v3();
            string _protocol = "http://";
            if (_cfg.useHttps)
            {
                _protocol = "https://";
            }
            // The service URL is the chosen scheme, the configured host and a fixed service path.
            // The same scheme and host are reused later for every file download.
            _updater.Url = _protocol + _cfg.hostname + "/web/services/webservice/2.0/Recover/Updater_v3.asmx";
            GalneRa.Recover.Terminal.UpdaterFile[] _list = null;
            try
            {
                _list = _updater.GetListToDownload();
            }
            catch (global::System.Net.WebException _webexp)
            {
                this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                    {
                        this.txtLog.AppendText("Error connection to update server: " + _webexp.ToString() + "\r\n");
                    }));
                // When the list cannot be fetched, the error is logged and the thread pauses 5
                // seconds so it can be read. _list stays null, so no files are processed and the
                // code goes straight to launching.
                global::System.Threading.Thread.Sleep(5000);
            }
            global::System.Collections.Generic.List<GalneRa.Recover.Terminal.UpdaterFile> _filesToDownload = new global::System.Collections.Generic.List<GalneRa.Recover.Terminal.UpdaterFile>();
            if (_list != null)
            {
                _filesToDownload.AddRange(_list);
            }
            this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                {
                    this.Label1.Text = "Downloading new version of GalneRa Recover please wait...";
                }));
            // Failed attempts are counted per file name. If the same name appears twice in the
            // list, its second run starts from the count left by the first.
            global::System.Collections.Generic.Dictionary<string, int> _retries = new global::System.Collections.Generic.Dictionary<string, int>();
            int _fileNo = 1;
            foreach (GalneRa.Recover.Terminal.UpdaterFile _entry in _filesToDownload)
            {
                GalneRa.Recover.Terminal.UpdaterFile _file = _entry;
                // Entries with this one name are skipped without counting, so _fileNo only
                // advances for processed entries.
                if ((global::Microsoft.VisualBasic.Strings.StrComp(_file.fileName, "DortaDex.exe") != 0))
                {
                    if ((CompareLocalCopy(ref _file) == false))
                    {
                        int _retry = 0;
                        // TryGetValue leaves _retry at 0 when the name has no recorded failures.
                        _retries.TryGetValue(_file.fileName, out _retry);
                        bool _downloading = true;
                        while (_downloading)
                        {
                            // Attempts are allowed while _retry is 0 through 3, so a file gets at
                            // most four tries. Trace: failures at 0, 1, 2 and 3 raise _retry to 4,
                            // and the loop then ends without success. The file is left as it was
                            // and the next entry is processed.
                            if ((_retry <= 3))
                            {
                                // The total shown is the list count minus one. A list of 5 entries
                                // therefore displays progress as x/4.
                                if (this.downloadFile(_file, (_filesToDownload.Count - 1), _fileNo, _retry, _protocol, _cfg.hostname) == true)
                                {
                                    _downloading = false;
                                }
                                else
                                {
                                    // A name is added to the dictionary on its first failure.
                                    // After that the indexer overwrites the count, because Add
                                    // would throw for an existing key.
                                    if ((_retry == 0))
                                    {
                                        _retries.Add(_file.fileName, (_retry + 1));
                                    }
                                    else
                                    {
                                        _retries[_file.fileName] = (_retry + 1);
                                    }
                                    _retry = (_retry + 1);
                                }
                            }
                            else
                            {
                                _downloading = false;
                            }
                        }
                    }
                    else
                    {
                        // Invoke blocks until the UI has updated, so the label text read back for
                        // the log line is the one just set.
                        this.Invoke(new global::System.Windows.Forms.MethodInvoker(() =>
                            {
                                this.Label1.Text = ("Skipping file: " + (_file.fileName + " no update needed!"));
                                this.txtLog.AppendText((this.Label1.Text + "\r\n"));
                            }));
                    }
                    _fileNo = (_fileNo + 1);
                }
            }
            this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                {
                    this.Label1.Text = "Launching Recover";
                    this.txtLog.AppendText(this.Label1.Text + "\r\n");
                }));
            if (global::System.IO.File.Exists(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "GalneRaRecover.exe")))
            {
                global::System.Diagnostics.ProcessStartInfo info = new global::System.Diagnostics.ProcessStartInfo(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "GalneRaRecover.exe"));
                if (this.autoInitiate)
                {
                    info.Arguments = "autoInitiate";
                }
                global::System.Diagnostics.Process _process = new global::System.Diagnostics.Process();
                _process.StartInfo = info;
                // On Windows major version 6 and later, the runas verb asks the shell to start the
                // executable with elevation.
                if ((global::System.Environment.OSVersion.Version.Major >= 6))
                {
                    _process.StartInfo.Verb = "runas";
                }
                _process.Start();
            }
            else
            {
                this.Invoke(new global::System.Windows.Forms.MethodInvoker(() =>
                    {
                        this.Label1.Text = "Error GalneRaRecover.exe NOT found!";
                        this.txtLog.AppendText((this.Label1.Text + "\r\n"));
                    }));
                // The 5-second pause keeps the missing-file error visible before Exit ends the
                // process.
                global::System.Threading.Thread.Sleep(5000);
            }
            // update complete
            global::System.Environment.Exit(1);
        }

        /// <summary>
        /// Returns true only when the file was downloaded, its MD5 matched and it was moved over
        /// the local copy. Every other path returns false, which the caller counts as a failed
        /// attempt.
        /// </summary>
        private bool downloadFile(GalneRa.Recover.Terminal.UpdaterFile _file, int noOfFiles, int fileNo, int retry, string protocol, string hostname)
        {
            this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                {
                    this.Label1.Text = ("Downloading file:" + (_file.fileName + ", " + fileNo.ToString() + "/" + noOfFiles.ToString()));
                    this.txtLog.AppendText(this.Label1.Text + "\r\n");
                }));
            // The retry prefix is applied to the label text by a later BeginInvoke. Both queued
            // updates run in order on the UI thread, so the prefix lands on the Downloading text.
            if ((retry > 0))
            {
                this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                    {
                        this.Label1.Text = ("Retry attempt: " + (retry.ToString() + (", " + this.Label1.Text)));
                        this.txtLog.AppendText((this.Label1.Text + "\r\n"));
                    }));
            }
            // Both the final name and the temporary tmp_ name must resolve inside the base
            // directory. A name containing .. segments or an absolute path is refused before
            // anything is written.
            if (!this.IsInsideBaseDirectory(_file.fileName) || !this.IsInsideBaseDirectory("tmp_" + _file.fileName))
            {
                this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                    {
                        this.Label1.Text = ("Invalid file name: " + _file.fileName);
                        this.txtLog.AppendText((this.Label1.Text + "\r\n"));
                    }));
                return false;
            }
            try
            {
                using (global::System.Net.WebClient _webclient = new global::System.Net.WebClient())
                {
                    _webclient.DownloadProgressChanged += new global::System.Net.DownloadProgressChangedEventHandler(this.ProgressChanged);
                    _webclient.DownloadFileCompleted += new global::System.ComponentModel.AsyncCompletedEventHandler(this.DownloadComplete);
                    // The download is synchronous, so the method waits for the file to finish. The
                    // remote path is built from the entry's path and fileName under the same
                    // scheme and host as the service, and the file is saved under the tmp_ prefix
                    // in the base directory.
                    _webclient.DownloadFile(new global::System.Uri(protocol + hostname + global::System.IO.Path.Combine(_file.path, _file.fileName)), global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, ("tmp_" + _file.fileName)));
                }
            }
            catch (global::System.Exception ex)
            {
                this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                    {
                        this.txtLog.AppendText("Error downloading file: " + _file.fileName + ", " + ex.Message + "\r\n");
                    }));
                return false;
            }
            this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                {
                    this.Label1.Text = ("Validating downloaded file at host: " + (hostname + "..."));
                    this.txtLog.AppendText((this.Label1.Text + "\r\n"));
                }));
            string _resultMd5Checksum = this.CalcMd5(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, ("tmp_" + _file.fileName)));
            // CalcMd5 returns lowercase hex and StrComp compares in binary, so the listed checksum
            // must also be lowercase hex to match.
            if ((global::Microsoft.VisualBasic.Strings.StrComp(_file.md5Checksum, _resultMd5Checksum) == 0))
            {
                if (global::System.IO.File.Exists(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, _file.fileName)))
                {
                    // The old copy is deleted first because File.Move throws if the destination
                    // already exists.
                    global::System.IO.File.Delete(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, _file.fileName));
                }
                global::System.IO.File.Move(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, ("tmp_" + _file.fileName)), global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, _file.fileName));
                this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                    {
                        this.Label1.Text = "Validation success!";
                        this.txtLog.AppendText((this.Label1.Text + "\r\n"));
                    }));
                return true;
            }
            // On a checksum mismatch the temporary file is removed, so the next attempt starts
            // from a clean state.
            global::System.IO.File.Delete(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, ("tmp_" + _file.fileName)));
            this.BeginInvoke(new global::System.Windows.Forms.MethodInvoker(() =>
                {
                    this.Label1.Text = "Validation failed!";
                    this.txtLog.AppendText((this.Label1.Text + "\r\n"));
                }));
            return false;
        }

        /// <summary>
        /// Hashes the whole file with MD5 and formats it as lowercase hex with no separators. For
        /// example, BitConverter output 0A-FF becomes 0aff. Any failure, such as a missing or
        /// locked file, returns an empty string.
        /// </summary>
        private string CalcMd5(string fileName)
        {
            try
            {
                using (global::System.Security.Cryptography.MD5 _md5Obj = global::System.Security.Cryptography.MD5.Create())
                {
                    using (global::System.IO.FileStream _fileStream = global::System.IO.File.OpenRead(fileName))
                    {
                        return global::System.BitConverter.ToString(_md5Obj.ComputeHash(_fileStream)).Replace("-", "").ToLower();
                    }
                }
            }
            catch (global::System.Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Resolves fileName against the base directory and checks that the result still starts
        /// with that directory. The base is first given a trailing separator, so a base of C:\app
        /// does not accept C:\app2\x. GetFullPath collapses .. segments, so ..\x.dll resolves
        /// outside the base and is rejected. A rooted fileName replaces the base in Path.Combine
        /// and is judged by where it points. Any exception, such as from illegal path characters,
        /// counts as outside.
        /// </summary>
        private bool IsInsideBaseDirectory(string fileName)
        {
            try
            {
                string _base = global::System.IO.Path.GetFullPath(global::System.AppDomain.CurrentDomain.BaseDirectory);
                if (!_base.EndsWith(global::System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    _base = _base + global::System.IO.Path.DirectorySeparatorChar;
                }
                string _full = global::System.IO.Path.GetFullPath(global::System.IO.Path.Combine(_base, fileName));
                return _full.StartsWith(_base, global::System.StringComparison.OrdinalIgnoreCase);
            }
            catch (global::System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the name stays inside the base directory, the file exists there
        /// and its MD5 equals the listed checksum. A name outside the base returns false, so the
        /// caller then tries to download it, and downloadFile rejects it on every attempt.
        /// </summary>
        private bool CompareLocalCopy(ref GalneRa.Recover.Terminal.UpdaterFile item)
        {
            if (!this.IsInsideBaseDirectory(item.fileName))
            {
                return false;
            }
            if (global::System.IO.File.Exists(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, item.fileName)))
            {
                if ((global::Microsoft.VisualBasic.Strings.StrComp(this.CalcMd5(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, item.fileName)), item.md5Checksum) == 0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Disposing components also disposes Timer1, which was created inside that
                // container.
                if ((disposing && this.components != null))
                {
                    this.components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region "Ikke-standard kode"
        /// <summary>
        /// Builds the controls. Label1 and PictureBox1 sit in the Panel1 header above the progress
        /// bar and the read-only log. Assigning Timer1 here goes through its property setter, which
        /// is what attaches Timer1_Tick. The timer is neither started nor given an interval here;
        /// Load starts it.
        /// </summary>
        [global::System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.ProgressBar1 = new global::System.Windows.Forms.ProgressBar();
            this.Label1 = new global::System.Windows.Forms.Label();
            this.Timer1 = new global::System.Windows.Forms.Timer(this.components);
            this.txtLog = new global::System.Windows.Forms.RichTextBox();
            this.Panel1 = new global::System.Windows.Forms.Panel();
            this.PictureBox1 = new global::System.Windows.Forms.PictureBox();
            this.Panel1.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.PictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // ProgressBar1
            // 
            this.ProgressBar1.Location = new global::System.Drawing.Point(16, 57);
            this.ProgressBar1.Name = "ProgressBar1";
            this.ProgressBar1.Size = new global::System.Drawing.Size(502, 23);
            this.ProgressBar1.TabIndex = 1;
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 9.75F, (global::System.Drawing.FontStyle.Bold), global::System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.Label1.ForeColor = global::System.Drawing.SystemColors.Window;
            this.Label1.Location = new global::System.Drawing.Point(38, 10);
            this.Label1.Name = "Label1";
            this.Label1.Size = new global::System.Drawing.Size(417, 16);
            this.Label1.TabIndex = 2;
            this.Label1.Text = "Downloading new version of GalneRa Recover please wait...";
            // 
            // txtLog
            // 
            this.txtLog.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtLog.Location = new global::System.Drawing.Point(16, 96);
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.Size = new global::System.Drawing.Size(502, 146);
            this.txtLog.TabIndex = 4;
            this.txtLog.Text = "";
            // 
            // Panel1
            // 
            this.Panel1.BackColor = global::System.Drawing.Color.FromArgb(((int) (((byte) (41)))), ((int) (((byte) (128)))), ((int) (((byte) (185)))));
            this.Panel1.Controls.Add(this.PictureBox1);
            this.Panel1.Controls.Add(this.Label1);
            this.Panel1.Location = new global::System.Drawing.Point(0, 0);
            this.Panel1.Name = "Panel1";
            this.Panel1.Size = new global::System.Drawing.Size(530, 38);
            this.Panel1.TabIndex = 5;
            // 
            // PictureBox1
            // 
            this.PictureBox1.Image = global::DortaDex.My.Resources.Resources.attention;
            this.PictureBox1.Location = new global::System.Drawing.Point(9, 6);
            this.PictureBox1.Name = "PictureBox1";
            this.PictureBox1.Size = new global::System.Drawing.Size(24, 24);
            this.PictureBox1.TabIndex = 3;
            this.PictureBox1.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = global::System.Drawing.SystemColors.Window;
            this.ClientSize = new global::System.Drawing.Size(530, 254);
            this.Controls.Add(this.Panel1);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.ProgressBar1);
            this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GalneRa Updater...";
            this.TopMost = true;
            this.Panel1.ResumeLayout(false);
            this.Panel1.PerformLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.PictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        
        internal virtual global::System.Windows.Forms.ProgressBar ProgressBar1 {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._ProgressBar1;
            }
            [global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                this._ProgressBar1 = value;
            }
        }
        
        internal virtual global::System.Windows.Forms.Label Label1 {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._Label1;
            }
            [global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                this._Label1 = value;
            }
        }
        
        internal virtual global::System.Windows.Forms.Timer Timer1 {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._Timer1;
            }
            // Detaches Timer1_Tick from the old timer and attaches it to the new one, so replacing
            // the timer never leaves two handlers attached. Removing with a freshly built delegate
            // works because delegates with the same target and method compare equal.
            [global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                global::System.EventHandler handler = new global::System.EventHandler(this.Timer1_Tick);
                if ((this._Timer1 != null))
                {
                    this._Timer1.Tick -= handler;
                }
                this._Timer1 = value;
                if ((this._Timer1 != null))
                {
                    this._Timer1.Tick += handler;
                }
            }
        }
        
        internal virtual global::System.Windows.Forms.RichTextBox txtLog {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._txtLog;
            }
            [global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                this._txtLog = value;
            }
        }
        
        internal virtual global::System.Windows.Forms.Panel Panel1 {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._Panel1;
            }
            [global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                this._Panel1 = value;
            }
        }
        
        internal virtual global::System.Windows.Forms.PictureBox PictureBox1 {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get {
                return this._PictureBox1;
            }
            [global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                this._PictureBox1 = value;
            }
        }
        
        #endregion 
    }
}
#pragma warning restore 1591
