using System.Collections.Generic;
using System.IO;

namespace BelveVo.Controller.FileSystem
{
    /// <summary>
    /// A file or folder of the synced folder, named by its path relative to the folder's root.
    /// </summary>
    public class FileSystemObject : IFileSystemObject
    {
        public string PathName { get; set; }
        public int ProcessedSize { get; set; }
        public FileObjectType Type { get; protected set; }

        /// <summary>
        /// Read from the disk when asked, so a file still being written when it was reported has
        /// its final size by the time the sync reads it. Folders and missing files give 0.
        /// </summary>
        public long Size
        {
            get
            {
                if (Type != FileObjectType.File) return 0;
                var info = new FileInfo(Services.FileManager.GetFullName(PathName));
                return info.Exists ? info.Length : 0;
            }
        }

        public static List<IFileSystemObject> InstantiateCollection()
        {
            return new List<IFileSystemObject>();
        }

        public static IFileSystemObject CreateFileObject(string path, bool isFolder, int processed)
        {
            return new FileSystemObject
            {
                PathName = path,
                Type = isFolder ? FileObjectType.Folder : FileObjectType.File,
                ProcessedSize = processed
            };
        }

        /// <summary>
        /// Creates the folder under the synced folder (nothing happens if it is there already).
        /// </summary>
        public static IFileSystemObject CreateFolder(string name)
        {
            Directory.CreateDirectory(Services.FileManager.GetFullName(name));
            return CreateFileObject(name, true, 0);
        }
    }
}
