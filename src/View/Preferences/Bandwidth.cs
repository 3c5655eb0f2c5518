/*
 * Preferences page that shows and edits the download and upload rate limits. LoadPage and Cancel
 * copy the stored preferences into the controls, while Save and Apply write the controls back. Any
 * radio button or text change raises SettingsChanged. This includes changes made inside
 * ReadBandwidthPage, because setting Checked or Text from code runs the same handlers when the
 * value actually changes. The upload auto-limit option is disabled in the designer and is never
 * read or written here.
 */
using BelveVo.Controller.Events;
using BelveVo.Controller.Settings;
using System;
using System.Windows.Forms;

namespace BelveVo.View.Preferences
{
    public partial class Bandwidth : UserControl, IPreferencesPage
    {
        #region Events

        public event EventHandler SettingsChanged;

        #endregion

        public Bandwidth()
        {
            InitializeComponent();
        }

        #region IPreferencesPage

        #region Methods

        public void LoadPage()
        {
            ReadBandwidthPage();
        }
        public void Save()
        {
            SaveBandwidthPage();
        }

        public void Apply()
        {
            SaveBandwidthPage();
        }

        public void Cancel()
        {
            ReadBandwidthPage();
        }

        #endregion

        #endregion

        #region Settings Setter

        private void ReadBandwidthPage()
        {
            // Both buttons of each pair are set explicitly, so the pair matches the stored flag
            // whichever one was checked before.
            rdoDownloadLimit.Checked = BelveVo.Controller.Settings.Preferences.IsDownloadBandwidthLimited;
            rdoDownloadUnlimit.Checked = !BelveVo.Controller.Settings.Preferences.IsDownloadBandwidthLimited;
            // The number is shown even when limiting is off; the text box is only disabled,
            // through its binding to the Limit radio button's Checked.
            txtBoxDownloadLimit.Text = BelveVo.Controller.Settings.Preferences.DownloadBandwidth.ToString();
            rdoUploadLimit.Checked = BelveVo.Controller.Settings.Preferences.IsUploadBandwidthLimited;
            rdoUploadUnlimit.Checked = !BelveVo.Controller.Settings.Preferences.IsUploadBandwidthLimited;
            txtBoxUploadLimit.Text = BelveVo.Controller.Settings.Preferences.UploadBandwidth.ToString();
        }


        private void SaveBandwidthPage()
        {
            BelveVo.Controller.Settings.Preferences.IsDownloadBandwidthLimited = rdoDownloadLimit.Checked;
            // The number is stored even when "Don't limit" is checked. Text that isn't an integer,
            // including empty text, keeps the stored number.
            BelveVo.Controller.Settings.Preferences.DownloadBandwidth = txtBoxDownloadLimit.Text.toInt() ?? BelveVo.Controller.Settings.Preferences.DownloadBandwidth;

            // Only the Limit radio button decides the flag, so any other checked option saves as
            // not limited.
            BelveVo.Controller.Settings.Preferences.IsUploadBandwidthLimited = rdoUploadLimit.Checked;
            BelveVo.Controller.Settings.Preferences.UploadBandwidth = txtBoxUploadLimit.Text.toInt() ?? BelveVo.Controller.Settings.Preferences.UploadBandwidth;
        }

        #endregion

        #region Gui events

        private void OnCommonRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            EventFire.Fire(this, SettingsChanged);
        }
         
        private void OnCommonEditBoxTextChanged(object sender, EventArgs e)
        {
            EventFire.Fire(this, SettingsChanged);
        }

        #endregion
    }
}
