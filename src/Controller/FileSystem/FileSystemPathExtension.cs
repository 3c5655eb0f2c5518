using System.IO;

namespace BelveVo.Controller.FileSystem
{
    /// <summary>
    /// Tests on full paths that decide which files the monitor takes. A path that no longer exists
    /// (a deleted item) is neither a folder, nor a system file, nor too large.
    /// </summary>
    public static class FileSystemPathExtension
    {
        /// <summary>
        /// Largest file sent to the image service, in bytes (20 MB).
        /// </summary>
        public const long SizeLimit = 20L * 1024 * 1024;

        public static bool IsFolder(this string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Hidden or system files, which includes every name starting with a dot (editors' and
        /// desktops' own files on Linux).
        /// </summary>
        public static bool IsFileSystem(this string path)
        {
            if (Path.GetFileName(path).StartsWith(".")) return true;
            return File.Exists(path) && (File.GetAttributes(path) & (FileAttributes.Hidden | FileAttributes.System)) != 0;
        }

        public static bool ExceedsSizeLimit(this string path)
        {
            return File.Exists(path) && new FileInfo(path).Length > SizeLimit;
        }
    }
}
