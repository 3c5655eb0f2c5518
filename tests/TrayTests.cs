using BelveVo.Controller;
using BelveVo.Controller.Settings;
using BelveVo.Controller.Events;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.SyncService;
using BelveVo.Database;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Texts = SkyPath.Properties.Resources;

namespace SkyPath.Tests
{
    /// <summary>
    /// The tray menu's jobs: the program's context runs on its own UI thread as Program runs it,
    /// signed in to the SynoRia stand-in, and its menu items are clicked. Folders and pages go to
    /// the opener stand-in (stubs/bin/xdg-open), which writes them to a log.
    /// </summary>
    [Collection("Program")]
    public class TrayTests : RunningProgram
    {
        public TrayTests(ProgramFixture fixture) : base(fixture) { }

        [Fact]
        public void FolderSiteHelpAndFeedbackGoToTheOpener()
        {
            Assert.Equal(_fixture.SyncFolder, Open(Texts.TrayItem_OpenFolder));
            Assert.NotNull(Services.ImageService.GetUserWebSiteUrl());
            Assert.Equal(Services.ImageService.GetUserWebSiteUrl(), Open(Texts.TrayItem_LaunchSite));
            Assert.Equal("http://synoria.us/content.php?page=help", Open(Texts.TrayItem_Help));
            Assert.Equal("http://synoria.us/content.php?page=email&q=customer", Open(Texts.TrayItem_LeaveFeedback));
        }

        [Fact]
        public void RecentFilesListTransfersNewestFirstAndOpenTheirFolder()
        {
            File.Copy(Image("up.jpg"), Path.Combine(_fixture.SyncFolder, "up.jpg"));
            Assert.True(Until(() => Uploaded("up.jpg")));
            var recent = Item(Texts.TrayItem_RecentFiles);
            Assert.True(Until(() => recent.MenuItems.Count == 2));
            Assert.Equal(new[] { "up.jpg", "Holiday/seed.jpg" }, recent.MenuItems.Cast<MenuItem>().Select(i => i.Text));
            Assert.Equal(Path.Combine(_fixture.SyncFolder, "Holiday"), Open(recent.MenuItems[1]));
        }

        [Fact]
        public void PauseHoldsNewFilesUntilResume()
        {
            var pause = Item(Texts.TrayItem_Pause);
            Click(pause);
            Assert.True(Services.SyncManager.IsStoped);
            Assert.Equal(Texts.TrayItem_Resume, pause.Text);
            Assert.False(Item(Texts.TrayIcon_SynchronizeNow).Enabled);

            File.Copy(Image("held.jpg"), Path.Combine(_fixture.SyncFolder, "held.jpg"));
            // Longer than the watcher's 5 second batch.
            Thread.Sleep(7000);
            Assert.Null(DB.FindImageByRelativePath("held.jpg", true));

            Click(pause);
            Assert.False(Services.SyncManager.IsStoped);
            Assert.Equal(Texts.TrayItem_Pause, pause.Text);
            Assert.True(Item(Texts.TrayIcon_SynchronizeNow).Enabled);
            Assert.True(Until(() => Uploaded("held.jpg")));
        }

        [Fact]
        public void SyncNowAsksTheServerAgain()
        {
            var states = new List<ImageServiceMediaState>();
            EventHandler<ImageServiceMediaStateEventArgs> record = (sender, e) => { lock (states) states.Add(e.Data); };
            Services.ImageService.OnMediaStateChanged += record;
            try
            {
                // Local changes held for their batch (the downloaded seed) put a refresh off.
                Assert.True(Until(() => !Services.FileManager.HoldsChanges));
                Click(Item(Texts.TrayIcon_SynchronizeNow));
                Assert.True(Until(() => { lock (states) return states.Contains(ImageServiceMediaState.MediaListSync); }));
                Assert.True(Until(() => Services.ImageService.MediaState == ImageServiceMediaState.Syncronized));
            }
            finally
            {
                Services.ImageService.OnMediaStateChanged -= record;
            }
        }

        [Fact]
        public void PreferencesOpenOnce()
        {
            var preferences = Item(Texts.TrayItem_Preferences);
            // The dialog is modal: the clicks are posted, not waited for.
            _window.BeginInvoke((MethodInvoker)preferences.PerformClick);
            Assert.True(Until(() => Dialogs().Length == 1));
            _window.BeginInvoke((MethodInvoker)preferences.PerformClick);
            UI(() => { }); // runs after the posted click
            Assert.Single(Dialogs());
            _window.Invoke((MethodInvoker)Dialogs()[0].Close);
            Assert.True(Until(() => Dialogs().Length == 0));
        }

        /// <summary>
        /// Also while the preferences dialog is open (the tray menu still answers then).
        /// </summary>
        [Fact]
        public void ExitStopsSyncAndEndsTheProgram()
        {
            _window.BeginInvoke((MethodInvoker)Item(Texts.TrayItem_Preferences).PerformClick);
            Assert.True(Until(() => Dialogs().Length == 1));
            Click(Item(Texts.TrayItem_Exit));
            Assert.True(_ui.Join(30000));
            Assert.True(Services.SyncManager.IsStoped);
            Assert.False(Services.FileManager.IsEnabled);
            // Program then releases the services; a later state change does not reach the sync.
            Services.Release();
            Services.ImageService.SetSynchronizedStatus();
        }

        private void Click(MenuItem item)
        {
            UI(item.PerformClick);
        }

        /// <summary>
        /// Clicks the item and returns what the opener was asked to open.
        /// </summary>
        private string Open(string text)
        {
            return Open(Item(text));
        }

        private string Open(MenuItem item)
        {
            var before = Opened().Length;
            Click(item);
            Assert.True(Until(() => Opened().Length == before + 1));
            return Opened().Last();
        }

        private string[] Opened()
        {
            return File.Exists(_opened) ? File.ReadAllLines(_opened) : new string[0];
        }

        private static Form[] Dialogs()
        {
            return Application.OpenForms.OfType<BelveVo.View.Preferences.Preferences>().ToArray<Form>();
        }

        private static bool Uploaded(string name)
        {
            var row = DB.FindImageByRelativePath(name, true);
            return row != null && !row.IsMediaIDNull();
        }
    }
}
