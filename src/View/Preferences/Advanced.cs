/*
 * Fills the folder text box, auto-start check box and refresh-interval list from the stored
 * preferences, and writes them back on Save or Apply. Any edit to these controls raises
 * SettingsChanged through EventFire. Saving a changed folder asks for confirmation, stops syncing,
 * moves the folder through FileManager and then calls SyncManager.PauseResume. A changed interval
 * is stored and passed on to SyncManager. The Move button only picks and checks a destination; the
 * move itself waits for Save or Apply.
 */
using System;
using System.Windows.Forms;
using BelveVo.Controller.Events;
using static BelveVo.Controller.Services;
using BelveVo.Controller.Settings;
using System.IO;
using SkyPath.Properties;

namespace BelveVo.View.Preferences
{
    using SettingsPreferences = BelveVo.Controller.Settings.Preferences;

    public partial class Advanced : UserControl, IPreferencesPage
    {
        public Advanced()
        {
            InitializeComponent();
        }

        public event EventHandler SettingsChanged;

        public void LoadPage()
        {
            ReadAdvancedPage();
        }

        public void Save()
        {
            SaveAdvancedPage();
        }

        /// <summary>
        /// Does the same as Save, so the current control values are committed at once.
        /// </summary>
        public void Apply()
        {
            SaveAdvancedPage();
        }

        /// <summary>
        /// Discards edits by reloading the stored values, which also rebuilds the interval list.
        /// </summary>
        public void Cancel()
        {
            ReadAdvancedPage();
        }
        private void ReadAdvancedPage()
        {
            txtBoxFolderLocation.Text = SettingsPreferences.Folder;

            chkAutoStart.Checked = SettingsPreferences.AutoRun;
            #region Refresh interval
            // Clearing first keeps repeated loads, such as LoadPage followed by Cancel, from
            // duplicating entries; Interval values are in seconds.
            cmbBoxRefreshInterval.Items.Clear();
            cmbBoxRefreshInterval.Items.Add(new CmbItem { Interval = 180, Text = Resources.Advanced_3_minutes});         //3 minutes = 60 seconds * 3
            cmbBoxRefreshInterval.Items.Add(new CmbItem { Interval = 300, Text = Resources.Advanced_5_minutes});         //5 minutes = 60 seconds * 5
            cmbBoxRefreshInterval.Items.Add(new CmbItem { Interval = 600, Text = Resources.Advanced_10_minutes});        //10 minutes = 60 seconds * 10
            cmbBoxRefreshInterval.Items.Add(new CmbItem { Interval = 1800, Text = Resources.Advanced_30_minutes });       //30 minutes = 60 seconds * 30
            cmbBoxRefreshInterval.Items.Add(new CmbItem { Interval = 3600, Text = Resources.Advanced_1_hour });           //1 hour = 60 seconds * 60
            cmbBoxRefreshInterval.Items.Add(new CmbItem { Interval = 18000, Text = Resources.Advanced_5_hours });         //5 hours = 60 seconds * 60 * 5
            cmbBoxRefreshInterval.Items.Add(new CmbItem { Interval = 36000, Text = Resources.Advanced_10_hours });         //10 hours = 60 seconds * 60 * 10
            cmbBoxRefreshInterval.Items.Add(new CmbItem { Interval = 86400, Text = Resources.Advanced_1_day });         //1 day = 86400 seconds
            // Setting Text, Checked and SelectedIndex here can trigger the wired handlers, so
            // SettingsChanged may be raised during a load too.
            cmbBoxRefreshInterval.SelectedIndex = GetCmbIndex();
            #endregion
        }

        /// <summary>
        /// Searches for the entry whose Interval equals the stored RefreshInterval; an unlisted
        /// value such as 120 falls back to index 0 (180), and the next save then stores 180.
        /// </summary>
        private int GetCmbIndex()
        {
            foreach (CmbItem item in cmbBoxRefreshInterval.Items)
            {
                if (item.Interval == SettingsPreferences.RefreshInterval)
                    return cmbBoxRefreshInterval.Items.IndexOf(item);
            }
            return 0;
        }

        private void SaveAdvancedPage()
        {
            //Folder change
            var newFolder = txtBoxFolderLocation.Text;
            bool isMoved = false;
            // An empty text box leaves the folder unchanged.
            if (!String.IsNullOrEmpty(newFolder))
            {
                // The comparison ignores case, so differently cased spellings of the same path do
                // not count as a move.
                if (!newFolder.Equals(SettingsPreferences.Folder, StringComparison.CurrentCultureIgnoreCase))
                {
                    if(MessageBox.Show("This will move SkyPath folder and all the files inside from its current location to "+newFolder, "Please confirm", MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        isMoved = true;
                        // Syncing is stopped before the files are moved.
                        SyncManager.SyncStop();
                        if (!FileManager.MoveFolder(newFolder)) {
                            // On a failed move, the text box reverts to the stored folder.
                            txtBoxFolderLocation.Text = SettingsPreferences.Folder;
                        }
                    }
                }
            }
            //Auto start
            SettingsPreferences.AutoRun = chkAutoStart.Checked;
            // Runs after any confirmed move attempt, even one that failed.
            if (isMoved)
                SyncManager.PauseResume();

            //refresh interval
            #region Refresh interval
            if (((CmbItem)cmbBoxRefreshInterval.SelectedItem).Interval != SettingsPreferences.RefreshInterval)
            {
                // Only a changed value is stored and passed to SyncManager.
                SettingsPreferences.RefreshInterval = ((CmbItem)cmbBoxRefreshInterval.SelectedItem).Interval;
                SyncManager.ChangeRecurringRefreshInterval();
            }
            #endregion
        }

        /// <summary>
        /// ToString returns Text, so the combo box shows the label while Interval holds seconds.
        /// </summary>
        public struct CmbItem
        {
            public string Text;
            public int Interval;
            public override string ToString()
            {
                return this.Text;
            }
        }

        /// <summary>
        /// Shared by the text box, check box and combo box so any edit reports a change.
        /// </summary>
        private void OnCommonCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            EventFire.Fire(this, SettingsChanged);
        }

        /// <summary>
        /// A non-empty choice is rejected if it is already named SkyPath; otherwise a SkyPath
        /// subfolder inside it is proposed and rejected if that subfolder exists and is non-empty.
        /// Choosing a non-empty "Data" folder yields "Data\SkyPath".
        /// </summary>
        private void btnMove_Click(object sender, EventArgs e)
        {
            folderBrowserDialog.SelectedPath = txtBoxFolderLocation.Text;
            if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
                return;
            bool valid = true;
            string folder = folderBrowserDialog.SelectedPath;
            if (Directory.Exists(folder) && new DirectoryInfo(folder).GetFileSystemInfos().Length>0)
            {
                if (Path.GetFileName(folder) == "SkyPath") {
                    valid = false;
                } else {
                    folder = Path.Combine(folder, "SkyPath");
                    if (Directory.Exists(folder) && new DirectoryInfo(folder).GetFileSystemInfos().Length > 0) {
                        valid = false;
                    }
                }
            }
            if (valid)
            {
                // Only the text box changes here, and its TextChanged handler raises
                // SettingsChanged.
                txtBoxFolderLocation.Text = folder;
            }
            else
            {
                MessageBox.Show("Folder is not empty. Please select empty destination folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
