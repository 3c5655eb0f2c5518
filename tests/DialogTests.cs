/*
 * Drives the preferences dialog, the folder-missing dialog and the new-version notice through
 * their private controls and handlers, which Get<T> reaches by reflection, then checks what each
 * one changed in the shared Settings, the registry Run key, the SyncManager timer, the file
 * manager and the database. Dialogs that appear on their own are awaited by polling loops. Pump
 * processes window messages on the test thread so the notice can show. The last test times
 * BwLimitedStream with Time to check the upload limit. Each test puts back the settings it turned
 * on, because every test shares the services held by ProgramFixture.
 */
using BelveVo.Controller;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.SynoRiaService.Requests;
using BelveVo.Database;
using BelveVo.View;
using BelveVo.View.Preferences;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using PreferencesForm = BelveVo.View.Preferences.Preferences;
using Settings = BelveVo.Controller.Settings.Preferences;

namespace SkyPath.Tests
{
    /// <summary>
    /// The preferences, folder-missing and new-version dialogs doing their jobs, driven through
    /// their own controls, and the bandwidth limit.
    /// </summary>
    [Collection("Program")]
    public class DialogTests
    {
        /// <summary>
        /// Per-user autostart entries live under this key; the tests read the value named by
        /// Application.ProductName to see what the AutoRun setting did.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private readonly ProgramFixture _fixture;

        public DialogTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void PreferencesSaveOnApplyAndOkAndKeepStoredValuesOnCancel()
        {
            // Known stored values go in first so that the form loads them and each control change
            // below is a real change that turns Apply on.
            Settings.IsUploadBandwidthLimited = false;
            Settings.UploadBandwidth = 50;
            Settings.RefreshInterval = 180;
            Settings.AutoRun = false;
            using (var form = new PreferencesForm())
            {
                form.Show();
                var apply = Get<Button>(form, "btnApply");
                Assert.False(apply.Enabled);
                var bandwidth = Get<Bandwidth>(form, "tabBandwidth");
                Get<RadioButton>(bandwidth, "rdoUploadLimit").Checked = true;
                Get<TextBox>(bandwidth, "txtBoxUploadLimit").Text = "20";
                var advanced = Get<Advanced>(form, "tabAdvanced");
                Get<CheckBox>(advanced, "chkAutoStart").Checked = true;
                // Index 1 is the 300-second interval, as asserted below; the sync timer then runs
                // in milliseconds, so 300 × 1000 = 300000.
                Get<ComboBox>(advanced, "cmbBoxRefreshInterval").SelectedIndex = 1;
                Assert.True(apply.Enabled);
                apply.PerformClick();

                // Saving turns Apply off again until the next change.
                Assert.False(apply.Enabled);
                Assert.True(Settings.IsUploadBandwidthLimited);
                Assert.Equal(20, Settings.UploadBandwidth);
                Assert.Equal(300, Settings.RefreshInterval);
                Assert.Equal(300000, Get<System.Timers.Timer>(Services.SyncManager, "_timer").Interval);
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(RunKey).GetValue(Application.ProductName));

                // A cleared limit box keeps the stored limit.
                Get<TextBox>(bandwidth, "txtBoxUploadLimit").Text = "";
                apply.PerformClick();
                Assert.Equal(20, Settings.UploadBandwidth);

                Get<TextBox>(bandwidth, "txtBoxUploadLimit").Text = "30";
                // Cancel drops the typed 30, so the stored limit stays 20, which the check after
                // the using block confirms.
                Get<Button>(form, "btnCancel").PerformClick();
            }
            Assert.Equal(20, Settings.UploadBandwidth);

            // A fresh form loads the saved values; unchecking autostart and pressing OK must both
            // save the setting and remove the Run value.
            using (var form = new PreferencesForm())
            {
                form.Show();
                Get<CheckBox>(Get<Advanced>(form, "tabAdvanced"), "chkAutoStart").Checked = false;
                Get<Button>(form, "btnOK").PerformClick();
            }
            Assert.False(Settings.AutoRun);
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue(Application.ProductName));
            // Turned off again so later tests do not run with a limited upload.
            Settings.IsUploadBandwidthLimited = false;
        }

        [Fact]
        public void UnlinkResetsTheServiceClearsTheRecordsAndSignsOut()
        {
            // The credentials and a record are set first so that the unlink can be seen to clear
            // each of them.
            Settings.UserName = "demo";
            Settings.Password = "demo";
            DB.InsertNewImageLocally("unlinked.jpg", 1);
            using (var form = new PreferencesForm())
            {
                form.Show();
                var account = Get<Account>(form, "tabAccount");
                // The handler is private, so it is invoked directly with a null sender instead of
                // clicking the button.
                typeof(Account).GetMethod("OnUnlinkButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(account, new object[] { null, EventArgs.Empty });
            }
            Assert.Null(Settings.UserName);
            Assert.Equal(ImageServiceState.NotConfigured, Services.ImageService.State);
            Assert.Equal(ImageServiceMediaState.NotSyncronized, Services.ImageService.MediaState);
            Assert.Null(DB.FindImageByRelativePath("unlinked.jpg", true));
        }

        [Fact]
        public void FolderMissingDialogRecreatesARemovedFolderAndResumesSync()
        {
            Services.ImageService.Logout();
            var folder = _fixture.SyncFolder;
            Directory.CreateDirectory(folder);
            Services.FileManager.Folder = folder;
            Services.FileManager.IsEnabled = true;
            // Deleting the folder while the manager is enabled is what should bring up the dialog;
            // nothing here opens it.
            Directory.Delete(folder, true);

            BelveVoFolderMissing dialog = null;
            // Checks every 50 ms, for up to 30 seconds, for an open and visible
            // BelveVoFolderMissing in Application.OpenForms.
            for (var until = DateTime.Now.AddSeconds(30); (dialog == null || !dialog.Visible) && DateTime.Now < until; Thread.Sleep(50))
                dialog = Application.OpenForms.OfType<BelveVoFolderMissing>().FirstOrDefault();
            Assert.NotNull(dialog);
            Assert.Contains(folder, Get<Label>(dialog, "belveVoLocation").Text);
            Assert.True(Services.SyncManager.IsStoped);

            // The click goes through Invoke because a control has to be used from the thread that
            // created it, which is the dialog's thread and not the test's.
            dialog.Invoke(new MethodInvoker(Get<Button>(dialog, "button3").PerformClick));
            // Waits for up to 30 seconds for FolderIsMissing to clear before checking that the
            // folder is back and that sync has resumed.
            for (var until = DateTime.Now.AddSeconds(30); Services.FileManager.FolderIsMissing && DateTime.Now < until; Thread.Sleep(50)) { }
            Assert.True(Directory.Exists(folder));
            Assert.True(Services.FileManager.IsEnabled);
            Assert.False(Services.SyncManager.IsStoped);
            Services.FileManager.IsEnabled = false;
        }

        [Fact]
        public void NewVersionNoticeShowsOnceForANewerVersion()
        {
            // Clearing the seen version makes any version the server reports count as new.
            Settings.UserSawUpgrade = null;
            var notice = Services.NewVersionAvailable;
            // Reading Handle creates the notice's window on this thread, whose messages Pump then
            // processes.
            var handle = notice.Handle;
            using (new SynoRiaStub("--user demo:demo", "--app-version 99.0"))
            {
                var userId = FirstSyncTests.Answer(new Login("demo", "demo")).UserId;
                FirstSyncTests.Answer(new MediaList(userId));
                Pump(() => notice.Visible);
                Assert.True(notice.Visible);
                Assert.Equal("99.0", Settings.UserSawUpgrade);
                notice.Hide();

                // A second media list reports the same 99.0, which is already recorded as seen, so
                // after a 1-second pump the notice must still be hidden.
                FirstSyncTests.Answer(new MediaList(userId));
                Pump(() => notice.Visible, 1000);
                Assert.False(notice.Visible);
            }
        }

        /// <summary>
        /// An upload stream is held to the set kB/s (50 kB cannot take less than a second at 50 kB/s);
        /// without the limit, and for downloads whose limit is off, it runs far faster.
        /// </summary>
        [Fact]
        public void BandwidthLimitHoldsUploadsToTheSetRate()
        {
            var data = new byte[50 * 1024];
            // The download limit is off, so the download timing is an unthrottled baseline.
            Settings.IsDownloadBandwidthLimited = false;
            Settings.IsUploadBandwidthLimited = true;
            Settings.UploadBandwidth = 50;
            var limited = Time(() => Upload(data));
            var download = Time(() => new BwLimitedStream(new MemoryStream(data), false, null).CopyTo(Stream.Null));
            Settings.IsUploadBandwidthLimited = false;
            var unlimited = Time(() => Upload(data));

            // At 50 kB/s, 50 kB takes 1000 ms; 950 leaves 50 ms of timer slack.
            Assert.True(limited >= 950, limited + " ms");
            // Both fast runs must take under a fifth of the limited time, so a limited run of 1000
            // ms allows each of them at most 199 ms.
            Assert.True(unlimited * 5 < limited && download * 5 < limited, limited + " " + unlimited + " " + download);
        }

        private static void Upload(byte[] data)
        {
            // Writes in pieces of _readBufferSize; Math.Min keeps the last piece to what remains,
            // so offset plus count never passes data.Length.
            using (var stream = new BwLimitedStream(new MemoryStream(), true, null))
                for (int offset = 0; offset < data.Length; offset += BwLimitedStream._readBufferSize)
                    stream.Write(data, offset, Math.Min(BwLimitedStream._readBufferSize, data.Length - offset));
        }

        private static long Time(Action action)
        {
            var watch = Stopwatch.StartNew();
            action();
            return watch.ElapsedMilliseconds;
        }

        private static void Pump(Func<bool> until, int milliseconds = 30000)
        {
            // Calls DoEvents every 10 ms until the condition holds or the time runs out; it never
            // fails on its own, so callers assert afterwards.
            for (var end = DateTime.Now.AddMilliseconds(milliseconds); !until() && DateTime.Now < end; Thread.Sleep(10))
                Application.DoEvents();
        }

        private static T Get<T>(object owner, string field)
        {
            // Reads a private instance field by its name; a name that does not exist makes
            // GetField return null and the call throw.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
