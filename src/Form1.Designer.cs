namespace GlgpsRunDll
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        static extern void CloseHandle(int hPass);

        [System.Runtime.InteropServices.DllImport("user32", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        static extern int GetWindowThreadProcessId(int hwnd, ref int lpdwProcessId);

        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int OpenProcess(int dwDesiredAccess, int bInheritHandle, int dwProcessId);

        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int TerminateProcess(int hProcess, int uExitCode);

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The status timer would otherwise go on ticking into the closed window.
            if (disposing && (timer != null))
            {
                timer.Dispose();
            }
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
            this.buttonBrowseXML = new System.Windows.Forms.Button();
            this.textBoxXML = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonBrowseRunDLL = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxRunDLL = new System.Windows.Forms.TextBox();
            this.buttonStartStop = new System.Windows.Forms.Button();
            this.comboBoxJobs = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonKill = new System.Windows.Forms.Button();
            this.buttonForceKill = new System.Windows.Forms.Button();
            this.textBoxInfo = new System.Windows.Forms.TextBox();
            this.textBoxBcmGnssDLL = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonBrowseBcmGnssDLL = new System.Windows.Forms.Button();
            this.buttonOpenXML = new System.Windows.Forms.Button();
            this.buttonReload = new System.Windows.Forms.Button();
            this.textBoxIdle = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // buttonBrowseXML
            // 
            this.buttonBrowseXML.Location = new System.Drawing.Point(481, 31);
            this.buttonBrowseXML.Name = "buttonBrowseXML";
            this.buttonBrowseXML.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowseXML.TabIndex = 0;
            this.buttonBrowseXML.Text = "...";
            this.buttonBrowseXML.UseVisualStyleBackColor = true;
            this.buttonBrowseXML.Click += new System.EventHandler(this.buttonBrowseXML_Click);
            // 
            // textBoxXML
            // 
            this.textBoxXML.Location = new System.Drawing.Point(81, 33);
            this.textBoxXML.Name = "textBoxXML";
            this.textBoxXML.Size = new System.Drawing.Size(375, 20);
            this.textBoxXML.TabIndex = 1;
            this.textBoxXML.TextChanged += new System.EventHandler(this.textBoxXML_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(-3, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "XML Config :";
            // 
            // buttonBrowseRunDLL
            // 
            this.buttonBrowseRunDLL.Location = new System.Drawing.Point(481, 178);
            this.buttonBrowseRunDLL.Name = "buttonBrowseRunDLL";
            this.buttonBrowseRunDLL.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowseRunDLL.TabIndex = 3;
            this.buttonBrowseRunDLL.Text = "...";
            this.buttonBrowseRunDLL.UseVisualStyleBackColor = true;
            this.buttonBrowseRunDLL.Click += new System.EventHandler(this.buttonBrowseRunDLL_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 178);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "RunDLL :";
            // 
            // textBoxRunDLL
            // 
            this.textBoxRunDLL.Location = new System.Drawing.Point(81, 178);
            this.textBoxRunDLL.Name = "textBoxRunDLL";
            this.textBoxRunDLL.Size = new System.Drawing.Size(375, 20);
            this.textBoxRunDLL.TabIndex = 5;
            this.textBoxRunDLL.TextChanged += new System.EventHandler(this.textBoxRunDLL_TextChanged);
            // 
            // buttonStartStop
            // 
            this.buttonStartStop.Location = new System.Drawing.Point(68, 361);
            this.buttonStartStop.Name = "buttonStartStop";
            this.buttonStartStop.Size = new System.Drawing.Size(113, 51);
            this.buttonStartStop.TabIndex = 6;
            this.buttonStartStop.Text = "Start";
            this.buttonStartStop.UseVisualStyleBackColor = true;
            this.buttonStartStop.Click += new System.EventHandler(this.buttonStartStop_Click);
            // 
            // comboBoxJobs
            // 
            this.comboBoxJobs.FormattingEnabled = true;
            this.comboBoxJobs.Items.AddRange(new object[] {
            "Periodic"});
            this.comboBoxJobs.Location = new System.Drawing.Point(81, 123);
            this.comboBoxJobs.Name = "comboBoxJobs";
            this.comboBoxJobs.Size = new System.Drawing.Size(313, 21);
            this.comboBoxJobs.TabIndex = 7;
            this.comboBoxJobs.SelectedIndexChanged += new System.EventHandler(this.comboBoxJobs_SelectedIndexChanged);
            this.comboBoxJobs.TextChanged += new System.EventHandler(this.comboBoxJobs_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(30, 123);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Jobs :";
            // 
            // buttonKill
            // 
            this.buttonKill.Location = new System.Drawing.Point(219, 361);
            this.buttonKill.Name = "buttonKill";
            this.buttonKill.Size = new System.Drawing.Size(111, 51);
            this.buttonKill.TabIndex = 9;
            this.buttonKill.Text = "Kill";
            this.buttonKill.UseVisualStyleBackColor = true;
            this.buttonKill.Click += new System.EventHandler(this.buttonKill_Click);
            // 
            // buttonForceKill
            // 
            this.buttonForceKill.Location = new System.Drawing.Point(363, 361);
            this.buttonForceKill.Name = "buttonForceKill";
            this.buttonForceKill.Size = new System.Drawing.Size(95, 51);
            this.buttonForceKill.TabIndex = 10;
            this.buttonForceKill.Text = "Force Kill";
            this.buttonForceKill.UseVisualStyleBackColor = true;
            this.buttonForceKill.Click += new System.EventHandler(this.buttonForceKill_Click);
            // 
            // textBoxInfo
            // 
            this.textBoxInfo.Location = new System.Drawing.Point(15, 215);
            this.textBoxInfo.Multiline = true;
            this.textBoxInfo.Name = "textBoxInfo";
            this.textBoxInfo.Size = new System.Drawing.Size(545, 103);
            this.textBoxInfo.TabIndex = 11;
            // 
            // textBoxBcmGnssDLL
            // 
            this.textBoxBcmGnssDLL.Location = new System.Drawing.Point(81, 78);
            this.textBoxBcmGnssDLL.Name = "textBoxBcmGnssDLL";
            this.textBoxBcmGnssDLL.Size = new System.Drawing.Size(375, 20);
            this.textBoxBcmGnssDLL.TabIndex = 14;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(-3, 81);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(78, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "BcmGnssDLL :";
            // 
            // buttonBrowseBcmGnssDLL
            // 
            this.buttonBrowseBcmGnssDLL.Location = new System.Drawing.Point(481, 76);
            this.buttonBrowseBcmGnssDLL.Name = "buttonBrowseBcmGnssDLL";
            this.buttonBrowseBcmGnssDLL.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowseBcmGnssDLL.TabIndex = 12;
            this.buttonBrowseBcmGnssDLL.Text = "...";
            this.buttonBrowseBcmGnssDLL.UseVisualStyleBackColor = true;
            this.buttonBrowseBcmGnssDLL.Click += new System.EventHandler(this.buttonBrowseBcmGnssDLL_Click);
            // 
            // buttonOpenXML
            // 
            this.buttonOpenXML.Location = new System.Drawing.Point(400, 123);
            this.buttonOpenXML.Name = "buttonOpenXML";
            this.buttonOpenXML.Size = new System.Drawing.Size(75, 23);
            this.buttonOpenXML.TabIndex = 15;
            this.buttonOpenXML.Text = "open";
            this.buttonOpenXML.UseVisualStyleBackColor = true;
            this.buttonOpenXML.Click += new System.EventHandler(this.buttonOpenXML_Click);
            // 
            // buttonReload
            // 
            this.buttonReload.Location = new System.Drawing.Point(481, 123);
            this.buttonReload.Name = "buttonReload";
            this.buttonReload.Size = new System.Drawing.Size(75, 23);
            this.buttonReload.TabIndex = 16;
            this.buttonReload.Text = "reload";
            this.buttonReload.UseVisualStyleBackColor = true;
            this.buttonReload.Click += new System.EventHandler(this.buttonReload_Click);
            // 
            // textBoxIdle
            // 
            this.textBoxIdle.Location = new System.Drawing.Point(15, 324);
            this.textBoxIdle.Multiline = true;
            this.textBoxIdle.Name = "textBoxIdle";
            this.textBoxIdle.Size = new System.Drawing.Size(545, 31);
            this.textBoxIdle.TabIndex = 17;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(572, 453);
            this.Controls.Add(this.textBoxIdle);
            this.Controls.Add(this.buttonReload);
            this.Controls.Add(this.buttonOpenXML);
            this.Controls.Add(this.textBoxBcmGnssDLL);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.buttonBrowseBcmGnssDLL);
            this.Controls.Add(this.textBoxInfo);
            this.Controls.Add(this.buttonForceKill);
            this.Controls.Add(this.buttonKill);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBoxJobs);
            this.Controls.Add(this.buttonStartStop);
            this.Controls.Add(this.textBoxRunDLL);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonBrowseRunDLL);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxXML);
            this.Controls.Add(this.buttonBrowseXML);
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "GlgpsRunDll";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonBrowseXML;
        private System.Windows.Forms.TextBox textBoxXML;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonBrowseRunDLL;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxRunDLL;
        private System.Windows.Forms.Button buttonStartStop;
        private System.Windows.Forms.ComboBox comboBoxJobs;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonKill;
        private System.Windows.Forms.Button buttonForceKill;
        private System.Windows.Forms.TextBox textBoxInfo;
        private System.Windows.Forms.TextBox textBoxBcmGnssDLL;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonBrowseBcmGnssDLL;
        private System.Windows.Forms.Button buttonOpenXML;
        private System.Windows.Forms.Button buttonReload;
        private System.Windows.Forms.TextBox textBoxIdle;
    }
}
