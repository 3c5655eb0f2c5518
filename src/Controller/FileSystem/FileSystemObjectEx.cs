namespace BelveVo.Controller.FileSystem
{
    /// <summary>
    /// A renamed or moved item: PathName is the new relative path, OldPathName the one before.
    /// </summary>
    public class FileSystemObjectEx : FileSystemObject, IFileSystemObjectEx
    {
        public string OldPathName { get; set; }

        public static IFileSystemObjectEx CreateFileObject(string path, string oldPath, bool isFolder)
        {
            return new FileSystemObjectEx
            {
                PathName = path,
                OldPathName = oldPath,
                Type = isFolder ? FileObjectType.Folder : FileObjectType.File
            };
        }
    }
}
