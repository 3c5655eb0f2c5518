/*
 * Asks the server to rename a folder, sending the rename action, the folder's internal name and
 * the new title, with the user id as a cookie, in a multipart POST. A reply counts as success only
 * when it is a JSON object with status "true". Unlike the media-list request, it keeps no parsed
 * data and passes the original sender and response arguments on to its subscribers.
 */
using System;
using Newtonsoft.Json;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    public class RenameFolder : ServerRequest
    {
        public event EventHandler OnSuccessRequest;
        public event EventHandler OnFailedRequest;

        /// <summary>
        /// Kept so subscribers can see which folder was renamed and to what, since nothing is read
        /// back from the response.
        /// </summary>
        public readonly SynoRiaFolder Folder;
        public readonly string NewName;

        public RenameFolder(SynoRiaFolder folder, string newName, string userId) :
            base(Services.Protocol, Resources.SkyPathFoldersRequestURL, null, null)
        {
            Folder = folder;
            NewName = newName;

            AddParameter(Resources.SkyPathFoldersActionKey, Resources.SkyPathFoldersActionRenameFolder);
            AddParameter(Resources.SkyPathFoldersGalleryKey, folder.InternalName);
            AddParameter(Resources.SkyPathFoldersTitleKey, newName);

            AddCookie(Resources.SkyPathSynoRiaMyImagesKey, userId);

            RequestMethod = RequestMethodType.PostMultipart;
            OnSuccess += RenameFolder_OnSuccess;
            OnError += RenameFolder_OnError;
        }

        private readonly Logger.Logger _logger = new Logger.Logger(typeof(RenameFolder));


        /// <summary>
        /// It passes the given sender through, which is this when the call comes from a failed
        /// status or an unparsable reply.
        /// </summary>
        void RenameFolder_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest == null)
                _logger.error("RenameFolder_OnError: subscribers are absent!");
            else
                OnFailedRequest(sender, e);
        }

        void RenameFolder_OnSuccess(object sender, WebResponseEventArgs e)
        {
            var responseObject = JavaScriptConvert.DeserializeObject(e.ResponseString);
            // Only a JSON object whose status is "true" is a success.
            if (responseObject is JavaScriptObject)
            {
                var jObject = responseObject as JavaScriptObject;
                var status = jObject[Resources.SkyPathSynoRiaStatusKey] as string;
                if (status != "true")
                {
                    _logger.error("RenameFolder_OnSuccess: failed status");
                    RenameFolder_OnError(this, e);
                    return;
                }
            }
            else
            {
                _logger.error("RenameFolder_OnSuccess: Can't parse response");
                RenameFolder_OnError(this, e);
                return;
            }

            // Success passes on the incoming sender and the response arguments, so subscribers
            // still get the raw response string.
            if (OnSuccessRequest == null)
                _logger.error("RenameFolder_OnSuccess: subscribers are absent!");
            else
                OnSuccessRequest(sender, e);
        }
    }
}
