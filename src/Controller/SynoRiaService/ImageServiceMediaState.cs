/*
 * Lists seven media states: not synchronized, synchronized, media list sync, and downloading,
 * uploading, deleting or renaming.
 */
namespace BelveVo.Controller.SynoRiaService
{
    public enum ImageServiceMediaState
    {
        NotSyncronized,
        Syncronized,
        MediaListSync,
        Downloading,
        Uploading,
        Deleting,
        Renaming
    }
}
