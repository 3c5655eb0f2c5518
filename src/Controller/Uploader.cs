/*
 * Connects an upload window to the background sync and image services. Files dropped in the window
 * are copied into the form's library, queued in PendingFiles and handed to the sync manager for
 * upload. Progress and success events from the image service update that queue under a shared
 * lock. Finished files move into a list of server details, and each UI update is posted to the
 * form with BeginInvoke. Init must run before any events arrive, because it creates the form and
 * wires its events. Link text is rebuilt from the uploaded files whose thumbnails are checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;

using BelveVo.Controller.Events;
using BelveVo.Controller.FileSystem;
using BelveVo.Controller.SynoRiaService;
using BelveVo.View.Uploader;
using BelveVo.Controller.Settings;
using SkyPath;
using SkyPath.Properties;
using BelveVo.Database;

namespace BelveVo.Controller
{
    public class Uploader
    {
        #region Private Members
        private UploaderForm _form;
        private UploaderForm Form
        {
            get { return _form; }
            set { _form = value; }
        }
        private bool _autoinit = false;
        public bool AutoInitSucceed
        {
            get { return _autoinit; }
            private set { _autoinit = value; }
        }
        /// <summary>
        /// Holds uploads that finished and whose database row was found; it is read when the link
        /// text is built.
        /// </summary>
        private readonly List<UploadedImageInfo> uploadedFiles = new List<UploadedImageInfo>();
        /// <summary>
        /// Maps each absolute path awaiting upload to the last reported byte position, which is -1
        /// before any report; an entry is removed on success or by Cleanup.
        /// </summary>
        public readonly Dictionary<string, long> PendingFiles = new Dictionary<string, long>();
        /// <summary>
        /// Static, so every Uploader instance shares one lock over both collections.
        /// </summary>
        private static readonly object Mutex = new object();
        #endregion

        #region Interface
        public void Show()
        {
            // Set even when the form already exists; Init runs only when the form is null, for
            // example after the window was closed.
            _autoinit = true;

            if(Form == null)
                Init();

            // Showing is posted to the form's UI thread, so Show can be called from any thread.
            Form.BeginInvoke((MethodInvoker)delegate()
            {
                Form.Show();
                Form.BringToFront();
                Form.Activate();
            });
        }

        private void Cleanup()
        {
            lock(Mutex)
            {
                uploadedFiles.Clear();
                PendingFiles.Clear();
            }
        }

        public void Init()
        {
            Cleanup();

            Form = new UploaderForm();
            Form.Init();

            // Handlers are wired on the form's thread; the Closed handler drops the reference so
            // the next Show builds a fresh form.
            Form.BeginInvoke((MethodInvoker)delegate()
            {
                Form.FileDropped += OnFileDroppedInForm;
                Form.LinkFormatChanged += OnFormatLinksChanged;
                Form.OnClear += Cleanup;
                Form.Closed += delegate { Form = null; };
            });
        }

        private void OnFileDroppedInForm(string fullPath)
        {
            lock(Mutex)
            {
                // Taken before the add below, so only a drop into an empty queue cancels running
                // image requests.
                bool first = PendingFiles.Count < 1;

                string relativePath = "";
                
                Services.FileManager.Copy(fullPath, Form.Library, ref relativePath);
                
                var absPath = Path.Combine(Form.Library, relativePath);

                // A file of the library itself is not copied, so dropping it again gives the
                // same path; it is in the list already.
                if (Form.Thumbnails.ContainsKey(absPath))
                    return;
                
                Form.OnFilesPreparedToDownload(absPath);

                // Starting at -1 lets the first progress report, even at position 0, pass the
                // increase check in OnProgressRequest.
                PendingFiles.Add(absPath, -1);

                if(first)
                {
                    Services.ImageService.AbortRunnningRequests(true);
                }

                IFileSystemObject obj = FileSystemObject.CreateFileObject(absPath, false, 0);

                Services.SyncManager.ScheduleMediaActionFromFileSystem(obj, true);
            }
        }

        public void OnProgressRequest(object sender, ImageServiceMediaStateEventArgs e)
        {
            lock(Mutex)
            {
                if(e.File == null)
                    return;

                if(e.Data != ImageServiceMediaState.Uploading)
                    return;

                // Prevent being called more than once
                if(!PendingFiles.ContainsKey(e.File))
                    return;

                // Reports that don't advance the stored position are ignored; with 500 stored, a
                // report of 500 or 300 is dropped.
                if(!(PendingFiles[e.File] < e.Position))
                    return;

                if(Form == null)
                    return;

                PendingFiles[e.File] = e.Position;

                // The totals are taken under the lock, as they stand for this report.
                int uploaded = uploadedFiles.Count;
                // Example: 2 finished and 3 pending gives total 5, so the form can show upload 3
                // of 5.
                int total = uploaded + PendingFiles.Count;
                Form.BeginInvoke((MethodInvoker)delegate()
                {
                    Form.OnFileUploadProgress(e.Position, e.Total, uploaded, total);
                });
            }
        }

        public void OnSuccessRequest(object sender, ImageServiceMediaStateEventArgs e)
        {
            lock(Mutex)
            {
                if(e.File == null)
                    return;

                if(e.Data != ImageServiceMediaState.Uploading)
                    return;

                if(e.Total <= 0)
                    return;

                // Prevent being called more than once
                if(!PendingFiles.ContainsKey(e.File))
                    return;

                if(Form == null)
                    return;

                // Removed before the lookup, so a file with no database row leaves the queue
                // without being listed as uploaded.
                PendingFiles.Remove(e.File);

                SkypathDataSet.EntityRow image = DB.FindImageByRelativePath(e.File, true);
				
                if(image == null)
                    return;

               UploadedImageInfo info = new UploadedImageInfo();
               // The invariant culture keeps the id text in links the same whatever the machine's
               // locale.
               info.ServerId = DB.GetImageServerID(image).Value
                   .ToString(System.Globalization.CultureInfo.InvariantCulture);
               info.Bucket = SynoRiaMedia.GetBucket(image.RemoteName);
               info.RemoteName = image.RemoteName;
               info.Name = e.File;
               
               uploadedFiles.Add(info);

                Form.BeginInvoke((MethodInvoker)delegate()
                {
                    Form.OnFileUploadFinished(e.File);
                });
            }
        }

        #endregion

        #region Events

        private void OnFormatLinksChanged()
        {
            StringBuilder builder = new StringBuilder();

            // The query is deferred, so it runs inside the lock during the foreach below.
            IEnumerable<UploadedImageInfo> filteredList =
                from info in uploadedFiles
                where Form.Thumbnails[info.Name].IsChecked
                select info;

            lock(Mutex)
            foreach(var info in filteredList)
            {
                builder.AppendLine(FullUrl(info));
            }

            // The form receives one line per checked upload, or an empty string when none are
            // checked.
            Form.OnLinksChanged(builder.ToString());
        }
		
		private string FullUrl(UploadedImageInfo info)
		{
			// Only the image URL follows the SSL preference; the download link below always uses
			// the plain HTTP prefix.
			string prefix = Preferences.IsSSLEnabled ? Resources.SkyPathHTTPS : Resources.SkyPathHTTP;

			// Form.LinkFormat receives the server id, bucket and remote name as {0}, {1} and {2}.
			string url = prefix + string.Format(Form.LinkFormat,
                info.ServerId,
				info.Bucket,
				info.RemoteName);
				
			string link = Resources.SkyPathHTTP + string.Format(Resources.SkyPathDownloadPhotoLink,
				info.ServerId,
				info.RemoteName);
			
			string formatString;
			
			// In each template {0} is the image URL and {1} the download-page link; an unknown
			// link type yields the bare image URL, and the link argument goes unused.
			if(Form.LinkType == Resources.LinkFormatForum)
			{
				formatString = "[URL={1}][IMG]{0}[/IMG][/URL]Uploaded with [URL=http://synoria.us]SynoRia.us[/URL]\n";
			}
			else if(Form.LinkType == Resources.LinkFormatSite)
			{
				formatString = "<a target='_blank' title='SynoRia - Image And Video Hosting' href='{1}'><img src='{0}' border='0'/></a>" +
					"<br>Uploaded with <a target='_blank' href='http://synoria.us'>SynoRia.us</a>\n";
			}
			else if(Form.LinkType == Resources.LinkFormatAltForum)
			{
				formatString = "[URL={1}][IMG={0}][/IMG][/URL]Uploaded with [URL=http://synoria.us]SynoRia.us[/URL]\n";
			}
			else
			{
				formatString = "{0}";
			}

			return string.Format(formatString, url, link);
		}
        #endregion
    }
}
