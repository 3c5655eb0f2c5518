/*
 * Deletes a folder, identified by its server and internal name, through a multipart POST sent with
 * the user id as a cookie. Success is reported only when the reply is a JSON object whose status
 * is the string "true". Nothing in the local folder lists is changed here. Folder and DataBaseId
 * are exposed so subscribers can update their own records after the event.
 */
using System;

using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;
using static SkyPath.SkypathDataSet;

using Newtonsoft.Json;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    public class DeleteFolder : ServerRequest
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(DeleteFolder));
        public event System.EventHandler OnSuccessRequest = null,
                                        OnFailedRequest = null;

        public readonly SynoRiaFolder Folder;

        private long _databaseId;
        public long DataBaseId
        {
            get { return _databaseId; }
            private set { _databaseId =  value; }
        }

        /// <summary>
        /// dbID is only stored for DataBaseId and is never sent. The folder reference is kept as
        /// given.
        /// </summary>
        public DeleteFolder(SynoRiaFolder folder, string userId, long dbID)
            : base(Services.Protocol, Resources.SkyPathFoldersRequestURL, null, null)
        {
            Folder = folder;

            AddParameter(Resources.SkyPathFoldersActionKey, Resources.SkyPathFoldersActionDeleteFolder);
            AddParameter(Resources.SkyPathSynoRiaServerKey, folder.Server.ToString());
            AddParameter(Resources.SkyPathFoldersGalleryKey, folder.InternalName);

            AddCookie(Resources.SkyPathSynoRiaMyImagesKey, userId);

            RequestMethod = RequestMethodType.PostMultipart;

            DataBaseId = dbID;

            OnSuccess += new EventHandler<WebResponseEventArgs>(DeleteFolder_OnSuccess);
            OnError += new EventHandler(DeleteFolder_OnError);

        }

        void DeleteFolder_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest == null)
            {
                _logger.error("DeleteFolder_OnError: subscribers are absent!");
            }
            else
                OnFailedRequest(sender, e);
        }

        void DeleteFolder_OnSuccess(object sender, WebResponseEventArgs e)
        {
            var response = JavaScriptConvert.DeserializeObject(e.ResponseString);

            if (response is JavaScriptObject)
            {
                JavaScriptObject responseObject = response as JavaScriptObject;
                string status = responseObject [Resources.SkyPathSynoRiaStatusKey] as string;

                // A missing status, a JSON boolean or any string other than "true" counts as a
                // failed delete.
                if (status != "true")
                {
                    _logger.error("DeleteFolder_OnSuccess: folder is not deleted");
                    // Unlike the constructor-built handlers of AccountInfo, failures here forward
                    // the original sender rather than this request.
                    DeleteFolder_OnError(sender, e);
                    return;
                }
            }
            else
            {
                _logger.error("DeleteFolder_OnSuccess: Can't parse response");
                DeleteFolder_OnError(sender, e);
                return;
            }

            if (OnSuccessRequest == null)
            {
                _logger.error("DeleteFolder_OnSuccess: subscribers are absent!");
            } else
                OnSuccessRequest(sender, e);

        }
    }
}
