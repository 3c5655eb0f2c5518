/*
 * Renames a single media item, identified by mediaId, through a multipart POST to the folders
 * endpoint with the user id as a cookie. Success means the reply is a JSON object whose status is
 * the string "true"; all other replies raise OnFailedRequest. No local data is changed here.
 * NewName, MediaId and Entity stay on the request so subscribers can apply the rename themselves.
 */
using System;

using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;
using static SkyPath.SkypathDataSet;
using System.IO;
using Newtonsoft.Json;

namespace BelveVo.Controller.SynoRiaService.Requests
{
	public class RenameMedia : ServerRequest
	{
		private readonly Logger.Logger _logger = new Logger.Logger (typeof(RenameMedia));
		public event System.EventHandler OnSuccessRequest = null,
										 OnFailedRequest = null;

		public readonly string NewName;
		public readonly string MediaId;
		public readonly EntityRow Entity;

		/// <summary>
		/// Entity is only carried for the subscribers. NewName keeps the full argument, while only
		/// its file-name part is sent.
		/// </summary>
		public RenameMedia (EntityRow entity, string newName, string mediaId, string userId)
			: base (Services.Protocol, Resources.SkyPathFoldersRequestURL, null, null)
		{
			NewName = newName;
			MediaId = mediaId;
			Entity = entity;

			AddParameter (Resources.SkyPathFoldersActionKey, Resources.SkyPathFoldersActionRenameMedia);
			AddParameter (Resources.SkyPathSynoRiaFileIdKey, mediaId);
			// Path.GetFileName drops any directory part, so "photos/cat.jpg" is sent as the title
			// "cat.jpg".
			AddParameter (Resources.SkyPathFoldersTitleKey, Path.GetFileName (newName));

			AddCookie (Resources.SkyPathSynoRiaMyImagesKey, userId);

			RequestMethod = RequestMethodType.PostMultipart;

			OnSuccess += new EventHandler<WebResponseEventArgs> (RenameMedia_OnSuccess);
			OnError += new EventHandler (RenameMedia_OnError);
		}


		void RenameMedia_OnError (object sender, EventArgs e)
		{
			if (OnFailedRequest == null)
			{
				_logger.error ("RenameMedia_OnError: subscribers are absent!");
			} else
				OnFailedRequest (sender, e);
		}

		void RenameMedia_OnSuccess (object sender, WebResponseEventArgs e)
		{
			var response = JavaScriptConvert.DeserializeObject (e.ResponseString);
			
			if (response is JavaScriptObject)
			{
				JavaScriptObject responseObject = response as JavaScriptObject;
				
				string status = responseObject [Resources.SkyPathSynoRiaStatusKey] as string;
				
				// A JSON boolean status reads as null through "as string" and is treated as a
				// failure.
				if (status != "true")
				{
					_logger.error ("RenameMedia_OnSuccess: failed status");
					RenameMedia_OnError (this, e);
					return;
				}
			} else
			{
				_logger.error ("RenameMedia_OnSuccess: Can't parse response");
				RenameMedia_OnError (this, e);
				return;
			}
			
			// Subscribers receive the original sender and response arguments.
			if (OnSuccessRequest == null)
			{
				_logger.error ("RenameFolder_OnSuccess: subscribers are absent!");
			} else
				OnSuccessRequest (sender, e);
		}
		
	}
}
