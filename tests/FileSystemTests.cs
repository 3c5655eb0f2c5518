using BelveVo.Controller;
using BelveVo.Controller.FileSystem;
using BelveVo.Controller.Settings;
using BelveVo.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

namespace SkyPath.Tests
{
    /// <summary>
    /// A fresh data base, a synchronized image service (the monitor holds its batches otherwise) and
    /// an application context whose tray only has the renamed-files list the monitor writes to. The
    /// context and tray are made without their constructors, which would start the whole program.
    /// </summary>
    public class FileSystemFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "SkyPathFsTests" + Guid.NewGuid().ToString("N"));

        public FileSystemFixture()
        {
            Storage.Initialize("SkyPathTests");
            Storage.SetValue("DataBaseLocation", Path.Combine(Folder, "test.db"));
            DB.Release();
            DB.Init();
            var tray = (TrayIconManager)FormatterServices.GetUninitializedObject(typeof(TrayIconManager));
            typeof(TrayIconManager).GetProperty("RenamedFiles").SetValue(tray, new List<string>());
            var context = (SkyPathApplicationContext)FormatterServices.GetUninitializedObject(typeof(SkyPathApplicationContext));
            typeof(SkyPathApplicationContext).GetProperty("TrayIcon").SetValue(context, tray);
            Program.ApplicationProperties.AppContext = context;
            Services.ImageService.SetSynchronizedStatus();
        }

        public void Dispose()
        {
            Program.ApplicationProperties.AppContext = null;
            DB.Release();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The rules of FileSystemMonitor, on a real folder watched through FileSystemManager. Batches
    /// come 5 seconds after the first change, so each test takes some seconds.
    /// </summary>
    [Collection("Database")]
    public class FileSystemTests : IClassFixture<FileSystemFixture>, IDisposable
    {
        private readonly string _root;
        private readonly List<List<string>> _new = new List<List<string>>();
        private readonly List<string> _updated = new List<string>();
        private readonly List<string> _deleted = new List<string>();

        private static FileSystemManager Manager { get { return Services.FileManager; } }

        public FileSystemTests(FileSystemFixture fixture)
        {
            DB.DropDB();
            _root = Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_root, "Trip"));
            Manager.Folder = _root;
            Manager.OnNew += OnNew;
            Manager.OnUpdated += OnUpdated;
            Manager.OnDeleted += OnDeleted;
        }

        public void Dispose()
        {
            Manager.IsEnabled = false;
            Manager.OnNew -= OnNew;
            Manager.OnUpdated -= OnUpdated;
            Manager.OnDeleted -= OnDeleted;
        }

        private void OnNew(object sender, FileSystemListenerEventArgs e) { lock (_new) _new.Add(e.Objects.Select(Describe).ToList()); }
        private void OnUpdated(object sender, FileSystemListenerEventArgs e) { lock (_updated) _updated.AddRange(e.Objects.Select(Describe)); }
        private void OnDeleted(object sender, FileSystemListenerEventArgs e) { lock (_deleted) _deleted.AddRange(e.Objects.Select(Describe)); }

        /// <summary>
        /// "New/a.jpg" for a new item, "Trip/a.jpg<-a.jpg" for a renamed or moved one.
        /// </summary>
        private static string Describe(IFileSystemObject item)
        {
            var renamed = item as IFileSystemObjectEx;
            return renamed == null ? item.PathName : item.PathName + "<-" + renamed.OldPathName;
        }

        private string Full(string relative) { return Path.Combine(_root, relative); }

        private static string P(string folder, string name) { return Path.Combine(folder, name); }

        private void WaitFor(Func<bool> done)
        {
            Assert.True(SpinWait.SpinUntil(done, TimeSpan.FromSeconds(20)), "no batch came");
            Thread.Sleep(1000); // lets the other timers of the same batch fire
        }

        [Fact]
        public void MovesOfUploadedFilesBecomeRenames()
        {
            // Mono raises a move's create and delete on different threads, in either order; several
            // moves at once go through both branches (delete first, create first).
            var names = Enumerable.Range(0, 6).Select(i => "p" + i + ".jpg").ToList();
            foreach (var name in names)
            {
                File.WriteAllText(Full(name), "x");
                DB.InsertNewImageLocally(name, 1);
            }
            Manager.IsEnabled = true;
            foreach (var name in names) File.Move(Full(name), Full(P("Trip", name)));

            WaitFor(() => { lock (_updated) return _updated.Count >= names.Count; });
            Assert.Equal(names.Select(n => P("Trip", n) + "<-" + n).OrderBy(x => x), _updated.OrderBy(x => x));
            Assert.Empty(_new.SelectMany(x => x));
            Assert.Empty(_deleted);
        }

        [Fact]
        public void RenameChainsBecomeOneRename()
        {
            Directory.CreateDirectory(Full("Album"));
            Directory.CreateDirectory(Full("Other"));
            File.WriteAllText(Full("a.jpg"), "x");
            DB.InsertNewImageLocally("a.jpg", 1);
            Manager.IsEnabled = true;

            Directory.Move(Full("Album"), Full("Album2"));
            File.Move(Full("a.jpg"), Full(P("Trip", "a.jpg")));
            Thread.Sleep(300);
            Directory.Move(Full("Album2"), Full("Album3"));
            File.Move(Full(P("Trip", "a.jpg")), Full(P("Other", "a.jpg")));

            WaitFor(() => { lock (_updated) return _updated.Count >= 2; });
            Assert.Equal(new[] { "Album3<-Album", P("Other", "a.jpg") + "<-a.jpg" }, _updated.OrderBy(x => x));
            Assert.Empty(_new.SelectMany(x => x));
            Assert.Empty(_deleted);
        }

        [Fact]
        public void FilesOfANewFolderWaitForTheFolder()
        {
            Manager.IsEnabled = true;
            Directory.CreateDirectory(Full(P("New", "Deep")));
            File.WriteAllText(Full(P("New", "a.jpg")), "x");
            File.WriteAllText(Full(P(P("New", "Deep"), "b.jpg")), "x");
            File.WriteAllText(Full("r.jpg"), "x");
            File.WriteAllText(Full(".hidden.jpg"), "x");
            File.WriteAllText(Full("notes.txt"), "x");

            WaitFor(() => { lock (_new) return _new.Count >= 2; });
            Assert.Equal(new[] { "New", "r.jpg" }, _new[0].OrderBy(x => x));
            Assert.Equal(new[] { P("New", "a.jpg") }, _new[1]);
        }

        [Fact]
        public void CopyAndMoveKeepFilesThatAreThere()
        {
            File.WriteAllText(Full(P("Trip", "a.jpg")), "old");
            var source = Path.Combine(Path.GetDirectoryName(_root), "a.jpg");
            File.WriteAllText(source, "new");

            string name = null;
            Manager.Copy(source, "Trip", ref name);
            Assert.Equal("a (1).jpg", name);
            Assert.Equal("new", File.ReadAllText(Full(P("Trip", name))));

            File.WriteAllText(Full("b.jpg"), "b");
            var to = P("Trip", "a.jpg");
            Manager.Move("b.jpg", ref to);
            Assert.Equal(P("Trip", "a (2).jpg"), to);
            Assert.Equal("b", File.ReadAllText(Manager.GetFullName(to)));

            Assert.Equal("", Manager.GetRelativePathFromFull(_root));
            Assert.Equal(to, Manager.GetRelativePathFromFull(Manager.GetFullName(to)));
            Assert.Equal(to, Manager.GetRelativePathFromFull(to));
        }
    }
}
