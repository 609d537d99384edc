namespace GalneRa.Recover
{
    partial class terminalAdmin_form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTerminalAdmin = new System.Windows.Forms.Panel();
            this.btn_terminalUpdate = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.btnShowLog = new System.Windows.Forms.Button();
            this.colorTerminalStatus = new System.Windows.Forms.RichTextBox();
            this.colorPrinterStatus = new System.Windows.Forms.RichTextBox();
            this.btnMerchantInfo = new System.Windows.Forms.Button();
            this.cmbBoxPrinter = new System.Windows.Forms.ComboBox();
            this.lblTerminalAdminPrinter = new System.Windows.Forms.Label();
            this.lblPrinterStatus = new System.Windows.Forms.Label();
            this.lblTerminalStatus = new System.Windows.Forms.Label();
            this.btnCloseTerminalAdmin = new System.Windows.Forms.Button();
            this.lblRapportReconciliationInfo = new System.Windows.Forms.Label();
            this.lblLastTransactionInfo = new System.Windows.Forms.Label();
            this.btnReconciliation = new System.Windows.Forms.Button();
            this.btnXRapport = new System.Windows.Forms.Button();
            this.btnLastTransaction = new System.Windows.Forms.Button();
            this.btnCloseTerminalConnection = new System.Windows.Forms.Button();
            this.btnInitializeTerminal = new System.Windows.Forms.Button();
            this.btnRestartTerminalConnection = new System.Windows.Forms.Button();
            this.lblAdminFormHeader = new System.Windows.Forms.Label();
            this.btnZRapport = new System.Windows.Forms.Button();
            this.pnlTerminalAdmin.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTerminalAdmin
            // 
            this.pnlTerminalAdmin.BackColor = System.Drawing.Color.White;
            this.pnlTerminalAdmin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlTerminalAdmin.Controls.Add(this.btn_terminalUpdate);
            this.pnlTerminalAdmin.Controls.Add(this.button1);
            this.pnlTerminalAdmin.Controls.Add(this.btnShowLog);
            this.pnlTerminalAdmin.Controls.Add(this.colorTerminalStatus);
            this.pnlTerminalAdmin.Controls.Add(this.colorPrinterStatus);
            this.pnlTerminalAdmin.Controls.Add(this.btnMerchantInfo);
            this.pnlTerminalAdmin.Controls.Add(this.cmbBoxPrinter);
            this.pnlTerminalAdmin.Controls.Add(this.lblTerminalAdminPrinter);
            this.pnlTerminalAdmin.Controls.Add(this.lblPrinterStatus);
            this.pnlTerminalAdmin.Controls.Add(this.lblTerminalStatus);
            this.pnlTerminalAdmin.Controls.Add(this.btnCloseTerminalAdmin);
            this.pnlTerminalAdmin.Controls.Add(this.lblRapportReconciliationInfo);
            this.pnlTerminalAdmin.Controls.Add(this.lblLastTransactionInfo);
            this.pnlTerminalAdmin.Controls.Add(this.btnReconciliation);
            this.pnlTerminalAdmin.Controls.Add(this.btnXRapport);
            this.pnlTerminalAdmin.Controls.Add(this.btnLastTransaction);
            this.pnlTerminalAdmin.Controls.Add(this.btnCloseTerminalConnection);
            this.pnlTerminalAdmin.Controls.Add(this.btnInitializeTerminal);
            this.pnlTerminalAdmin.Controls.Add(this.btnRestartTerminalConnection);
            this.pnlTerminalAdmin.Controls.Add(this.lblAdminFormHeader);
            this.pnlTerminalAdmin.Controls.Add(this.btnZRapport);
            this.pnlTerminalAdmin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTerminalAdmin.Location = new System.Drawing.Point(0, 0);
            this.pnlTerminalAdmin.Name = "pnlTerminalAdmin";
            this.pnlTerminalAdmin.Size = new System.Drawing.Size(600, 600);
            this.pnlTerminalAdmin.TabIndex = 0;
            // 
            // btn_terminalUpdate
            // 
            this.btn_terminalUpdate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btn_terminalUpdate.FlatAppearance.BorderSize = 0;
            this.btn_terminalUpdate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_terminalUpdate.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btn_terminalUpdate.ForeColor = System.Drawing.Color.White;
            this.btn_terminalUpdate.Location = new System.Drawing.Point(136, 191);
            this.btn_terminalUpdate.Name = "btn_terminalUpdate";
            this.btn_terminalUpdate.Size = new System.Drawing.Size(110, 50);
            this.btn_terminalUpdate.TabIndex = 21;
            this.btn_terminalUpdate.Text = "UPDATE";
            this.btn_terminalUpdate.UseVisualStyleBackColor = false;
            this.btn_terminalUpdate.Click += new System.EventHandler(this.btn_terminalUpdate_Click);
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Location = new System.Drawing.Point(471, 322);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(98, 50);
            this.button1.TabIndex = 20;
            this.button1.Text = "TEST KNAP";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnShowLog
            // 
            this.btnShowLog.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnShowLog.FlatAppearance.BorderSize = 0;
            this.btnShowLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnShowLog.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnShowLog.ForeColor = System.Drawing.Color.White;
            this.btnShowLog.Location = new System.Drawing.Point(471, 378);
            this.btnShowLog.Name = "btnShowLog";
            this.btnShowLog.Size = new System.Drawing.Size(98, 50);
            this.btnShowLog.TabIndex = 19;
            this.btnShowLog.Text = "Vis logfil";
            this.btnShowLog.UseVisualStyleBackColor = false;
            this.btnShowLog.Visible = false;
            this.btnShowLog.Click += new System.EventHandler(this.btnShowLog_Click);
            // 
            // colorTerminalStatus
            // 
            this.colorTerminalStatus.BackColor = System.Drawing.Color.Red;
            this.colorTerminalStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.colorTerminalStatus.ForeColor = System.Drawing.Color.Red;
            this.colorTerminalStatus.Location = new System.Drawing.Point(549, 567);
            this.colorTerminalStatus.Name = "colorTerminalStatus";
            this.colorTerminalStatus.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.colorTerminalStatus.Size = new System.Drawing.Size(20, 20);
            this.colorTerminalStatus.TabIndex = 15;
            this.colorTerminalStatus.Text = "";
            // 
            // colorPrinterStatus
            // 
            this.colorPrinterStatus.BackColor = System.Drawing.Color.Red;
            this.colorPrinterStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.colorPrinterStatus.Location = new System.Drawing.Point(549, 536);
            this.colorPrinterStatus.Name = "colorPrinterStatus";
            this.colorPrinterStatus.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.colorPrinterStatus.Size = new System.Drawing.Size(20, 20);
            this.colorPrinterStatus.TabIndex = 14;
            this.colorPrinterStatus.Text = "";
            // 
            // btnMerchantInfo
            // 
            this.btnMerchantInfo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnMerchantInfo.FlatAppearance.BorderSize = 0;
            this.btnMerchantInfo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMerchantInfo.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnMerchantInfo.ForeColor = System.Drawing.Color.White;
            this.btnMerchantInfo.Location = new System.Drawing.Point(11, 378);
            this.btnMerchantInfo.Name = "btnMerchantInfo";
            this.btnMerchantInfo.Size = new System.Drawing.Size(219, 50);
            this.btnMerchantInfo.TabIndex = 18;
            this.btnMerchantInfo.Text = "FORHANDLER INFORMATION";
            this.btnMerchantInfo.UseVisualStyleBackColor = false;
            this.btnMerchantInfo.Click += new System.EventHandler(this.btnMerchantInfo_Click);
            // 
            // cmbBoxPrinter
            // 
            this.cmbBoxPrinter.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cmbBoxPrinter.FormattingEnabled = true;
            this.cmbBoxPrinter.Location = new System.Drawing.Point(10, 469);
            this.cmbBoxPrinter.Name = "cmbBoxPrinter";
            this.cmbBoxPrinter.Size = new System.Drawing.Size(231, 24);
            this.cmbBoxPrinter.TabIndex = 17;
            // 
            // lblTerminalAdminPrinter
            // 
            this.lblTerminalAdminPrinter.AutoSize = true;
            this.lblTerminalAdminPrinter.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.lblTerminalAdminPrinter.Location = new System.Drawing.Point(7, 450);
            this.lblTerminalAdminPrinter.Name = "lblTerminalAdminPrinter";
            this.lblTerminalAdminPrinter.Size = new System.Drawing.Size(330, 16);
            this.lblTerminalAdminPrinter.TabIndex = 16;
            this.lblTerminalAdminPrinter.Text = "Printer som bruges til at udskrive kvitteringer";
            // 
            // lblPrinterStatus
            // 
            this.lblPrinterStatus.AutoSize = true;
            this.lblPrinterStatus.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPrinterStatus.Location = new System.Drawing.Point(412, 537);
            this.lblPrinterStatus.Name = "lblPrinterStatus";
            this.lblPrinterStatus.Size = new System.Drawing.Size(117, 19);
            this.lblPrinterStatus.TabIndex = 13;
            this.lblPrinterStatus.Text = "Printer status:";
            // 
            // lblTerminalStatus
            // 
            this.lblTerminalStatus.AutoSize = true;
            this.lblTerminalStatus.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTerminalStatus.Location = new System.Drawing.Point(412, 568);
            this.lblTerminalStatus.Name = "lblTerminalStatus";
            this.lblTerminalStatus.Size = new System.Drawing.Size(131, 19);
            this.lblTerminalStatus.TabIndex = 12;
            this.lblTerminalStatus.Text = "Terminal status:";
            // 
            // btnCloseTerminalAdmin
            // 
            this.btnCloseTerminalAdmin.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnCloseTerminalAdmin.FlatAppearance.BorderSize = 0;
            this.btnCloseTerminalAdmin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCloseTerminalAdmin.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnCloseTerminalAdmin.ForeColor = System.Drawing.Color.White;
            this.btnCloseTerminalAdmin.Location = new System.Drawing.Point(11, 537);
            this.btnCloseTerminalAdmin.Name = "btnCloseTerminalAdmin";
            this.btnCloseTerminalAdmin.Size = new System.Drawing.Size(180, 50);
            this.btnCloseTerminalAdmin.TabIndex = 11;
            this.btnCloseTerminalAdmin.Text = "Afslut administation";
            this.btnCloseTerminalAdmin.UseVisualStyleBackColor = false;
            this.btnCloseTerminalAdmin.Click += new System.EventHandler(this.btnCloseTerminalAdmin_Click);
            // 
            // lblRapportReconciliationInfo
            // 
            this.lblRapportReconciliationInfo.AutoSize = true;
            this.lblRapportReconciliationInfo.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRapportReconciliationInfo.Location = new System.Drawing.Point(7, 254);
            this.lblRapportReconciliationInfo.Name = "lblRapportReconciliationInfo";
            this.lblRapportReconciliationInfo.Size = new System.Drawing.Size(541, 18);
            this.lblRapportReconciliationInfo.TabIndex = 10;
            this.lblRapportReconciliationInfo.Text = "Z-RAPPORT, X-RAPPORT og AFSTEMNING udskriver alle via bon printeren.";
            // 
            // lblLastTransactionInfo
            // 
            this.lblLastTransactionInfo.AutoSize = true;
            this.lblLastTransactionInfo.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLastTransactionInfo.Location = new System.Drawing.Point(8, 286);
            this.lblLastTransactionInfo.Name = "lblLastTransactionInfo";
            this.lblLastTransactionInfo.Size = new System.Drawing.Size(407, 18);
            this.lblLastTransactionInfo.TabIndex = 8;
            this.lblLastTransactionInfo.Text = "Udskriv en kvittering på den sidst gennemførte transaktion";
            // 
            // btnReconciliation
            // 
            this.btnReconciliation.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnReconciliation.FlatAppearance.BorderSize = 0;
            this.btnReconciliation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnReconciliation.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnReconciliation.ForeColor = System.Drawing.Color.White;
            this.btnReconciliation.Location = new System.Drawing.Point(11, 191);
            this.btnReconciliation.Name = "btnReconciliation";
            this.btnReconciliation.Size = new System.Drawing.Size(110, 50);
            this.btnReconciliation.TabIndex = 7;
            this.btnReconciliation.Text = "AFSTEMNING";
            this.btnReconciliation.UseVisualStyleBackColor = false;
            this.btnReconciliation.Click += new System.EventHandler(this.btnReconciliation_Click);
            // 
            // btnXRapport
            // 
            this.btnXRapport.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnXRapport.FlatAppearance.BorderSize = 0;
            this.btnXRapport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnXRapport.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnXRapport.ForeColor = System.Drawing.Color.White;
            this.btnXRapport.Location = new System.Drawing.Point(136, 125);
            this.btnXRapport.Name = "btnXRapport";
            this.btnXRapport.Size = new System.Drawing.Size(110, 50);
            this.btnXRapport.TabIndex = 6;
            this.btnXRapport.Text = "X-RAPPORT";
            this.btnXRapport.UseVisualStyleBackColor = false;
            this.btnXRapport.Click += new System.EventHandler(this.btnXRapport_Click);
            // 
            // btnLastTransaction
            // 
            this.btnLastTransaction.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnLastTransaction.FlatAppearance.BorderSize = 0;
            this.btnLastTransaction.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLastTransaction.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnLastTransaction.ForeColor = System.Drawing.Color.White;
            this.btnLastTransaction.Location = new System.Drawing.Point(11, 307);
            this.btnLastTransaction.Name = "btnLastTransaction";
            this.btnLastTransaction.Size = new System.Drawing.Size(180, 50);
            this.btnLastTransaction.TabIndex = 5;
            this.btnLastTransaction.Text = "SIDSTE TRANSAKTION";
            this.btnLastTransaction.UseVisualStyleBackColor = false;
            this.btnLastTransaction.Click += new System.EventHandler(this.btnLastTransaction_Click);
            // 
            // btnCloseTerminalConnection
            // 
            this.btnCloseTerminalConnection.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnCloseTerminalConnection.FlatAppearance.BorderSize = 0;
            this.btnCloseTerminalConnection.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCloseTerminalConnection.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnCloseTerminalConnection.ForeColor = System.Drawing.Color.White;
            this.btnCloseTerminalConnection.Location = new System.Drawing.Point(262, 57);
            this.btnCloseTerminalConnection.Name = "btnCloseTerminalConnection";
            this.btnCloseTerminalConnection.Size = new System.Drawing.Size(155, 50);
            this.btnCloseTerminalConnection.TabIndex = 4;
            this.btnCloseTerminalConnection.Text = "LUK FORBINDELSE";
            this.btnCloseTerminalConnection.UseVisualStyleBackColor = false;
            this.btnCloseTerminalConnection.Click += new System.EventHandler(this.btnCloseTerminalConnection_Click);
            // 
            // btnInitializeTerminal
            // 
            this.btnInitializeTerminal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnInitializeTerminal.FlatAppearance.BorderSize = 0;
            this.btnInitializeTerminal.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInitializeTerminal.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnInitializeTerminal.ForeColor = System.Drawing.Color.White;
            this.btnInitializeTerminal.Location = new System.Drawing.Point(136, 57);
            this.btnInitializeTerminal.Name = "btnInitializeTerminal";
            this.btnInitializeTerminal.Size = new System.Drawing.Size(110, 50);
            this.btnInitializeTerminal.TabIndex = 3;
            this.btnInitializeTerminal.Text = "INITIALISÉR";
            this.btnInitializeTerminal.UseVisualStyleBackColor = false;
            this.btnInitializeTerminal.Click += new System.EventHandler(this.btnInitializeTerminal_Click);
            // 
            // btnRestartTerminalConnection
            // 
            this.btnRestartTerminalConnection.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnRestartTerminalConnection.FlatAppearance.BorderSize = 0;
            this.btnRestartTerminalConnection.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRestartTerminalConnection.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnRestartTerminalConnection.ForeColor = System.Drawing.Color.White;
            this.btnRestartTerminalConnection.Location = new System.Drawing.Point(11, 57);
            this.btnRestartTerminalConnection.Name = "btnRestartTerminalConnection";
            this.btnRestartTerminalConnection.Size = new System.Drawing.Size(110, 50);
            this.btnRestartTerminalConnection.TabIndex = 2;
            this.btnRestartTerminalConnection.Text = "GENSTART";
            this.btnRestartTerminalConnection.UseVisualStyleBackColor = false;
            this.btnRestartTerminalConnection.Click += new System.EventHandler(this.btnRestartTerminalConnection_Click);
            // 
            // lblAdminFormHeader
            // 
            this.lblAdminFormHeader.AutoSize = true;
            this.lblAdminFormHeader.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAdminFormHeader.Location = new System.Drawing.Point(141, 8);
            this.lblAdminFormHeader.Name = "lblAdminFormHeader";
            this.lblAdminFormHeader.Size = new System.Drawing.Size(321, 22);
            this.lblAdminFormHeader.TabIndex = 1;
            this.lblAdminFormHeader.Text = "Betalingsterminal - administration";
            this.lblAdminFormHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnZRapport
            // 
            this.btnZRapport.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(128)))), ((int)(((byte)(185)))));
            this.btnZRapport.FlatAppearance.BorderSize = 0;
            this.btnZRapport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnZRapport.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.btnZRapport.ForeColor = System.Drawing.Color.White;
            this.btnZRapport.Location = new System.Drawing.Point(11, 125);
            this.btnZRapport.Name = "btnZRapport";
            this.btnZRapport.Size = new System.Drawing.Size(110, 50);
            this.btnZRapport.TabIndex = 0;
            this.btnZRapport.Text = "Z-RAPPORT";
            this.btnZRapport.UseVisualStyleBackColor = false;
            this.btnZRapport.Click += new System.EventHandler(this.btnZRapport_Click);
            // 
            // terminalAdmin_form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 600);
            this.Controls.Add(this.pnlTerminalAdmin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "terminalAdmin_form";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CreditCardTerminalAdminForm";
            this.TopMost = true;
            this.pnlTerminalAdmin.ResumeLayout(false);
            this.pnlTerminalAdmin.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlTerminalAdmin;
        private System.Windows.Forms.Button btnZRapport;
        private System.Windows.Forms.Label lblAdminFormHeader;
        private System.Windows.Forms.RichTextBox colorTerminalStatus;
        private System.Windows.Forms.RichTextBox colorPrinterStatus;
        private System.Windows.Forms.Label lblPrinterStatus;
        private System.Windows.Forms.Label lblTerminalStatus;
        private System.Windows.Forms.Button btnCloseTerminalAdmin;
        private System.Windows.Forms.Label lblRapportReconciliationInfo;
        private System.Windows.Forms.Label lblLastTransactionInfo;
        private System.Windows.Forms.Button btnReconciliation;
        private System.Windows.Forms.Button btnXRapport;
        private System.Windows.Forms.Button btnLastTransaction;
        private System.Windows.Forms.Button btnCloseTerminalConnection;
        private System.Windows.Forms.Button btnInitializeTerminal;
        private System.Windows.Forms.Button btnRestartTerminalConnection;
        private System.Windows.Forms.ComboBox cmbBoxPrinter;
        private System.Windows.Forms.Label lblTerminalAdminPrinter;
        private System.Windows.Forms.Button btnMerchantInfo;
        private System.Windows.Forms.Button btnShowLog;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btn_terminalUpdate;
    }
}
