/*
 * Asks the folders endpoint to add a set of media links to a folder, then merges the media the
 * server returns into the folder's cached media list. The constructor sends an URL-encoded POST
 * with the folder's internal name and server, one link per media, and the user id as a cookie. On
 * reply, the success handler needs a status of "true", a non-empty request, a count covering every
 * media sent and an array of file objects; anything else goes to the failure path.
 * Folder.mediaList is changed before OnSuccessRequest is raised, so subscribers see the updated
 * list and can read AddedMedias.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;
using static SkyPath.SkypathDataSet;

using Newtonsoft.Json;


namespace BelveVo.Controller.SynoRiaService.Requests
{
	public class AddMediaToFolder : ServerRequest
	{
		private readonly Logger.Logger _logger = new Logger.Logger (typeof(AddMediaToFolder));
		/// <summary>
		/// Optional row passed in by the caller and never read here; it is kept so handlers can get
		/// it back from the request.
		/// </summary>
		private EntityRow _entity = null;
		private List<SynoRiaMedia> _addedMedias = null;
		
		public event System.EventHandler OnSuccessRequest = null,
										 OnFailedRequest = null;

		public readonly SynoRiaFolder Folder;
		public readonly List <SynoRiaMedia> Medias;

		public EntityRow Entity { get { return _entity; } private set { _entity = value; } }

		public List<SynoRiaMedia> AddedMedias { get { return _addedMedias; } private set { _addedMedias = value; } }

		/// <summary>
		/// Kept only so a MediaListInFolder can be created for the folder when it has none yet.
		/// </summary>
		private string userID;

		public AddMediaToFolder (SynoRiaFolder folder, List <SynoRiaMedia> medias, string userId, EntityRow entity = null)
			: base (Services.Protocol, Resources.SkyPathFoldersRequestURL, null, null)
		{
			Folder = folder;
			Medias = medias;
			Entity = entity;
			userID = userId;
			AddParameter (Resources.SkyPathFoldersActionKey, Resources.SkyPathFoldersActionAddToFolder);
			AddParameter (Resources.SkyPathFoldersGalleryKey, folder.InternalName);
			AddParameter (Resources.SkyPathSynoRiaServerKey, folder.Server.ToString ());

			foreach (SynoRiaMedia media in medias)
			{
				string medialink = string.Format (Resources.SkyPathSynoRiaImageLinkFormat, 
					              	media.Server, media.Bucket, media.FileName);
				// Each link is formatted from server, bucket and file name. AppendParameter is
				// called once per media under the same key, unlike the single AddParameter calls
				// above.
				AppendParameter (Resources.SkyPathFoldersMediasKey, medialink);
			}
			
			// The user is identified by a cookie here, not by a request parameter.
			AddCookie (Resources.SkyPathSynoRiaMyImagesKey, userId);

			RequestMethod = RequestMethodType.PostUrlEncoded;

			OnSuccess += new EventHandler<WebResponseEventArgs> (AddMediaToFolder_OnSuccess);
			OnError += new EventHandler (AddMediaToFolder_OnError);
		}

		void AddMediaToFolder_OnError (object sender, EventArgs e)
		{
			if (OnFailedRequest == null)
			{
				_logger.error ("AddMediaToFolder_OnError: subscribers are absent!");
			} else
				OnFailedRequest (sender, e);
		}

		void AddMediaToFolder_OnSuccess (object sender, WebResponseEventArgs e)
		{
			var response = JavaScriptConvert.DeserializeObject (e.ResponseString);

			if (response is JavaScriptObject)
			{
				JavaScriptObject responseObject = response as JavaScriptObject;

				string status = responseObject [Resources.SkyPathSynoRiaStatusKey] as string;

				// Status is read with "as string", so a JSON boolean true becomes null and fails
				// this test. An empty Medias list also counts as failure, even when the server
				// reports success.
				if (status!= "true" || Medias.Count == 0)
				{
					_logger.error ("AddMediaToFolder_OnSuccess: failed status or media list was empty");
					AddMediaToFolder_OnError (this, e);
					return;
				}

				var count = responseObject [Resources.SkyPathSynoRiaCountKey];

				// For example, sending 3 media and getting a count of 2 is a failure; a count of 3
				// or more passes.
				if (Convert.ToInt32 (count) < Medias.Count)
				{
					_logger.error ("AddMediaToFolder_OnSuccess: not all medias were added to the folder");
					AddMediaToFolder_OnError (this, e);
					return;
				}

				var filesRaw = responseObject [Resources.SkyPathSynoRiaFilesKey];
				if (filesRaw is JavaScriptArray)
				{
					JavaScriptArray files = filesRaw as JavaScriptArray;
					
					// Sized to the number of entries in the reply, which may differ from the
					// number of media sent.
					AddedMedias = new List<SynoRiaMedia> (files.Count);
					
					//change file list
					if (Folder.mediaList != null) Folder.mediaList.cleanup ();
					
					// The existing list object is reused after cleanup. A new one is created only
					// when the folder has none, and its Data is seeded from this reply only when
					// it is null.
					if (Folder.mediaList == null)
						Folder.mediaList = new MediaListInFolder (Folder, userID);
					
					if (Folder.mediaList.Data == null)
						Folder.mediaList.Data = new MediaListData (responseObject);
					
					// Entries that are not JSON objects are skipped, so AddedMedias can hold fewer
					// items than the reply array. Each parsed media is added both to the folder's
					// list and to AddedMedias.
					foreach (var media in files)
						if (media is JavaScriptObject)
						{
							var media_obj = new SynoRiaMedia (media as JavaScriptObject);
							
							Folder.mediaList.Data.MediaList.Add (media_obj);
							AddedMedias.Add (media_obj);
						}
				} else
				{
					_logger.error ("AddMediaToFolder_OnSuccess: Can't parse images structure");
					AddMediaToFolder_OnError (this, e);
					return;
				}

			} else
			{
				_logger.error ("AddMediaToFolder_OnSuccess: Can't parse response");
				AddMediaToFolder_OnError (this, e);
				return;
			}

			// Reached only after the folder list was updated; subscribers get the original sender
			// and response arguments.
			if (OnSuccessRequest == null)
			{
				_logger.error ("AddMediaToFolder_OnSuccess: subscribers are absent!");
			} else
				OnSuccessRequest (sender, e);

		}
	}
}
