/*
 * Builds a multipart POST request that uploads one local file, together with user id, developer
 * key, public flag and JSON format parameters. Start marks the matching database media row as
 * Uploading before handing control to the base request. The base success and error events are
 * turned into OnSuccessRequest, which carries a SynoRiaMedia parsed from the JSON reply, or
 * OnFailedRequest. GetCustomPostData supplies the body: a form-data part header followed by the
 * raw file bytes.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using BelveVo.Database;
using SkyPath;
using SkyPath.Properties;
using Services = BelveVo.Controller.Services;
using System;
using Microsoft.Win32;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    public class UploadMedia : ServerRequest
    {
        private readonly string _filePath;
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(UploadMedia));

        public UploadMedia(string filePath, string userId, long dbID)
            : base(Services.Protocol, Resources.SkyPathUploadImageRequest, null, null)
        {
            _filePath = filePath;

            FolderName = Path.GetDirectoryName(filePath);
            FileName = Path.GetFileName(_filePath);
            // FileSize stays 0 when the file is absent at construction time.
            if (File.Exists(_filePath))
                FileSize = new FileInfo(_filePath).Length;

            AddParameter(Resources.SkyPathSynoRiaServiceUserIDKey, userId);
            AddParameter(Resources.SkyPathSynoRiaServiceDevKeyKey, Program.ApplicationProperties.SYNORIA_DEVKEY);
            AddParameter(Resources.SkyPathSynoRiaMediaPublicKey, Resources.SkyPathSynoRiaMediaYes);
            AddParameter(Resources.SkyPathSynoRiaMediaFormatKey, Resources.SkyPathSynoRiaMediaFormatJson);
            RequestMethod = RequestMethodType.PostMultipart;

            DataBaseId = dbID;

            OnSuccess += UploadMedia_OnSuccess;
            OnError += UploadMedia_OnError;
        }

        public long DataBaseId { get; private set; }

        public string FileName { get; private set; }

        public long FileSize { get; private set; }

        public string FolderName { get; private set; }

        public event EventHandler<SynoRiaMediaEventArgs> OnSuccessRequest;

        public event EventHandler OnFailedRequest;

        public override bool Start()
        {
            // If no row has this id, the upload still starts and no state is written.
            SkypathDataSet.EntityRow entity = DB.FindMediaByID(DataBaseId);
            if (entity != null)
            {
                entity.State = (Int64)DB.DB_FileObjectState.Uploading;
                DB.UpdateMedia(entity);
            }

            return base.Start();
        }

        private void UploadMedia_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest != null)
                OnFailedRequest(sender, e);
        }

        private void UploadMedia_OnSuccess(object sender, WebResponseEventArgs e)
        {
            // Only a JSON object whose status value is the string "1" counts as success. A
            // non-object reply, a missing or non-string status, or any other value falls through
            // to OnFailedRequest, which receives the original response arguments.
            object result = JavaScriptConvert.DeserializeObject(e.ResponseString);
            if (result is JavaScriptObject)
            {
                JavaScriptObject json = result as JavaScriptObject;
                var status = json[Resources.SkyPathSynoRiaStatusKey] as string;
                if (status != null)
                    if (status.Equals("1"))
                    {
                        var media = new SynoRiaMedia(json);
                        if (OnSuccessRequest != null)
                            OnSuccessRequest(sender, new SynoRiaMediaEventArgs(media));
                        return;
                    }
            }

            if (OnFailedRequest != null)
                OnFailedRequest(sender, e);
        }

        protected override void GetCustomPostData(ref byte[] buffer)
        {
            _logger.debug("GetCustomPostData: " + _filePath);

            // A missing file aborts body construction with FileNotFoundException before any header
            // is built.
            if (!File.Exists(_filePath))
            {
                _logger.error("File doesn't exist!");
                throw new FileNotFoundException(null, _filePath);
            }

            string extension = Path.GetExtension(_filePath);
            // The MIME type comes from the "Content Type" value under the extension's key in
            // HKEY_CLASSES_ROOT. If the key or the value is absent, the type falls back to
            // application/octet-stream.
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(extension);

            string contentType;
            if (rk != null && rk.GetValue("Content Type") != null)
                contentType = rk.GetValue("Content Type").ToString();
            else
            {
                _logger.debug("Can't detect Content Type for " + extension + ". Default is \"application/octet-stream\"");
                contentType = "application/octet-stream";
            }
            if (rk != null) rk.Close();

            //get data to be sent
            StringBuilder sb = new StringBuilder();
            // Only the part headers are written here, each ending in CRLF, with an empty line
            // separating them from the file content.
            sb.Append("Content-Disposition: form-data; name=\"fileupload\"; filename=\"");
            sb.Append(Path.GetFileName(_filePath));
            sb.Append("\"\r\n");
            sb.Append("Content-Type: ");
            sb.Append(contentType);
            sb.Append("\r\n");
            sb.Append("\r\n");
            string header = sb.ToString();

            _logger.traffic(header);

            byte[] headerBytes = Encoding.UTF8.GetBytes(header);

            // Path.Combine returns _filePath unchanged when it is already rooted, and otherwise
            // resolves it under FileManager.Root.
            string strFullPath = Path.Combine(Services.FileManager.Root, _filePath);
            var fileStream = new FileStream(strFullPath, FileMode.Open, FileAccess.Read);
            try
            {
                // The whole file is read into memory with a single Read call.
                var fileBytes = new Byte[fileStream.Length];
                fileStream.Read(fileBytes, 0, ((int)fileStream.Length));

                // The caller's buffer is replaced through ref. For example, a 120-byte header and
                // a 5,000-byte file give a 5,120-byte buffer, with the file bytes starting at
                // offset 120.
                buffer = new Byte[headerBytes.Length + fileBytes.Length];
                Buffer.BlockCopy(headerBytes, 0, buffer, 0, headerBytes.Length);
                Buffer.BlockCopy(fileBytes, 0, buffer, headerBytes.Length, fileBytes.Length);
            }
            finally
            {
                fileStream.Close();
            }
        }
    }
}
