/*
 * Starts the program's application context on its own STA thread behind a hidden Form, after
 * resetting the fixture, setting the demo credentials, putting stubs/bin first on PATH and
 * starting a SynoRiaStub that holds one image in Holiday. The constructor returns only once the
 * sync state is Syncronized and seed.jpg sits in the sync folder. Subclasses reach the live UI
 * through UI and UI<T>, find tray items by text, make small images and poll with Until. Dispose
 * closes the context if its thread still runs, clears the global AppContext, stops the server and
 * waits for the thread.
 */
using BelveVo.Controller;
using BelveVo.Controller.Settings;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.SyncService;
using BelveVo.Database;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SkyPath.Tests
{
    /// <summary>
    /// The program's context running on its own UI thread as Program runs it, signed in to the
    /// SynoRia stand-in (which holds Holiday/seed.jpg). Folders and pages go to the opener
    /// stand-in (stubs/bin/xdg-open), which writes them to a log.
    /// </summary>
    public abstract class RunningProgram : IDisposable
    {
        /// <summary>
        /// Flags for reflection into non-public instance members, such as the tray menu here and
        /// the uploader's fields in subclasses.
        /// </summary>
        protected const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        protected readonly ProgramFixture _fixture;
        protected readonly SynoRiaStub _server;
        protected readonly string _opened;
        protected readonly Thread _ui;
        protected SkyPathApplicationContext _context;
        protected Form _window;

        protected RunningProgram(ProgramFixture fixture)
        {
            _fixture = fixture;
            fixture.Reset();
            Preferences.UserName = "demo";
            Preferences.Password = "demo";

            var root = new DirectoryInfo(Path.GetDirectoryName(typeof(RunningProgram).Assembly.Location));
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs"))) root = root.Parent;
            var bin = Path.Combine(root.FullName, "stubs", "bin");
            var path = Environment.GetEnvironmentVariable("PATH");
            // The prefix check keeps repeated test setups from growing PATH, and the opener in bin
            // is found first.
            if (!path.StartsWith(bin)) Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            // Each instance gets its own log name; the "N" format gives 32 hex digits with no
            // hyphens, and the opener learns the name from SKYPATH_OPENED.
            _opened = Path.Combine(fixture.Home, "opened" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SKYPATH_OPENED", _opened);

            var seed = Image("seed.jpg");
            // The seed argument is quoted so that a path with spaces stays one value.
            _server = new SynoRiaStub("--user demo:demo", "--seed-image \"demo:" + seed + ":Holiday\"");

            // Set on the UI thread only after _window and _context are assigned, so they are ready
            // once Wait returns.
            var made = new ManualResetEventSlim();
            _ui = new Thread(() =>
            {
                _window = new Form();
                // Reading Handle creates the window on this thread, which Invoke from the test
                // thread needs.
                IntPtr handle = _window.Handle;
                _context = new SkyPathApplicationContext();
                Program.ApplicationProperties.AppContext = _context;
                made.Set();
                // Pumps messages until the context exits.
                Application.Run(_context);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            // A background thread keeps a loop that never ends from holding the test process open.
            _ui.IsBackground = true;
            _ui.Start();
            made.Wait();
            // Mono posts a thread's quit to the hidden window of the first thread that used
            // WinForms unless the context has a main form: this thread's loop needs one to end.
            _window.Invoke((MethodInvoker)(() => _context.MainForm = _window));
            // Until gives up after about 30 seconds.
            var synced = Until(() => Services.ImageService.MediaState == ImageServiceMediaState.Syncronized
                && File.Exists(Path.Combine(fixture.SyncFolder, "Holiday", "seed.jpg")));
            if (!synced) Dispose(); // xunit does not, when the constructor throws
            Assert.True(synced);
        }

        public void Dispose()
        {
            // After an Exit click the thread has already ended, and there is no context left to
            // close.
            if (_ui.IsAlive)
                _context.CloseApplication();
            Program.ApplicationProperties.AppContext = null;
            _server.Dispose();
            Assert.True(_ui.Join(30000), "the program's UI thread ended");
        }

        protected MenuItem Item(string text)
        {
            // Only top-level items are searched, and Single throws when no item, or more than one,
            // has the text.
            var menu = (ContextMenu)typeof(TrayIconManager).GetField("_contextMenu", Private).GetValue(_context.TrayIcon);
            return menu.MenuItems.Cast<MenuItem>().Single(i => i.Text == text);
        }

        protected void UI(Action action)
        {
            // Blocks until the action has run on the UI thread.
            _window.Invoke((MethodInvoker)(() => action()));
        }

        protected T UI<T>(Func<T> get)
        {
            // The closure sets result on the UI thread, and it is read only after Invoke has
            // returned.
            var result = default(T);
            UI(() => { result = get(); });
            return result;
        }

        protected string Image(string name, ImageFormat format = null)
        {
            // Overwrites any file of the same name in Home and does not match the extension to the
            // format.
            var path = Path.Combine(_fixture.Home, name);
            using (var bitmap = new Bitmap(40, 30))
                bitmap.Save(path, format ?? ImageFormat.Jpeg);
            return path;
        }

        protected static bool Until(Func<bool> done)
        {
            // Up to 300 checks 100 ms apart (about 30 seconds), then one last check, so the result
            // shows the state at return.
            for (var i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }
    }
}
