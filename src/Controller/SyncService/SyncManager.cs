/*
 * Keeps a local image folder, its database records and the image service's server view in step.
 * File watcher events for new, deleted, renamed or moved items mark records with a state and pass
 * them to ScheduleMediaActionFromFileSystem, which switches on that state to queue uploads,
 * deletions, updates or new folders on ImageService, or to remove local copies. ProcessSync takes
 * a server snapshot of media and folders plus the local file and folder lists and reconciles them
 * in ordered passes. Server-side differences go through ScheduleMediaActionFromServer_Exists. A
 * repeating timer and media state events call ImageService.UpdateServerInfo, and one static lock
 * serializes event handling with ProcessSync.
 */
namespace BelveVo.Controller.SyncService
{
    using System;
    using System.Collections.Generic;
    using System.Timers;
    using BelveVo.Controller.FileSystem;
    using BelveVo.Controller.SynoRiaService;
    using BelveVo.Database;
    using BelveVo.Controller.Events;
    using System.IO;
    using BelveVo.Controller.Logger;
    using static BelveVo.Controller.Services;
    using BelveVo.Controller.Settings;
    using SkyPath;

    /// <summary>
    /// сщьщмтвщ файловой системы с сервером и локальной базой данных
    /// </summary>
    public sealed class SyncManager : IDisposable
    {
        /// <summary>
        /// Static lock shared by every instance, so file watcher handlers and ProcessSync never
        /// change records or the file lists at the same time.
        /// </summary>
        private static readonly object Mutex = new object();
        private readonly Logger _logger = new Logger(typeof(SyncManager));
        /// <summary>
        /// Static flag set for the length of a ProcessSync run. A call that sees it set returns at
        /// once and does not wait for the lock.
        /// </summary>
        private static bool _busy;
        /// <summary>
        /// Set by SyncStop and toggled by PauseResume. While it is true, a synchronized state does
        /// not restart the refresh timer.
        /// </summary>
        public bool IsStoped { get; private set; }
        /// <summary>
        /// Repeating refresh timer, created disabled. Release sets it to null, so methods that
        /// touch it must not run after Release.
        /// </summary>
        private Timer _timer;


        /// <summary>
        /// отвечает за синхронизацию памяти, диска и сервера на их основе. постоянно работает в фоновом режиме, выполняя определённые задачи и перенося инфу между разными местами хранения
        /// </summary>
        public SyncManager()
        {
            // Records of jobs left unfinished are cleared before any event is hooked. ProcessSync
            // repeats this at the start of each pass.
            DB.DeleteUnfinishedJobs();
            if (_timer == null)
            {
                // AutoReset makes it fire again every interval once started. It starts only
                // through StartRecurringRefresh or ChangeRecurringRefreshInterval.
                _timer = new Timer
                {
                    AutoReset = true,
                    Enabled = false,
                    Interval = Preferences.RefreshInterval*1000
                };
                // The Elapsed handler runs on a thread pool thread, because no synchronizing
                // object is set.
                _timer.Elapsed += RefreshTimerElapsed;
            }
            // These three handlers take the static lock. They run one at a time with each other
            // and with ProcessSync.
            FileManager.OnDeleted += FileManager_OnDeleted;
            FileManager.OnNew += FileManager_OnNew;
            FileManager.OnUpdated += FileManager_OnUpdated;
             
            // The timer is started later, from this handler, once the service reports a
            // synchronized state.
            ImageService.OnMediaStateChanged += OnImageServerMediaStateChanged;   
        }

        private void OnImageServerMediaStateChanged(object sender, ImageServiceMediaStateEventArgs e)
        {
            if(ImageService.MediaState == ImageServiceMediaState.Syncronized && !IsStoped)
            {
                // Periodic refresh starts only once the image service reports a synchronized
                // state, and not while sync is paused or stopped.
                StartRecurringRefresh();
            }
            
        }

        /// <summary>
        /// Applies a new Preferences.RefreshInterval and keeps the timer's running state. A stopped
        /// timer stays stopped, and a running one restarts with the new interval.
        /// </summary>
        public void ChangeRecurringRefreshInterval()
        {
            var enabled = false;
            if (_timer.Enabled)
            {
                _timer.Stop();
                enabled = true;
            }
            // RefreshInterval is in seconds and Interval is in milliseconds. For example, 30
            // becomes 30000.
            _timer.Interval = Preferences.RefreshInterval * 1000;
            if (enabled) _timer.Start();
        }

        /// <summary>
        /// Stopping before setting the interval restarts the countdown. A call while the timer runs
        /// therefore delays the next tick by a full interval.
        /// </summary>
        public void StartRecurringRefresh()
        {
            if (_timer.Enabled)
                _timer.Stop();
            _timer.Interval = Preferences.RefreshInterval * 1000;
            _timer.Start();
        }

        /// <summary>
        /// Refreshes server info only when the service is synchronized, unless forceStart is set.
        /// PauseResume uses forceStart to resume from any state.
        /// </summary>
        public void Sync(bool forceStart)
        {
            if (ImageService.MediaState == ImageServiceMediaState.Syncronized || forceStart)
                ImageService.UpdateServerInfo();
        }


        /// <summary>
        /// Ignores IsStoped. SyncStop and pausing stop the timer, so ticks end that way.
        /// </summary>
        private static void RefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            ImageService.UpdateServerInfo();
        }

        #region FileSystemWatcherEvents

        /// <summary>
        /// Schedules each new item by its database state. A missing record is created as a local
        /// one inside ScheduleMediaActionFromFileSystem.
        /// </summary>
        private void FileManager_OnNew(object sender, FileSystemListenerEventArgs e)
        {
            // A null or empty batch returns before the lock, so the pending flag is not cleared
            // for it.
            if (e == null || e.Objects.Count == 0) return;

            lock (Mutex)
            {
                try
                {
                    foreach (var file in e.Objects)
                        ScheduleMediaActionFromFileSystem(file);
                }
                finally
                {
                    // Runs in finally, so the pending flag is cleared even if scheduling one file
                    // throws. The exception still leaves the handler.
                    ImageService.NewFilesPending = false;
                }
            }

        }
        /// <summary>
        /// Marks each deleted item DeletedLocally, then schedules it, which routes that state to
        /// ImageService.ScheduleForDeletion.
        /// </summary>
        private void FileManager_OnDeleted(object sender, FileSystemListenerEventArgs e)
        {
            if (e == null || e.Objects.Count == 0) return;
            lock (Mutex)
            {
                try
                {


                    foreach (var file in e.Objects)
                    {
                        // Files are looked up by relative path and folders by name. Items with no
                        // record are skipped, since nothing on the server corresponds to them.
                        var entity = file.Type == FileObjectType.File
                                           ? DB.FindImageByRelativePath(file.PathName, true)
                                           : DB.FindFolderByName(file.PathName);
                        if (entity == null)
                        {
                            continue;
                        }
                        entity.State = (long)DB.DB_FileObjectState.DeletedLocally;

                        // The state is saved before scheduling, because
                        // ScheduleMediaActionFromFileSystem looks the record up again by path and
                        // switches on the state it finds.
                        DB.UpdateMedia(entity);
                        ScheduleMediaActionFromFileSystem(file);
                    }
                }
                finally
                {
                    ImageService.DeletedFilesPending = false;
                }
            }
        }
        /// <summary>
        /// Handles renames and moves. It finds the record under the old path, stores the new path,
        /// and picks a local rename or move state from where the item now sits.
        /// </summary>
        private void FileManager_OnUpdated(object sender, FileSystemListenerEventArgs e)
        {
            if (e == null || e.Objects.Count == 0) return;
            lock (Mutex)
            {
                try
                {


                    foreach (var file in e.Objects)
                    {
                        // Only objects that carry an old path can be matched to a record, so plain
                        // objects are skipped.
                        var fileExtended = file as IFileSystemObjectEx;
                        if (fileExtended == null)
                        {
                            continue;
                        }

                        var entity = file.Type == FileObjectType.File
                                           ? DB.FindImageByRelativePath(fileExtended.OldPathName, true)
                                           : DB.FindFolderByName(fileExtended.OldPathName);
                        if (entity == null)
                        {
                            continue;
                        }

                        entity.LocalName = fileExtended.PathName;
                        // A record already marked MovedRemotely keeps that state. The check below
                        // then schedules nothing, so that move is not reported back to the server.
                        if (entity.State != (long)DB.DB_FileObjectState.MovedRemotely)
                        {


                            // This is the new parent directory relative to the root. It is empty
                            // for an item at the root, for example "a.jpg".
                            var directory = Path.GetDirectoryName(entity.LocalName);
                            if (!entity.IsFolderIDNull())
                            {
                                var parentEntity = DB.FindFolderByID(entity.FolderID);
                                // Compares the new directory with the parent folder record's name.
                                // "Trip/a.jpg" renamed to "Trip/b.jpg" stays in "Trip" and becomes
                                // RenamedLocally. A move to "b.jpg" gives an empty directory and
                                // becomes MovedFromFolderToRootLocally. A missing parent record
                                // also yields RenamedLocally.
                                if (parentEntity != null && parentEntity.LocalName != directory)
                                {
                                    if (string.IsNullOrEmpty(directory))
                                        entity.State = (long)DB.DB_FileObjectState.MovedFromFolderToRootLocally;
                                    else
                                        entity.State = (long)DB.DB_FileObjectState.MovedFromFolderToFolderLocally;
                                }
                                else
                                    entity.State = (long)DB.DB_FileObjectState.RenamedLocally;
                            }
                            else
                            {
                                // A null FolderID means the item sat at the root. Any directory in
                                // the new path means it moved into a folder.
                                if (!string.IsNullOrEmpty(directory))
                                    entity.State = (long)DB.DB_FileObjectState.MovedFromRootToFolderLocally;
                                else
                                    entity.State = (long)DB.DB_FileObjectState.RenamedLocally;
                            }
                        }

                        DB.UpdateMedia(entity);
                        // Only the four local rename or move states lead to an update being
                        // queued. Other states, such as MovedRemotely, are just saved.
                        if (entity.State == (long)DB.DB_FileObjectState.RenamedLocally ||
                            entity.State == (long)DB.DB_FileObjectState.MovedFromRootToFolderLocally ||
                            entity.State == (long)DB.DB_FileObjectState.MovedFromFolderToFolderLocally ||
                            entity.State == (long)DB.DB_FileObjectState.MovedFromFolderToRootLocally)
                        {
                            ScheduleMediaActionFromFileSystem(file);
                        }
                    }
                }
                finally
                {
                    // Cleared in finally, like the other pending flags, whatever happened in the
                    // loop.
                    ImageService.UpdatedFilesPending = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Reconciles one server snapshot with the local files and folders in fixed order. First
        /// server folders are handled and their media merged, then target paths are assigned, then
        /// each server media is compared to local files. Leftover local files come next, then local
        /// folders, and last the status is set to synchronized. The caller's files list and
        /// localFolders array are changed in place.
        /// </summary>
        public void ProcessSync(MediaListData mediaList,
                                FolderListData folderList,
                                List<IFileSystemObject> files,
                                String[] localFolders)
        {
            // Checked before taking the lock. A second caller while a pass runs gets no work done
            // and no signal.
            if (_busy) return;

            lock (Mutex)
            {
                try
                {
                    _busy = true;

                    _logger.debug("ProcessSync");

                    // Nothing runs unless all inputs are present and the service is Syncronized or
                    // in MediaListSync. The return still passes through finally, which resets
                    // _busy.
                    if (files == null || mediaList == null || folderList == null
                        || mediaList.MediaList == null || folderList.Data == null
                        || (ImageService.MediaState != ImageServiceMediaState.Syncronized
                            && ImageService.MediaState != ImageServiceMediaState.MediaListSync))
                    {
                        _logger.warn("ProcessSync exited with no job done");
                        return;
                    }

                    _logger.debug("ProcessSync: mediaList.Count={0}, files.Count={1}, folders.Count={2}",
                                 mediaList.Count, files.Count, folderList.Data.Count);

                    DB.DeleteUnfinishedJobs();

                    /* new media processing behavior
                    * first iterate over all the folders from the server
                    *  for each folder:
                    *   check folder exsists in the DB table
                    *   - if not - register it in the DB table assuming:
                    *        it already exsited on the server but wasn't registered locally
                    *   - make sure folder exsits locally - if not it was renamed hance the mismatch between local name and timage service name
                    *        create a local folder and rename it with the remote name
                    *   - check that the folder.media list is not empty
                    *   - go over every media in the folder.medialist and "add" it to the mediaList
                    *      
                    *  
                    */
                    _logger.debug("--- loop over folderList.Data");
                    foreach (var folder in folderList.Data)
                    {
                        _logger.debug("folder.ActualFolderName = " + folder.ActualFolderName);

                        // Folder names that are empty, rooted, carry invalid characters or contain
                        // dot or space-only segments are skipped. Media in them are also never
                        // merged below.
                        if (!IsRelativePathInsideRoot(folder.ActualFolderName))
                        {
                            _logger.warn("ProcessSync: skipped folder with unsupported name " + folder.ActualFolderName);
                            continue;
                        }

                        // The folder record is keyed by the value DB.getMediaID builds from server
                        // and id. A folder unknown locally gets a record inserted from the server
                        // data.
                        var entity = DB.FindFolderByID(
                            (long)DB.getMediaID(folder.Server, folder.Id));

                        entity = entity
                                 ?? DB.InsertNewFolderRemotely(
                                     folder.Server,
                                     folder.Id,
                                     folder.ActualFolderName);

                        _logger.debug("entity.State = " + ((DB.DB_FileObjectState)entity.State).ToString());
                        _logger.debug("entity.LocalName = " + entity.LocalName);
                        var stateIsReadyButDifferentNames = entity.State == (long)DB.DB_FileObjectState.Ready && folder.ActualFolderName != entity.LocalName;
                        _logger.debug("stateIsReadyButDifferentNames? " + stateIsReadyButDifferentNames);
                        //if state is ready and different names - I assume it was renamed remotely
                        if (stateIsReadyButDifferentNames)
                        {
                            // The record still holds the old local name. If that directory exists,
                            // it is renamed on disk now, and the records and lists under it are
                            // rewritten to match.
                            var directoryExists = Directory.Exists(FileManager.GetFullName(entity.LocalName));
                            _logger.debug("directoryExists? " + directoryExists);
                            //make sure folder exsits locally - if not it was renamed hance the mismatch between local name and the image service name
                            //if it doesn't exist - create folder and rename it
                            if (directoryExists)
                            {
                                //if it exists rename it according to remote name
                                Directory.Move(FileManager.GetFullName(entity.LocalName), FileManager.GetFullName(folder.ActualFolderName));
                                _logger.debug("loop through " + localFolders.Length + " localFolders");
                                //rename it in "localFolders"
                                for (var i = 0; i < localFolders.Length; i++)
                                {
                                    var f = Path.GetFileName(localFolders[i]);
                                    var localFolderFound = f == entity.LocalName;
                                    _logger.debug("localFolderFound? " + localFolderFound);
                                    _logger.debug("f = " + f);
                                    _logger.debug("entity.LocalName = " + entity.LocalName);

                                    if (localFolderFound)
                                    {
                                        _logger.debug("localFolders[i] was " + localFolders[i]);
                                        localFolders[i] = Path.Combine(Path.GetDirectoryName(localFolders[i]), folder.ActualFolderName);
                                        _logger.debug("localFolders[i] became " + localFolders[i]);
                                        break;
                                    }
                                }
                                entity.LocalName = folder.ActualFolderName;
                                _logger.debug("entity.LocalName = folder.ActualFolderName" + entity.LocalName);
                                DB.UpdateMedia(entity);
                                _logger.debug("- loop over subfolder items to rename first part of LocalName");
                                // Rewrites each child's first path segment. For example, with
                                // slashIndex at the first separator, "Old\pic.jpg" becomes "New"
                                // plus "\pic.jpg". The matching entry in files is renamed too, so
                                // the media loop below still finds the file.
                                foreach (var media in DB.FindMediaByFolderID(entity.FolderID))
                                {
                                    var slashIndex = media.LocalName.IndexOf(Path.DirectorySeparatorChar);
                                    var newName = entity.LocalName + media.LocalName.Substring(slashIndex);
                                    _logger.debug("newName = " + newName);
                                    foreach (var file in files)
                                    {
                                        var fileMatchesEntityByName = file.PathName == media.LocalName;
                                        _logger.debug("fileMatchesEntityByName? " + fileMatchesEntityByName);
                                        if (fileMatchesEntityByName)
                                        {
                                            file.PathName = newName;
                                            break;
                                        }
                                    }
                                    media.LocalName = newName;
                                    DB.UpdateMedia(media);
                                }
                            }
                            else
                            {
                                //create folder and rename it
                                _logger.debug("ScheduleForUpdate");
                                // The old directory is missing locally, so the work is left to an
                                // update queued on the image service.
                                ImageService.ScheduleForUpdate(entity);
                            }
                        }

                        _logger.debug("folder.mediaList == null? " + (folder.mediaList == null));
                        // A null mediaList ends work on this folder before any merge or local
                        // cleanup.
                        if (folder.mediaList == null)
                            continue; //if folder.mediaList is null folder wasn't fetched because it was supposedly empty

                        var folderMediaListDataIsEmpty = folder.mediaList.Data == null
                                                         || folder.mediaList.Data.Count == 0;

                        _logger.debug("folderMediaListDataIsEmpty? " + folderMediaListDataIsEmpty);

                        if (folderMediaListDataIsEmpty)
                        {
                            _logger.debug("entity.State = " + ((DB.DB_FileObjectState)entity.State).ToString());
                            // A folder first seen on the server and empty there is created locally
                            // if missing, then marked Ready.
                            var entityIsAwaitingForFolderRemotely = entity.State == (long)DB.DB_FileObjectState.AwaitingForFolderRemotely;
                            _logger.debug("entityIsAwaitingForFolderRemotely? " + entityIsAwaitingForFolderRemotely);
                            //create local folder
                            if (entityIsAwaitingForFolderRemotely)
                            {
                                var folderNotExists = !Directory.Exists(FileManager.GetFullName(folder.ActualFolderName));
                                _logger.debug("folderNotExists? " + folderNotExists);
                                if (folderNotExists)
                                {
                                    var dataSyncFileSystemObject = FileSystemObject.CreateFolder(folder.ActualFolderName);
                                    entity.LocalName = dataSyncFileSystemObject.PathName;
                                }

                                // From here ActualFolderName holds the local name. The later path
                                // merge and the remote folder lookup in the local folder loop then
                                // compare against it.
                                folder.ActualFolderName = entity.LocalName;

                                entity.State = (long)DB.DB_FileObjectState.Ready;
                                DB.UpdateMedia(entity);
                            }
                            else
                            {
                                _logger.debug("folder.ActualFolderName was " + folder.ActualFolderName);
                                folder.ActualFolderName = entity.LocalName;
                                _logger.debug("folder.ActualFolderName became " + folder.ActualFolderName);
                            }

                            //remove items inside current folder from local files
                            //покрывается полностью соответствующим условием
                            /* if it is empty - it usually has data in directory that ought
                            * to be deleted locally *provided there are medias in that folder
                            * */
                            if (folder.mediaList.Data == null)
                                files.RemoveAll(f => f.PathName.StartsWith(entity.LocalName + Path.DirectorySeparatorChar));
                        }
                        else
                        {
                            // Adds folder media missing from the top-level list, matched by Id and
                            // Server, so the media loop below handles them too.
                            foreach (var searchMedia in folder.mediaList.Data.MediaList)
                            {
                                var media = mediaList.MediaList.Find(listed => listed.Id == searchMedia.Id && listed.Server == searchMedia.Server);
                                if (media == null)
                                    mediaList.MediaList.Add(searchMedia);
                            }
                        }
                    }


                    /*
                     * Next go over every media in mediaList and if it 
                     * was found in any folder in folderList
                     * substitute its folder id and mergedFilename 
                     */

                    foreach (var media in mediaList.MediaList)
                    {
                        // Finds the first folder listing this media's Id, then stops both loops.
                        // It sets mergedFolderId and mergedFileName, the server's folder plus
                        // original name. For example, "Trip" and "a.jpg" give "Trip\a.jpg".
                        var breakOut = false;
                        foreach (var folder in folderList.Data)
                        {
                            if (folder.mediaList != null && folder.mediaList.Data != null)
                            {
                                foreach (var searchMedia in folder.mediaList.Data.MediaList)
                                {
                                    if (media.Id != searchMedia.Id) continue;
                                    breakOut = true;
                                    // A folder name that fails the check gives null here. The
                                    // check below then rejects it, and the media keeps no merged
                                    // path.
                                    var mergedFileName = IsRelativePathInsideRoot(folder.ActualFolderName)
                                                             ? Path.Combine(folder.ActualFolderName,
                                                                            media.OriginalFileName)
                                                             : null;
                                    if (!IsRelativePathInsideRoot(mergedFileName))
                                    {
                                        _logger.warn("ProcessSync: skipped media with unsupported name " + media.OriginalFileName);
                                        break;
                                    }
                                    media.mergedFolderId = DB.getMediaID(folder.Server, folder.Id);
                                    media.mergedFileName = mergedFileName;
                                    break;
                                }
                            }
                            if (breakOut)
                            {
                                break;
                            }
                        }
                    }



                    /* new media processing behavior
                     * iterate over all the medias returned from server 
                     */
                    _logger.debug("--- loop over mediaList.MediaList");
                    foreach (var media in mediaList.MediaList)
                    {
                        // Looked up by server and id. A media with no record is treated as added
                        // on the server and goes to ScheduleMediaActionFromServer.
                        var entity = DB.FindMediaByMediaID(media.Server, media.Id);
                        //entity.mediaID == media.Id ensures it
                        if (entity == null)
                        {
                            //entity is not in db - i assume this media was uploaded locally right on the server but was not registered locally
                            //show entity - downloaded or moved into folder
                            _logger.debug("entity is null, downloading, media = " + media.FileName);
                            ScheduleMediaActionFromServer(media);
                            continue;
                        }
                        //the entity is in the localdb
                        //let's take a look at local file list

                        _logger.debug("entity is " + entity.LocalName + " , trying to find its status");
                        IFileSystemObject foundfile = null;
                        foreach (var file in files)
                        {
                            // Case-insensitive match of a local file to the record's path, using
                            // the current culture.
                            if (!file.PathName.Equals(entity.LocalName, StringComparison.CurrentCultureIgnoreCase)) continue;
                            _logger.debug("entity.State = " + ((DB.DB_FileObjectState)entity.State).ToString());
                            var renamedOrMovedLocally =
                                entity.State == (long)DB.DB_FileObjectState.RenamedLocally
                                || entity.State == (long)DB.DB_FileObjectState.MovedFromRootToFolderLocally
                                || entity.State == (long)DB.DB_FileObjectState.MovedFromFolderToRootLocally
                                || entity.State == (long)DB.DB_FileObjectState.MovedFromFolderToFolderLocally
                                ;


                            _logger.debug("if not renamed or moved locally (which is " + renamedOrMovedLocally + " ) will compare entity.LocalName to media.mergedFileName = " + media.mergedFileName);

                            //if not renamed or moved locally (renamedOrMovedLocally = false)
                            //compare entity.LocalName to media.mergedFileName
                            //in case there is a difference
                            //move entity file locally
                            if (renamedOrMovedLocally)
                            {
                                _logger.debug("file renamed or moved locally");
                                ScheduleMediaActionFromFileSystem(file);
                            }
                            else if (!string.Equals(Path.GetDirectoryName(
                                file.PathName), Path.GetDirectoryName(media.mergedFileName),
                                StringComparison.CurrentCultureIgnoreCase)
                            || !string.Equals(Path.GetFileName(
                                file.PathName), Path.GetFileName(media.mergedFileName),
                                StringComparison.CurrentCultureIgnoreCase)
                                )
                            {
                                _logger.debug("file moved remotely");
                                entity.State = (long)DB.DB_FileObjectState.MovedRemotely;
                                var updatedEntity = DB.UpdateMedia(entity);
                                ScheduleMediaActionFromServer_Exists(updatedEntity, media);
                            }

                            _logger.debug("file is synced");
                            // Any match counts as found, whatever was scheduled. It is taken out
                            // of files so the leftover loop skips it. The removal is followed by
                            // break, so the foreach does not continue over a changed list.
                            foundfile = file;
                            files.Remove(foundfile);
                            break;
                        }


                        // The server has this media but no local file matched. It is marked
                        // DeletedLocally, and the server copy is deleted only if the record has a
                        // RemoteName and a MediaID.
                        if (foundfile == null)
                        {
                            _logger.debug("file deleted locally");
                            entity.State = (long)DB.DB_FileObjectState.DeletedLocally;
                            var updatedEntity = DB.UpdateMedia(entity);
                            ScheduleMediaActionFromServer_Exists(updatedEntity, media);
                        }
                    }
                    _logger.debug("--- loop over rest of local files, not present on server");
                    // Files still here have no server media. A known record becomes
                    // DeletedRemotely, and scheduling then removes the local file and the record.
                    // An unknown file gets a new local record, whose state decides the action.
                    foreach (var file in files)
                    {
                        _logger.debug("file.PathName = " + file.PathName);
                        var entity = DB.FindImageByRelativePath(file.PathName, true);
                        // A record waiting for its upload (a file dropped on the uploader while
                        // this pass runs) is not on the server yet, and its upload is scheduled.
                        if (entity != null && (entity.State == (long)DB.DB_FileObjectState.UploadPending
                                               || entity.State == (long)DB.DB_FileObjectState.Uploading))
                            continue;
                        // Records awaiting or running an upload were skipped above. Only other
                        // known records are marked deleted on the server.
                        if (entity != null)
                        {
                            _logger.debug("file was deleted remotely");
                            entity.State = (long)DB.DB_FileObjectState.DeletedRemotely;
                            DB.UpdateMedia(entity);
                        }
                        else
                        {
                            _logger.debug("file was created locally");
                        }
                        ScheduleMediaActionFromFileSystem(file);
                    }
                    /* localFolders is a string list that contains all the
                    * names of subfolders of current inner folder
                    * they may be fetched with ImageService.getAllFilesLocal
                    * note: passing a list of files Extension = *.* implies
                    * only the names of subfolders will be returned
                    * 
                    * then
                    * we are to loop throug those subfolders
                    * we are to view according chnages were made remotely that hadn't been reflected locally
                    */
                    _logger.debug("--- loop over localFolders");
                    foreach (var folder in localFolders)
                    {
                        _logger.debug("folder = " + folder);
                        // The folder is looked up by relative path. A folder with no record gets
                        // one inserted as a local folder.
                        var relativePath = FileManager.GetRelativePathFromFull(folder);

                        var entity = DB.FindFolderByName(relativePath) ?? DB.InsertNewFolderLocally(relativePath);

                        if (entity == null)
                        {
                            _logger.error("can not create record in database");
                            // The return leaves the whole pass. Remaining folders and the
                            // synchronized status step are skipped, and finally still resets
                            // _busy.
                            return;
                        }

                        _logger.debug("entity.State = " + ((DB.DB_FileObjectState)entity.State).ToString());

                        //if the ids are the same and local name is different it means that the folder was renamed locally
                        //right click > "Rename" command will call EndRename(). So will any changes made in the current inner subfolder
                        /* fortunately I don't have to deal with it because UPDATE effects on 
                         * deeper subfolders will be processed and uploaded afterwards
                         * in effect synchronization will be complete
                         * */
                        //the folder status doesn't imply renaming - only creation

                        if (entity.State == (long)DB.DB_FileObjectState.AwaitingForFolderLocally)
                        {
                            _logger.debug("folder was created locally");
                            ImageService.ScheduleNewFolder(entity.LocalName, entity.ID);
                        }
                        else
                        {
                            // Case-sensitive match against the server folder names, which by now
                            // hold local names. A non-new folder with no match is treated as
                            // deleted on the server.
                            var foundRemoteFolder = false;
                            foreach (var remoteFolder in folderList.Data)
                            {
                                if (remoteFolder.ActualFolderName != entity.LocalName) continue;
                                foundRemoteFolder = true;
                                break;
                            }
                            if (!foundRemoteFolder)
                            {
                                _logger.debug("folder was deleted remotely");
                                entity.State = (long)DB.DB_FileObjectState.DeletedRemotely;
                                DB.UpdateMedia(entity);
                                // Builds an object for the folder path, so the shared scheduler
                                // removes the local folder and its record through the
                                // DeletedRemotely branch.
                                var file = FileSystemObject.CreateFileObject(relativePath, true, 0);
                                ScheduleMediaActionFromFileSystem(file);
                            }
                            else
                            {
                                _logger.debug("folder is synced");
                            }
                        }
                    }
                    // The status becomes synchronized only when nothing is queued and no response
                    // is awaited. Otherwise it is left as it was.
                    if (ImageService.IsAllQueueEmpty() && ImageService.NotWaitingForResponse)
                    {
                        ImageService.SetSynchronizedStatus();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed. The caller gets no result and finally
                    // resets _busy.
                    _logger.error(ex);
                }
                finally
                {
                    _busy = false;
                }
            }
        }


        /// <summary>
        /// Accepts only relative paths that stay below the root. It returns false for null or empty
        /// text, invalid path characters, rooted paths, and any segment made only of dots or
        /// spaces. For example, "a\..\b", "a\.\b" and "..." are rejected, while "a\b" and "a\\b"
        /// pass, since empty segments are allowed.
        /// </summary>
        private static bool IsRelativePathInsideRoot(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath)
                || relativePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0
                || Path.IsPathRooted(relativePath))
                return false;
            foreach (var part in relativePath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
            {
                if (part.Length > 0 && part.TrimEnd(' ', '.').Length == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// This one looks for state in local db to decide what to do with the media object
        /// </summary>
        public bool ScheduleMediaActionFromFileSystem(IFileSystemObject file, bool force = false)
        {
            // Finds the record by path or name, or inserts a new local one. The stored state then
            // picks the action.
            SkypathDataSet.EntityRow entity = null;
            if (file.Type == FileObjectType.File)
                entity = DB.FindImageByRelativePath(file.PathName, true) ?? DB.InsertNewImageLocally(file.PathName, file.Size);
            else
                entity = DB.FindFolderByName(file.PathName) ?? DB.InsertNewFolderLocally(file.PathName);

            if (entity == null)
            {
                _logger.error("can not create record in database");
                return false;
            }

            // Returns true when a deletion, upload or new folder is queued, or a remote deletion
            // is applied. Returns false after queuing an update for local rename or move states,
            // and for DownloadPending, MovedRemotely and any other state. force reaches only the
            // upload call.
            switch ((DB.DB_FileObjectState)entity.State)
            {
                case DB.DB_FileObjectState.DeletedLocally:
                    ImageService.ScheduleForDeletion(entity);
                    return true;
                case DB.DB_FileObjectState.DeletedRemotely:
                    // Applied at once: the local file is removed and its record deleted, with
                    // nothing queued on the service.
                    FileManager.Remove(entity.LocalName);
                    DB.DeleteMediaByID(entity.ID);
                    return true;
                case DB.DB_FileObjectState.UploadPending:
                    ImageService.ScheduleForUpload(file.PathName, entity.ID, force);
                    return true;
                case DB.DB_FileObjectState.DownloadPending:
                    _logger.error("ScheduleMediaActionFromFileSystem (local). Incosistent media state state:{0}",
                                  Enum.ToObject(typeof(DB.DB_FileObjectState), entity.State).ToString());
                    break;
                case DB.DB_FileObjectState.AwaitingForFolderLocally:
                    ImageService.ScheduleNewFolder(entity.LocalName, entity.ID);
                    return true;
                case DB.DB_FileObjectState.RenamedLocally:
                case DB.DB_FileObjectState.MovedFromRootToFolderLocally:
                case DB.DB_FileObjectState.MovedFromFolderToRootLocally:
                case DB.DB_FileObjectState.MovedFromFolderToFolderLocally:
                    ImageService.ScheduleForUpdate(entity);
                    break;
                case DB.DB_FileObjectState.MovedRemotely:
                    break;
            }
            return false;
        }

        /// <summary>
        /// This one is for media comming from server and not present locally
        /// </summary>
        private void ScheduleMediaActionFromServer(SynoRiaMedia media)
        {
            // The new record's state, chosen on insert, decides the action below. A failed insert
            // is logged there.
            var entity = DB.InsertNewImageRemotely(media.Server, media.Id, media.mergedFolderId,
                                                        media.FileName,
                                                        media.FileSize);
            ScheduleMediaActionFromServer_Exists(entity, media);
        }

        private void ScheduleMediaActionFromServer_Exists(SkypathDataSet.EntityRow entity, SynoRiaMedia media)
        {
            if (entity == null)
            {
                _logger.error("can not create record in database");
                return;
            }

            // Acts on the state the record now holds. Download states queue a download, and remote
            // deletion removes the local copy and record. Upload states are logged as
            // inconsistent, and any other state is left unchanged.
            switch ((DB.DB_FileObjectState)entity.State)
            {
                case DB.DB_FileObjectState.Downloading:
                case DB.DB_FileObjectState.DownloadPending:
                    ImageService.ScheduleForDownload(media);
                    break;
                case DB.DB_FileObjectState.DeletedLocally:
                    // A server deletion is queued only for a record that has a remote name and a
                    // media id.
                    if (!string.IsNullOrEmpty(entity.RemoteName) && !entity.IsMediaIDNull())
                        ImageService.ScheduleForDeletion(entity);
                    break;
                case DB.DB_FileObjectState.DeletedRemotely:
                    FileManager.Remove(entity.LocalName);
                    DB.DeleteMediaByID(entity.ID);
                    break;
                case DB.DB_FileObjectState.Uploading:
                case DB.DB_FileObjectState.UploadPending:
                    _logger.error("ScheduleMediaActionFromServer (server-side). Incosistent media state id:{0}, state:{1}", 
                                  media.Id, 
                                  Enum.ToObject(typeof(DB.DB_FileObjectState), entity.State).ToString());
                    break;
                case DB.DB_FileObjectState.MovedRemotely:
                    /* it is not the right name - it could be the name that was passed
                     * along with id and server * of the media when it was created
                     * */
                    FileManager.Move(entity.LocalName, ref media.mergedFileName);
                    entity.LocalName = media.mergedFileName;
                    // A null mergedFolderId stores DBNull, which later reads as IsFolderIDNull,
                    // meaning the item sits at the root. The record then returns to Ready.
                    entity["FolderID"] = (object)media.mergedFolderId ?? DBNull.Value;
                    entity.State = (long)DB.DB_FileObjectState.Ready;
                    DB.UpdateMedia(entity);
                    break;
                default:
                    //пропускаем в остальных случаях
                    //constructing
                    //constructing_ThumbnailCreating
                    //constructing_ThumbnailUrlGetting
                    //ready
                    //moving
                    break;
            }
        }


        #region ISyncManager Members

        /// <summary>
        /// Unhooks the file and ImageService state events and drops the timer.
        /// </summary>
        internal void Release()
        {
            // Each subscription from the constructor is removed. The timer is stopped and its
            // reference dropped, so later timer calls on this instance would have no timer.
            FileManager.OnDeleted -= FileManager_OnDeleted;
            FileManager.OnNew -= FileManager_OnNew;
            FileManager.OnUpdated -= FileManager_OnUpdated;
            ImageService.OnMediaStateChanged -= OnImageServerMediaStateChanged;
            _timer.Stop();
            _timer = null;
        }

        public void SyncStop()
        {
            // Stops the image service and the timer. While IsStoped is set, a synchronized state
            // no longer restarts the timer.
            IsStoped = true;
            ImageService.Stop();
            _timer.Stop();
        }

        public void PauseResume()
        {
            // Resuming clears the flag and forces a server refresh. The timer restarts once the
            // service reports a synchronized state.
            if (IsStoped)
            {
                IsStoped = false;
                Sync(true);
            }
            else
            {
                // Pausing stops the timer and marks the service not synchronized.
                IsStoped = true;
                _timer.Stop();
                ImageService.SetNotSynchronizedStatus();
            }
            // Local file watching follows the flag, so file events stop while paused.
            FileManager.IsEnabled = !IsStoped;
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Disposes the timer only if Release has not already dropped it.
            if (_timer != null) _timer.Dispose();
        }

        #endregion
        #endregion
    }
}
