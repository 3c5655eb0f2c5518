/*
 * Holds server requests in a waiting list and starts them one at a time. Enqueue stores a request
 * and makes this queue its manager. Pulse starts the highest-priority waiting request, but only
 * when nothing is running and sync isn't stopped. Requests report back through OnStart, OnSuccess,
 * OnError, OnStoped and OnProgressReport, which keep the running list up to date and raise events
 * naming the affected file or folder. OnSuccess and most OnError calls pulse again, so each
 * completion starts the next request. The waiting and running lists are each guarded by locking
 * the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveVo.Controller.Logger;
using IO = System.IO;
using BelveVo.Controller.Events;

namespace BelveVo.Controller.SynoRiaService.Requests
{
	internal class RequestsQueue : IRequestsManager
	{
		private static Logger.Logger logger = new Logger.Logger(typeof (RequestsQueue));
		private readonly List<ServerRequest> _requests;
		private readonly List<ServerRequest> _runningRequests;
		/// <summary>
		/// Set only by Shutdown and never reset, after which Enqueue and Pulse return immediately.
		/// </summary>
		private bool _shutdown;

		#region Properties
		internal bool IsProcessing
		{
			// Read without taking the running-list lock, so the count can change right after this
			// check.
			get { return _runningRequests != null ? _runningRequests.Count > 0 : false; }
		}
		#endregion

		public event EventHandler OnQueueEmpty;
		public event EventHandler<ImageServiceMediaStateEventArgs> OnStartRequest;
		public event EventHandler<ImageServiceMediaStateEventArgs> OnProgressRequest;
		public event EventHandler<ImageServiceMediaStateEventArgs> OnSuccessRequest;

		public int NumberOfWaitingResponseRequests { get { return _runningRequests != null ? _runningRequests.Count : 0; } }

		public RequestsQueue()
		{
			_requests = new List<ServerRequest>();
			_runningRequests = new List<ServerRequest>();
			_shutdown = false;
		}

		#region Queue functions
		public void Enqueue(ServerRequest serverRequest)
		{
			if (_shutdown)
				return;

			lock (_requests)
			{
				// Points the request's callbacks back at this queue, so its start, success, error
				// and progress all come through here.
				serverRequest.RequestsManager = this;
				_requests.Add(serverRequest);
			}
		}

		public ServerRequest Dequeue()
		{
			lock (_requests)
			{
				if (_requests.Count < 1)
					return null;

				// LINQ orderby is stable, so Login requests come first, then uploads whose
				// relative path is in Uploader.PendingFiles, and ties keep insertion order. For
				// example, [upload A (not pending), upload B (pending), Login] yields Login, B, A.
				var preferences = from x in _requests orderby x is Login descending, 
						(x is UploadMedia && Services.Uploader.PendingFiles.ContainsKey(Services.FileManager.GetRelativePathFromFull(IO.Path.Combine((x as UploadMedia).FolderName, (x as UploadMedia).FileName)))) 
						descending select x;

				// The count check above guarantees First has an element to return.
				var r = preferences.ToList().First();
				_requests.Remove(r);
				return r;
			}
		}

		public int Length
		{
			get
			{
				lock (_requests)
				{
					return _requests.Count;
				}
			}
		}
		#endregion

		#region Requests Managment
		public void Pulse()
		{
			if (_shutdown)
				return;

			lock (_requests)
			{
				// Dequeue locks _requests again on the same thread, which is allowed because
				// Monitor locks are reentrant. Requiring an empty running list keeps at most one
				// request started per Pulse.
				if (!IsProcessing && _requests.Count > 0 && !Services.SyncManager.IsStoped)
				{
					ServerRequest r;
					r = Dequeue();
					r.Start();
				}

				// Fires whenever a pulse leaves the waiting list empty, including right after the
				// last request is dequeued and while it is still running.
				if (_requests.Count == 0 && OnQueueEmpty != null)
					OnQueueEmpty(this, null);
			}
		}

		public void Shutdown()
		{
			lock (_requests)
			{
				// The list is cleared and the flag set under one lock, so no Enqueue running
				// inside this lock can add a request after the clear.
				_requests.Clear();
				_shutdown = true;
			}
		}

		public void ClearQueue()
		{
			lock (_requests)
			{
				_requests.Clear();
			}
		}

		public void AbortRunningRequests(bool skipLogin = false)
		{
			lock (_runningRequests)
			{
				// Iterates over a copy so the running list can change during Abort without
				// breaking the enumeration. Because the lock is reentrant, callbacks on this
				// thread can still remove entries.
				foreach (var r in new List<ServerRequest>(_runningRequests))
				{
					if ((skipLogin &&  r is Login))
					    continue;
					r.Abort();
				}
			}
		}

		public void OnStart(ServerRequest request)
		{
			lock (_runningRequests)
				_runningRequests.Add(request);

			logger.debug("->|Requests on run {0}", _runningRequests.Count);
			FireEvents(request, OnStartRequest);
		}

		/// <summary>
		/// Each type check is a separate if, so a request fires an event for every type it matches.
		/// Media types can fire one event per file. onlyFiles skips the folder and listing events.
		/// </summary>
		private void FireEvents(ServerRequest request, EventHandler<ImageServiceMediaStateEventArgs> handler, bool onlyFiles = false )
		{
			string name;
			long total;
			if (request is DownloadMedia)
			{
				name = ((DownloadMedia) request).ImageInfo.mergedFileName;
				// Scales the reported FileSize by 1024, so a FileSize of 300 gives a total of
				// 307200.
				total = ((DownloadMedia)request).ImageInfo.FileSize * 1024;
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Downloading, name, 0, total), handler);
			}
			if (request is AddMediaToFolder)
			{
				var files = ((AddMediaToFolder) request).Medias;
				var folder = ((AddMediaToFolder) request).Folder;
				foreach (SynoRiaMedia m in files)
				{
					name = IO.Path.Combine(folder.DisplayName, m.OriginalFileName);
					EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Uploading, name), handler);
				}
			}
			if (request is UploadMedia)
			{
				var u = (UploadMedia) request;
				name = u.FileName;
				if (!string.IsNullOrEmpty(u.FolderName))
				{
					// Prefixes the name with the relative folder only when one can be resolved;
					// otherwise the bare file name is used.
					var folder = Services.FileManager.GetRelativePathFromFull(u.FolderName);
					if (!string.IsNullOrEmpty(folder))
						name = IO.Path.Combine(folder, name);
				}

				total = ((UploadMedia) request).FileSize;
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Uploading, name, 0, total), handler);
			}
			if (request is DeleteMedia)
			{
				name = ((DeleteMedia) request).FileName;
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Deleting, name), handler);
			}
			if (request is RenameMedia)
			{
				var r = (RenameMedia) request;
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Renaming, r.NewName), handler);
			}
			if (request is DeleteMediaFromFolder)
			{
				var files = ((DeleteMediaFromFolder) request).Medias;
				var folder = ((DeleteMediaFromFolder) request).Folder;
				foreach (SynoRiaMedia m in files)
				{
					name = IO.Path.Combine(folder.DisplayName, m.OriginalFileName);
					EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Deleting, name), handler);
				}
			}
			
			if(onlyFiles)
				return;

			if (request is CreateFolder)
			{
				var c = (CreateFolder) request;
				name = c.NewFolderName;
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Uploading, name), handler);
			}
			if (request is RenameFolder)
			{
				var c = (RenameFolder) request;
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Renaming, c.NewName), handler);
			}
			if (request is DeleteFolder)
			{
				var folder = ((DeleteFolder) request).Folder;
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Deleting, folder.DisplayName), handler);
			}
			if (request is MediaList || request is FolderList)
			{
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.MediaListSync), handler);
			}
		}

		public void OnSuccess(ServerRequest request)
		{
			lock (_runningRequests)
				_runningRequests.Remove(request);

			logger.debug("<-|Requests on run {0}", _runningRequests.Count);
			// Success events only report file-level requests, not folder or listing requests.
			FireEvents(request, OnSuccessRequest, true);
			Pulse();
		}

		public void OnError(ServerRequest request)
		{
			lock (_runningRequests)
				_runningRequests.Remove(request);
			logger.debug("<-|Requests on run {0}", _runningRequests.Count);

			// A failed account, login or listing request empties the waiting list and does not
			// pulse, so nothing else starts until Pulse is called again.
			if (request is AccountInfo || request is FolderList || request is Login || request is MediaList || request is ValidateAccount)
				ClearQueue();
			else
				Pulse();
		}

		/// <summary>
		/// Unlike success or error, a stop does not pulse, so the next request is not started from
		/// here.
		/// </summary>
		public void OnStoped(ServerRequest serverRequest)
		{
			lock (_runningRequests)
				_runningRequests.Remove(serverRequest);
			logger.debug("<-|Requests on run {0}", _runningRequests.Count);
		}

		public void OnProgressReport(ServerRequest request, long current, long total)
		{
			// Progress reports are dropped entirely while sync is stopped.
			if(Services.SyncManager.IsStoped)
				return;

			if (request is UploadMedia)
			{
				var u = (UploadMedia)request;
				var name = u.FileName;
				if (!string.IsNullOrEmpty(u.FolderName))
				{
					var folder = Services.FileManager.GetRelativePathFromFull(u.FolderName);
					if (!string.IsNullOrEmpty(folder))
						name = IO.Path.Combine(folder, name);
				}
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Uploading, name, current, total),
					OnProgressRequest);
			}
			else if (request is DownloadMedia)
			{
				var d = (DownloadMedia) request;
				// A total of 0 falls back to the scaled FileSize used when the download was
				// announced.
				if (total == 0)
					total = d.ImageInfo.FileSize*1024;

				var file = d.ImageInfo.mergedFileName;
				EventFire.FireAsync(this, new ImageServiceMediaStateEventArgs(ImageServiceMediaState.Downloading, file, current, total),
					OnProgressRequest);
			}
		}
		#endregion
	}
}
