using BelveVo.Controller;
using BelveVo.Controller.FileSystem;
using BelveVo.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace SkyPath.Tests
{
    /// <summary>
    /// The rules of FileSystemMonitor, on a real folder watched through FileSystemManager. Batches
    /// come 5 seconds after the first change, so each test takes some seconds.
    /// </summary>
    [Collection("Program")]
    public class FileSystemTests : IDisposable
    {
        private readonly ProgramFixture _fixture;
        private readonly string _root;
        private readonly bool _fakeContext;
        private readonly List<long> _rows = new List<long>();
        private readonly List<List<string>> _new = new List<List<string>>();
        private readonly List<string> _updated = new List<string>();
        private readonly List<string> _deleted = new List<string>();

        private static FileSystemManager Manager { get { return Services.FileManager; } }

        /// <summary>
        /// The monitor holds its batches until the image service is synchronized, and notes renames
        /// in the tray's list (ProgramFixture.ContextWithoutProgram).
        /// </summary>
        public FileSystemTests(ProgramFixture fixture)
        {
            _fixture = fixture;
            _fakeContext = ProgramFixture.ContextWithoutProgram();
            Services.ImageService.SetSynchronizedStatus();

            _root = Path.Combine(fixture.Home, "FileSystemTests" + Guid.NewGuid().ToString("N"));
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
            Manager.Folder = _fixture.SyncFolder;
            foreach (var id in _rows) DB.DeleteMediaByID(id);
            if (_fakeContext) Program.ApplicationProperties.AppContext = null;
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// A file the data base knows, as if uploaded.
        /// </summary>
        private void Known(string name)
        {
            File.WriteAllText(Full(name), "x");
            _rows.Add(DB.InsertNewImageLocally(name, 1).ID);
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
            foreach (var name in names) Known(name);
            // A known folder moved out and back in comes as its delete, then its create.
            Directory.CreateDirectory(Full("Album"));
            _rows.Add(DB.InsertNewFolderLocally("Album").ID);
            Manager.IsEnabled = true;
            var away = Path.Combine(_fixture.Home, "Album" + Guid.NewGuid().ToString("N"));
            Directory.Move(Full("Album"), away);
            Assert.True(SpinWait.SpinUntil(() => Holds("_deletedCollection", x => x.PathName == "Album"), 20000));
            Directory.Move(away, Full("Album"));
            foreach (var name in names) File.Move(Full(name), Full(P("Trip", name)));

            WaitFor(() => { lock (_updated) return _updated.Count >= names.Count + 1; });
            Assert.Equal(names.Select(n => P("Trip", n) + "<-" + n).Concat(new[] { "Album<-Album" }).OrderBy(x => x), _updated.OrderBy(x => x));
            Assert.Empty(_new.SelectMany(x => x));
            Assert.Empty(_deleted);
        }

        [Fact]
        public void RenameChainsBecomeOneRename()
        {
            Directory.CreateDirectory(Full("Album"));
            Directory.CreateDirectory(Full("Other"));
            Known("a.jpg");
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
            // Mono's watcher misses a file made in a new folder before it watches that folder, which
            // it starts on its own thread: files are made there until the monitor holds one.
            for (var i = 0; !SpinWait.SpinUntil(() => Holds("_createdCollection", x => Path.GetDirectoryName(x.PathName) == "New"), 500); i++)
                File.WriteAllText(Full(P("New", "a" + i + ".jpg")), "x");
            File.WriteAllText(Full(P(P("New", "Deep"), "b.jpg")), "x");
            File.WriteAllText(Full("r.jpg"), "x");
            File.WriteAllText(Full(".hidden.jpg"), "x");
            File.WriteAllText(Full("notes.txt"), "x");

            WaitFor(() => { lock (_new) return _new.Count >= 2; });
            Assert.Equal(new[] { "New", "r.jpg" }, _new[0].OrderBy(x => x));
            Assert.NotEmpty(_new[1]);
            Assert.All(_new[1], x => Assert.Equal("New", Path.GetDirectoryName(x)));
        }

        /// <summary>
        /// True when the monitor's queue (its field's name) holds a matching item.
        /// </summary>
        private static bool Holds(string queue, Func<IFileSystemObject, bool> match)
        {
            var monitor = typeof(FileSystemManager).GetField("_monitor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager);
            var items = (List<IFileSystemObject>)typeof(FileSystemMonitor).GetField(queue, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor);
            lock (items) return items.Any(match);
        }

        [Fact]
        public void CopyAndMoveKeepFilesThatAreThere()
        {
            File.WriteAllText(Full(P("Trip", "a.jpg")), "old");
            Directory.CreateDirectory(Full("Other"));
            var source = Full(P("Other", "a.jpg"));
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
