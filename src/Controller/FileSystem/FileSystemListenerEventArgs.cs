using System;
using System.Collections.Generic;

namespace BelveVo.Controller.FileSystem
{
    /// <summary>
    /// One batch of changed items, as the monitor collected it.
    /// </summary>
    public class FileSystemListenerEventArgs : EventArgs
    {
        public FileSystemListenerEventArgs(List<IFileSystemObject> objects)
        {
            Objects = objects;
        }

        public List<IFileSystemObject> Objects { get; private set; }
    }
}
