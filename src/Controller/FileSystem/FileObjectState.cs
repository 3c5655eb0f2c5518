/*
 * Lists eight file object states: local or remote update or deletion, download, upload, ready and
 * invalid.
 */
namespace BelveVo.Controller.FileSystem
{
    public enum FileObjectState
    {
        UpdatedLocally,
        UpdatedRemotely,
        Downloading,
        Uploading,
        Ready,
        DeletedLocally,
        DeletedRemotely,
        Invalid
    }
}
