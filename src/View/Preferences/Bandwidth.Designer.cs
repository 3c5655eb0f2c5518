namespace BelveVo.View.Preferences
{
    partial class Bandwidth
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Composants Windows Form

        private void InitializeComponent()
        {
            this.groupUploadRate = new System.Windows.Forms.GroupBox();
            this.rdoUploadAutoLimit = new System.Windows.Forms.RadioButton();
            this.lblUploadLimit = new System.Windows.Forms.Label();
            this.rdoUploadLimit = new System.Windows.Forms.RadioButton();
            this.rdoUploadUnlimit = new System.Windows.Forms.RadioButton();
            this.txtBoxUploadLimit = new System.Windows.Forms.TextBox();
            this.groupDownloadRate = new System.Windows.Forms.GroupBox();
            this.lblDownloadLimit = new System.Windows.Forms.Label();
            this.rdoDownloadLimit = new System.Windows.Forms.RadioButton();
            this.txtBoxDownloadLimit = new System.Windows.Forms.TextBox();
            this.rdoDownloadUnlimit = new System.Windows.Forms.RadioButton();
            this.groupUploadRate.SuspendLayout();
            this.groupDownloadRate.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupUploadRate
            // 
            this.groupUploadRate.Controls.Add(this.rdoUploadAutoLimit);
            this.groupUploadRate.Controls.Add(this.lblUploadLimit);
            this.groupUploadRate.Controls.Add(this.rdoUploadUnlimit);
            this.groupUploadRate.Controls.Add(this.txtBoxUploadLimit);
            this.groupUploadRate.Controls.Add(this.rdoUploadLimit);
            this.groupUploadRate.Location = new System.Drawing.Point(10, 113);
            this.groupUploadRate.Name = "groupUploadRate";
            this.groupUploadRate.Size = new System.Drawing.Size(360, 105);
            this.groupUploadRate.TabIndex = 1;
            this.groupUploadRate.TabStop = false;
            this.groupUploadRate.Text = "Upload rate";
            // 
            // rdoUploadAutoLimit
            // 
            this.rdoUploadAutoLimit.AutoSize = true;
            this.rdoUploadAutoLimit.Enabled = false;
            this.rdoUploadAutoLimit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdoUploadAutoLimit.Location = new System.Drawing.Point(18, 49);
            this.rdoUploadAutoLimit.Name = "rdoUploadAutoLimit";
            this.rdoUploadAutoLimit.Size = new System.Drawing.Size(110, 17);
            this.rdoUploadAutoLimit.TabIndex = 1;
            this.rdoUploadAutoLimit.Text = "Limit automatically";
            this.rdoUploadAutoLimit.UseVisualStyleBackColor = true;
            this.rdoUploadAutoLimit.CheckedChanged += new System.EventHandler(this.OnCommonRadioButtonCheckedChanged);
            // 
            // lblUploadLimit
            // 
            this.lblUploadLimit.AutoSize = true;
            this.lblUploadLimit.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.rdoUploadLimit, "Checked", true));
            this.lblUploadLimit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblUploadLimit.Location = new System.Drawing.Point(144, 76);
            this.lblUploadLimit.Name = "lblUploadLimit";
            this.lblUploadLimit.Size = new System.Drawing.Size(30, 13);
            this.lblUploadLimit.TabIndex = 4;
            this.lblUploadLimit.Text = "kB/s";
            // 
            // rdoUploadLimit
            // 
            this.rdoUploadLimit.AutoSize = true;
            this.rdoUploadLimit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdoUploadLimit.Location = new System.Drawing.Point(18, 72);
            this.rdoUploadLimit.Name = "rdoUploadLimit";
            this.rdoUploadLimit.Size = new System.Drawing.Size(61, 17);
            this.rdoUploadLimit.TabIndex = 2;
            this.rdoUploadLimit.Text = "Limit to:";
            this.rdoUploadLimit.UseVisualStyleBackColor = true;
            this.rdoUploadLimit.CheckedChanged += new System.EventHandler(this.OnCommonRadioButtonCheckedChanged);
            // 
            // rdoUploadUnlimit
            // 
            this.rdoUploadUnlimit.AutoSize = true;
            this.rdoUploadUnlimit.Checked = true;
            this.rdoUploadUnlimit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdoUploadUnlimit.Location = new System.Drawing.Point(18, 27);
            this.rdoUploadUnlimit.Name = "rdoUploadUnlimit";
            this.rdoUploadUnlimit.Size = new System.Drawing.Size(70, 17);
            this.rdoUploadUnlimit.TabIndex = 0;
            this.rdoUploadUnlimit.TabStop = true;
            this.rdoUploadUnlimit.Text = "Don't limit";
            this.rdoUploadUnlimit.UseVisualStyleBackColor = true;
            this.rdoUploadUnlimit.CheckedChanged += new System.EventHandler(this.OnCommonRadioButtonCheckedChanged);
            // 
            // txtBoxUploadLimit
            // 
            this.txtBoxUploadLimit.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.rdoUploadLimit, "Checked", true));
            this.txtBoxUploadLimit.Location = new System.Drawing.Point(94, 71);
            this.txtBoxUploadLimit.Name = "txtBoxUploadLimit";
            this.txtBoxUploadLimit.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.txtBoxUploadLimit.Size = new System.Drawing.Size(50, 20);
            this.txtBoxUploadLimit.TabIndex = 3;
            this.txtBoxUploadLimit.Text = "50";
            this.txtBoxUploadLimit.TextChanged += new System.EventHandler(this.OnCommonEditBoxTextChanged);
            // 
            // groupDownloadRate
            // 
            this.groupDownloadRate.Controls.Add(this.lblDownloadLimit);
            this.groupDownloadRate.Controls.Add(this.txtBoxDownloadLimit);
            this.groupDownloadRate.Controls.Add(this.rdoDownloadLimit);
            this.groupDownloadRate.Controls.Add(this.rdoDownloadUnlimit);
            this.groupDownloadRate.Location = new System.Drawing.Point(10, 14);
            this.groupDownloadRate.Name = "groupDownloadRate";
            this.groupDownloadRate.Size = new System.Drawing.Size(360, 86);
            this.groupDownloadRate.TabIndex = 0;
            this.groupDownloadRate.TabStop = false;
            this.groupDownloadRate.Text = "Download rate";
            // 
            // lblDownloadLimit
            // 
            this.lblDownloadLimit.AutoSize = true;
            this.lblDownloadLimit.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.rdoDownloadLimit, "Checked", true));
            this.lblDownloadLimit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblDownloadLimit.Location = new System.Drawing.Point(144, 51);
            this.lblDownloadLimit.Name = "lblDownloadLimit";
            this.lblDownloadLimit.Size = new System.Drawing.Size(30, 13);
            this.lblDownloadLimit.TabIndex = 3;
            this.lblDownloadLimit.Text = "kB/s";
            // 
            // rdoDownloadLimit
            // 
            this.rdoDownloadLimit.AutoSize = true;
            this.rdoDownloadLimit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdoDownloadLimit.Location = new System.Drawing.Point(18, 47);
            this.rdoDownloadLimit.Name = "rdoDownloadLimit";
            this.rdoDownloadLimit.Size = new System.Drawing.Size(61, 17);
            this.rdoDownloadLimit.TabIndex = 1;
            this.rdoDownloadLimit.Text = "Limit to:";
            this.rdoDownloadLimit.UseVisualStyleBackColor = true;
            this.rdoDownloadLimit.CheckedChanged += new System.EventHandler(this.OnCommonRadioButtonCheckedChanged);
            // 
            // txtBoxDownloadLimit
            // 
            this.txtBoxDownloadLimit.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.rdoDownloadLimit, "Checked", true));
            this.txtBoxDownloadLimit.Location = new System.Drawing.Point(94, 46);
            this.txtBoxDownloadLimit.Name = "txtBoxDownloadLimit";
            this.txtBoxDownloadLimit.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.txtBoxDownloadLimit.Size = new System.Drawing.Size(50, 20);
            this.txtBoxDownloadLimit.TabIndex = 2;
            this.txtBoxDownloadLimit.Text = "50";
            this.txtBoxDownloadLimit.TextChanged += new System.EventHandler(this.OnCommonEditBoxTextChanged);
            // 
            // rdoDownloadUnlimit
            // 
            this.rdoDownloadUnlimit.AutoSize = true;
            this.rdoDownloadUnlimit.Checked = true;
            this.rdoDownloadUnlimit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdoDownloadUnlimit.Location = new System.Drawing.Point(18, 23);
            this.rdoDownloadUnlimit.Name = "rdoDownloadUnlimit";
            this.rdoDownloadUnlimit.Size = new System.Drawing.Size(70, 17);
            this.rdoDownloadUnlimit.TabIndex = 0;
            this.rdoDownloadUnlimit.TabStop = true;
            this.rdoDownloadUnlimit.Text = "Don't limit";
            this.rdoDownloadUnlimit.UseVisualStyleBackColor = true;
            this.rdoDownloadUnlimit.CheckedChanged += new System.EventHandler(this.OnCommonRadioButtonCheckedChanged);
            // 
            // Bandwidth
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupUploadRate);
            this.Controls.Add(this.groupDownloadRate);
            this.Name = "Bandwidth";
            this.Size = new System.Drawing.Size(380, 268);
            this.groupUploadRate.ResumeLayout(false);
            this.groupUploadRate.PerformLayout();
            this.groupDownloadRate.ResumeLayout(false);
            this.groupDownloadRate.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupUploadRate;
        private System.Windows.Forms.RadioButton rdoUploadAutoLimit;
        private System.Windows.Forms.Label lblUploadLimit;
        private System.Windows.Forms.RadioButton rdoUploadLimit;
        private System.Windows.Forms.RadioButton rdoUploadUnlimit;
        private System.Windows.Forms.TextBox txtBoxUploadLimit;
        private System.Windows.Forms.GroupBox groupDownloadRate;
        private System.Windows.Forms.Label lblDownloadLimit;
        private System.Windows.Forms.RadioButton rdoDownloadLimit;
        private System.Windows.Forms.TextBox txtBoxDownloadLimit;
        private System.Windows.Forms.RadioButton rdoDownloadUnlimit;

        #endregion
    }
}
