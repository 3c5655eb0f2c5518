using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BelveVo.Controller.Events;
using BelveVo.Controller.Settings;
using BelveVo.Controller.SynoRiaService.Requests;
using BelveVo.Database;
using static SkyPath.SkypathDataSet;

namespace BelveVo.Controller.SynoRiaService
{
    /// <summary>
    /// The image service. Signs the stored account in, fetches account, folder and media lists for
    /// the sync, and runs every transfer and change through one RequestsQueue, one request at a
    /// time, keeping the database records in step with the replies.
    /// </summary>
    public class SynoRiaServer
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(SynoRiaServer));
        private readonly RequestsQueue _queue;
        private readonly object _mutex = new object();
        // Media seen in server replies, by packed media id; AddMediaToFolder needs the media itself.
        private readonly Dictionary<long, SynoRiaMedia> _knownMedia = new Dictionary<long, SynoRiaMedia>();
        // Records of uploaded files whose folder was not on the server yet; sent when a folder is created.
        private readonly List<long> _awaitingFolder = new List<long>();
        // True from the start of UpdateServerInfo until the media list has arrived or a step failed.
        private volatile bool _waitingForResponse;
        private ServerRequest _infoRequest;
        private volatile string _userId;
        private string _userName;

        public event EventHandler<ImageServiceStateEventArgs> OnStatusChanged;
        public event EventHandler<ImageServiceMediaStateEventArgs> OnMediaStateChanged;
        public event EventHandler<ImageServiceMediaStateEventArgs> OnRequestSucceed;

        #region Properties
        public ImageServiceState State { get; private set; }
        public ImageServiceMediaState MediaState { get; private set; }
        public bool IsConnected { get { return State == ImageServiceState.Connected; } }
        public AccountInfoData AccountInfoData { get; private set; }
        public FolderListData FolderListData { get; private set; }

        // Set by the file monitor while it holds changes, cleared by SyncManager once handled.
        public bool NewFilesPending { get; set; }
        public bool UpdatedFilesPending { get; set; }
        public bool DeletedFilesPending { get; set; }

        public bool NotWaitingForResponse { get { return !_waitingForResponse; } }
        #endregion

        /// <summary>
        /// Must not touch Services.SyncManager: SyncManager's constructor reads ImageService.
        /// </summary>
        public SynoRiaServer()
        {
            _queue = new RequestsQueue();
            _queue.OnQueueEmpty += Queue_OnQueueEmpty;
            _queue.OnStartRequest += Queue_OnMediaProgress;
            _queue.OnProgressRequest += Queue_OnMediaProgress;
            _queue.OnSuccessRequest += (sender, e) => Fire(OnRequestSucceed, e);

            State = IsAccountStored() ? ImageServiceState.NotConnected : ImageServiceState.NotConfigured;
            MediaState = ImageServiceMediaState.NotSyncronized;
        }

        #region Server info
        /// <summary>
        /// Login (when not signed in) -> AccountInfo -> FolderList -> MediaListInFolder for each
        /// folder -> MediaList -> SyncManager.ProcessSync. While the queue has work, only pulses it,
        /// so queued jobs go on (e.g. after a resume).
        /// </summary>
        public void UpdateServerInfo()
        {
            if (!IsAccountStored())
            {
                _userId = null;
                if (State != ImageServiceState.NotConfigured)
                    SetState(ImageServiceState.NotConfigured);
                return;
            }

            ServerRequest first = null;
            lock (_mutex)
            {
                // Local changes held for their batch wait for it: a pass would take a moved file
                // for a deleted one and a new one. The batch comes once synchronized.
                if (!_waitingForResponse && IsAllQueueEmpty() && _queue.NumberOfWaitingResponseRequests == 0
                    && !(MediaState == ImageServiceMediaState.Syncronized && Services.FileManager.HoldsChanges))
                {
                    _waitingForResponse = true;
                    first = _userId == null ? (ServerRequest)CreateLogin() : CreateAccountInfo();
                }
            }
            if (first == null)
            {
                _queue.Pulse();
                return;
            }

            SetMediaState(ImageServiceMediaState.MediaListSync);
            if (first is Login)
                SetState(ImageServiceState.Connecting);
            RunInfo(first);
        }

        private Login CreateLogin()
        {
            var request = new Login(Preferences.UserName, Preferences.Password);
            request.OnSuccessRequest += (sender, e) =>
            {
                _userName = request.UserName;
                _userId = request.UserId;
                RunInfo(CreateAccountInfo());
            };
            request.OnFailedRequest += (sender, e) => ServerInfoFailed("Login");
            return request;
        }

        private AccountInfo CreateAccountInfo()
        {
            var request = new AccountInfo(_userId);
            request.OnSuccessRequest += (sender, e) =>
            {
                AccountInfoData = request.Data;
                // Raised on every refresh, so the tray's used space follows the account.
                SetState(ImageServiceState.Connected);
                RunInfo(CreateFolderList());
            };
            request.OnFailedRequest += (sender, e) => ServerInfoFailed("AccountInfo");
            return request;
        }

        private FolderList CreateFolderList()
        {
            var request = new FolderList(_userName);
            request.OnSuccessRequest += (sender, e) =>
            {
                FolderListData = request.Data;
                RequestFolderContents(request.Data);
            };
            request.OnFailedRequest += (sender, e) => ServerInfoFailed("FolderList");
            return request;
        }

        /// <summary>
        /// The media list is asked for once every folder's content has come. A folder that fails
        /// ends the pass: ProcessSync would take its files for deleted or moved.
        /// </summary>
        private void RequestFolderContents(FolderListData folders)
        {
            var left = folders.Data.Count;
            if (left == 0)
            {
                RunInfo(CreateMediaList(folders));
                return;
            }

            var failed = false;
            foreach (var folder in folders.Data.ToArray())
            {
                var f = folder;
                var request = new MediaListInFolder(f, _userId);
                request.OnSuccessRequest += (sender, e) =>
                {
                    f.mediaList = request;
                    Remember(request.Data.MediaList);
                    if (Interlocked.Decrement(ref left) == 0 && !failed)
                        RunInfo(CreateMediaList(folders));
                };
                request.OnFailedRequest += (sender, e) =>
                {
                    if (failed) return;
                    failed = true;
                    ServerInfoFailed("MediaListInFolder " + f.DisplayName);
                };
                _infoRequest = request;
                _queue.Enqueue(request);
            }
            _queue.Pulse();
        }

        private MediaList CreateMediaList(FolderListData folders)
        {
            var request = new MediaList(_userId);
            request.OnSuccessRequest += (sender, e) =>
            {
                Remember(request.Data.MediaList);
                _waitingForResponse = false;
                if (MediaState != ImageServiceMediaState.MediaListSync)
                    SetMediaState(ImageServiceMediaState.MediaListSync);
                Services.SyncManager.ProcessSync(request.Data, folders,
                    Services.FileManager.GetFolderContent(), Services.FileManager.GetFolders());
            };
            request.OnFailedRequest += (sender, e) => ServerInfoFailed("MediaList");
            return request;
        }

        /// <summary>
        /// The next UpdateServerInfo signs in again.
        /// </summary>
        private void ServerInfoFailed(string step)
        {
            _logger.error("UpdateServerInfo: {0} failed", step);
            _waitingForResponse = false;
            _userId = null;
            SetState(ImageServiceState.NotConnected);
            SetMediaState(ImageServiceMediaState.NotSyncronized);
        }
        #endregion

        #region Scheduling
        /// <summary>
        /// Not signed in: the record stays UploadPending for the sync; force (a file dropped on the
        /// uploader) starts that sync.
        /// </summary>
        public void ScheduleForUpload(string path, long dbId, bool force)
        {
            if (!IsSignedIn("ScheduleForUpload " + path))
            {
                if (force) UpdateServerInfo();
                return;
            }

            var request = new UploadMedia(Services.FileManager.GetFullName(path), _userId, dbId);
            request.OnSuccessRequest += (sender, e) => OnUploaded(dbId, e.Data);
            request.OnFailedRequest += (sender, e) => _logger.error("Upload failed: {0}", path);
            Run(request);
        }

        /// <summary>
        /// An upload lands at the root; a file in a subfolder is then moved into its folder.
        /// </summary>
        private void OnUploaded(long dbId, SynoRiaMedia media)
        {
            Remember(new[] { media });
            var inFolder = false;
            var entity = UpdateRecord(dbId, row =>
            {
                row.MediaID = DB.getMediaID(media.Server, media.Id).Value;
                row.RemoteName = media.FileName;
                row.RemoteSize = media.FileSize;
                inFolder = !string.IsNullOrEmpty(Path.GetDirectoryName(row.LocalName));
                row.State = (long)(inFolder ? DB.DB_FileObjectState.MovedFromRootToFolderLocally : DB.DB_FileObjectState.Ready);
            });
            if (entity != null && inFolder)
                ScheduleForUpdate(entity);
        }

        /// <summary>
        /// The file is written under media.mergedFileName: the original name at the root, or
        /// "folder/original name" once ProcessSync has matched it to a folder.
        /// </summary>
        public void ScheduleForDownload(SynoRiaMedia media)
        {
            var request = new DownloadMedia(media);
            request.OnSuccessRequest += (sender, e) =>
            {
                var relativeName = media.mergedFileName;
                var fullName = Services.FileManager.GetFullName(relativeName);
                Directory.CreateDirectory(Path.GetDirectoryName(fullName));
                File.WriteAllBytes(fullName, e.Data);

                var entity = DB.FindMediaByMediaID(media.Server, media.Id);
                if (entity == null) return;
                entity.LocalName = relativeName;
                entity.LocalSize = e.Data.Length;
                entity.State = (long)DB.DB_FileObjectState.Ready;
                DB.UpdateMedia(entity);

                // A server folder with content is made here by its first file; until Ready its
                // record is dropped and made again by each sync, which then misses a rename there.
                var folder = media.mergedFolderId == null ? null : DB.FindFolderByID(media.mergedFolderId.Value);
                if (folder != null && folder.State == (long)DB.DB_FileObjectState.AwaitingForFolderRemotely)
                    UpdateRecord(folder.ID, row => row.State = (long)DB.DB_FileObjectState.Ready);
            };
            request.OnFailedRequest += (sender, e) => _logger.error("Download failed: {0}", media.mergedFileName);
            Run(request);
        }

        /// <summary>
        /// What never reached the server (no media or folder id) only loses its record.
        /// </summary>
        public void ScheduleForDeletion(EntityRow entity)
        {
            var id = entity.ID;
            if (entity.Type == (long)DB.DB_FileObjectType.Folder)
            {
                if (entity.IsFolderIDNull())
                {
                    DB.DeleteMediaByID(id);
                    return;
                }
                if (!IsSignedIn("ScheduleForDeletion " + entity.LocalName)) return;

                var folderKey = entity.FolderID;
                var folder = FindRemoteFolder(entity);
                if (folder == null)
                {
                    // Listed, but gone from the server already.
                    DB.DeleteMediaByFolderID(folderKey);
                    DB.DeleteMediaByID(id);
                    return;
                }
                var request = new DeleteFolder(folder, _userId, id);
                request.OnSuccessRequest += (sender, e) =>
                {
                    // Also removes the folder's own row, which holds its key in FolderID.
                    DB.DeleteMediaByFolderID(folderKey);
                    DB.DeleteMediaByID(id);
                    var list = FolderListData;
                    if (list != null && list.Data != null) list.Data.Remove(folder);
                };
                request.OnFailedRequest += (sender, e) => _logger.error("Folder deletion failed: {0}", folder.DisplayName);
                Run(request);
            }
            else
            {
                if (entity.IsMediaIDNull() || string.IsNullOrEmpty(entity.RemoteName))
                {
                    DB.DeleteMediaByID(id);
                    return;
                }
                if (!IsSignedIn("ScheduleForDeletion " + entity.LocalName)) return;

                var mediaId = entity.MediaID;
                var request = new DeleteMedia(DB.GetImageServerID(entity).Value, entity.RemoteName, entity.LocalName, _userId, id);
                request.OnSuccessRequest += (sender, e) =>
                {
                    DB.DeleteMediaByID(id);
                    lock (_knownMedia) _knownMedia.Remove(mediaId);
                };
                request.OnFailedRequest += (sender, e) => _logger.error("Deletion failed: {0}", request.FileName);
                Run(request);
            }
        }

        public void ScheduleNewFolder(string name, long dbId)
        {
            if (!IsSignedIn("ScheduleNewFolder " + name)) return;

            var request = new CreateFolder(name, _userId, dbId);
            request.OnSuccessRequest += (sender, e) =>
            {
                UpdateRecord(dbId, row =>
                {
                    row.FolderID = DB.getMediaID(request.Data.Server, request.Data.Id).Value;
                    row.State = (long)DB.DB_FileObjectState.Ready;
                });
                long[] waiting;
                lock (_awaitingFolder)
                {
                    waiting = _awaitingFolder.ToArray();
                    _awaitingFolder.Clear();
                }
                foreach (var waitingId in waiting)
                {
                    var row = DB.FindMediaByID(waitingId);
                    if (row != null && row.State == (long)DB.DB_FileObjectState.MovedFromRootToFolderLocally)
                        AddToFolder(row);
                }
            };
            request.OnFailedRequest += (sender, e) => _logger.error("Folder creation failed: {0}", name);
            Run(request);
        }

        /// <summary>
        /// Sends a local rename or move. Server folders are flat, so any change of a folder record
        /// is a rename (a renamed folder can come from SyncManager in a "moved" state). Items not on
        /// the server yet are created or uploaded instead.
        /// </summary>
        public void ScheduleForUpdate(EntityRow entity)
        {
            var id = entity.ID;
            var state = (DB.DB_FileObjectState)entity.State;
            if (state != DB.DB_FileObjectState.RenamedLocally
                && state != DB.DB_FileObjectState.MovedFromRootToFolderLocally
                && state != DB.DB_FileObjectState.MovedFromFolderToRootLocally
                && state != DB.DB_FileObjectState.MovedFromFolderToFolderLocally)
            {
                _logger.debug("ScheduleForUpdate: nothing to send for {0} in state {1}", entity.LocalName, state);
                return;
            }

            if (entity.Type == (long)DB.DB_FileObjectType.Folder)
            {
                if (entity.IsFolderIDNull())
                {
                    ScheduleNewFolder(entity.LocalName, id);
                    return;
                }
                if (!IsSignedIn("ScheduleForUpdate " + entity.LocalName)) return;

                var folder = FindRemoteFolder(entity);
                if (folder == null)
                {
                    _logger.error("ScheduleForUpdate: folder {0} is not on the server", entity.LocalName);
                    return;
                }
                var newName = entity.LocalName;
                var folderKey = entity.FolderID;
                var request = new RenameFolder(folder, newName, _userId);
                request.OnSuccessRequest += (sender, e) =>
                {
                    folder.ActualFolderName = newName;
                    // The folder's files still carry the old folder name in their records.
                    string oldName = null;
                    if (DB.GetActualFolderName(folderKey, ref oldName))
                        DB.UpdateMediasFolderName(folderKey, oldName, newName);
                    UpdateRecord(id, row => row.State = (long)DB.DB_FileObjectState.Ready);
                };
                request.OnFailedRequest += (sender, e) => _logger.error("Folder rename failed: {0}", newName);
                Run(request);
                return;
            }

            if (entity.IsMediaIDNull())
            {
                ScheduleForUpload(entity.LocalName, id, false);
                return;
            }
            if (!IsSignedIn("ScheduleForUpdate " + entity.LocalName)) return;

            switch (state)
            {
                case DB.DB_FileObjectState.RenamedLocally:
                    var request = new RenameMedia(entity, entity.LocalName, DB.GetImageID(entity).Value.ToString(), _userId);
                    request.OnSuccessRequest += (sender, e) => UpdateRecord(id, row => row.State = (long)DB.DB_FileObjectState.Ready);
                    request.OnFailedRequest += (sender, e) => _logger.error("Rename failed: {0}", request.NewName);
                    Run(request);
                    break;
                case DB.DB_FileObjectState.MovedFromRootToFolderLocally:
                    AddToFolder(entity);
                    break;
                case DB.DB_FileObjectState.MovedFromFolderToRootLocally:
                    RemoveFromFolder(entity, true);
                    break;
                case DB.DB_FileObjectState.MovedFromFolderToFolderLocally:
                    RemoveFromFolder(entity, false);
                    break;
            }
        }

        /// <summary>
        /// Adds the media to the folder named by the directory of its LocalName. While that folder
        /// is not on the server yet, it waits for the folder's creation (or the next sync).
        /// </summary>
        private void AddToFolder(EntityRow entity)
        {
            var id = entity.ID;
            var folder = FindRemoteFolder(DB.FindFolderByName(Path.GetDirectoryName(entity.LocalName)));
            SynoRiaMedia media;
            lock (_knownMedia) _knownMedia.TryGetValue(entity.MediaID, out media);
            if (folder == null || media == null)
            {
                _logger.warn("AddToFolder: folder or media of " + entity.LocalName + " not known on the server yet");
                if (media != null)
                    lock (_awaitingFolder) _awaitingFolder.Add(id);
                return;
            }

            var request = new AddMediaToFolder(folder, new List<SynoRiaMedia> { media }, _userId, entity);
            request.OnSuccessRequest += (sender, e) =>
            {
                if (request.AddedMedias != null) Remember(request.AddedMedias);
                UpdateRecord(id, row =>
                {
                    row.FolderID = DB.getMediaID(folder.Server, folder.Id).Value;
                    row.State = (long)DB.DB_FileObjectState.Ready;
                });
            };
            request.OnFailedRequest += (sender, e) => _logger.error("Adding to folder failed: {0}", entity.LocalName);
            Run(request);
        }

        /// <summary>
        /// Takes the media out of its old folder, keeping it at the root; for a move between
        /// folders it is then added to the new one.
        /// </summary>
        private void RemoveFromFolder(EntityRow entity, bool toRoot)
        {
            var id = entity.ID;
            var folder = FindRemoteFolder(entity);
            if (folder == null || folder.mediaList == null || folder.mediaList.Data == null)
            {
                _logger.warn("RemoveFromFolder: content of the folder of " + entity.LocalName + " not known");
                return;
            }

            var request = new DeleteMediaFromFolder(folder, new List<long> { DB.GetImageID(entity).Value }, _userId, id, entity, true);
            request.OnSuccessRequest += (sender, e) =>
            {
                var row = UpdateRecord(id, r =>
                {
                    r["FolderID"] = DBNull.Value;
                    r.State = (long)(toRoot ? DB.DB_FileObjectState.Ready : DB.DB_FileObjectState.MovedFromRootToFolderLocally);
                });
                if (row != null && !toRoot)
                    AddToFolder(row);
            };
            request.OnFailedRequest += (sender, e) => _logger.error("Removing from folder failed: {0}", entity.LocalName);
            Run(request);
        }
        #endregion

        #region Status
        /// <summary>
        /// Waiting requests only; the running one is not counted.
        /// </summary>
        public bool IsAllQueueEmpty()
        {
            return _queue.Length == 0;
        }

        public void SetSynchronizedStatus()
        {
            SetMediaState(ImageServiceMediaState.Syncronized);
        }

        public void SetNotSynchronizedStatus()
        {
            SetMediaState(ImageServiceMediaState.NotSyncronized);
        }

        public string GetUserName()
        {
            return _userName;
        }

        /// <summary>
        /// The base address the server gives with the user's folder list.
        /// </summary>
        public string GetUserWebSiteUrl()
        {
            var list = FolderListData;
            return list == null ? null : list.BaseUrl;
        }
        #endregion

        #region Stop and sign out
        /// <summary>
        /// Drops waiting requests and aborts running ones.
        /// </summary>
        public void Stop()
        {
            _queue.ClearQueue();
            _queue.AbortRunningRequests();
            _waitingForResponse = false;
        }

        /// <summary>
        /// After this the queue takes no more requests.
        /// </summary>
        public void Release(bool abortRunning)
        {
            _queue.Shutdown();
            if (abortRunning)
                _queue.AbortRunningRequests();
        }

        /// <summary>
        /// Forgets the server data; the signed-in user stays until Logout.
        /// </summary>
        public void Reset()
        {
            Stop();
            FolderListData = null;
            lock (_knownMedia) _knownMedia.Clear();
            SetMediaState(ImageServiceMediaState.NotSyncronized);
        }

        /// <summary>
        /// Unlinks the computer: the stored account is removed.
        /// </summary>
        public void Logout()
        {
            _userId = null;
            _userName = null;
            Preferences.UserName = null;
            Preferences.Password = null;
            SetState(ImageServiceState.NotConfigured);
        }

        /// <summary>
        /// An aborted request reports neither success nor failure, so a pass whose step is aborted
        /// is ended here.
        /// </summary>
        public void AbortRunnningRequests(bool skipLogin)
        {
            _queue.AbortRunningRequests(skipLogin);
            if (!(skipLogin && _infoRequest is Login))
                _waitingForResponse = false;
        }
        #endregion

        #region Queue events
        /// <summary>
        /// Raised under the queue's lock. The state becomes Syncronized only when nothing runs, no
        /// pass is under way, sync is not paused, and the last pass did not fail.
        /// </summary>
        private void Queue_OnQueueEmpty(object sender, EventArgs e)
        {
            if (_waitingForResponse || _queue.NumberOfWaitingResponseRequests > 0
                || MediaState == ImageServiceMediaState.NotSyncronized
                || MediaState == ImageServiceMediaState.Syncronized
                || Services.SyncManager.IsStoped)
                return;
            SetSynchronizedStatus();
        }

        /// <summary>
        /// These arrive from the thread pool; one arriving after its request ended does not change
        /// the state.
        /// </summary>
        private void Queue_OnMediaProgress(object sender, ImageServiceMediaStateEventArgs e)
        {
            if (_queue.NumberOfWaitingResponseRequests > 0)
                MediaState = e.Data;
            Fire(OnMediaStateChanged, e);
        }
        #endregion

        #region Helpers
        private static bool IsAccountStored()
        {
            return !string.IsNullOrEmpty(Preferences.UserName) && !string.IsNullOrEmpty(Preferences.Password);
        }

        /// <summary>
        /// Requests that name the user need the sign-in and the folder list of a pass.
        /// </summary>
        private bool IsSignedIn(string what)
        {
            if (_userId != null && FolderListData != null) return true;
            _logger.warn(what + ": not signed in, left for the next sync");
            return false;
        }

        private void Run(ServerRequest request)
        {
            _queue.Enqueue(request);
            _queue.Pulse();
        }

        private void RunInfo(ServerRequest request)
        {
            _infoRequest = request;
            Run(request);
        }

        /// <summary>
        /// The server folder of a folder record, by the folder id packed in its FolderID; for a
        /// file record, the folder it was in.
        /// </summary>
        private SynoRiaFolder FindRemoteFolder(EntityRow entity)
        {
            var list = FolderListData;
            if (entity == null || entity.IsFolderIDNull() || list == null) return null;
            return list.GetFolder(DB.GetFolderID(entity).Value);
        }

        private void Remember(IEnumerable<SynoRiaMedia> medias)
        {
            lock (_knownMedia)
                foreach (var media in medias)
                    _knownMedia[DB.getMediaID(media.Server, media.Id).Value] = media;
        }

        /// <summary>
        /// Reads the record again before changing it, as it may have changed while the request
        /// ran. Returns the stored row, or null when the record is gone.
        /// </summary>
        private static EntityRow UpdateRecord(long id, Action<EntityRow> change)
        {
            var row = DB.FindMediaByID(id);
            if (row == null) return null;
            change(row);
            return DB.UpdateMedia(row);
        }

        private void SetState(ImageServiceState state)
        {
            State = state;
            var handler = OnStatusChanged;
            if (handler != null) handler(this, new ImageServiceStateEventArgs(state));
        }

        private void SetMediaState(ImageServiceMediaState state)
        {
            MediaState = state;
            Fire(OnMediaStateChanged, new ImageServiceMediaStateEventArgs(state));
        }

        private void Fire(EventHandler<ImageServiceMediaStateEventArgs> handler, ImageServiceMediaStateEventArgs e)
        {
            if (handler != null) handler(this, e);
        }
        #endregion
    }
}
