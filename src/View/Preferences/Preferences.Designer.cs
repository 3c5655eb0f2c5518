namespace BelveVo.View.Preferences
{
    partial class Preferences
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Preferences));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.PrefLayout = new System.Windows.Forms.TableLayoutPanel();
            this.toolBar = new System.Windows.Forms.ToolStrip();
            this.toolAccount = new System.Windows.Forms.ToolStripButton();
            this.toolBandwidth = new System.Windows.Forms.ToolStripButton();
            this.toolAdvanced = new System.Windows.Forms.ToolStripButton();
            this.labelLine = new System.Windows.Forms.Label();
            this.tabAccount = new BelveVo.View.Preferences.Account();
            this.tabAdvanced = new BelveVo.View.Preferences.Advanced();
            this.tabBandwidth = new BelveVo.View.Preferences.Bandwidth();
            this.PrefLayout.SuspendLayout();
            this.toolBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.Click += new System.EventHandler(this.OnApplyButtonClick);
            // 
            // PrefLayout
            // 
            resources.ApplyResources(this.PrefLayout, "PrefLayout");
            this.PrefLayout.Controls.Add(this.btnApply, 3, 5);
            this.PrefLayout.Controls.Add(this.btnCancel, 2, 5);
            this.PrefLayout.Controls.Add(this.btnOK, 1, 5);
            this.PrefLayout.Controls.Add(this.toolBar, 0, 0);
            this.PrefLayout.Controls.Add(this.labelLine, 0, 1);
            this.PrefLayout.Controls.Add(this.tabAccount, 0, 2);
            this.PrefLayout.Controls.Add(this.tabAdvanced, 0, 3);
            this.PrefLayout.Controls.Add(this.tabBandwidth, 0, 4);
            this.PrefLayout.Name = "PrefLayout";
            // 
            // toolBar
            // 
            this.toolBar.BackColor = System.Drawing.Color.White;
            this.PrefLayout.SetColumnSpan(this.toolBar, 4);
            resources.ApplyResources(this.toolBar, "toolBar");
            this.toolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolBar.ImageScalingSize = new System.Drawing.Size(36, 36);
            this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolAccount,
            this.toolBandwidth,
            this.toolAdvanced});
            this.toolBar.Name = "toolBar";
            // 
            // toolAccount
            // 
            this.toolAccount.Checked = true;
            this.toolAccount.CheckOnClick = true;
            this.toolAccount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolAccount.Image = global::SkyPath.Properties.Resources.account;
            resources.ApplyResources(this.toolAccount, "toolAccount");
            this.toolAccount.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.toolAccount.Name = "toolAccount";
            this.toolAccount.Click += new System.EventHandler(OnToolStripButtonClick);
            // 
            // toolBandwidth
            // 
            this.toolBandwidth.CheckOnClick = true;
            this.toolBandwidth.Image = global::SkyPath.Properties.Resources.bandwidth;
            resources.ApplyResources(this.toolBandwidth, "toolBandwidth");
            this.toolBandwidth.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.toolBandwidth.Name = "toolBandwidth";
            this.toolBandwidth.Click += new System.EventHandler(OnToolStripButtonClick);
            // 
            // toolAdvanced
            // 
            this.toolAdvanced.Image = global::SkyPath.Properties.Resources.settings;
            resources.ApplyResources(this.toolAdvanced, "toolAdvanced");
            this.toolAdvanced.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.toolAdvanced.Name = "toolAdvanced";
            this.toolAdvanced.Click += new System.EventHandler(OnToolStripButtonClick);
            // 
            // labelLine
            // 
            this.labelLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PrefLayout.SetColumnSpan(this.labelLine, 4);
            resources.ApplyResources(this.labelLine, "labelLine");
            this.labelLine.Name = "labelLine";
            // 
            // tabAccount
            // 
            this.tabAccount.AccessibleRole = System.Windows.Forms.AccessibleRole.PageTab;
            this.PrefLayout.SetColumnSpan(this.tabAccount, 4);
            this.tabAccount.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.toolAccount, "Checked", true));
            resources.ApplyResources(this.tabAccount, "tabAccount");
            this.tabAccount.Name = "tabAccount";
            // 
            // tabAdvanced
            // 
            this.PrefLayout.SetColumnSpan(this.tabAdvanced, 4);
            this.tabAdvanced.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.toolAdvanced, "Checked", true));
            resources.ApplyResources(this.tabAdvanced, "tabAdvanced");
            this.tabAdvanced.Name = "tabAdvanced";
            // 
            // tabBandwidth
            // 
            this.PrefLayout.SetColumnSpan(this.tabBandwidth, 4);
            this.tabBandwidth.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.toolBandwidth, "Checked", true));
            resources.ApplyResources(this.tabBandwidth, "tabBandwidth");
            this.tabBandwidth.Name = "tabBandwidth";
            // 
            // Preferences
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.PrefLayout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Preferences";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnPreferencesClosing);
            this.Load += new System.EventHandler(OnPreferencesLoad);
            this.PrefLayout.ResumeLayout(false);
            this.PrefLayout.PerformLayout();
            this.toolBar.ResumeLayout(false);
            this.toolBar.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.TableLayoutPanel PrefLayout;
        private System.Windows.Forms.ToolStrip toolBar;
        private System.Windows.Forms.ToolStripButton toolAccount;
        private System.Windows.Forms.ToolStripButton toolBandwidth;
        private System.Windows.Forms.ToolStripButton toolAdvanced;
        private System.Windows.Forms.Label labelLine;
        private Account tabAccount;
        private Bandwidth tabBandwidth;
        private Advanced tabAdvanced;
    }
}
