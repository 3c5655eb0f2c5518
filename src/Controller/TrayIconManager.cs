/*
 * Builds and drives a notification-area icon and its context menu for a file sync client. Menu
 * clicks are mostly re-raised as public events, while ImageService status, media-state and
 * request-success notifications are routed through EventFire.FireAsync into handlers that switch
 * or animate the icon, rewrite the status line and tooltip, refresh the used-space line and
 * maintain a recent-files submenu. Connection state decides which account-dependent menu items are
 * visible. Callers can add names to RenamedFiles so those entries drop out of the recent list the
 * next time a file is added to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.Logger;
using BelveVo.Controller.Events;
using SkyPath.Properties;
using static BelveVo.Controller.Services;
using BelveVo.View;

namespace BelveVo.Controller
{
	public sealed class TrayIconManager : IDisposable
	{
		public event EventHandler DoubleClick;
		public event EventHandler ShowFolder;
		public event EventHandler ShowSite;
		public event EventHandler PauseResume;
		public event EventHandler SyncNow;
		public event EventHandler ShowPreferences;
		public event EventHandler ShowHelp;
		public event EventHandler BeforeExit;
		public event EventHandler Exit;

		private readonly Logger.Logger _logger = new Logger.Logger(typeof(TrayIconManager));
		
		private NotifyIconEx _trayIcon;
		private Bitmap[] _busyIcons;
		private Bitmap _notConnectedStateIcon;
		private Bitmap _connectedStateIcon;

		private ContextMenu _contextMenu;
		private MenuItem _recentFilesMenuItem;
		private MenuItem _pauseResumeMenuItem;
		private MenuItem _syncNowMenuItem;
		private MenuItem _usedSpace;
		private MenuItem _status;
		/// <summary>
		/// Items hidden whenever ImageService reports it is not connected; filled at the end of
		/// InitializeContext, which is why UpdateItemsVisibility checks for null.
		/// </summary>
		private MenuItem[] _accountDepended;

		/// <summary>
		/// Upper bound on _recentFiles; the trimming in OnRecentFilesListChanged keeps the list at
		/// this size or below.
		/// </summary>
		private const int RecentFilesMaxCount = 7;
		private List<Tuple<string, ImageServiceMediaState>> _recentFiles;
		/// <summary>
		/// Serialises SetStatusText so the throttling fields below and the status text change
		/// together.
		/// </summary>
		private object mutex = new object();
		/// <summary>
		/// Names collected here are removed from _recentFiles on the next insertion, after which
		/// the list is cleared.
		/// </summary>
		public List<string> RenamedFiles { get; private set; }

		/// <summary>
		/// Last percent and status-plus-text shown, used by SetStatusText to skip updates under one
		/// percentage point; -1 means the last text had no percentage.
		/// </summary>
		private double prevPercent = -1;
		private string prevStatus = "";

		public TrayIconManager(IContainer container)
		{
			InitializeContext(container);
			RenamedFiles = new List<string>();
		}

		private void InitializeContext(IContainer container)
		{
			_logger.info("InitializeContext");
			
			_busyIcons = new Bitmap[]
			                           	{
			                           		Resources.TrayIcon_Busy01, Resources.TrayIcon_Busy02,
			                           		Resources.TrayIcon_Busy03, Resources.TrayIcon_Busy04,
			                           		Resources.TrayIcon_Busy05
			                           	};

			_notConnectedStateIcon = Resources.TrayIcon_NotConfigured;
			_connectedStateIcon = Resources.TrayIcon_Idle;

			// Init menu

			_contextMenu = new ContextMenu();
			// One separator template, cloned for each use, because a MenuItem instance can belong
			// to only one menu.
			var separator = new MenuItem("-");
			var menuItem = new MenuItem
			               	{
			               		DefaultItem = true, // in bold
			               		Text = Resources.TrayItem_OpenFolder
			               	};
			menuItem.Click += OnTrayIconOpenFolderClick;
			_contextMenu.MenuItems.Add(menuItem);

			var launchSiteMenuItem = new MenuItem {Text = Resources.TrayItem_LaunchSite};
			launchSiteMenuItem.Click += OnTrayIconLaunchSiteClick;
			_contextMenu.MenuItems.Add(launchSiteMenuItem);

			menuItem = new MenuItem {Text = Resources.TrayItem_ShowUploader};
			menuItem.Click += OnTrayIconShowUploaderClick;
			_contextMenu.MenuItems.Add(menuItem);

			_syncNowMenuItem = new MenuItem {Text = Resources.TrayIcon_SynchronizeNow, Enabled = true};
			_syncNowMenuItem.Click += OnTrayIconSyncNowClick;
			_contextMenu.MenuItems.Add(_syncNowMenuItem);

			_pauseResumeMenuItem = new MenuItem {Text = Resources.TrayItem_Pause, Enabled = true};
			_pauseResumeMenuItem.Click += OnTrayIconPauseClick;
			_contextMenu.MenuItems.Add(_pauseResumeMenuItem);

			_recentFilesMenuItem = new MenuItem {Text = Resources.TrayItem_RecentFiles, Enabled = false};
			_contextMenu.MenuItems.Add(_recentFilesMenuItem);

			// Kept in a variable so it can be hidden together with _usedSpace through
			// _accountDepended.
			MenuItem usedSpaceSeparator = separator.CloneMenu();
			_contextMenu.MenuItems.Add(usedSpaceSeparator);

			_usedSpace = new MenuItem {Enabled = false};
			_contextMenu.MenuItems.Add(_usedSpace);

			_contextMenu.MenuItems.Add(separator.CloneMenu());

			_status = new MenuItem {Text = Resources.TrayIconManager_AllFilesUpToDate, Enabled = false};
			_contextMenu.MenuItems.Add(_status);

			_contextMenu.MenuItems.Add(separator.CloneMenu());

			menuItem = new MenuItem {Text = Resources.TrayItem_Preferences};
			menuItem.Click += OnTrayIconPreferencesClick;
			_contextMenu.MenuItems.Add(menuItem);

			menuItem = new MenuItem {Text = Resources.TrayItem_Help};
			menuItem.Click += OnTrayIconHelpClick;
			_contextMenu.MenuItems.Add(menuItem);

			menuItem = new MenuItem {Text = Resources.TrayItem_LeaveFeedback};
			menuItem.Click += OnTrayIconLeaveFeedbackClick;
			_contextMenu.MenuItems.Add(menuItem);

			_contextMenu.MenuItems.Add(separator.CloneMenu());


			menuItem = new MenuItem {Text = Resources.TrayItem_Exit};
			menuItem.Click += OnTrayIconExitClick;
			_contextMenu.MenuItems.Add(menuItem);

			// The initial tooltip carries the application version until the first status update
			// replaces it via SetToolTipText.
			_trayIcon = new NotifyIconEx("SkyPath " + Program.ApplicationProperties.Version, null, _contextMenu, container);
			_trayIcon.SetIcon(_notConnectedStateIcon);
			_trayIcon.SetAnimationClip(_busyIcons);
			// Double-click opens the folder, the same as the bold default menu item.
			_trayIcon.DoubleClick += OnTrayIconOpenFolderClick; // change behavior of double click
 
			// Each ImageService notification is handed to EventFire.FireAsync instead of being
			// handled inline.
			ImageService.OnStatusChanged += (sender, e) => EventFire.FireAsync(this, e, OnImageServerStateChanged);
			ImageService.OnMediaStateChanged += (sender, e) => EventFire.FireAsync(this, e, OnImageServerMediaStateChanged);
			ImageService.OnRequestSucceed += (sender, e) => EventFire.FireAsync(this, e, OnRecentFilesListChanged);

			// These items are shown only while the service is connected, see
			// UpdateItemsVisibility.
			_accountDepended = new MenuItem[] {launchSiteMenuItem, _syncNowMenuItem, _pauseResumeMenuItem, _recentFilesMenuItem, usedSpaceSeparator, _usedSpace};

			// Capacity matches the cap, so the list never needs to grow.
			_recentFiles = new List<Tuple<string, ImageServiceMediaState>>(RecentFilesMaxCount);
		}

		/// <summary>
		/// Rebuilds the whole submenu from _recentFiles under the same lock used for insertion, so
		/// it never reads a half-updated list.
		/// </summary>
		private void FillRecentFilesMenu()
		{
			lock (_recentFiles)
			{
				_recentFilesMenuItem.MenuItems.Clear();
				foreach (Tuple<string, ImageServiceMediaState> file in _recentFiles)
				{
					// Files being deleted are listed but greyed out, since their folder may be
					// gone.
					var menuItem = new MenuItem {Text = file.First, Enabled = file.Second != ImageServiceMediaState.Deleting};
					menuItem.Click += OnRecentFileItemClick;
					_recentFilesMenuItem.MenuItems.Add(menuItem);
				}
				// The parent item is disabled when there are no entries, as set at construction.
				_recentFilesMenuItem.Enabled = _recentFilesMenuItem.MenuItems.Count > 0;
			}
		}

		private static void OnRecentFileItemClick(object sender, EventArgs e)
		{
			var mi = sender as MenuItem;
			if (mi == null)
				return;

			// The menu text is the file name as reported by the service; FileManager maps it back
			// to a full path, and a null result means nothing is opened.
			string fullFileName = FileManager.GetFullName(mi.Text);
			DirectoryInfo di = fullFileName == null ? null : new FileInfo(fullFileName).Directory;

			if (di == null)
				return;
			
			SkyPathApplicationContext.Open(di.FullName);
		}

		private void OnTrayIconDoubleClick(object sender, EventArgs e)
		{
			EventFire.Fire(sender, DoubleClick);
		}

		private void OnTrayIconOpenFolderClick(object sender, EventArgs e)
		{
			EventFire.Fire(sender, ShowFolder);
		}

		private void OnTrayIconLaunchSiteClick(object sender, EventArgs e)
		{
			EventFire.Fire(sender, ShowSite);
		}

		private void OnTrayIconLeaveFeedbackClick(object sender, EventArgs e)
		{
			SkyPathApplicationContext.Open("http://synoria.us/content.php?page=email&q=customer");
		}

		private void OnTrayIconShowUploaderClick(object sender, EventArgs e)
		{
			Services.Uploader.Show();
		}

		private void OnTrayIconPauseClick(object sender, EventArgs e)
		{
			// The event is raised first and the sync state is read afterwards, so the label and
			// Sync Now availability reflect whatever the handlers changed.
			EventFire.Fire(sender, PauseResume);

			if (SyncManager.IsStoped)
			{
				_pauseResumeMenuItem.Text = Resources.TrayItem_Resume;
				_syncNowMenuItem.Enabled = false;
			}
			else
			{
				_pauseResumeMenuItem.Text = Resources.TrayItem_Pause;
				_syncNowMenuItem.Enabled = true;
			}
		}

		private void OnTrayIconSyncNowClick(object sender, EventArgs e)
		{
			EventFire.Fire(sender, SyncNow);
		}

		private void OnTrayIconPreferencesClick(object sender, EventArgs e)
		{
			EventFire.Fire(sender, ShowPreferences);
		}

		private void OnTrayIconHelpClick(object sender, EventArgs e)
		{
			EventFire.Fire(sender, ShowHelp);
		}

		private void OnTrayIconExitClick(object sender, EventArgs e)
		{
			// Shutdown order: listeners get BeforeExit, sync and the image service are stopped,
			// the icon is shut down, and only then is Exit raised.
			EventFire.Fire(sender, BeforeExit);

			SyncManager.SyncStop();
			ImageService.Stop();
			_trayIcon.Shutdown();

			EventFire.Fire(sender, Exit);
		}

		/// <summary>
		/// Maps the connection state to icon and status text; Connected leaves the status text to
		/// later media-state updates and refreshes used space instead. Any unlisted state throws.
		/// </summary>
		private void OnImageServerStateChanged(object sender, ImageServiceStateEventArgs e)
		{
			switch (e.Data)
			{
				case ImageServiceState.NotConnected:
					_trayIcon.SetIcon(_notConnectedStateIcon);
					SetStatusText("Waiting for connection", "");
					break;
				case ImageServiceState.Connecting:
					SetBuzyIcon();
					SetStatusText("Processing server data", "");
					break;
				case ImageServiceState.Connected:
					_trayIcon.SetIcon(_connectedStateIcon);
					UpdateUsedSpace();
					break;
				case ImageServiceState.NotConfigured:
					_trayIcon.SetIcon(_notConnectedStateIcon);
					SetStatusText("Not configured", "");
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Runs after every state change so account-dependent items appear or disappear with
			// the connection.
			UpdateItemsVisibility();
		}

		private void OnRecentFilesListChanged(object sender, ImageServiceMediaStateEventArgs e)
		{
			// Only the start of a transfer, deletion or rename (Position 0) adds an entry, so
			// progress updates for the same file do not reorder the list.
			if (e.Position == 0 && (e.Data == ImageServiceMediaState.Downloading || e.Data == ImageServiceMediaState.Uploading ||
			                        e.Data == ImageServiceMediaState.Deleting || e.Data == ImageServiceMediaState.Renaming))
			{
				lock (_recentFiles)
				{
					if (_recentFiles.Count >= RecentFilesMaxCount)
					{
						// Trims to six before inserting, so the list holds at most seven. Example:
						// seven entries, index 6 removed, six remain, one is inserted, seven
						// again.
						_recentFiles.RemoveRange(RecentFilesMaxCount - 1, _recentFiles.Count - (RecentFilesMaxCount - 1));
					}
					// Drops the same file's older entry and any entries whose names were recorded
					// as renamed, so each file appears once.
					_recentFiles.RemoveAll(x => x == null || x.First == e.File || RenamedFiles.FindIndex(f => f == x.First) > -1);  
					RenamedFiles.Clear();
					_recentFiles.Insert(0, new Tuple<string, ImageServiceMediaState>(e.File, e.Data));
				}
				// Called after the lock is released; FillRecentFilesMenu takes the same lock
				// itself.
				FillRecentFilesMenu();
			}
		}

		private void OnImageServerMediaStateChanged(object sender, ImageServiceMediaStateEventArgs e)
		{
			// The icon follows ImageService.State at the time of the call, not a state carried by
			// the event.
			UpdateIconView(ImageService.State, e.Data);

			double percent = -1;
			// Percent is computed only with a known position and a positive total; for example 512
			// of 2048 gives 25. Otherwise -1 means no percentage is shown.
			if (e.Position >= 0 && e.Total > 0)
				percent = ((double)e.Position / e.Total) * 100;

			UpdateStateView(ImageService.State, e.Data, e.File, percent);
		}

		/// <summary>
		/// Non-connected states decide the icon alone and return; only Connected looks at the media
		/// state, where any active operation starts the busy animation.
		/// </summary>
		private void UpdateIconView(ImageServiceState state, ImageServiceMediaState mediaState)
		{
			switch (state)
			{
				case ImageServiceState.NotConnected:
					_trayIcon.SetIcon(_notConnectedStateIcon);
					break;
				case ImageServiceState.Connecting:
					SetBuzyIcon();
					break;
				case ImageServiceState.Connected:
					break;
				case ImageServiceState.NotConfigured:
					_trayIcon.SetIcon(_notConnectedStateIcon);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			if (state != ImageServiceState.Connected)
				return;

			switch (mediaState)
			{
				case ImageServiceMediaState.NotSyncronized:
					_trayIcon.SetIcon(_notConnectedStateIcon);
					break;
				case ImageServiceMediaState.Syncronized:
					_trayIcon.SetIcon(_connectedStateIcon);
					break;
				case ImageServiceMediaState.MediaListSync:
					SetBuzyIcon();
					break;
				case ImageServiceMediaState.Downloading:
					SetBuzyIcon();
					break;
				case ImageServiceMediaState.Uploading:
					SetBuzyIcon();
					break;
				case ImageServiceMediaState.Deleting:
					SetBuzyIcon();
					break;
				case ImageServiceMediaState.Renaming:
					SetBuzyIcon();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void UpdateStateView(ImageServiceState state, ImageServiceMediaState mediaState, string info, double percent)
		{
			// Status text for media states is shown only while connected; other states already set
			// their text in OnImageServerStateChanged.
			if (state != ImageServiceState.Connected)
				return;

			switch (mediaState)
			{
				case ImageServiceMediaState.NotSyncronized:
					SetStatusText("Not synchronized", "");
					break;
				case ImageServiceMediaState.Syncronized:
					SetStatusText(Resources.TrayIconManager_AllFilesUpToDate, "");
					break;
				case ImageServiceMediaState.MediaListSync:
					SetStatusText("Synchronize media list", "");
					break;
				case ImageServiceMediaState.Downloading:
					SetStatusText("Downloading ", info, percent);
					break;
				case ImageServiceMediaState.Uploading:
					SetStatusText("Uploading ", info, percent);
					break;
				case ImageServiceMediaState.Deleting:
					SetStatusText("Deleting ", info);
					break;
				case ImageServiceMediaState.Renaming:
					SetStatusText("Renaming ", info);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void SetStatusText(string status, string text = "")
		{
			SetStatusText(status, text, -1);
		}

		private void SetStatusText(string status, string text, double percent = -1)
		{
			lock (mutex)
			{
				string percentStr;

				// Zero and negative values take the plain branch, so a transfer at 0% shows only
				// the status and resets the throttle.
				if (percent > 0)
				{
					// Skips the update when the same operation on the same file advanced by less
					// than one point. Example: 40.3 shown, 41.1 skipped, 41.4 shown.
					if (prevPercent >= 0 && prevStatus == (status+text) && percent - prevPercent < 1)
						return;

					// Clamped after the throttle check, so the stored prevPercent is at most 100.
					if (percent > 100)
					{
						percent = 100;	
					}

					// The rounded percentage goes between the status word and the file name, e.g.
					// "Uploading (42%) name".
					percentStr = $"{status}({percent:0}%) ";
				}
				else
				{
					percentStr = status;
				}

				prevPercent = percent;
				prevStatus = status+text;

				_status.Text = percentStr + text;
				// The tooltip mirrors the status menu line.
				_trayIcon.SetToolTipText(_status.Text);
			}
		}

		private void SetBuzyIcon()
		{
			// Animates through _busyIcons; a later SetIcon call replaces the animation with a
			// static icon.
			_trayIcon.StartAnimation(200, true);
		}

		/// <summary>
		/// Reads the account's limit and used count; the percentage is computed before both are
		/// divided by 1024 twice for display, so it is unaffected by the scaling.
		/// </summary>
		private void UpdateUsedSpace()
		{
			if (!ImageService.IsConnected)
				return;

			double limit = ImageService.AccountInfoData.Limit;
			double count = ImageService.AccountInfoData.Count;
			double percent = count/limit;

			limit = limit/1024/1024;
			count = count/1024/1024;

			_usedSpace.Text = $"{count:F2}GB ({percent:0%}) of {limit:F2}GB used";
		}

		private void UpdateItemsVisibility()
		{
			if (_accountDepended == null)
				return;

			foreach (MenuItem menuItem in _accountDepended)
			{
				menuItem.Visible = ImageService.IsConnected;
			}
		}

		/// <summary>
		/// Small immutable pair holding a file name and the media state it had when it was added to
		/// the recent list.
		/// </summary>
		private class Tuple<T1, T2>
		{
			public Tuple(T1 first, T2 second)
			{
				First = first;
				Second = second;
			}

			public T1 First { get; private set; }
			public T2 Second { get; private set; }
		}

		/// <summary>
		/// Releases the menu and the icon; both are checked for null before disposal.
		/// </summary>
		public void Dispose()
		{
			if (_contextMenu != null)
				_contextMenu.Dispose();
			if (_trayIcon != null)
				_trayIcon.Dispose();
		}
	}
}
