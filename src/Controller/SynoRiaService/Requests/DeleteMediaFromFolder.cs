/*
 * Builds a URL-encoded POST asking the server to remove chosen media from a folder, optionally
 * moving them to the root. On a confirmed reply it removes the same media from the folder's cached
 * list. The constructor matches each requested id against that cached list and sends one image
 * link per match, built from server, bucket and file name. It keeps each matched SynoRiaMedia in
 * Medias for the later cleanup. Ids with no match are logged and left out. The user id travels in
 * a cookie rather than as a form parameter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Windows.Forms;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath;
using SkyPath.Properties;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    public class DeleteMediaFromFolder : ServerRequest
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(DeleteMediaFromFolder));

        public event EventHandler OnSuccessRequest;
        public event EventHandler OnFailedRequest;

        public readonly SynoRiaFolder Folder;
        /// <summary>
        /// Holds only the media matched in the constructor, in imageIDs order, so the success
        /// cleanup removes exactly what was sent.
        /// </summary>
        public readonly List<SynoRiaMedia> Medias = new List<SynoRiaMedia>(1);
        public readonly SkypathDataSet.EntityRow Entity;

        public long DataBaseId { get; private set; }

        public DeleteMediaFromFolder(SynoRiaFolder folder, List<long> imageIDs, string userId, long dbID, SkypathDataSet.EntityRow entity = null, bool moveToRoot = false) :
            base(Services.Protocol, Resources.SkyPathFoldersRequestURL)
        {
            Folder = folder;
            DataBaseId = dbID;
            Entity = entity;

            AddParameter(Resources.SkyPathFoldersActionKey, Resources.SkyPathFoldersActionDeleteFromFolder);
            AddParameter(Resources.SkyPathFoldersGalleryKey, folder.InternalName);
            AddParameter(Resources.SkyPathSynoRiaServerKey, folder.Server.ToString());
            bool found;
            string MediaURLString;
            foreach (var mediaId in imageIDs)
            {
                found = false;
                // Reads folder.mediaList.Data.MediaList, so the folder's media list must already
                // be loaded when this request is built.
                foreach (var media in folder.mediaList.Data.MediaList)
                {
                    if (media.Id == mediaId)
                    {
                        MediaURLString = String.Format(Resources.SkyPathSynoRiaImageLinkFormat, media.Server, media.Bucket, media.FileName);
                        // Called once per matched media, so all links are sent under the one media
                        // key.
                        AppendParameter(Resources.SkyPathFoldersMediasKey, MediaURLString);
                        Medias.Add(media);
                        found = true;
                        // Stops at the first match, so one requested id sends one link. An id
                        // repeated in imageIDs sends its link again and adds the media to Medias
                        // twice.
                        break;
                    }
                }
                if (!found) _logger.error("Media not found in folder {0}, imageID {1}", folder.Id, mediaId);
            }

            if (moveToRoot)
            {
                AddParameter(Resources.SkyPathImageMoveKey, Resources.SkyPathImageToRootKey);
            }

            AddCookie(Resources.SkyPathSynoRiaMyImagesKey, userId);

            RequestMethod = RequestMethodType.PostUrlEncoded;
            OnSuccess += DeleteMediaFromFolder_OnSuccess;
            OnError += DeleteMediaFromFolder_OnError;
        }

        private void DeleteMediaFromFolder_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest == null) _logger.error("DeleteMediaFromFolder_OnError: subscribers are absent!");
            else OnFailedRequest.Invoke(sender, e);
        }

        private void DeleteMediaFromFolder_OnSuccess(object sender, WebResponseEventArgs e)
        {
            var obj = JavaScriptConvert.DeserializeObject(e.ResponseString);
            if (obj is JavaScriptObject)
            {
                var jsObj = obj as JavaScriptObject;
                var status = jsObj[Resources.SkyPathSynoRiaStatusKey] as string;
                // This reply signals success with the string "true", unlike the "1" of the media
                // list. Any other value, including a missing status, counts as failure.
                if (status != "true")
                {
                    _logger.error("DeleteMediaFromFolder_OnSuccess: failed status");
                    DeleteMediaFromFolder_OnError(this, e);
                    return;
                }
            }
            else
            {
                _logger.error("DeleteMediaFromFolder_OnSuccess: Can't parse response");
                DeleteMediaFromFolder_OnError(this, e);
                return;
            }

            // With no OnSuccessRequest subscriber, the cached list is not cleaned either, because
            // the cleanup sits in the else branch.
            if (OnSuccessRequest == null) _logger.error("DeleteMediaFromFolder_OnSuccess: subscribers are absent!");
            else
            {
                if (Folder.mediaList.Data != null) // the instance could already be reset to null, if all images were deleted from the folder
                {
                    // clean up the instance from our deleted media
                    foreach (var media in Medias)
                        Folder.mediaList.Data.RemoveIfExist(media);
                }
                // Passes on the sender and args received from the base request's success event.
                OnSuccessRequest(sender, e);
            }
        }
    }
}
