/*
 * Fetches the folder list for a user name through a multipart POST and asks the server for JSON
 * output. A reply that is a JSON object with status "true" is turned into a FolderListData built
 * from the whole object. Any other reply raises OnFailedRequest. The class has no access modifier,
 * so it is internal to its assembly.
 */
using System;

using SkyPath.Properties;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;

using Newtonsoft.Json;

namespace BelveVo.Controller.SynoRiaService.Requests
{
	class FolderList : ServerRequest
	{
		private readonly Logger.Logger _logger = new Logger.Logger (typeof(FolderList));
		/// <summary>
		/// Stays null until a successful reply; it is set before OnSuccessRequest is raised.
		/// </summary>
		public FolderListData Data;

		public event System.EventHandler OnSuccessRequest = null,
										 OnFailedRequest = null;

		public FolderList (string userName) : base(Services.Protocol,
		                                          Resources.SkyPathFoldersRequestURL, null, null)
		{
			AddParameter (Resources.SkyPathFoldersActionKey, Resources.SkyPathFoldersActionListFolders);
			AddParameter (Resources.SkyPathFoldersUserKey, userName);

			// forcing json data format
			AddParameter (Resources.SkyPathSynoRiaMediaFormatJson, "1");

			RequestMethod = RequestMethodType.PostMultipart;

			OnSuccess += new EventHandler<WebResponseEventArgs> (FolderList_OnSuccess);
			OnError += new EventHandler (FolderList_OnError);
		}

		void FolderList_OnError (object sender, EventArgs e)
		{
			if (OnFailedRequest == null)
			{
				_logger.error ("FolderList_OnError: subscribers are absent!");
			} else
				OnFailedRequest (this, e);
		}

		void FolderList_OnSuccess (object sender, WebResponseEventArgs e)
		{
			var response = JavaScriptConvert.DeserializeObject (e.ResponseString);

			if (response is JavaScriptObject)
			{
				JavaScriptObject responseObject = response as JavaScriptObject;
				string status = responseObject[Resources.SkyPathSynoRiaStatusKey] as string;

				// The status must be exactly the string "true"; a boolean value or a missing key
				// fails.
				if (status != "true")
				{
					_logger.error ("FolderList_OnSuccess: failed status");
					FolderList_OnError (this, e);
					return;
				} else
					Data = new FolderListData (responseObject);

			} else
			{
				_logger.error ("FolderList_OnSuccess: Can't parse response");
				FolderList_OnError (this, e);
				return;
			}

			// Raised with this as sender and null event args; subscribers take the result from
			// Data.
			if (OnSuccessRequest == null)
			{
				_logger.error ("FolderList_OnSuccess: subscribers are absent!");
			} else
				OnSuccessRequest (this, null);

		}
	}
}
