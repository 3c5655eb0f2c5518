/*
 * Declares a listener contract with three events, for new, updated and deleted items, each
 * carrying FileSystemListenerEventArgs.
 */
using System;
using BelveVo.Controller.Events;

namespace BelveVo.Controller.FileSystem
{
    public interface IFileSystemListener
    {
        event EventHandler<FileSystemListenerEventArgs> OnNew;
        event EventHandler<FileSystemListenerEventArgs> OnUpdated;
        event EventHandler<FileSystemListenerEventArgs> OnDeleted;
    }
}
