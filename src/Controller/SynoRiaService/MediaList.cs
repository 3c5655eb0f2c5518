/*
 * Requests the user's media list with a multipart POST carrying the user id and a developer key,
 * and turns the JSON reply into a MediaListData with one SynoRiaMedia per image object. Success
 * handling first checks an application version field to announce an upgrade. It then requires a
 * status of "1" and an images array. Each of these failures goes through the same handler as a
 * transport error, which raises OnFailedRequest, or logs when nobody listens. On success,
 * subscribers get OnSuccessRequest with null args and read the result from Data.
 */
using System;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace BelveVo.Controller.SynoRiaService
{
    public class MediaList : ServerRequest
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(MediaList));

        public event EventHandler OnSuccessRequest;
        public event EventHandler OnFailedRequest;

        public MediaListData Data;

        public MediaList(string userId) : 
            base(Services.Protocol, Resources.SkyPathGrabImagesRequestURL)
        {
            AddParameter(Resources.SkyPathSynoRiaServiceUserIDKey, userId);
            AddParameter(Resources.SkyPathSynoRiaServiceDevKeyKey, Program.ApplicationProperties.SYNORIA_DEVKEY);

            RequestMethod = RequestMethodType.PostMultipart;
            OnSuccess += MediaList_OnSuccess;
            OnError += MediaList_OnError;
        }

        private void MediaList_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest == null) _logger.error("MediaList_OnError: subscribers are absent!");
            else OnFailedRequest(this, e);
        }

        private void MediaList_OnSuccess(object sender, WebResponseEventArgs e)
        {
            var obj = JavaScriptConvert.DeserializeObject(e.ResponseString);
            if (obj is JavaScriptObject)
            {
                JavaScriptObject jsObj = obj as JavaScriptObject;

                string versionString = jsObj[Resources.SkyPathAppVersionWin] as string;
                Version version;
                if (Version.TryParse(versionString, out version) && Settings.Preferences.UserSawUpgrade != versionString
                    && System.Reflection.Assembly.GetExecutingAssembly().GetName().Version < version)
                {
                    Settings.Preferences.UserSawUpgrade = versionString;
                    // BeginInvoke queues Show onto the thread that owns the NewVersionAvailable
                    // control instead of calling it from the response callback.
                    Services.NewVersionAvailable.BeginInvoke(new MethodInvoker(() => Services.NewVersionAvailable.Show()));
                }

                var status = (jsObj[Resources.SkyPathSynoRiaStatusKey] as string);
                // The version check runs before this status check, so a reply with a failing
                // status can still show the upgrade notice.
                if (status != "1")
                {
                    _logger.error("MediaList_OnSuccess: failed status");
                    MediaList_OnError(this, e);
                    return;
                }

                // Data is replaced before the images are checked. On the not-an-array path,
                // OnFailedRequest subscribers therefore see the new Data without any images added
                // by the loop below.
                this.Data = new MediaListData(jsObj);
                var images = jsObj[Resources.SkyPathSynoRiaImagesKey];
                if (images is JavaScriptArray)
                {
                    var array = images as JavaScriptArray;
                    // Array entries that are not JSON objects are skipped without logging.
                    foreach (object imageObj in array)
                        if (imageObj is JavaScriptObject)
                            Data.MediaList.Add(new SynoRiaMedia(imageObj as JavaScriptObject));
                }
                else
                {
                    _logger.error("MediaList_OnSuccess: Can't parse images structure");
                    MediaList_OnError(this, e);
                    return;
                }

                if (OnSuccessRequest == null) _logger.error("MediaList_OnSuccess: subscribers are absent!");
                else OnSuccessRequest(this, null);
            }
            else
            {
                _logger.error("MediaList_OnSuccess: Can't parse response");
                MediaList_OnError(this, e);
                return;
            }
        }
    }
}
