/*
 * Lists three kinds of file system object: the root, a file or a folder.
 */
namespace BelveVo.Controller.FileSystem
{
    public enum FileObjectType
    {
        Root,
        File,
        Folder
    }
}
