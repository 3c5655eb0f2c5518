/*
 * Extends the file system object with a settable previous path name alongside the current one.
 */
namespace BelveVo.Controller.FileSystem
{
    public interface IFileSystemObjectEx : IFileSystemObject
    {
        string OldPathName { get; set; }
    }
}
