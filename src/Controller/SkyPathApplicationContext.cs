using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using BelveVo.Controller.Settings;
using BelveVo.View.AccountWizard;
using static BelveVo.Controller.Services;

namespace BelveVo.Controller
{
	/// <summary>
	/// The program's run: owns the tray icon, answers its menu and starts the services.
	/// </summary>
	public class SkyPathApplicationContext : ApplicationContext
	{
		private const string HelpUrl = "http://synoria.us/content.php?page=help";

		private readonly Logger.Logger _logger = new Logger.Logger(typeof(SkyPathApplicationContext));
		private readonly IContainer _components = new Container();
		private readonly Control _invoker = new Control();
		private View.Preferences.Preferences _preferences;
		private bool _closing;

		public TrayIconManager TrayIcon { get; private set; }

		/// <summary>
		/// True once an account was set up in this run; the synced folder is then created when
		/// missing instead of being reported as missing.
		/// </summary>
		public bool JustSetupAccount { get; set; }

		public SkyPathApplicationContext()
		{
			// TrayIconManager is the first to use Services, whose static constructor opens the
			// data base.
			TrayIcon = new TrayIconManager(_components);
			TrayIcon.ShowFolder += OnShowFolder;
			TrayIcon.DoubleClick += OnShowFolder;
			TrayIcon.ShowSite += OnShowSite;
			TrayIcon.PauseResume += OnPauseResume;
			TrayIcon.SyncNow += OnSyncNow;
			TrayIcon.ShowPreferences += OnShowPreferences;
			TrayIcon.ShowHelp += OnShowHelp;
			TrayIcon.BeforeExit += OnBeforeExit;
			TrayIcon.Exit += OnExit;

			// The message loop can only be ended from its own thread.
			IntPtr invokerHandle = _invoker.Handle;

			// The services start once the message loop runs: Program sets AppContext only after
			// this constructor, the file monitor reads it, and CloseApplication must reach a
			// running loop.
			Application.Idle += OnFirstIdle;
		}

		private void OnFirstIdle(object sender, EventArgs e)
		{
			Application.Idle -= OnFirstIdle;
			StartServices();
		}

		private void StartServices()
		{
			_logger.info("StartServices");

			// Made before watching starts, so it already hears the file and service events.
			var syncManager = SyncManager;

			if (string.IsNullOrEmpty(Preferences.UserName) && !SetupAccount())
			{
				CloseApplication();
				return;
			}

			// A missing folder shows the folder-missing dialog here, whose Quit closes the program.
			FileManager.IsEnabled = true;
			if (_closing)
			{
				// Under Mono the quit that Quit posts ends only the dialog's own message loop.
				Application.ExitThread();
				return;
			}

			Services.Uploader.Init();
			ImageService.OnMediaStateChanged += Services.Uploader.OnProgressRequest;
			ImageService.OnRequestSucceed += Services.Uploader.OnSuccessRequest;

			// MediaList shows this form through BeginInvoke from a request thread, which needs
			// the handle made here on the UI thread.
			IntPtr handle = NewVersionAvailable.Handle;

			// Unlink in the preferences signs the service out; account setup is then offered again.
			ImageService.OnStatusChanged += OnImageServiceStateChanged;

			ImageService.UpdateServerInfo();
		}

		private void OnImageServiceStateChanged(object sender, Events.ImageServiceStateEventArgs e)
		{
			if (e.Data == SynoRiaService.ImageServiceState.NotConfigured && !_closing)
				_invoker.BeginInvoke(new MethodInvoker(OnAccountUnlinked));
		}

		private void OnAccountUnlinked()
		{
			if (!SetupAccount())
			{
				CloseApplication();
				return;
			}
			ImageService.UpdateServerInfo();
		}

		/// <summary>
		/// Shows the account wizard; false when it was cancelled.
		/// </summary>
		private bool SetupAccount()
		{
			using (var wizard = new WizardForm(new AccountPage()))
			{
				if (wizard.ShowDialog() != DialogResult.OK || _closing)
				{
					// Under Mono an Exit clicked while a dialog is open does not end the program's
					// loop: it is ended once the dialog is closed.
					if (_closing)
						Application.ExitThread();
					return false;
				}
			}
			JustSetupAccount = true;
			return true;
		}

		/// <summary>
		/// Stops watching, syncing and the service, and ends the message loop; Program then
		/// releases the services. May be called from any thread (the folder-missing dialog also
		/// runs on the file watcher's thread).
		/// </summary>
		public void CloseApplication()
		{
			if (_invoker.InvokeRequired)
			{
				_invoker.BeginInvoke(new MethodInvoker(CloseApplication));
				return;
			}
			if (_closing)
				return;
			_closing = true;
			_logger.info("CloseApplication");

			FileManager.IsEnabled = false;
			SyncManager.SyncStop();
			ImageService.Stop();
			if (_preferences != null)
				_preferences.Close();
			ExitThread();
		}

		protected override void ExitThreadCore()
		{
			TrayIcon.Dispose();
			_components.Dispose();
			_invoker.Dispose();
			base.ExitThreadCore();
		}

		/// <summary>
		/// Opens a folder or web page with the desktop's opener. Mono's Process.Start of a folder
		/// or web address fails without running xdg-open, so under Mono xdg-open is started by name.
		/// </summary>
		internal static void Open(string target)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				Process.Start("xdg-open", "\"" + target + "\"");
			else
				Process.Start(target);
		}

		#region Tray icon events

		private void OnShowFolder(object sender, EventArgs e)
		{
			Open(FileManager.Folder);
		}

		private void OnShowSite(object sender, EventArgs e)
		{
			Open(ImageService.GetUserWebSiteUrl());
		}

		private void OnPauseResume(object sender, EventArgs e)
		{
			SyncManager.PauseResume();
		}

		private void OnSyncNow(object sender, EventArgs e)
		{
			SyncManager.Sync(true);
		}

		private void OnShowPreferences(object sender, EventArgs e)
		{
			if (_preferences != null)
			{
				_preferences.Activate();
				return;
			}

			_preferences = new View.Preferences.Preferences();
			try
			{
				_preferences.ShowDialog();
			}
			finally
			{
				_preferences.Dispose();
				_preferences = null;
			}
			// Under Mono an Exit clicked while the dialog is open does not end the program's loop:
			// CloseApplication closes the dialog and the loop is ended here.
			if (_closing)
				Application.ExitThread();
		}

		private void OnShowHelp(object sender, EventArgs e)
		{
			Open(HelpUrl);
		}

		private void OnBeforeExit(object sender, EventArgs e)
		{
			// No new file jobs while the tray icon stops sync and the service.
			FileManager.IsEnabled = false;
		}

		private void OnExit(object sender, EventArgs e)
		{
			CloseApplication();
		}

		#endregion
	}
}
