/*
 * Sets up a signed-in program whose synced folder holds a.jpg at the root and t.jpg in Trip,
 * downloaded from a SynoRiaStub, then turns the file watcher on. Each test changes one side and
 * polls the other. The constructor logs in, forces a sync and waits for both files before enabling
 * FileManager. Dispose reverses this: it disables the watcher, logs out, stops the server and
 * clears the AppContext only when the constructor installed one. Server state is read through
 * FirstSyncTests.Answer with request objects.
 */
using BelveVo.Controller;
using BelveVo.Controller.Settings;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.SynoRiaService.Requests;
using BelveVo.Controller.SyncService;
using BelveVo.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SkyPath.Tests
{
    /// <summary>
    /// A signed-in program with its synced folder watched: a change on one side reaches the other.
    /// The account starts with a.jpg at the root and t.jpg in the folder Trip, synced down.
    /// </summary>
    [Collection("Program")]
    public class TwoWaySyncTests : IDisposable
    {
        private readonly ProgramFixture _fixture;
        private readonly string _folder;
        private readonly SynoRiaStub _server;
        private readonly string _userId;
        /// <summary>
        /// Whether ContextWithoutProgram installed a context, so that Dispose clears only that one.
        /// </summary>
        private readonly bool _fakeContext;

        public TwoWaySyncTests(ProgramFixture fixture)
        {
            _fixture = fixture;
            // The monitor notes renames in the tray's list.
            _fakeContext = ProgramFixture.ContextWithoutProgram();
            fixture.Reset();
            _folder = fixture.SyncFolder;

            var seeds = Path.Combine(fixture.Home, "TwoWaySeeds");
            Directory.CreateDirectory(seeds);
            // One-byte seeds with distinct contents, 1 and 2.
            File.WriteAllBytes(Path.Combine(seeds, "a.jpg"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(seeds, "t.jpg"), new byte[] { 2 });
            // Only the second seed has the ":Trip" suffix, which puts it in that folder; the first
            // lands at the root.
            _server = new SynoRiaStub("--user demo:demo", "--seed-image demo:" + Path.Combine(seeds, "a.jpg"),
                                      "--seed-image demo:" + Path.Combine(seeds, "t.jpg") + ":Trip");
            Preferences.UserName = "demo";
            Preferences.Password = "demo";
            try
            {
                // The UserId from Login keys the later media requests.
                _userId = FirstSyncTests.Answer(new Login("demo", "demo")).UserId;
                Services.SyncManager.Sync(true);
                // Until asserts, so a timeout throws into the catch below.
                Until(() => Services.ImageService.MediaState == ImageServiceMediaState.Syncronized
                            && File.Exists(Local("a.jpg")) && File.Exists(Local("Trip", "t.jpg")));
            }
            catch
            {
                Dispose(); // xunit does not, when the constructor throws
                throw;
            }
            // Enabled last, once both seeds are present, and disabled first in Dispose.
            Services.FileManager.IsEnabled = true;
        }

        public void Dispose()
        {
            Services.FileManager.IsEnabled = false;
            Services.ImageService.Logout();
            _server.Dispose();
            if (_fakeContext) Program.ApplicationProperties.AppContext = null;
        }

        [Fact]
        public void LocalMoveAndNewFileReachTheServer()
        {
            // The Id is taken before the move so the test can later check that the same media
            // moved, rather than a new one appearing.
            var id = Media().Single(m => m.OriginalFileName == "a.jpg").Id;
            File.Move(Local("a.jpg"), Local("Trip", "a.jpg"));
            File.WriteAllBytes(Local("new.jpg"), new byte[] { 3 });

            var trip = FirstSyncTests.Answer(new FolderList("demo")).Data.GetFolder("Trip");
            // The same image, now in Trip, and the new one at the root.
            Until(() => Media().Any(m => m.Id == id && m.FolderId == trip.Id)
                        && Media().Any(m => m.OriginalFileName == "new.jpg" && m.FolderId == 0));
            // a.jpg, t.jpg and new.jpg give three; a move that left a copy would give four.
            Assert.Equal(3, Media().Count);
        }

        [Fact]
        public void RemoteDeleteRenameAndUploadReachTheFolder()
        {
            var a = Media().Single(m => m.OriginalFileName == "a.jpg");
            FirstSyncTests.Answer(new DeleteMedia(a.Server, a.FileName, "a.jpg", _userId, 0));
            var trip = FirstSyncTests.Answer(new FolderList("demo")).Data.GetFolder("Trip");
            // Renames Trip to Holiday on the server.
            FirstSyncTests.Answer(new RenameFolder(trip, "Holiday", _userId));
            var upload = Path.Combine(_fixture.Home, "b.jpg");
            File.WriteAllBytes(upload, new byte[] { 4 });
            FirstSyncTests.Answer(new UploadMedia(upload, _userId, 0));

            // Pulls the server's changes now.
            Services.SyncManager.Sync(true);
            // A non-empty b.jpg is required so the check does not pass on a file that is still
            // being written; Trip must be gone and Holiday present.
            Until(() => File.Exists(Local("b.jpg")) && File.ReadAllBytes(Local("b.jpg")).Length > 0 && !File.Exists(Local("a.jpg"))
                        && File.Exists(Local("Holiday", "t.jpg")) && !Directory.Exists(Local("Trip")));
            // Content 4 shows that the file is the one uploaded above.
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Local("b.jpg")));
        }

        private List<SynoRiaMedia> Media()
        {
            // Asks the server on every call, so each check sees current state.
            return FirstSyncTests.Answer(new MediaList(_userId)).Data.MediaList;
        }

        private string Local(params string[] parts)
        {
            // Prefixes the sync folder, e.g. Local("Trip", "t.jpg") gives SyncFolder/Trip/t.jpg.
            return Path.Combine(new[] { _folder }.Concat(parts).ToArray());
        }

        private static void Until(Func<bool> done)
        {
            // Checks every 200 ms for up to 30 seconds, and unlike RunningProgram.Until it
            // asserts, so a timeout fails the test.
            Assert.True(SpinWait.SpinUntil(() => { if (done()) return true; Thread.Sleep(200); return false; }, TimeSpan.FromSeconds(30)));
        }
    }
}
