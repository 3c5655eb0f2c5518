/*
 * Shows a dialog when the sync folder is missing and lets the user quit, recreate the folder at
 * its configured location, or pick another one. Both recovery paths set up the folder, re-enable
 * the file manager, drop the database and call PauseResume on the sync manager. They then clear
 * preparingToCloseApp so that closing the form leaves the application running. Quit, or closing
 * the window any other way, leaves the flag set and ends the app.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BelveVo.Controller.FileSystem;
using static BelveVo.Controller.Program;
using static BelveVo.Controller.Services;

namespace BelveVo.View
{
    public partial class BelveVoFolderMissing : Form
    {
        public BelveVoFolderMissing()
        {
            InitializeComponent();

            // The label's resource text is a format string, and the folder location fills its
            // placeholder.
            belveVoLocation.Text = string.Format(belveVoLocation.Text, FileSystemManager.GetFolderLocation());
            
            pictureBox2.Left = Width/2 - pictureBox2.Width/2;
            pictureBox3.Left = Width/2 - pictureBox3.Width/2;
            FileManager.FolderIsMissing = true;
        }

        /// <summary>
        /// Starts true, so any close other than a completed recovery ends the application in
        /// OnClosed.
        /// </summary>
        bool preparingToCloseApp = true;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            BringToFront();
            Activate();
            Focus();
            CenterToScreen();
        }

        private void QuitButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        private void RecreateButtonClick(object sender, EventArgs e)
        {
            Directory.CreateDirectory(FileSystemManager.GetFolderLocation());
            FileSystemManager.SetupFolder();
            FileManager.IsEnabled = true;
            Database.DB.DropDB();
            SyncManager.PauseResume();

            preparingToCloseApp = false;
            FileManager.FolderIsMissing = false;
            Close();
        }

        private void OtherButtonClick(object sender, EventArgs e)
        {
            // The folder browser runs on its own STA thread, because the shell dialog needs one,
            // and Join blocks the UI thread until the dialog returns. On cancel the flag stays
            // true, so the Close below shuts the application down.
            var thread = new Thread(() =>
            {
                var fbd = new FolderBrowserDialog() {ShowNewFolderButton = true, SelectedPath = FileSystemManager.GetFolderLocation()};
                if (fbd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                FileManager.Folder = fbd.SelectedPath;

                FileSystemManager.SetupFolder();
                FileManager.IsEnabled = true;
                Database.DB.DropDB();
                SyncManager.PauseResume();

                preparingToCloseApp = false;
                FileManager.FolderIsMissing = false;
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            if (preparingToCloseApp)
            {
                ApplicationProperties.AppContext.CloseApplication();
            }
        }
    }
}
