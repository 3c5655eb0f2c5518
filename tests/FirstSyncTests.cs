/*
 * Checks the first synchronisation of an account against a SynoRiaStub server that holds three
 * seed images, one of them in a folder, while the local folder holds two files, one of them in a
 * subfolder. After Sync(true) it polls MediaState until Syncronized. It then checks the downloaded
 * files, the server's media and folders as read through Answer, and the database rows. Answer runs
 * one request and blocks until it is answered; DialogTests uses it too.
 */
using BelveVo.Controller;
using BelveVo.Controller.Settings;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.SynoRiaService.Requests;
using BelveVo.Database;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SkyPath.Tests
{
    /// <summary>
    /// The first synchronisation of a new account, as the program starts it after sign-in.
    /// </summary>
    [Collection("Program")]
    public class FirstSyncTests
    {
        private readonly ProgramFixture _fixture;

        public FirstSyncTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void FirstSyncDownloadsTheAccountAndUploadsTheFolder()
        {
            var service = Services.ImageService;
            // Clears what earlier tests left behind, so that the server and local counts below are
            // exactly these five images.
            _fixture.Reset();
            var folder = _fixture.SyncFolder;
            Directory.CreateDirectory(Path.Combine(folder, "Trips"));
            File.WriteAllBytes(Path.Combine(folder, "mine.jpg"), new byte[] { 1, 2 });
            File.WriteAllBytes(Path.Combine(folder, "Trips", "beach.jpg"), new byte[] { 3, 4 });
            var seeds = Path.Combine(_fixture.Home, "FirstSyncSeeds");
            Directory.CreateDirectory(seeds);
            // For "c.jpg:Holiday" the file c.jpg, holding 9 and 'c', is written into seeds, and
            // the argument keeps ":Holiday", which the test expects as the server folder. Select
            // is lazy, so these files are only written when ToArray runs, before the stub starts.
            var seedArgs = new[] { "a.jpg", "b.jpg", "c.jpg:Holiday" }.Select(seed =>
            {
                var file = Path.Combine(seeds, seed.Split(':')[0]);
                File.WriteAllBytes(file, new byte[] { 9, (byte)seed[0] });
                return "--seed-image demo:" + Path.Combine(seeds, seed);
            });
            Preferences.UserName = "demo";
            Preferences.Password = "demo";

            using (new SynoRiaStub(new[] { "--user demo:demo" }.Concat(seedArgs).ToArray()))
            {
                Services.SyncManager.Sync(true);
                // Checks every 50 ms, for up to 30 seconds, for the service to report the media
                // synchronized.
                for (var until = DateTime.Now.AddSeconds(30); service.MediaState != ImageServiceMediaState.Syncronized && DateTime.Now < until; )
                    Thread.Sleep(50);
                Assert.Equal(ImageServiceMediaState.Syncronized, service.MediaState);
                Assert.True(service.AccountInfoData.Count > 0);

                Assert.Equal(new byte[] { 9, (byte)'c' }, File.ReadAllBytes(Path.Combine(folder, "Holiday", "c.jpg")));
                Assert.True(File.Exists(Path.Combine(folder, "a.jpg")) && File.Exists(Path.Combine(folder, "b.jpg")));

                var login = Answer(new Login("demo", "demo"));
                var media = Answer(new MediaList(login.UserId)).Data.MediaList;
                var folders = Answer(new FolderList("demo")).Data;
                Func<string, string> folderOf = name =>
                {
                    var m = media.Single(x => x.OriginalFileName == name);
                    // A FolderId of 0 is read as the root and gives "".
                    return m.FolderId == 0 ? "" : folders.GetFolder(m.FolderId).DisplayName;
                };
                // Five means the three seed images plus the two local files, with none missing and
                // none duplicated.
                Assert.Equal(5, media.Count);
                Assert.Equal("", folderOf("mine.jpg"));
                Assert.Equal("Trips", folderOf("beach.jpg"));
                Assert.Equal("Holiday", folderOf("c.jpg"));
            }

            // Each of the five files, whether downloaded or uploaded, must have a Ready row that
            // holds a media id.
            foreach (var name in new[] { "a.jpg", "b.jpg", Path.Combine("Holiday", "c.jpg"), "mine.jpg", Path.Combine("Trips", "beach.jpg") })
            {
                var row = DB.FindImageByRelativePath(name, true);
                Assert.Equal((long)DB.DB_FileObjectState.Ready, row.State);
                Assert.False(row.IsMediaIDNull(), name);
            }
            Assert.False(DB.FindImageByRelativePath(Path.Combine("Trips", "beach.jpg"), true).IsFolderIDNull());
            // Signs out so later tests start without a session.
            service.Logout();
        }

        /// <summary>
        /// Runs one of the program's requests on its own and waits for its answer.
        /// </summary>
        internal static T Answer<T>(T request) where T : ServerRequest
        {
            using (var done = new ManualResetEventSlim())
            {
                // The handlers are attached before Start so a fast answer is not missed; an error
                // also releases the wait, so callers inspect the returned request.
                request.OnSuccess += (sender, e) => done.Set();
                request.OnError += (sender, e) => done.Set();
                Assert.True(request.Start());
                Assert.True(done.Wait(30000), "answered");
            }
            return request;
        }
    }
}
