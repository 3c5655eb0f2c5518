/*
 * Keeps one process-wide SQLite database that tracks synced files and folders, and exposes static
 * methods that read and change it through typed table adapters. Init builds the single instance
 * under DB_Mutex. That opens the connection and, when needed, creates the schema and the lookup
 * rows. The static members that touch the database throw NullReferenceException before Init has
 * run or after Release. Each static query or change holds DB_Mutex, so calls from several threads
 * run one at a time over the one shared connection. Remote identities are packed into one 64-bit
 * value by getMediaID and unpacked by the Get...ID helpers.
 */
using BelveVo.Controller.Logger;
using BelveVo.Controller.Settings;
using SkyPath;
using SkyPath.SkypathDataSetTableAdapters;
using SkypathDataSetTableAdapters = SkyPath.SkypathDataSetTableAdapters;
using System;
using System.Data;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace BelveVo.Database
{
    internal class DB : IDisposable
    {
        /// <summary>
        /// Numeric codes written to the Type column of Entity rows; DropAndCreate also seeds every
        /// member, value and name, into the EntityType table.
        /// </summary>
        public enum DB_FileObjectType : Int64
        {
            Unknown = 0,
            File = 4,
            Folder = 8
        }
        /// <summary>
        /// Numeric codes written to the State column of Entity rows and seeded into the FSOState
        /// table. Ready (0) is the only state AllMediaSynced counts as synced, and
        /// DeleteUnfinishedJobs keeps rows only in the subset of states it lists.
        /// </summary>
        public enum DB_FileObjectState : Int64
        {
            Ready = 0,
            Invalid = 4,
            Downloading = 8,
            Uploading = 12,
            DeletedLocally = 16,
            DeletedRemotely = 20,
            MovedRemotely = 24,
            RenamedLocally = 28,
            MovedFromRootToFolderLocally = 32,
            MovedFromFolderToRootLocally = 36,
            MovedFromFolderToFolderLocally = 40,
            DownloadPending = 88,
            UploadPending = 92,
            AwaitingForFolderLocally = 96,
            AwaitingForFolderRemotely = 100
        }

        //singleton
        static private DB instance = null;
        /// <summary>
        /// Guards the instance field and every use of the shared connection and adapters; Monitor
        /// locks are reentrant, so a method holding it may call another method that takes it again
        /// on the same thread.
        /// </summary>
        private static Object DB_Mutex = new Object();

        private static readonly Logger _logger = new Logger(typeof(DB));

        /// <summary>
        /// Creates the singleton and builds the schema when it is new or when the preferences ask
        /// for a rebuild. If that fails, the half-built instance is closed and dropped, the
        /// database file is renamed to ".dump" and the exception is rethrown, so the next start
        /// begins with a fresh file.
        /// </summary>
        public static bool Init()
        {
            // The unlocked check is the fast path; it is made again under the lock, so two threads
            // that both see null do not each construct a DB.
            if (instance != null) return true;
            // Monitor.Enter sets lockTaken only once the lock is actually held, so the finally
            // block releases it only in that case; every locking method here uses the same
            // pattern.
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                if (instance != null) return true;

                instance = new DB();
                // A brand-new file or a rebuild request from Preferences sets needDBUpdate in the
                // constructor; otherwise the existing schema and lookup rows are used as they are.
                if (instance.needDBUpdate) instance.DropAndCreate();
                return true;
            }
            catch (Exception ex)
            {
                _logger.error(ex.ToString());
                // The partly built instance is disposed so its connection no longer holds the file
                // open; otherwise the rename on the next line could fail.
                if (instance != null) { instance.Dispose(); instance = null; }
                // With the old file moved aside, the next Init finds no database file and creates
                // and seeds a new one.
                if (System.IO.File.Exists(Preferences.DatabaseLocation)) System.IO.File.Move(Preferences.DatabaseLocation, Preferences.DatabaseLocation + ".dump");
                throw;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        private SQLiteConnection connection;
        /// <summary>
        /// Set by the constructor and read once by Init to decide whether DropAndCreate must run.
        /// </summary>
        bool needDBUpdate = false;
        private SkypathDataSetTableAdapters.TableAdapterManager manager;

        private DB()
        {
            _logger.debug("Start DB service");

            // Starts from the stored preference; the missing-file branch below can still force it
            // to true.
            needDBUpdate = Preferences.NeedRecreateDatabase;
            if (!System.IO.File.Exists(Preferences.DatabaseLocation))
            {
                // The parent folder is created first, because SQLiteConnection.CreateFile needs
                // the directory to exist.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Preferences.DatabaseLocation));
                _logger.debug("db does not exists - creating");
                SQLiteConnection.CreateFile(Preferences.DatabaseLocation);
                needDBUpdate = true;
                _logger.debug("db need an update");
            }
            // The connection stays open for the life of the instance and is shared by all
            // adapters; Release or Dispose closes it.
            connection = new SQLiteConnection("data source = " + Preferences.DatabaseLocation);
            connection.Open();
            _logger.debug("connection opened");
            // Subscribed only after Open, so the handler sees later state changes such as a
            // transition to Broken.
            connection.StateChange += connection_StateChange;

            using (var command = new SQLiteCommand("PRAGMA foreign_keys = ON;", connection))
            { command.ExecuteNonQuery(); }
            using (var command = new SQLiteCommand("PRAGMA foreign_keys = true;", connection))
            { command.ExecuteNonQuery(); }

            // Only the Entity, EntityType and FSOState adapters are created; they are the only
            // tables this class reads or writes.
            manager = new SkypathDataSetTableAdapters.TableAdapterManager();
            manager.EntityTableAdapter = new SkypathDataSetTableAdapters.EntityTableAdapter();
            manager.EntityTypeTableAdapter = new SkypathDataSetTableAdapters.EntityTypeTableAdapter();
            manager.FSOStateTableAdapter = new SkypathDataSetTableAdapters.FSOStateTableAdapter();

            manager.Connection = connection;
            manager.EntityTableAdapter.Connection = connection;
            manager.EntityTypeTableAdapter.Connection = connection;
            manager.FSOStateTableAdapter.Connection = connection;
        }


        private void DropAndCreate()
        {
            _logger.debug("DB DropAndCreate. begin.");
            // The three table scripts come from resources and run in this order before any rows
            // are inserted, since the inserts below need EntityType and FSOState to exist.
            using (var command = new SQLiteCommand(SkyPath.Properties.Resources.Entity, connection))
            { command.ExecuteNonQuery(); }
            _logger.debug("Entity table created.");
            using (var command = new SQLiteCommand(SkyPath.Properties.Resources.EntityType, connection))
            { command.ExecuteNonQuery(); }
            _logger.debug("EntityType table created.");
            using (var command = new SQLiteCommand(SkyPath.Properties.Resources.FSOState, connection))
            { command.ExecuteNonQuery(); }
            _logger.debug("FSOState table created.");

            // Seeds one lookup row per enum member, with the numeric code as key and the member
            // name as text. For example, File gives (4, "File") and DownloadPending gives (88,
            // "DownloadPending").
            foreach (DB_FileObjectType i in Enum.GetValues(typeof(DB_FileObjectType)))
            {
                var k = (Int64)i;
                _logger.debug("EntityType table. INSERT: {0}->{1}", k, Enum.GetName(typeof(DB_FileObjectType), k));
                manager.EntityTypeTableAdapter.Insert(k, Enum.GetName(typeof(DB_FileObjectType), k));

            }
            foreach (DB_FileObjectState i in Enum.GetValues(typeof(DB_FileObjectState)))
            {
                var k = (Int64)i;
                _logger.debug("FSOState table. INSERT: {0}->{1}", k, Enum.GetName(typeof(DB_FileObjectState), k));
                manager.FSOStateTableAdapter.Insert(k, Enum.GetName(typeof(DB_FileObjectState), k));

            }
        }

        private void connection_StateChange(object sender, System.Data.StateChangeEventArgs e)
        {
            _logger.debug("connection_StateChange received. Old: {0}, New:{1}", e.OriginalState, e.CurrentState);
            // Only a Broken connection is replaced; Closed or Open transitions are only logged.
            if (e.CurrentState == ConnectionState.Broken)
            {
                _logger.debug("Connection broken. Reinitialize.");
                instance = new DB();
            }
        }

        static public void Release()
        {
            // Returns at once when Init never ran or Release already ran; afterwards every
            // database method throws until Init is called again.
            if (instance == null || instance.connection == null) return; //not initialized
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);

                // Closing the connection and clearing the instance inside the lock keeps another
                // locked method from running a query on it halfway through.
                instance.connection.Close();
                instance.connection = null;

                instance = null;
                _logger.debug("Connection released");
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }

        }


        public static long? getMediaID(long? serverID, long? imageID)
        {
            if (serverID != null && imageID != null)
            {
                // The server id fills the high 32 bits and the image or folder id the low 32 bits.
                // For example, serverID 3 and imageID 5 give 3 << 32 = 12884901888, then OR 5
                // gives 12884901893. If either input is null, the result is null.
                long serverPart = ((long)serverID) << 32;
                return serverPart | imageID;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Rebuilds the schema and reseeds the lookup tables, holding DB_Mutex.
        /// </summary>
        public static void DropDB()
        {
            if (instance == null) throw new NullReferenceException("DropDB. Database not initialized");

            lock (DB_Mutex) instance.DropAndCreate();
            _logger.debug("Database dropped and re-created");
        }

        public static SkypathDataSet.EntityRow UpdateMedia(SkypathDataSet.EntityRow data)
        {
            if (instance == null) throw new NullReferenceException("UpdateMedia. Database not initialized");
            // Rows in any state other than Modified, such as Unchanged, Added or Detached, are
            // handed back untouched and nothing is written.
            if (data.RowState != DataRowState.Modified) return data; //terminate. entity was not modified
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("Update Media called for Media: id={0}", data.ID);
                instance.manager.EntityTableAdapter.Update(data);

                // After writing, the row is read again by ID, so the caller gets a fresh row from
                // a new table instead of the one it passed in.
                return instance.manager.EntityTableAdapter.GetDataByID(data.ID)[0];
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        public static SkypathDataSet.EntityRow InsertNewImageLocally(string LocalName, long LocalSize)
        {
            _logger.debug("InsertNewImage (locally) called for Media: localname={0}, localsize={1}", LocalName, LocalSize);
            // Local images have no server or image id, so their media id stays null. Their remote
            // size is 0 and they start as UploadPending; InsertNewImage finds the new row again by
            // its local name.
            return InsertNewImage(null, null, null, LocalName, null, LocalSize, 0, DB_FileObjectState.UploadPending);
        }

        public static SkypathDataSet.EntityRow InsertNewImageRemotely(long ServerID, long ImageID, long? FolderID, string RemoteName, long RemoteSize)
        {
            _logger.debug("InsertNewImage (remotely) called for Media: serverid={0}, folderid={1}, remotename={2}", ServerID, FolderID, RemoteName);
            // Remote images have no local name and a local size of 0, and they start as
            // DownloadPending. Because LocalName is null, InsertNewImage finds the new row again
            // by the packed media id.
            return InsertNewImage(ServerID, ImageID, FolderID, null, RemoteName, 0, RemoteSize, DB_FileObjectState.DownloadPending);
        }

        public static SkypathDataSet.EntityRow InsertNewFolderLocally(string LocalName)
        {
            // A local folder has no server or folder id, so InsertNewFolder stores no packed id
            // and finds the new row by its local name.
            return InsertNewFolder(null, null, LocalName, (long)DB_FileObjectState.AwaitingForFolderLocally);
        }

        public static SkypathDataSet.EntityRow InsertNewFolderRemotely(long? ServerID, long? FolderID, string LocalName)
        {
            return InsertNewFolder(ServerID, FolderID, LocalName, (long)DB_FileObjectState.AwaitingForFolderRemotely);

        }

        static private SkypathDataSet.EntityRow InsertNewFolder(long? ServerID, long? FolderID, string LocalName, long state)
        {
            if (instance == null) throw new NullReferenceException("InsertNewFolder. Database not initialized");
            // For folders, the packed server/folder value is stored in the argument position that
            // InsertNewImage fills with FolderID, and the MediaID position is left null.
            long? mediaid = getMediaID(ServerID, FolderID);

            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);

                int result;
                // The new row is written with both sizes at 0 and no remote name.
                result = instance.manager.EntityTableAdapter.Insert(LocalName, null, (long)DB_FileObjectType.Folder, state, 0, 0, null, mediaid);

                if (result > 0) _logger.debug("InsertNewFolder: inserted"); else { _logger.error("InsertNewFolder: failed"); return null; }

                SkypathDataSet.EntityDataTable retval;
                // With a packed id, the row is read back by that value as a Folder-type FolderID
                // match, the same lookup FindFolderByID performs. Without one, it is read back by
                // local name and Folder type.
                if (mediaid != null) retval = instance.manager.EntityTableAdapter.GetDataByFolderID(mediaid, (long)DB_FileObjectType.Folder);
                else retval = instance.manager.EntityTableAdapter.GetDataByLocalNameAndType(LocalName, (int)DB_FileObjectType.Folder);

                return retval.Count > 0 ? retval[0] : null;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        static private SkypathDataSet.EntityRow InsertNewImage(long? ServerID, long? ImageID, long? FolderID, string LocalName, string RemoteName, long LocalSize, long RemoteSize, DB.DB_FileObjectState state)
        {
            if (instance == null) throw new NullReferenceException("InsertNewImage. Database not initialized");
            long? mediaid = getMediaID(ServerID, ImageID);

            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                int result;
                // For images, FolderID is stored as given and is not packed with the server id,
                // unlike a folder's own FolderID.
                result = instance.manager.EntityTableAdapter.Insert(LocalName, RemoteName, (long)DB_FileObjectType.File, (long)state, LocalSize, RemoteSize, mediaid, FolderID);

                if (result > 0) _logger.debug("InsertNewImage: inserted"); else { _logger.error("InsertNewImage: failed"); return null; }

                SkypathDataSet.EntityRow entity = null;

                // These lookups take DB_Mutex again on the same thread, which Monitor allows. A
                // row with neither a local name nor both remote ids inserts but returns null.
                if (LocalName != null) entity = FindImageByRelativePath(LocalName, true);
                else if (ImageID != null && ServerID != null) entity = FindMediaByMediaID((long)ServerID, (long)ImageID);
                return entity;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        public static SkypathDataSet.EntityRow FindFolderByName(string pathName)
        {
            if (instance == null) throw new NullReferenceException("FindFolderByName. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("FindFolderByRelativePath called for pathname: {0}", pathName);
                // Returns only the first row when several folders share the name, and null when
                // there is none.
                var table = instance.manager.EntityTableAdapter.GetDataByLocalNameAndType(pathName, (int)DB_FileObjectType.Folder);
                return table.Count > 0 ? table[0] : null;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }

        }

        public static SkypathDataSet.EntityRow FindImageByRelativePath(string pathName, bool local)
        {
            if (instance == null) throw new NullReferenceException("FindImageByRelativePath. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("FindImageByRelativePath called for pathname: {0}, {1}", pathName, local ? "locally" : "remotely");
                SkypathDataSet.EntityDataTable table;
                // The local flag picks whether pathName is matched against the local or the remote
                // name; the first match wins.
                if (local) table = instance.manager.EntityTableAdapter.GetFileDataByLocalName(pathName);
                else table = instance.manager.EntityTableAdapter.GetFileDataByRemoteName(pathName);
                return table.Count > 0 ? table[0] : null;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        public static SkyPath.SkypathDataSet.EntityRow FindMediaByID(Int64 id)
        {
            if (instance == null) throw new NullReferenceException("FindMediaByID. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("FindMediaByID called for Media: id={0}", id);
                var table = instance.manager.EntityTableAdapter.GetDataByID(id);
                return table.Count > 0 ? table[0] : null;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }


        public static long? GetImageServerID(SkypathDataSet.EntityRow entity)
        {
            // The arithmetic right shift keeps only the high 32 bits, so 12884901893 gives server
            // id 3.
            return (entity != null && !entity.IsMediaIDNull()) ? (long?)(entity.MediaID >> 32) : null;
        }
        public static long? GetFolderID(SkypathDataSet.EntityRow entity)
        {
            // Shifting left then arithmetically right by 32 keeps the low 32 bits and sign-extends
            // bit 31. For a folder row packed from server 3 and folder 7, this gives 7; for an
            // image row, FolderID is stored unpacked, so the same shift returns its low 32 bits.
            return (entity != null && !entity.IsFolderIDNull()) ? (long?)((entity.FolderID << 32) >> 32) : null;
        }
        public static long? GetServerIDForFolder(SkypathDataSet.EntityRow entity)
        {
            // Reads the high 32 bits of FolderID, which for folder rows inserted with both ids is
            // the server id given to getMediaID.
            return (entity != null && !entity.IsFolderIDNull()) ? (long?)(entity.FolderID >> 32) : null;
        }

        public static long? GetImageID(SkypathDataSet.EntityRow entity)
        {
            // Same low-32-bit extraction as GetFolderID, applied to MediaID, so 12884901893 gives
            // image id 5.
            return (entity != null && !entity.IsMediaIDNull()) ? (long?)((entity.MediaID << 32) >> 32) : null;
        }

        public static void DeleteMediaByID(Int64 id)
        {
            if (instance == null) throw new NullReferenceException("DeleteMediaByID. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("DeleteMediaByID called for Media: id={0}", id);
                instance.manager.EntityTableAdapter.Delete(id);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        public static void DeleteMediaByFolderID(Int64 id)
        {
            if (instance == null) throw new NullReferenceException("DeleteMediaByFolderID. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("DeleteMediaByFolderIDcalled for folder: id={0}", id);
                // Removes rows by their FolderID column through the adapter's
                // DeleteEntriesByFolderID query; the id is passed unchanged.
                instance.manager.EntityTableAdapter.DeleteEntriesByFolderID(id);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        public static SkypathDataSet.EntityRow FindFolderByID(long folderID)
        {
            if (instance == null) throw new NullReferenceException("FindFolderByID. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("FindFolderByID called for Folder: folderID={0}", folderID);
                // Matches FolderID among Folder-type rows only. Folders inserted with remote ids
                // store the packed getMediaID value there, so that is the value that finds them.
                var table = instance.manager.EntityTableAdapter.GetDataByFolderID(folderID, (long)DB_FileObjectType.Folder);
                return table.Count > 0 ? table[0] : null;

            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }


        public static SkypathDataSet.EntityDataTable FindMediaByFolderID(long folderID)
        {
            if (instance == null) throw new NullReferenceException("FindMediaByFolderID. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("FindMediaByFolderID called for Folder: folderID={0}", folderID);
                // Returns the whole table of File-type rows with this FolderID, possibly empty,
                // rather than a single row.
                return instance.manager.EntityTableAdapter.GetDataByFolderID(folderID, (long)DB_FileObjectType.File);

            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        public static bool GetActualFolderName(long folderID, ref string oldName)
        {
            if (instance == null) throw new NullReferenceException("GetActualFolderName. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("GetActualFolderName called for Folder: folderID={0}", folderID);

                oldName = null;
                // The folder's current local name is taken from the first file row in it, not from
                // a folder row.
                var table = instance.manager.EntityTableAdapter.GetDataByFolderID(folderID, (long)DB_FileObjectType.File);
                if (table.Count <= 0)
                {
                    _logger.debug("GetActualFolderName. Update skipped. there is no media in folder {0}", folderID);
                    return false; // we cannot update folder name, since there is no media in db with this folder id
                }
                // The directory part of that file's local path is the folder name. For example,
                // "Trip\a.jpg" gives "Trip", while a file at the root such as "a.jpg" gives an
                // empty string and takes the failure branch below.
                oldName = System.IO.Path.GetDirectoryName(table[0].LocalName);
                if (string.IsNullOrEmpty(oldName))
                {
                    _logger.error("GetActualFolderName. Inconsistent DB state. there is no folder name in media path for folder {0}", folderID);
                    oldName = null;
                    return false;
                }
                return true;

            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }


        public static bool UpdateMediasFolderName(long folderID, string oldName, string newName)
        {
            if (instance == null) throw new NullReferenceException("UpdateMediasFolderName. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("UpdateMediasFolderName called for Folder: folderID={0}, newName={1}", folderID, newName);

                var slashString = System.IO.Path.DirectorySeparatorChar.ToString();
                // Both names must be single path segments without a directory separator; otherwise
                // ArgumentException is thrown while the lock is held and released by the finally
                // block.
                if (newName.Contains(slashString) || oldName.Contains(slashString)) throw new ArgumentException("UpdateMediasFolderName. Path should not contain slash");
                // The names are compared ignoring case, so renaming "trip" to "Trip" writes
                // nothing and returns false.
                if (string.Equals(oldName, newName, StringComparison.CurrentCultureIgnoreCase))
                {
                    _logger.trace("UpdateMediasFolderName. Update skipped: {0} == {1}", oldName, newName);
                    return false;
                }
                _logger.debug("UpdateMediasFolderName. Replacing {0} with {1}", oldName, newName);
                int updated;
                // A trailing separator is added to both names before they go to the adapter; for
                // example, on Windows "Trip" and "Holiday" become "Trip\" and "Holiday\". The
                // result is true only when at least one row was changed.
                updated = instance.manager.EntityTableAdapter.UpdateLocalNameForFolder(oldName + slashString, newName + slashString, folderID);
                _logger.debug("UpdateMediasFolderName. {0} replaces done...", updated);
                return updated > 0;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }

        public static SkypathDataSet.EntityRow FindMediaByMediaID(Int64 serverID, Int64 ImageID)
        {
            if (instance == null) throw new NullReferenceException("FindMediaByMediaID. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.trace("FindMediaByMediaID called for Media: imageID={0}, serverId={1}", ImageID, serverID);
                // The two ids are packed the same way InsertNewImage packs them, so a row inserted
                // from (serverID, ImageID) is found by the same pair.
                var table = instance.manager.EntityTableAdapter.GetDataByMediaID(getMediaID(serverID, ImageID));
                return table.Count > 0 ? table[0] : null;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }


        public static void DeleteUnfinishedJobs()
        {
            if (instance == null) throw new NullReferenceException("DeleteUnfinishedJobs. Database not initialized");
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);
                _logger.debug("DeleteUnfinishedJobs called");
                // Passes the eight states listed here to the adapter's DeleteEntitiesNotInStates
                // query, so the states left out are Downloading, Uploading, DeletedRemotely,
                // MovedRemotely, DownloadPending, UploadPending and AwaitingForFolderRemotely.
                instance.manager.EntityTableAdapter.DeleteEntitiesNotInStates((long)DB_FileObjectState.Ready,
                    (long)DB_FileObjectState.Invalid,
                    (long)DB_FileObjectState.RenamedLocally,
                    (long)DB_FileObjectState.MovedFromFolderToFolderLocally,
                    (long)DB_FileObjectState.MovedFromFolderToRootLocally,
                    (long)DB_FileObjectState.MovedFromRootToFolderLocally,
                    (long)DB_FileObjectState.DeletedLocally,
                    (long)DB_FileObjectState.AwaitingForFolderLocally);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }
        }


        public static bool AllMediaSynced(long folderId)
        {
            bool lockTaken = false;
            try
            {

                System.Threading.Monitor.Enter(DB_Mutex, ref lockTaken);

                var dbExecutor = instance.manager.EntityTableAdapter.Connection.CreateCommand();
                        // Counts File-type rows in the folder whose State is not Ready (0). The
                        // type code 4 is written into the SQL text, and the folder id is bound as
                        // a parameter.
                        dbExecutor.CommandText = "select count(1) from Entity as e where e.Type = " + (long)DB_FileObjectType.File + " and e.State <> 0 and e.FolderID = @folderId";
                dbExecutor.Parameters.AddWithValue("@folderId", folderId);


                long result = (long)dbExecutor.ExecuteScalar();
                dbExecutor.Dispose();

                // A folder with no file rows at all also counts as synced, because the count is 0.
                return result == 0;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(DB_Mutex);
            }

        }

        #region IDispodable member

        public void Dispose()
        {
            // The connection is disposed before the manager whose adapters shared it.
            if (connection != null) connection.Dispose();
            if (manager != null) manager.Dispose();
        }
        #endregion

    }
}
