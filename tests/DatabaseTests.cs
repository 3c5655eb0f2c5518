using BelveVo.Controller.Settings;
using BelveVo.Database;
using System;
using System.IO;
using Xunit;
using State = BelveVo.Database.DB.DB_FileObjectState;

namespace SkyPath.Tests
{
    /// <summary>
    /// Tests in the "Program" collection never run in parallel, and they must not, since every test
    /// here works on the one static DB.
    /// </summary>
    [Collection("Program")]
    public class DatabaseTests
    {
        private const long Server = 3;

        /// <summary>
        /// xUnit builds a new instance for each fact, so each one starts right after DropDB.
        /// </summary>
        public DatabaseTests(ProgramFixture fixture)
        {
            // Rebuilding over the tables DB.Init made also proves DropDB works on a used file.
            DB.DropDB();
        }

        [Fact]
        public void InsertedImagesAreFoundByNameAndPackedIds()
        {
            var local = DB.InsertNewImageLocally("a.jpg", 10);
            Assert.Equal((long)State.UploadPending, local.State);
            Assert.True(local.IsMediaIDNull());
            Assert.Null(local.RemoteName);
            Assert.Equal(local.ID, DB.FindImageByRelativePath("a.jpg", true).ID);

            // Remote rows pack server and image id into one value; GetImageServerID and GetImageID
            // below give 3 and 5 back.
            var remote = DB.InsertNewImageRemotely(Server, 5, null, "r.jpg", 20);
            Assert.Equal((long)State.DownloadPending, remote.State);
            Assert.Equal(remote.ID, DB.FindMediaByMediaID(Server, 5).ID);
            Assert.Equal(remote.ID, DB.FindImageByRelativePath("r.jpg", false).ID);
            Assert.Equal(Server, DB.GetImageServerID(remote));
            Assert.Equal(5, DB.GetImageID(remote));
            // Another image id finds nothing, and so does asking for a local path where only the
            // remote name is set.
            Assert.Null(DB.FindMediaByMediaID(Server, 6));
            Assert.Null(DB.FindImageByRelativePath("r.jpg", true));
        }

        [Fact]
        public void UpdateMediaStoresTheEditedRow()
        {
            var row = DB.InsertNewImageRemotely(Server, 5, null, "r.jpg", 20);
            row.LocalName = "r.jpg";
            row.State = (long)State.Ready;

            var stored = DB.UpdateMedia(row);

            Assert.Equal("r.jpg", stored.LocalName);
            Assert.Equal((long)State.Ready, DB.FindMediaByID(row.ID).State);
            // Once LocalName is set, the same row is found by local path too.
            Assert.Equal(row.ID, DB.FindImageByRelativePath("r.jpg", true).ID);
        }

        [Fact]
        public void FolderRenameReplacesOnlyTheLeadingFolderOfItsOwnFiles()
        {
            long folder = DB.getMediaID(Server, 7).Value;
            long other = DB.getMediaID(Server, 8).Value;
            var folderRow = DB.InsertNewFolderRemotely(Server, 7, "Alb");
            Assert.Equal(7, DB.GetFolderID(folderRow));
            Assert.Equal(folderRow.ID, DB.FindFolderByID(folder).ID);
            DB.InsertNewImageRemotely(Server, 1, folder, "x.jpg", 1);
            DB.InsertNewImageRemotely(Server, 2, folder, "y.jpg", 1);
            DB.InsertNewImageRemotely(Server, 3, other, "z.jpg", 1);
            SetLocalName(Server, 1, Path.Combine("Alb", "x.jpg"));
            // A file named like its folder shows that only the leading segment is replaced, giving
            // New/Alb.jpg.
            SetLocalName(Server, 2, Path.Combine("Alb", "Alb.jpg"));
            // This path also starts with Alb, but the image has the other folder id, so it keeps
            // the path.
            SetLocalName(Server, 3, Path.Combine("Alb", "z.jpg"));

            Assert.True(DB.UpdateMediasFolderName(folder, "Alb", "New"));

            Assert.Equal(Path.Combine("New", "x.jpg"), DB.FindMediaByMediaID(Server, 1).LocalName);
            Assert.Equal(Path.Combine("New", "Alb.jpg"), DB.FindMediaByMediaID(Server, 2).LocalName);
            Assert.Equal(Path.Combine("Alb", "z.jpg"), DB.FindMediaByMediaID(Server, 3).LocalName);
            // The folder row keeps its old LocalName; GetActualFolderName gives the new one.
            Assert.Equal("Alb", DB.FindFolderByID(folder).LocalName);
            string name = null;
            Assert.True(DB.GetActualFolderName(folder, ref name));
            Assert.Equal("New", name);
        }

        [Fact]
        public void UnfinishedJobsAreDroppedAndSyncStateFollowsFileStates()
        {
            long folder = DB.getMediaID(Server, 7).Value;
            Assert.True(DB.AllMediaSynced(folder));
            var ready = DB.InsertNewImageRemotely(Server, 1, folder, "ready.jpg", 1);
            ready.State = (long)State.Ready;
            DB.UpdateMedia(ready);
            var renamed = DB.InsertNewImageLocally("renamed.jpg", 1);
            renamed.State = (long)State.RenamedLocally;
            DB.UpdateMedia(renamed);
            DB.InsertNewFolderLocally("Local");
            // Ready and RenamedLocally files and a local folder count as synced; pending downloads
            // and uploads do not.
            Assert.True(DB.AllMediaSynced(folder));
            var pending = DB.InsertNewImageRemotely(Server, 2, folder, "pending.jpg", 1);
            var upload = DB.InsertNewImageLocally("upload.jpg", 1);
            Assert.False(DB.AllMediaSynced(folder));

            DB.DeleteUnfinishedJobs();

            Assert.NotNull(DB.FindMediaByID(ready.ID));
            Assert.NotNull(DB.FindMediaByID(renamed.ID));
            Assert.NotNull(DB.FindFolderByName("Local"));
            Assert.Null(DB.FindMediaByID(pending.ID));
            Assert.Null(DB.FindMediaByID(upload.ID));
            Assert.True(DB.AllMediaSynced(folder));
        }

        private static void SetLocalName(long server, long image, string localName)
        {
            var row = DB.FindMediaByMediaID(server, image);
            row.LocalName = localName;
            DB.UpdateMedia(row);
        }
    }
}
