/*
 * Preferences page that shows whether the image service is linked and lets the user unlink this
 * computer. LoadPage subscribes to service status changes and redraws the label and button on each
 * change. The subscription is removed when the control is disposed. Save, Apply and Cancel do
 * nothing here.
 */
using System;
using System.Windows.Forms;
using BelveVo.Controller.Logger;
using BelveVo.Controller.Settings;
using static BelveVo.Controller.Services;
using BelveVo.Controller.Events;

namespace BelveVo.View.Preferences
{
    using Controller.SynoRiaService;
    using Database;

    public partial class Account : UserControl, IPreferencesPage
    {
        public event EventHandler SettingsChanged;

        public Account()
        {
            InitializeComponent();
            // The designer text carries a {0} placeholder, which is filled with the trimmed
            // version set in Program.
            versionLabel.Text = string.Format(versionLabel.Text, Controller.Program.ApplicationProperties.Version);
        }

        public void LoadPage()
        {
            ImageService.OnStatusChanged += OnImageServiceStateChanged;
            // Removing the handler on dispose keeps the service from calling into a control that
            // no longer exists.
            Disposed += (sender, e) => ImageService.OnStatusChanged -= OnImageServiceStateChanged;
            UpdateView();
        }

        public void Save()
        {
        }

        public void Apply()
        {
        }

        public void Cancel()
        {
        }

        private void OnUnlinkButtonClick(object sender, EventArgs e)
        {
            Form parent = FindForm();
            if (parent == null) return;

            // Setting OK before closing means the Preferences form's closing handler still saves
            // every page.
            parent.DialogResult = DialogResult.OK;
            parent.Close();

            // These calls run after the dialog has closed: the service is reset first, then the
            // database is dropped, then the user is logged out.
            ImageService.Reset();
            DB.DropDB();
            ImageService.Logout();
        }

        private void OnImageServiceStateChanged(object sender, ImageServiceStateEventArgs e)
        {
            // Status events may arrive on a non-UI thread, so Invoke moves the redraw onto the
            // control's own thread.
            if (InvokeRequired)
                Invoke(new MethodInvoker(UpdateView));
            else 
                UpdateView();
        }

        private void UpdateView()
        {
            // Only a connected state enables unlinking. A state not listed here leaves the label
            // and button as they were.
            switch (ImageService.State)
            {
                case ImageServiceState.NotConnected:
                    lblState.Text = "This computer is not linked to an account";
                    btnUnlink.Enabled = false;
                    break;
                case ImageServiceState.Connecting:
                    lblState.Text = "This computer is configured, but not connected yet";
                    btnUnlink.Enabled = false;
                    break;
                case ImageServiceState.Connected:
                    lblState.Text = string.Format("This computer is linked to {0}'s ({1}) Skypath account", 
                        ImageService.GetUserName(), Controller.Settings.Preferences.UserName);
                    btnUnlink.Enabled = true;
                    break;
            }
        }
    }
}
