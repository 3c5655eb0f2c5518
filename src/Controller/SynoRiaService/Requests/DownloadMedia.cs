/*
 * Fetches one media file's bytes through a binary response reader and hands them to
 * OnSuccessRequest, after marking the matching database record as downloading. The SynoRiaMedia
 * constructor overwrites the URL given to the base with one formatted from the media's server,
 * bucket and file name. It also stores the media in ImageInfo, which Start uses to find the
 * record.
 */
using System;
using Newtonsoft.Json;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using BelveVo.Database;
using SkyPath.Properties;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    class DownloadMedia : ServerRequest
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(DownloadMedia));
        
        public event EventHandler<BinaryEventArgs> OnSuccessRequest;
        public event EventHandler OnFailedRequest;

        public DownloadMedia(string mediaUrl) :
            base(null, mediaUrl)
        {
        }

        public DownloadMedia(SynoRiaMedia file) :
            base(Services.Protocol, Resources.SkyPathDownloadImageRequestSSLFormat, null, new BinaryResponseReaderStrategy())
        {
            ServerUrl = String.Format(Resources.SkyPathDownloadImageRequestSSLFormat, file.Server, file.Bucket, file.FileName);
            ImageInfo = file;

            OnSuccess += DownloadMedia_OnSuccess;
            OnError += DownloadMedia_OnError;
        }
        
        public override bool Start()
        {
            // The state change is best effort: when no database record matches this server and id,
            // the download still starts.
            var media = DB.FindMediaByMediaID(ImageInfo.Server, ImageInfo.Id);
            if (media != null)
            {
                media.State = (long)DB.DB_FileObjectState.Downloading;
                DB.UpdateMedia(media);
            }
            
            return base.Start();
        }

        public SynoRiaMedia ImageInfo { get; private set; }

        private void DownloadMedia_OnError(object sender, EventArgs e)
        {
            // Failures and successes are raised through EventFire helpers rather than direct
            // invocation.
            EventFire.Fire(this, OnFailedRequest);
        }

        private void DownloadMedia_OnSuccess(object sender, WebResponseEventArgs e)
        {
            EventFire.FireBinary(this, e.ResponseBytes, OnSuccessRequest);
        }
    }
}
