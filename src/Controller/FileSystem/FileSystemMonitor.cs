/*
 * Watches a synced folder and its subfolders, and turns the create, rename and delete events it
 * sees into batches for a listener. Two FileSystemWatchers report file names and directory names
 * under the folder. A third watches the parent folder, so it notices when the synced folder itself
 * is deleted or renamed. Each event is filtered, then matched against the three queues and the
 * database: a delete followed by a create of the same name becomes a rename, and a create followed
 * by renames collapses into one create. Each queue has its own timer, whose tick passes the queue
 * to the listener's OnNew, OnUpdated or OnDeleted while ImageService is synchronized. Start must
 * run before any handler fires, since it creates the timers and lists they lock on; Stop tears
 * them down again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Database;
using SkyPath;
using SkyPath.Properties;
using static BelveVo.Controller.Services;
using BelveVo.View;

namespace BelveVo.Controller.FileSystem
{
    /// <summary>
    /// Owns three watchers and three timers, which Dispose releases.
    /// </summary>
    internal class FileSystemMonitor : IDisposable
    {
        /// <summary>
        /// Interval of each batching timer, in milliseconds, as System.Timers.Timer takes it.
        /// </summary>
        private const double WatchingPeriod = 5000;
        /// <summary>
        /// Unlike Stop, this neither turns off raising events first nor sets the fields to null.
        /// </summary>
        public void Dispose()
        {
            if (_filesWatcher != null) _filesWatcher.Dispose();
            if (_foldersWatcher != null) _foldersWatcher.Dispose();
            if (_skyPathFolderWatcher != null) _skyPathFolderWatcher.Dispose();
            if (_createdTimer != null) _createdTimer.Dispose();
            if (_renamedTimer != null) _renamedTimer.Dispose();
            if (_deletedTimer != null) _deletedTimer.Dispose();
        }
        private readonly Logger.Logger _logger = new Logger.Logger(typeof (FileSystemMonitor));
        private FileSystemWatcher _filesWatcher;
        private FileSystemWatcher _foldersWatcher;
        private FileSystemWatcher _skyPathFolderWatcher;
        private IFileSystemListenerInvoker _listener;
        private Timer _createdTimer;
        private Timer _renamedTimer;
        private Timer _deletedTimer;

        /// <summary>
        /// Creations queued since the last batch, as paths relative to the synced folder; an entry
        /// may be replaced by a FileSystemObjectEx when a queued file is renamed before upload.
        /// </summary>
        private List<IFileSystemObject> _createdCollection;
        /// <summary>
        /// Renames waiting for their batch; every entry is a FileSystemObjectEx carrying its
        /// OldPathName.
        /// </summary>
        private List<IFileSystemObject> _renamedCollection;
        /// <summary>
        /// Deletions waiting for their batch; OnFileSystemCreated also searches it to recognise a
        /// move that arrives as a delete followed by a create.
        /// </summary>
        private List<IFileSystemObject> _deletedCollection;
        /// <summary>
        /// Backing list of GetFolderContent, reused across calls, so each call clears what the
        /// previous call returned.
        /// </summary>
        private List<IFileSystemObject> _currentCollection;
        /// <summary>
        /// Relative paths deleted while their create was still queued; the created tick strips them
        /// from the created queue.
        /// </summary>
        private List<string> toDelete;
        /// <summary>
        /// Allowed extensions in lower case; null lets any file through.
        /// </summary>
        private List<string> _filter;
        /// <summary>
        /// Name of the synced folder itself, compared against the names the parent-folder watcher
        /// reports.
        /// </summary>
        private string skyPathName;
        private string _folder;
        /// <summary>
        /// Time of the last queued create, read by OnFileSystemDeleted for its one-second move
        /// window.
        /// </summary>
        private DateTime _lastCreated;

        public FileSystemMonitor()
        {
        }

        /// <summary>
        /// Write-only. Entries are compared with Path.GetExtension, which keeps the leading dot, so
        /// ".JPG;.png" becomes [".jpg", ".png"] and matches "a.jpg".
        /// </summary>
        public string Filter
        {
            set
            {
                string[] extensions = value.ToLower().Split(';');
                _filter = new List<string>();
                foreach (string ext in extensions) _filter.Add(ext);
            }
        }
        public string Folder
        {
            get { return _folder; }
            set
            {
                _folder = value;
            }
        }
        /// <summary>
        /// False before the first Start and after Stop, because the files watcher is then null.
        /// </summary>
        public bool IsActive
        {
            get { return _filesWatcher != null ? _filesWatcher.EnableRaisingEvents : false; }
        }

        /// <summary>
        /// True while changes wait in the queues for their batch.
        /// </summary>
        public bool HoldsChanges
        {
            get
            {
                var created = _createdCollection;
                var renamed = _renamedCollection;
                var deleted = _deletedCollection;
                // Read once each: Stop sets them to null.
                return created != null && renamed != null && deleted != null
                       && created.Count + renamed.Count + deleted.Count > 0;
            }
        }
        
        /// <summary>
        /// With no listener set, each timer tick still clears its batch, so those changes are lost.
        /// </summary>
        public void SetListener(IFileSystemListenerInvoker fileSystemListener)
        {
            _listener = fileSystemListener;
        }

        /// <summary>
        /// Passing null keeps the Folder that is already set.
        /// </summary>
        public bool Start(bool isForceCreate = false)
        {
            return Start(null, isForceCreate);
        }

        /// <summary>
        /// Returns false when the folder is missing and creation is not forced, when creating it
        /// fails, or when the folder dialog leaves it missing. Calling it again re-targets the
        /// existing watchers instead of creating new ones.
        /// </summary>
        public bool Start(string path, bool isForceCreate = false)
        {
            // An empty or null path keeps the previous Folder.
            if (!String.IsNullOrEmpty(path)) Folder = path;
            Boolean pathExists = Directory.Exists(Folder);
            if (!pathExists && !isForceCreate) return false;

            // A missing folder is created silently only right after account setup; a forced start
            // at any other time goes to the dialog branch instead.
            if (!pathExists && Program.ApplicationProperties.AppContext.JustSetupAccount)
            {                
                try
                {
                    Directory.CreateDirectory(Folder);
                    FileSystemManager.SetupFolder();
                    _logger.info(Folder + " been created successfully");
                }
                catch (Exception e)
                {
                    _logger.error(e);
                    return false;
                }
            }
            else if (!pathExists)
            {
                // Syncing is paused and the dialog shown modally; if the folder is back when the
                // dialog closes, monitoring starts as usual.
                FileManager.IsEnabled = false;
                SyncManager.SyncStop();
                new BelveVoFolderMissing().ShowDialog();
                // Quit leaves the folder missing and the program closing.
                if (FileManager.FolderIsMissing) return false;
            }
            
            // Existing watchers are reused, with events turned off while their path changes.
            if (_filesWatcher == null)
            {
                _filesWatcher = new FileSystemWatcher();
                _filesWatcher.Created += OnFileSystemCreated;
                _filesWatcher.Renamed += OnFileSystemRenamed;
                _filesWatcher.Deleted += OnFileSystemDeleted;
                _filesWatcher.Error += OnFileSystemFilesWatcherError;
                // With only FileName notifications, this watcher reports files and the folders
                // watcher reports directories, so the handlers tell files from folders by
                // comparing the sender.
                _filesWatcher.NotifyFilter = NotifyFilters.FileName;
            }
            else
            {
                _filesWatcher.EnableRaisingEvents = false;
            }

            _filesWatcher.Path = Folder;
            _filesWatcher.IncludeSubdirectories = true;

            if (_foldersWatcher == null)
            {
                _foldersWatcher = new FileSystemWatcher();
                _foldersWatcher.Created += OnFileSystemCreated;
                _foldersWatcher.Renamed += OnFileSystemRenamed;
                _foldersWatcher.Deleted += OnFileSystemDeleted;
                _foldersWatcher.Error += OnFileSystemFilesWatcherError;
                _foldersWatcher.NotifyFilter = NotifyFilters.DirectoryName;
            }
            else
            {
                _foldersWatcher.EnableRaisingEvents = false;
            }

            _foldersWatcher.Path = Folder;
            _foldersWatcher.IncludeSubdirectories = true;

            // Not recursive, since IncludeSubdirectories keeps its default here; it sees only the
            // synced folder's siblings, the folder itself included.
            if (_skyPathFolderWatcher == null)
            {
                _skyPathFolderWatcher = new FileSystemWatcher();
                _skyPathFolderWatcher.Deleted += OnSkyPathDeleted;
                _skyPathFolderWatcher.Renamed += OnSkyPathRenamed;
                _skyPathFolderWatcher.NotifyFilter = NotifyFilters.DirectoryName;
            }
            else
            {
                _skyPathFolderWatcher.EnableRaisingEvents = false;
            }

            _skyPathFolderWatcher.Path = Directory.GetParent(Folder).FullName;
            skyPathName = new DirectoryInfo(Folder).Name;


            // Each kind of change has its own timer, so a burst of events within 5 seconds goes to
            // the listener as one batch. The timers of an earlier Start are let go first.
            if (_createdTimer != null) _createdTimer.Dispose();
            if (_deletedTimer != null) _deletedTimer.Dispose();
            if (_renamedTimer != null) _renamedTimer.Dispose();
            // A timer made this way starts disabled. The handlers enable it when they queue an
            // item, and each tick disables it again unless items are held back.
            _createdTimer = new Timer(WatchingPeriod);
            _createdTimer.Elapsed += OnCreatedTimerTick;
            _deletedTimer = new Timer(WatchingPeriod);
            _deletedTimer.Elapsed += OnDeletedTimerTick;
            _renamedTimer = new Timer(WatchingPeriod);
            _renamedTimer.Elapsed += OnRenamedTimerTick;

            // Fresh queues on each Start, so anything queued before a restart is dropped.
            _createdCollection = FileSystemObject.InstantiateCollection();
            _deletedCollection = FileSystemObject.InstantiateCollection();
            _renamedCollection = FileSystemObject.InstantiateCollection();
            toDelete = new List<string>();

            // Events are turned on last, once the timers and lists the handlers lock on are in
            // place.
            _filesWatcher.EnableRaisingEvents = true;
            _foldersWatcher.EnableRaisingEvents = true;
            _skyPathFolderWatcher.EnableRaisingEvents = true;
            
            _logger.info("Monitoring started for = " + Folder);

            return true;
        }



        /// <summary>
        /// The watchers and timers are disposed and set to null, so the next Start creates new ones.
        /// The queues are only set to null, and Start creates new ones.
        /// </summary>
        public void Stop()
        {
            if (_filesWatcher != null)
            {
                _filesWatcher.EnableRaisingEvents = false;
                _filesWatcher.Dispose();
                _filesWatcher = null;
            }

            if (_foldersWatcher != null)
            {
                _foldersWatcher.EnableRaisingEvents = false;
                _foldersWatcher.Dispose();
                _foldersWatcher = null;
            }

            if (_skyPathFolderWatcher != null)
            {
                _skyPathFolderWatcher.EnableRaisingEvents = false;
                _skyPathFolderWatcher.Dispose();
                _skyPathFolderWatcher = null;
            }

            if (_createdTimer != null) _createdTimer.Dispose();
            if (_deletedTimer != null) _deletedTimer.Dispose();
            if (_renamedTimer != null) _renamedTimer.Dispose();
            _createdTimer = null;
            _deletedTimer = null;
            _renamedTimer = null;
            _createdCollection = null;
            _deletedCollection = null;
            _renamedCollection = null;
            toDelete = null;
            _logger.info("Monitoring stopped");
        }
        
        /// <summary>
        /// Lists the allowed files directly in the synced folder and in each of its immediate
        /// subfolders, with paths such as "a.jpg" and "Trip\b.jpg". Deeper levels are not visited,
        /// which matches the depth rule in IsAllowedFile.
        /// </summary>
        public List<IFileSystemObject> GetFolderContent()
        {
            if (_currentCollection == null) _currentCollection = FileSystemObject.InstantiateCollection();
            _currentCollection.Clear();
            CreateFilesList(null);
            
            foreach (String folder in Directory.GetDirectories(Folder)) 
                CreateFilesList(FileManager.GetRelativePathFromFull(folder));
            return _currentCollection;
        }
        
        /// <summary>
        /// Full paths of the immediate subfolders only.
        /// </summary>
        public string[] GetFolders()
        {
            return Directory.GetDirectories(Folder);
        }

        
        /// <summary>
        /// A null folder means the synced folder's root. Each allowed file becomes a non-folder
        /// FileSystemObject named "folder\name", or just "name" at the root.
        /// </summary>
        private void CreateFilesList(string folder)
        {
            String[] files = Directory.GetFiles(Path.Combine(Folder, folder ?? String.Empty));
            foreach (string file in files)
            {
                if (!IsAllowedFile(file)) continue;
                IFileSystemObject item = FileSystemObject.CreateFileObject(String.IsNullOrEmpty(folder) ? Path.GetFileName(file) : Path.Combine(folder, Path.GetFileName(file) ?? String.Empty), false, 0);
                _currentCollection.Add(item);
            }
        }
        
        private void OnFileSystemCreated(object sender, FileSystemEventArgs e)
        {
            // Every method that takes more than one of these locks takes them in the same order:
            // toDelete, created, renamed, deleted. The shared order keeps the handlers and ticks
            // from deadlocking against each other.
            lock (toDelete) lock (_createdCollection) lock (_renamedCollection) lock (_deletedCollection)
            {   // Using 4 locks to avoid double creation of file.

                Boolean foldersWatcher = sender == _foldersWatcher;
                _logger.info("Created " + (foldersWatcher ? "folder = " : "file = ") + e.FullPath);

                if (!IsAllowedFileOrFolder(e.FullPath, foldersWatcher))
                {
                    _logger.info("Creation ignoring!!!");
                    return;
                }

                SkypathDataSet.EntityRow deletedItem = null;
                IFileSystemObject oldItem = null;

                String name = Path.GetFileName(e.FullPath);
                // Contains is a substring test, so the name "a.jpg" also matches queued paths such
                // as "Trip\a.jpg" or "ba.jpg".
                Predicate<IFileSystemObject> deleteItemFinder = x => x.PathName.Contains(name);

                List<IFileSystemObject> deletedsToSearchRename = _deletedCollection.FindAll(deleteItemFinder);

                foreach (IFileSystemObject deletedCandidate in deletedsToSearchRename)
                {
                    // Folders are looked up by name alone and files by the deleted candidate's
                    // relative path; the first candidate the database knows becomes the source of
                    // a rename. Example: "a.jpg" is deleted and then "Trip\a.jpg" is created; the
                    // database finds "a.jpg", so the pair is queued as a rename from "a.jpg" to
                    // "Trip\a.jpg".
                    deletedItem = foldersWatcher ? DB.FindFolderByName(name) : DB.FindImageByRelativePath(deletedCandidate.PathName, true);

                    if (deletedItem != null)
                    {
                        oldItem = deletedCandidate;
                        break;
                    }
                }

                // No matching deletion is known to the database, but exactly one matches by name,
                // so the moved item was never uploaded. It must still sit in the rename or create
                // queue.
                if (deletedItem == null && deletedsToSearchRename.Count == 1)
                {
                    _logger.info("looks like just moved or just created file was moved.");

                    List<IFileSystemObject> renamedsInQueue = _renamedCollection.FindAll(deleteItemFinder);
                    List<IFileSystemObject> createdInQueue = _createdCollection.FindAll(deleteItemFinder);

                    // When both queues match, oldItem stays null and the event is queued below as
                    // a plain create.
                    if (renamedsInQueue.Count > 0 && createdInQueue.Count > 0)
                    {
                        _logger.error("similar file was created and renamed, don't know what exactly");
                    }

                    else if (renamedsInQueue.Count > 0 || createdInQueue.Count > 0)
                    {
                        if (renamedsInQueue.Count > 1 || createdInQueue.Count > 1)
                        {
                            _logger.error("several files created or renamed, don't know which exactly");
                        } else {
                            _logger.info("previous record about this file found.");

                            // A file renamed and then moved collapses into one rename from the
                            // path the server knows. Example: "a.jpg" is renamed to "b.jpg", then
                            // moved to "Trip\b.jpg"; the queued rename becomes "Trip\b.jpg" from
                            // "a.jpg".
                            if (renamedsInQueue.Count == 1)
                            {
                                _logger.info("removing record about renamed file");
                                
                                FileSystemObjectEx renamedItem = (FileSystemObjectEx)_renamedCollection.Find(deleteItemFinder);
                                oldItem = deletedsToSearchRename[0];
                                oldItem.PathName = renamedItem.OldPathName;

                                _renamedCollection.Remove(renamedItem);

                                //Very not optimal, better way - create "Dictionary<FullPath(Key), IFileSystemObject(Value)>".
                                lock (Program.ApplicationProperties.AppContext.TrayIcon.RenamedFiles)
                                    Program.ApplicationProperties.AppContext.TrayIcon.RenamedFiles.RemoveAll(x => x.Contains(name));
                            }

                            else
                            {
                                // Here we can avoid one REST operation of new image update. Or it will be double deleted and double created.
                                _logger.info("removing record about created file");
                                // A file created and then moved is not renamed. Its earlier create
                                // and toDelete entry are dropped, and since oldItem stays null,
                                // the new path is queued as a fresh create below.
                                _createdCollection.RemoveAll(deleteItemFinder);

                                Int32 removedRecordsCount = toDelete.RemoveAll(x => x.Contains(name));
                                _logger.info("renaming not yet uploaded file. Trying to remove record about this file in created files list. REMOVED " + removedRecordsCount);
                            }
                        }
                    }
                }

                // The deletion is replaced by a rename. The deleted timer is enabled as well, so
                // any other queued deletions still go out.
                if (oldItem != null) {

                    IFileSystemObjectEx renamedItem = FileSystemObjectEx.CreateFileObject(FileManager.GetRelativePathFromFull(e.FullPath), oldItem.PathName, foldersWatcher);
                    
                    _renamedCollection.Add(renamedItem);

                    _deletedCollection.Remove(oldItem);

                    _renamedTimer.Enabled = true;
                    _deletedTimer.Enabled = true;
                    
                    ImageService.DeletedFilesPending = false;
                    ImageService.UpdatedFilesPending = true;

                    //Very not optimal, better way - create "Dictionary<FullPath(Key), IFileSystemObject(Value)>".
                    lock (Program.ApplicationProperties.AppContext.TrayIcon.RenamedFiles)
                        Program.ApplicationProperties.AppContext.TrayIcon.RenamedFiles.Add(renamedItem.OldPathName);
                }

                else
                {
                    IFileSystemObject newItem = FileSystemObject.CreateFileObject(FileManager.GetRelativePathFromFull(e.FullPath), foldersWatcher, 0);
                    
                    _createdCollection.Add(newItem);
                    // Lets OnFileSystemDeleted treat a delete of the same name within a second as
                    // the second half of a move.
                    _lastCreated = DateTime.Now;

                    _createdTimer.Enabled = true;
                    ImageService.NewFilesPending = true;
                }
            }
        }

        /// <summary>
        /// Locks only the created and renamed queues, in the shared order.
        /// </summary>
        private void OnFileSystemRenamed(object sender, RenamedEventArgs e)
        {
            lock (_createdCollection) lock (_renamedCollection)
                {
                    Boolean foldersWatcher = sender == _foldersWatcher;
                    _logger.info("Renamed " + (foldersWatcher ? "folder = " : "file = ") + e.OldName + ", to a = " + e.FullPath);

                    String relativeOldPath = FileManager.GetRelativePathFromFull(e.OldFullPath);
                    IFileSystemObjectEx renamedItem = FileSystemObjectEx.CreateFileObject(FileManager.GetRelativePathFromFull(e.FullPath), relativeOldPath, foldersWatcher);

                    
                    // Object can be just created and renamed (renamed earlier than created to upload!).
                    Int32 justCreatedItemIndex = _createdCollection.FindIndex(x => x.PathName == relativeOldPath);

                    if (justCreatedItemIndex > -1)
                    {
                        _logger.info("renamed file was just created, renaming it not to make 2 requests");

                        // The queued create now carries the new name, so the upload goes out once
                        // under that name. Example: "a.jpg" is created and then renamed to
                        // "b.jpg"; one create for "b.jpg" is sent.
                        _createdCollection[justCreatedItemIndex] = renamedItem;
                        _createdTimer.Enabled = true;
                        ImageService.NewFilesPending = true;
                    }

                    if (justCreatedItemIndex < 0)
                    {
                        // Object can up renamed more, than one time (if not yet uploaded).
                        FileSystemObjectEx alreadyRenamedItem = null;

                        // Chained renames collapse. Example: "a.jpg" is renamed to "b.jpg", then
                        // "b.jpg" to "c.jpg"; one rename to "c.jpg" from "a.jpg" remains. The tray
                        // entry for "a.jpg" is removed here and added back below, so it appears
                        // once.
                        if ((alreadyRenamedItem = (FileSystemObjectEx)_renamedCollection.Find(x => x.PathName == relativeOldPath)) != null)
                        {
                            _logger.info("file was already renamed and not pushed on server, skipping first rename");
                            
                            renamedItem.OldPathName = alreadyRenamedItem.OldPathName;

                            _renamedCollection.Remove(alreadyRenamedItem);

                            //Very unoptimal, better way - create "Dictionary<FullPath(Key), IFileSystemObject(Value)>".
                            lock (Program.ApplicationProperties.AppContext.TrayIcon.RenamedFiles)
                                Program.ApplicationProperties.AppContext.TrayIcon.RenamedFiles.Remove(renamedItem.OldPathName);
                        }

                        _renamedCollection.Add(renamedItem);

                        _renamedTimer.Enabled = true;
                        ImageService.UpdatedFilesPending = true;

                        //Very unoptimal, better way - create "Dictionary<FullPath(Key), IFileSystemObject(Value)>".
                        lock (Program.ApplicationProperties.AppContext.TrayIcon.RenamedFiles)
                            Program.ApplicationProperties.AppContext.TrayIcon.RenamedFiles.Add(renamedItem.OldPathName);
                    }
                }
        }

        private void OnFileSystemDeleted(object sender, FileSystemEventArgs e)
        {
            lock (_createdCollection) lock (_renamedCollection) lock (_deletedCollection)
                {
                    _logger.info("Deleted = " + e.FullPath);
                    if (!IsAllowedFileOrFolder(e.FullPath, sender == _foldersWatcher))
                    {
                        _logger.info("Delete ignoring!!!");
                        return;
                    }

                    Boolean foldersWatcher = sender == _foldersWatcher;
                    String relativePath = FileManager.GetRelativePathFromFull(e.FullPath);

                    // Mono reports a move as a create and a delete, in either order (a delete first
                    // is met in OnFileSystemCreated). A delete of a known file within a second of the
                    // create of one with the same name is turned into a rename, so the image is not
                    // removed and uploaded again.
                    String fileName = Path.GetFileName(relativePath);
                    // Only files count, only within one second of the last create, and only a
                    // created item with the same file name at another path. Example: "Other\a.jpg"
                    // is created and "Trip\a.jpg" deleted 0.4 s later; if the database or a queued
                    // rename knows "Trip\a.jpg", this becomes a rename.
                    IFileSystemObject movedTo = foldersWatcher || (DateTime.Now - _lastCreated).TotalSeconds >= 1 ? null
                        : _createdCollection.Find(x => x.Type == FileObjectType.File && x.PathName != relativePath && Path.GetFileName(x.PathName) == fileName);
                    if (movedTo != null && (DB.FindImageByRelativePath(relativePath, true) != null || _renamedCollection.Exists(x => x.PathName == relativePath)))
                    {
                        _createdCollection.Remove(movedTo);
                        // The new-files flag stays set only while creates remain queued.
                        ImageService.NewFilesPending = _createdCollection.Count > 0;
                        // The event's directory is Folder, so its FullPath is the full path of the
                        // created item, which OnFileSystemRenamed makes relative again. The locks
                        // already held are re-entered, since Monitor locks are re-entrant.
                        OnFileSystemRenamed(sender, new RenamedEventArgs(WatcherChangeTypes.Renamed, Folder, movedTo.PathName, relativePath));
                        return;
                    }

                    // A file deleted before its create went out is marked in toDelete so the
                    // created tick drops it; the deletion is still queued below.
                    // OnFileSystemCreated may clear the mark if a create of the same name shows
                    // the delete was a move.
                    if (_createdCollection.FindIndex(x => x.PathName == relativePath) > -1)
                    {
                        _logger.info("removing not uploaded file, or renaming? let's see...");
                        toDelete.Add(relativePath);
                    }
                    
                    // Folder deletions are queued here too, flagged as folders.
                    IFileSystemObject deletedItem = FileSystemObject.CreateFileObject(relativePath, foldersWatcher, 0);

                    _deletedCollection.Add(deletedItem);

                    _deletedTimer.Enabled = true;
                    ImageService.DeletedFilesPending = true;
                }
        }

        /// <summary>
        /// The parent watcher reports every sibling folder; only the synced folder's own name stops
        /// syncing and shows the dialog, modally on the watcher's thread.
        /// </summary>
        private void OnSkyPathDeleted(object sender, FileSystemEventArgs e)
        {
            if (e.Name != skyPathName) return;
            FileManager.IsEnabled = false;
            SyncManager.SyncStop();
            
            new BelveVoFolderMissing().ShowDialog();
        }

        /// <summary>
        /// The old name is compared, so renaming the synced folder away triggers this, while
        /// renaming another folder to that name does not.
        /// </summary>
        private void OnSkyPathRenamed(object sender, RenamedEventArgs e)
        {
            if (e.OldName != skyPathName) return;
            FileManager.IsEnabled = false;
            SyncManager.SyncStop();
            
            new BelveVoFolderMissing().ShowDialog();
        }

        /// <summary>
        /// Only logs; the watcher is not restarted here.
        /// </summary>
        private void OnFileSystemFilesWatcherError(object sender, ErrorEventArgs e)
        {
            Exception ex = e.GetException();
            if (ex != null) _logger.error(ex);
            else _logger.error(e.ToString());
        }

        private void OnCreatedTimerTick(object sender, ElapsedEventArgs e)
        {
            // Not to call this event in onother internal call.
            if (ImageService.MediaState != ImageServiceMediaState.Syncronized) return;

            lock (toDelete) lock (_createdCollection)
                {
                    _createdTimer.Enabled = false;

                    if (toDelete.Count > 0)
                    {
                        _logger.info(toDelete.Count + " of files were created and deleted in the same time");
                        // Creations that were deleted before upload are dropped here, so they
                        // never reach the listener.
                        _createdCollection.RemoveAll(x => toDelete.Contains(FileManager.GetRelativePathFromFull(x.PathName)));
                        toDelete.Clear();
                    }

                    List<IFileSystemObject> selectedForUpload = new List<IFileSystemObject>();
                    List<IFileSystemObject> notSelectedForUpload = new List<IFileSystemObject>();

                    // Items inside a subfolder whose top-level folder is itself still in the
                    // created queue are held back, so the folder is created first. Example:
                    // ["Trip", "Trip\a.jpg", "b.jpg"] sends "Trip" and "b.jpg", and "Trip\a.jpg"
                    // waits for the next tick.
                    foreach (IFileSystemObject item in _createdCollection)
                    {
                        String[] nameParts = item.PathName.Split(Path.DirectorySeparatorChar);
                        if (nameParts.Length == 1)
                        {
                            selectedForUpload.Add(item);
                            continue;
                        }

                        Boolean fileFolderIsJustCreated = _createdCollection.FindIndex(x => x.PathName == nameParts[0]) > -1;
                        if (fileFolderIsJustCreated) _logger.info("folder for file " + item.PathName + " was just created. Will upload it next time");

                        if (!fileFolderIsJustCreated) selectedForUpload.Add(item);
                        else notSelectedForUpload.Add(item);
                    }

                    // The listener gets a new list, not the queue, so the queue can be refilled
                    // below.
                    if (_listener != null) _listener.OnNew(new FileSystemListenerEventArgs(selectedForUpload));
                    // Only the held-back items stay queued, and the timer keeps running while any
                    // are left. The list itself stays, as the handlers lock on it.
                    _createdCollection.Clear();
                    _createdCollection.AddRange(notSelectedForUpload);
                    _createdTimer.Enabled = _createdCollection.Count > 0;
                }
        }

        private void OnDeletedTimerTick(object sender, ElapsedEventArgs e)
        {
            // Not to call this event in onother internal call.
            if (ImageService.MediaState != ImageServiceMediaState.Syncronized) return;

            lock (_deletedCollection)
            {
                _deletedTimer.Enabled = false;
                // The queue itself is passed in and cleared once OnDeleted returns; deletions are
                // never held back.
                if (_listener != null) _listener.OnDeleted(new FileSystemListenerEventArgs(_deletedCollection));
                _deletedCollection.Clear();
            }
        }

        private void OnRenamedTimerTick(object sender, ElapsedEventArgs e)
        {
            // Not to call this event in onother internal call.
            if (ImageService.MediaState != ImageServiceMediaState.Syncronized) return;

            // The created queue is locked only to read it, for the same hold-back test as the
            // created tick.
            lock (_createdCollection) lock (_renamedCollection)
                {
                    _renamedTimer.Enabled = false;


                    List<IFileSystemObject> selectedForRename = new List<IFileSystemObject>();
                    List<IFileSystemObject> notSelectedForRename = new List<IFileSystemObject>();

                    foreach (IFileSystemObject item in _renamedCollection)
                    {
                        String[] nameParts = item.PathName.Split(Path.DirectorySeparatorChar);
                        if (nameParts.Length == 1)
                        {
                            selectedForRename.Add(item);
                            continue;
                        }

                        // A rename into a folder whose create is still queued waits until that
                        // folder has been sent.
                        Boolean fileFolderIsJustCreated = _createdCollection.FindIndex(x => x.PathName == nameParts[0]) > -1;
                        if (fileFolderIsJustCreated) _logger.info("folder for file " + item.PathName + " was just created. Will rename it next time");

                        if (!fileFolderIsJustCreated) selectedForRename.Add(item);
                        else notSelectedForRename.Add(item);
                    }

                    if (_listener != null) _listener.OnUpdated(new FileSystemListenerEventArgs(selectedForRename));
                    _renamedCollection.Clear();
                    _renamedCollection.AddRange(notSelectedForRename);
                    _renamedTimer.Enabled = _renamedCollection.Count > 0;
                }
        }


        /// <summary>
        /// Accepts only a file that lies directly in the synced folder or one level below it,
        /// passes the three extension-method checks, and has an allowed extension when a filter is
        /// set.
        /// </summary>
        internal Boolean IsAllowedFile(String file)
        {
            if (file.IsFolder()) return false;
            if (file.IsFileSystem()) return false;
            if (file.ExceedsSizeLimit()) return false;
            DirectoryInfo fileInfo = new DirectoryInfo(file);
            // DirectoryInfo is used only to walk up parents. With Folder ".../Sync",
            // ".../Sync/Trip/a.jpg" passes through its grandparent, while
            // ".../Sync/Trip/Day1/a.jpg" is rejected.
            if (fileInfo.Parent.FullName != Folder && fileInfo.Parent.Parent.FullName != Folder) return false;

            if (_filter != null)
            {
                String ext = Path.GetExtension(file);
                // Once a filter is set, a file with no extension is rejected.
                if (String.IsNullOrEmpty(ext)) return false;
                return _filter.Contains(ext.ToLower());
            }

            return true;
        }

        /// <summary>
        /// The watcher tells which test applies: a deleted path can no longer be looked at, and a
        /// file directly in the synced folder would pass the folder test.
        /// </summary>
        internal Boolean IsAllowedFileOrFolder(String file, Boolean isFolder)
        {
            return isFolder ? IsAllowedFolder(file) : IsAllowedFile(file);
        }

        /// <summary>
        /// Only folders directly inside the synced folder count; a nested folder's create or delete
        /// is ignored.
        /// </summary>
        private Boolean IsAllowedFolder(String file)
        {
            DirectoryInfo folderInfo = new DirectoryInfo(file);
            return folderInfo.Parent.FullName == Folder;
        }
    }
}
