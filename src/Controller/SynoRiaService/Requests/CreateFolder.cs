/*
 * Creates a folder with a given title and, on success, registers the returned folder in the shared
 * folder list at Services.ImageService.FolderListData.Data. The constructor sends a multipart POST
 * with the title and the user id as a cookie, and stores dbId only so callers can read it back
 * through DataBaseId. The success handler accepts the reply only when its status is true and it
 * contains a folder object with a non-empty string id. Every other reply goes to the failure
 * event. Data is set and the shared list updated before OnSuccessRequest is raised.
 */
using System;

using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;
using static SkyPath.SkypathDataSet;

using Newtonsoft.Json;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    public class CreateFolder : ServerRequest
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(CreateFolder));
        public event System.EventHandler OnSuccessRequest = null,
                                        OnFailedRequest = null;

        public readonly string NewFolderName;

        private SynoRiaFolder _data;
        public SynoRiaFolder Data
        {
            get { return _data; }
            private set { _data = value; }
        }

        private long _databaseId;
        public long DataBaseId
        {
            get { return _databaseId; }
            private set { _databaseId = value; }
        }

        /// <summary>
        /// newFolderName is sent as the title unchanged and kept in NewFolderName. dbId is never
        /// sent to the server.
        /// </summary>
        public CreateFolder(string newFolderName, string userId, long dbId)
            : base(Services.Protocol, Resources.SkyPathFoldersRequestURL, null, null)
        {
            NewFolderName = newFolderName;

            AddParameter(Resources.SkyPathFoldersActionKey, Resources.SkyPathFoldersActionCreateFolder);
            AddParameter(Resources.SkyPathFoldersTitleKey, newFolderName);

            AddCookie(Resources.SkyPathSynoRiaMyImagesKey, userId);

            RequestMethod = RequestMethodType.PostMultipart;

            DataBaseId = dbId;

            OnSuccess += new EventHandler<WebResponseEventArgs>(CreateFolder_OnSuccess);
            OnError += new EventHandler(CreateFolder_OnError);

        }

        void CreateFolder_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest == null)
            {
                _logger.error("CreateFolder_OnError: subscribers are absent!");
            }
            else
                OnFailedRequest(sender, e);
        }

        void CreateFolder_OnSuccess(object sender, WebResponseEventArgs e)
        {
            var response = JavaScriptConvert.DeserializeObject(e.ResponseString);

            if (response is JavaScriptObject)
            {
                JavaScriptObject responseObject = response as JavaScriptObject;

				// Unlike the other requests, status may be a JSON boolean or a string. A string
				// goes through bool.TryParse, which ignores case, so "True", "true" and true all
				// count. A missing key or any other type leaves it false.
				bool status = false;
				if (responseObject.ContainsKey (Resources.SkyPathSynoRiaStatusKey)) {
					
					object statusObj = responseObject [Resources.SkyPathSynoRiaStatusKey];
					
					if (statusObj is string) bool.TryParse ((string)statusObj, out status);
					if (statusObj is bool) 	status = (bool)statusObj;
				}


                // Success also needs a nested folder object; a true status without one is still
                // treated as "not created".
                if (status && responseObject[Resources.SkyPathFolderKey] is JavaScriptObject)
                {
                    JavaScriptObject folderobj = responseObject[Resources.SkyPathFolderKey] as JavaScriptObject;
                    // The id must be a JSON string that is not empty. A numeric id becomes null
                    // through "as string" and takes the failure branch.
                    if (folderobj.ContainsKey(Resources.SkyPathSynoRiaFolderIdKey) && 
                            !string.IsNullOrEmpty(folderobj[Resources.SkyPathSynoRiaFolderIdKey] as string))
                    {
                        Data = new SynoRiaFolder(folderobj);

                        // Appended without checking for an existing entry, so handling two
                        // successful replies for the same folder adds it twice.
                        Services.ImageService.FolderListData.Data.Add(Data);
                    } else
                    {
						_logger.error ("CreateFolder_OnSuccess: Folder was removed while we processed it");
						CreateFolder_OnError (this, e);
						return;
                    }
                } else
                {
					_logger.error ("CreateFolder_OnSuccess: Folder is not created");
					CreateFolder_OnError (this, e);
					return;
                }
            } else
            {
                _logger.error("CreateFolder_OnSuccess: Can't parse response");
                CreateFolder_OnError(this, e);
                return;
            }

            // Subscribers read the new folder from Data on the request and get the original sender
            // and response arguments.
            if (OnSuccessRequest == null)
            {
                _logger.error("CreateFolder_OnSuccess: subscribers are absent!");
            } else
                OnSuccessRequest(sender, e);

        }

    }
}
