/*
 * Builds a multipart POST request that asks the SynoRia service to delete a stored media item, and
 * turns the server's reply into success or failure events. The constructor adds the user id,
 * developer key and a link built from server id, bucket and remote file name, then hooks the base
 * request's OnSuccess and OnError. A reply counts as success only when its JSON is an object whose
 * status field is the string "1"; anything else goes to the failure path.
 */
using BelveVo.Controller.Logger;
using SkyPath.Properties;
using Newtonsoft.Json;
using System;
using BelveVo.Controller.Events;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    class DeleteMedia : ServerRequest
    {
        public event EventHandler OnSuccessRequest;
        public event EventHandler OnFailedRequest;

        /// <summary>
        /// These two values are not sent to the server; they are only stored here, so handlers that
        /// get this request as sender can read them.
        /// </summary>
        public long DataBaseId { get; private set; }
        public string FileName { get; private set; }

        private readonly Logger.Logger _logger =
            new Logger.Logger(typeof(DeleteMedia));

        public DeleteMedia(long serverID, string remoteFileName, string localFileName, string userId, long dbID)
            : base(Services.Protocol, Resources.SkyPathDeleteImageRequestURL, null, null)
        {
            AddParameter(Resources.SkyPathDeleteImageUserIDKey, userId);
            AddParameter(Resources.SkyPathSynoRiaServiceDevKeyKey, Program.ApplicationProperties.SYNORIA_DEVKEY);
            RequestMethod = RequestMethodType.PostMultipart;

            _logger.debug(
                "DeleteMedia() ");

            AddParameter(Resources.SkyPathSynoRiaDeleteLinkKey, GetLink(serverID, remoteFileName));
            FileName = localFileName;
            DataBaseId = dbID;

            OnSuccess += DeleteMedia_OnSuccess;
            OnError += DeleteMedia_OnError;
        }

        /// <summary>
        /// Runs both for base request errors and for replies that DeleteMedia_OnSuccess rejects;
        /// with no subscribers the failure is only logged.
        /// </summary>
        void DeleteMedia_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest == null)
            {
                _logger.error("DeleteMedia_OnError: subscribers are absent!");
                return;
            }
            OnFailedRequest.Invoke(this, e);
        }

        private void DeleteMedia_OnSuccess(object sender, WebResponseEventArgs e)
        {
            // A result that is not an object, a status that is not a string, or any status other
            // than "1" all fall through to the final error call.
            var responseObject = JavaScriptConvert.DeserializeObject(e.ResponseString);

            if (responseObject is JavaScriptObject)
            {
                var response = responseObject as JavaScriptObject;
                if (response[Resources.SkyPathSynoRiaStatusKey] is string)
                {
                    var responseStatus = response[Resources.SkyPathSynoRiaStatusKey] as string;
                    if (responseStatus.Equals("1"))
                    {
                        if (OnSuccessRequest == null)
                        {
                            _logger.error("DeleteMedia_OnSuccess: subscribers are absent!");
                            return;
                        }
                        // Null is passed instead of the response arguments, so success subscribers
                        // receive no response data.
                        OnSuccessRequest.Invoke(this, null);
                        return;
                    }
                }
            }
            DeleteMedia_OnError(this, e);
        }

        private static string GetLink(SynoRiaMedia media)
        {
            return String.Format(Resources.SkyPathSynoRiaImageLinkFormat,
                media.Server, media.Bucket, media.FileName);
        }

        /// <summary>
        /// The bucket is derived from the remote file name itself, so the link's bucket part always
        /// follows from that name.
        /// </summary>
        private static string GetLink(long serverID, string remoteFileName)
        {
            return String.Format(Resources.SkyPathSynoRiaImageLinkFormat,
                serverID, SynoRiaMedia.GetBucket(remoteFileName), remoteFileName);
        }
    }
}
