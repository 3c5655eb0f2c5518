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
    public class TrayTests : IDisposable
    {
        private readonly ProgramFixture _fixture;
        private readonly SynoRiaStub _server;
        private readonly string _opened;
        private readonly Thread _ui;
        private SkyPathApplicationContext _context;
        private Form _window;

        public TrayTests(ProgramFixture fixture)
        {
            _fixture = fixture;
            // What earlier runs leave: a stopped sync, a session, records and files.
            typeof(SyncManager).GetProperty("IsStoped").SetValue(Services.SyncManager, false);
            Services.ImageService.Reset();
            Services.ImageService.Logout();
            Preferences.UserName = "demo";
            Preferences.Password = "demo";
            DB.DropDB();
            Directory.Delete(fixture.SyncFolder, true);
            Directory.CreateDirectory(fixture.SyncFolder);
            Services.FileManager.Folder = fixture.SyncFolder;

            var root = new DirectoryInfo(Path.GetDirectoryName(typeof(TrayTests).Assembly.Location));
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs"))) root = root.Parent;
            var bin = Path.Combine(root.FullName, "stubs", "bin");
            var path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(bin)) Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            _opened = Path.Combine(fixture.Home, "opened" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SKYPATH_OPENED", _opened);

            var seed = Image("seed.jpg");
            _server = new SynoRiaStub("--user demo:demo", "--seed-image \"demo:" + seed + ":Holiday\"");

            var made = new ManualResetEventSlim();
            _ui = new Thread(() =>
            {
                _window = new Form();
                IntPtr handle = _window.Handle;
                _context = new SkyPathApplicationContext();
                Program.ApplicationProperties.AppContext = _context;
                made.Set();
                Application.Run(_context);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.IsBackground = true;
            _ui.Start();
            made.Wait();
            // Mono posts a thread's quit to the hidden window of the first thread that used
            // WinForms unless the context has a main form: this thread's loop needs one to end.
            _window.Invoke((MethodInvoker)(() => _context.MainForm = _window));
            var synced = Until(() => Services.ImageService.MediaState == ImageServiceMediaState.Syncronized
                && File.Exists(Path.Combine(fixture.SyncFolder, "Holiday", "seed.jpg")));
            if (!synced) Dispose(); // xunit does not, when the constructor throws
            Assert.True(synced);
        }

        public void Dispose()
        {
            if (_ui.IsAlive)
            {
                _context.CloseApplication();
                _ui.Join(10000);
            }
            Program.ApplicationProperties.AppContext = null;
            _server.Dispose();
        }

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
            Thread.Sleep(500);
            Assert.Single(Dialogs());
            _window.Invoke((MethodInvoker)Dialogs()[0].Close);
            Assert.True(Until(() => Dialogs().Length == 0));
        }

        [Fact]
        public void ExitStopsSyncAndEndsTheProgram()
        {
            Click(Item(Texts.TrayItem_Exit));
            Assert.True(_ui.Join(10000));
            Assert.True(Services.SyncManager.IsStoped);
            Assert.False(Services.FileManager.IsEnabled);
        }

        private MenuItem Item(string text)
        {
            var menu = (ContextMenu)typeof(TrayIconManager).GetField("_contextMenu", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(_context.TrayIcon);
            return menu.MenuItems.Cast<MenuItem>().Single(i => i.Text == text);
        }

        private void Click(MenuItem item)
        {
            _window.Invoke((MethodInvoker)item.PerformClick);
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

        private string Image(string name)
        {
            var path = Path.Combine(_fixture.Home, name);
            using (var bitmap = new Bitmap(8, 8))
                bitmap.Save(path, ImageFormat.Jpeg);
            return path;
        }

        private static bool Until(Func<bool> done)
        {
            for (var i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }
    }
}
