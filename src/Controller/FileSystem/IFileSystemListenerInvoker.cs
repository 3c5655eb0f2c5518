/*
 * Declares three methods, one each for new, updated and deleted notifications, each taking
 * FileSystemListenerEventArgs like the listener's events.
 */
using BelveVo.Controller.Events;

namespace BelveVo.Controller.FileSystem
{
    public interface IFileSystemListenerInvoker
    {
        void OnNew(FileSystemListenerEventArgs e);
        void OnUpdated(FileSystemListenerEventArgs e);
        void OnDeleted(FileSystemListenerEventArgs e);
    }
}
