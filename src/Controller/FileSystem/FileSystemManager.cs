using System;
using System.Collections.Generic;
using System.IO;
using BelveVo.Controller.Logger;
using BelveVo.Controller.Settings;

namespace BelveVo.Controller.FileSystem
{
    /// <summary>
    /// The synced folder. One FileSystemMonitor watches it and hands its batches back here, and
    /// they go on to subscribers as OnNew, OnUpdated and OnDeleted, on the monitor's timer thread.
    /// Relative paths are relative to Root.
    /// </summary>
    public class FileSystemManager : IFileSystemListener, IFileSystemListenerInvoker, IDisposable
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(FileSystemManager));
        private readonly FileSystemMonitor _monitor = new FileSystemMonitor();

        public event EventHandler<FileSystemListenerEventArgs> OnNew;
        public event EventHandler<FileSystemListenerEventArgs> OnUpdated;
        public event EventHandler<FileSystemListenerEventArgs> OnDeleted;

        /// <summary>
        /// Watching does not start here; setting IsEnabled starts it. Only the image types the
        /// uploader takes are watched and synced.
        /// </summary>
        public FileSystemManager()
        {
            _monitor.Folder = GetFolderLocation();
            _monitor.Filter = ".jpg;.jpeg;.png;.gif;.bmp";
            _monitor.SetListener(this);
        }

        #region IFileSystemListenerInvoker

        void IFileSystemListenerInvoker.OnNew(FileSystemListenerEventArgs e)
        {
            var handler = OnNew;
            if (handler != null) handler(this, e);
        }

        void IFileSystemListenerInvoker.OnUpdated(FileSystemListenerEventArgs e)
        {
            var handler = OnUpdated;
            if (handler != null) handler(this, e);
        }

        void IFileSystemListenerInvoker.OnDeleted(FileSystemListenerEventArgs e)
        {
            var handler = OnDeleted;
            if (handler != null) handler(this, e);
        }

        #endregion

        /// <summary>
        /// Setting true starts watching Folder; a missing folder is then created right after
        /// account setup, or else the folder-missing dialog is shown (see FileSystemMonitor.Start).
        /// </summary>
        public bool IsEnabled
        {
            get { return _monitor.IsActive; }
            set
            {
                if (value == _monitor.IsActive) return;
                if (value) _monitor.Start(Folder, true);
                else _monitor.Stop();
            }
        }

        /// <summary>
        /// True while the monitor holds changes not yet sent on as a batch.
        /// </summary>
        public bool HoldsChanges
        {
            get { return _monitor.HoldsChanges; }
        }

        /// <summary>
        /// Set while the folder-missing dialog is open.
        /// </summary>
        public bool FolderIsMissing { get; set; }

        /// <summary>
        /// The synced folder as stored in the preferences (or the default location). Setting it
        /// stores it and moves watching there when it is on; the files stay where they are.
        /// </summary>
        public string Folder
        {
            get { return GetFolderLocation(); }
            set
            {
                Preferences.Folder = value;
                _monitor.Folder = value;
                if (IsEnabled) _monitor.Start(value);
            }
        }

        /// <summary>
        /// The full path that relative paths start from.
        /// </summary>
        public string Root
        {
            get { return _monitor.Folder; }
        }

        /// <summary>
        /// "Root/Trip/a.jpg" gives "Trip/a.jpg" and Root itself gives "". Any other path, such as
        /// one that is relative already, comes back unchanged.
        /// </summary>
        public string GetRelativePathFromFull(string path)
        {
            if (path == Root) return String.Empty;
            string prefix = Root + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix) ? path.Substring(prefix.Length) : path;
        }

        public string GetFullName(string relativePath)
        {
            return Path.Combine(Root, relativePath);
        }

        /// <summary>
        /// Full paths of the synced folder's subfolders.
        /// </summary>
        public string[] GetFolders()
        {
            return _monitor.GetFolders();
        }

        /// <summary>
        /// The files of the root and of its subfolders that the monitor would take, by relative
        /// path. The same list object comes back on every call, refilled.
        /// </summary>
        public List<IFileSystemObject> GetFolderContent()
        {
            return _monitor.GetFolderContent();
        }

        /// <summary>
        /// Deletes a file, or a folder with all its content. A missing item is no error.
        /// </summary>
        public void Remove(string relativePath)
        {
            string fullPath = GetFullName(relativePath);
            if (Directory.Exists(fullPath)) Directory.Delete(fullPath, true);
            else if (File.Exists(fullPath)) File.Delete(fullPath);
        }

        /// <summary>
        /// Moves a file to another relative path, creating its folder. When another file is there
        /// already, a free name "name (1).ext" is taken and given back in to.
        /// </summary>
        public void Move(string from, ref string to)
        {
            string target = GetFullName(to);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(target))
            {
                target = GetFreeName(target);
                to = GetRelativePathFromFull(target);
            }
            File.Move(GetFullName(from), target);
        }

        /// <summary>
        /// Copies a file from anywhere into the library (a subfolder; "" is the root), keeping its
        /// name or taking a free one. relativePath comes back as the name inside the library. A
        /// file already at that place is not copied.
        /// </summary>
        public void Copy(string fullPath, string library, ref string relativePath)
        {
            string folder = GetFullName(library);
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(fullPath));
            if (target != fullPath)
            {
                if (File.Exists(target)) target = GetFreeName(target);
                File.Copy(fullPath, target);
            }
            relativePath = Path.GetFileName(target);
        }

        /// <summary>
        /// Moves the synced folder with its content to newFolder, which must be missing or empty,
        /// and makes it the synced folder. Watching is off during the move and comes back as it
        /// was. Returns false, leaving everything where it was, when the move fails.
        /// </summary>
        public bool MoveFolder(string newFolder)
        {
            bool wasEnabled = IsEnabled;
            IsEnabled = false;
            try
            {
                // Directory.Move wants a new name, so an empty destination is removed first.
                if (Directory.Exists(newFolder)) Directory.Delete(newFolder);
                Directory.Move(Root, newFolder);
                Folder = newFolder;
                _logger.info("Folder moved to " + newFolder);
                return true;
            }
            catch (Exception e)
            {
                _logger.error(e);
                return false;
            }
            finally
            {
                IsEnabled = wasEnabled;
            }
        }

        public void Dispose()
        {
            _monitor.Dispose();
        }

        /// <summary>
        /// The stored folder, or SkyPath in the user's home folder when none is stored yet.
        /// </summary>
        public static string GetFolderLocation()
        {
            string folder = Preferences.Folder;
            return String.IsNullOrEmpty(folder)
                       ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Program.ApplicationProperties.ProductName)
                       : folder;
        }

        /// <summary>
        /// Makes the folder at GetFolderLocation ready: creates it if missing and stores its
        /// location, so a default location stays the synced folder from then on.
        /// </summary>
        public static void SetupFolder()
        {
            string folder = GetFolderLocation();
            Directory.CreateDirectory(folder);
            Preferences.Folder = folder;
        }

        private static string GetFreeName(string fullPath)
        {
            string folder = Path.GetDirectoryName(fullPath);
            string name = Path.GetFileNameWithoutExtension(fullPath);
            string extension = Path.GetExtension(fullPath);
            for (int i = 1; ; i++)
            {
                string candidate = Path.Combine(folder, name + " (" + i + ")" + extension);
                if (!File.Exists(candidate)) return candidate;
            }
        }
    }
}
