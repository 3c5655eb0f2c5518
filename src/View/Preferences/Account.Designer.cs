namespace BelveVo.View.Preferences
{
    partial class Account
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnUnlink = new System.Windows.Forms.Button();
            this.lblState = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.versionLabel);
            this.groupBox1.Controls.Add(this.btnUnlink);
            this.groupBox1.Controls.Add(this.lblState);
            this.groupBox1.Location = new System.Drawing.Point(10, 14);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(360, 86);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Account information for this computer";
            // 
            // btnUnlink
            // 
            this.btnUnlink.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnUnlink.Location = new System.Drawing.Point(191, 44);
            this.btnUnlink.Name = "btnUnlink";
            this.btnUnlink.Size = new System.Drawing.Size(154, 23);
            this.btnUnlink.TabIndex = 1;
            this.btnUnlink.Text = "Unlink this computer...";
            this.btnUnlink.UseVisualStyleBackColor = true;
            this.btnUnlink.Click += new System.EventHandler(this.OnUnlinkButtonClick);
            // 
            // lblState
            // 
            this.lblState.BackColor = System.Drawing.Color.Transparent;
            this.lblState.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblState.Location = new System.Drawing.Point(17, 21);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(328, 46);
            this.lblState.TabIndex = 0;
            //
            // versionLabel
            //
            this.versionLabel.AutoSize = true;
            this.versionLabel.Enabled = false;
            this.versionLabel.Location = new System.Drawing.Point(17, 51);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(114, 13);
            this.versionLabel.TabIndex = 2;
            this.versionLabel.Text = "SkyPath v{0} installed.";
            // 
            // Account
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.PageTab;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "Account";
            this.Size = new System.Drawing.Size(380, 268);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnUnlink;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.Label versionLabel;
    }
}
