/*
 * Describes a file system object by its path name, total size, processed size and type.
 */
using System;

namespace BelveVo.Controller.FileSystem
{
    public interface IFileSystemObject
    {
        string PathName {get; set;}
        long Size {get; }
        int ProcessedSize {get; set;}
        FileObjectType Type { get; }
    }
}
