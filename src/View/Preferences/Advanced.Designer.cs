namespace BelveVo.View.Preferences
{
    partial class Advanced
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupFolderLocation = new System.Windows.Forms.GroupBox();
            this.btnMove = new System.Windows.Forms.Button();
            this.txtBoxFolderLocation = new System.Windows.Forms.TextBox();
            this.chkAutoStart = new System.Windows.Forms.CheckBox();
            this.cmbBoxRefreshInterval = new System.Windows.Forms.ComboBox();
            this.groupRefreshInterval = new System.Windows.Forms.GroupBox();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.groupFolderLocation.SuspendLayout();
            this.groupRefreshInterval.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupFolderLocation
            // 
            this.groupFolderLocation.Controls.Add(this.btnMove);
            this.groupFolderLocation.Controls.Add(this.txtBoxFolderLocation);
            this.groupFolderLocation.Location = new System.Drawing.Point(10, 14);
            this.groupFolderLocation.Name = "groupFolderLocation";
            this.groupFolderLocation.Size = new System.Drawing.Size(360, 86);
            this.groupFolderLocation.TabIndex = 0;
            this.groupFolderLocation.TabStop = false;
            this.groupFolderLocation.Text = "SkyPath Location";
            // 
            // btnMove
            // 
            this.btnMove.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnMove.Location = new System.Drawing.Point(271, 31);
            this.btnMove.Name = "btnMove";
            this.btnMove.Size = new System.Drawing.Size(75, 25);
            this.btnMove.TabIndex = 1;
            this.btnMove.Text = "Move";
            this.btnMove.UseVisualStyleBackColor = true;
            this.btnMove.Click += new System.EventHandler(this.btnMove_Click);
            // 
            // txtBoxFolderLocation
            // 
            this.txtBoxFolderLocation.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtBoxFolderLocation.Location = new System.Drawing.Point(14, 34);
            this.txtBoxFolderLocation.MaxLength = 255;
            this.txtBoxFolderLocation.Name = "txtBoxFolderLocation";
            this.txtBoxFolderLocation.Size = new System.Drawing.Size(245, 20);
            this.txtBoxFolderLocation.TabIndex = 0;
            this.txtBoxFolderLocation.Text = "C:\\Users\\User\\SkyPath";
            this.txtBoxFolderLocation.TextChanged += new System.EventHandler(this.OnCommonCheckBoxCheckedChanged);
            // 
            // chkAutoStart
            // 
            this.chkAutoStart.AutoSize = true;
            this.chkAutoStart.Location = new System.Drawing.Point(24, 222);
            this.chkAutoStart.Name = "chkAutoStart";
            this.chkAutoStart.Size = new System.Drawing.Size(176, 17);
            this.chkAutoStart.TabIndex = 2;
            this.chkAutoStart.Text = "Start SkyPath on system startup";
            this.chkAutoStart.UseVisualStyleBackColor = true;
            this.chkAutoStart.CheckedChanged += new System.EventHandler(this.OnCommonCheckBoxCheckedChanged);
            // 
            // cmbBoxRefreshInterval
            // 
            this.cmbBoxRefreshInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBoxRefreshInterval.FormattingEnabled = true;
            this.cmbBoxRefreshInterval.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.cmbBoxRefreshInterval.Location = new System.Drawing.Point(14, 34);
            this.cmbBoxRefreshInterval.MaxDropDownItems = 20;
            this.cmbBoxRefreshInterval.Name = "cmbBoxRefreshInterval";
            this.cmbBoxRefreshInterval.Size = new System.Drawing.Size(245, 21);
            this.cmbBoxRefreshInterval.TabIndex = 0;
            this.cmbBoxRefreshInterval.SelectedIndexChanged += new System.EventHandler(this.OnCommonCheckBoxCheckedChanged);
            // 
            // groupRefreshInterval
            // 
            this.groupRefreshInterval.Controls.Add(this.cmbBoxRefreshInterval);
            this.groupRefreshInterval.Location = new System.Drawing.Point(10, 113);
            this.groupRefreshInterval.Name = "groupRefreshInterval";
            this.groupRefreshInterval.Size = new System.Drawing.Size(360, 86);
            this.groupRefreshInterval.TabIndex = 1;
            this.groupRefreshInterval.TabStop = false;
            this.groupRefreshInterval.Text = "Refresh interval";
            // 
            // Advanced
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkAutoStart);
            this.Controls.Add(this.groupRefreshInterval);
            this.Controls.Add(this.groupFolderLocation);
            this.Name = "Advanced";
            this.Size = new System.Drawing.Size(380, 268);
            this.groupFolderLocation.ResumeLayout(false);
            this.groupFolderLocation.PerformLayout();
            this.groupRefreshInterval.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupFolderLocation;
        private System.Windows.Forms.Button btnMove;
        private System.Windows.Forms.TextBox txtBoxFolderLocation;
        private System.Windows.Forms.CheckBox chkAutoStart;
        private System.Windows.Forms.ComboBox cmbBoxRefreshInterval;
        private System.Windows.Forms.GroupBox groupRefreshInterval;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    }
}
