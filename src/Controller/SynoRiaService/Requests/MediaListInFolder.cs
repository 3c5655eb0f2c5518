/*
 * Requests the media list of one folder, sending the view-folder action, the folder's server and
 * internal name as parameters and the user id as a cookie in a multipart POST. A reply counts as
 * successful only when it is a JSON object whose status string is "true". It then builds Data and,
 * when its count is above zero, adds one media entry per object in the files array before raising
 * OnSuccessRequest. Every failure path goes through the error handler, which clears Data and
 * raises OnFailedRequest.
 */
using System;
using Newtonsoft.Json;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    public class MediaListInFolder : ServerRequest
    {
        public event EventHandler OnSuccessRequest;
        public event EventHandler OnFailedRequest;

        /// <summary>
        /// Null until a reply parses, and set back to null by cleanup when the request fails;
        /// subscribers read the result here because the success event carries no data.
        /// </summary>
        public MediaListData Data;

        public MediaListInFolder(SynoRiaFolder folder, string userId) :
            base(Services.Protocol, Resources.SkyPathFoldersRequestURL, null, null)
        {
            AddParameter(Resources.SkyPathFoldersActionKey, Resources.SkyPathFoldersActionViewFolder);
            AddParameter(Resources.SkyPathSynoRiaServerKey, folder.Server.ToString());
            AddParameter(Resources.SkyPathFoldersGalleryKey, folder.InternalName);

            AddCookie(Resources.SkyPathSynoRiaMyImagesKey, userId);

            RequestMethod = RequestMethodType.PostMultipart;
            OnSuccess += MediaListInFolder_OnSuccess;
            OnError += MediaListInFolder_OnError;
        }

        private readonly Logger.Logger _logger = new Logger.Logger(typeof(MediaListInFolder));

        /// <summary>
        /// With no failure subscriber it returns before cleanup, so Data keeps whatever the failed
        /// parse had already built.
        /// </summary>
        void MediaListInFolder_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest == null)
            {
                _logger.error("MediaListInFolder_OnError: subscribers are absent!");
                return;
            }

            cleanup();

            OnFailedRequest(this, e);
        }

        /// <summary>
        /// Empties the media list before dropping the reference, so any caller still holding the
        /// old Data object sees an empty list.
        /// </summary>
        internal void cleanup()
        {
            if (Data != null && Data.MediaList.Count > 0)
                Data.MediaList.Clear();

            Data = null;
        }

        void MediaListInFolder_OnSuccess(object sender, WebResponseEventArgs e)
        {
            var responseObject = JavaScriptConvert.DeserializeObject(e.ResponseString);
            if (responseObject is JavaScriptObject)
            {
                var jObject = responseObject as JavaScriptObject;
                // A status that is not a string makes the as-cast null, and that counts as a
                // failure just like any value other than "true".
                var status = jObject[Resources.SkyPathSynoRiaStatusKey] as string;
                if (status != "true")
                {
                    _logger.error("MediaListInFolder_OnSuccess: failed status");
                    MediaListInFolder_OnError(this, e);
                    return;
                }

                Data = new MediaListData(jObject);
                // Files are read only when Count is above zero; a count of 0 is still a success
                // with an empty MediaList, and a missing or non-array files value is an error.
                if (Data.Count > 0)
                {
                    var obj = jObject[Resources.SkyPathSynoRiaFilesKey];
                    if (obj is JavaScriptArray)
                    {
                        var files = obj as JavaScriptArray;
                        // Entries that are not JSON objects are skipped without any error, so
                        // MediaList can end up shorter than Count.
                        foreach (var file in files)
                            if (file is JavaScriptObject)
                                Data.MediaList.Add(new SynoRiaMedia(file as JavaScriptObject));
                    }
                    else
                    {
                        _logger.error("MediaListInFolder_OnSuccess: can't parse response");
                        MediaListInFolder_OnError(this, e);
                        return;
                    }
                }
            }
            else
            {
                _logger.error("MediaListInFolder_OnSuccess: Can't parse response");
                MediaListInFolder_OnError(this, e);
                return;
            }

            // The success event is raised with null arguments.
            if (OnSuccessRequest == null)
                _logger.error("FolderList_OnSuccess: subscribers are absent!");
            else
                OnSuccessRequest(this, null);
        }
    }
}
