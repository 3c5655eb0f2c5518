/*
 * Holds the application's services as static instances, each created on the first read of its
 * property. The static constructor initializes the database before any member is first used.
 * Release shuts the services down in a fixed order, with the database last.
 */
using BelveVo.Controller.SynoRiaService;
using BelveVo.Controller.FileSystem;
using BelveVo.Controller.SyncService;
using BelveVo.Controller.Settings;
using Properties = SkyPath.Properties;

namespace BelveVo.Controller
{
    public static class Services
    {
		static Services(){
			Database.DB.Init();
		}
		/// <summary>
		/// Each call goes through its getter, so a service never used is created here just to be
		/// released. Uploader and NewVersionAvailable are not released.
		/// </summary>
		public static void Release()
		{
			ImageService.Release(true);
			FileManager.Dispose();
			SyncManager.Release();
			Database.DB.Release();
		}
		#region ImageService
		private static SynoRiaServer _server;
        public static SynoRiaServer ImageService
        {
            get
            {
                return _server ?? (_server = new SynoRiaServer());
            }
        }
		#endregion
		#region FileSystemManager
		private static FileSystemManager _fileManager;
		public static FileSystemManager FileManager
		{
			get
			{
				return _fileManager ?? (_fileManager = new FileSystemManager());
			}
		}
		#endregion
		#region SyncManager
		private static SyncManager _SyncManager;
		public static SyncManager SyncManager
		{
			get
			{
				return _SyncManager ?? (_SyncManager = new SyncManager());
			}
		}
		#endregion

		#region Uploader service
		private static Uploader _uploader;
		public static Uploader Uploader
		{
			get
			{
				return _uploader ?? (_uploader = new Uploader());
			}
		}
		#endregion
		#region Services
		private static View.NewVersionAvailable _newVersion;
		public static View.NewVersionAvailable NewVersionAvailable
		{
			get
			{
				return _newVersion ?? (_newVersion = new View.NewVersionAvailable());
			}
		}
		#endregion

		public static string Protocol {
			get
			{
				// IsSSLEnabled is cached on first read, so the chosen scheme stays fixed for the
				// run.
				return Preferences.IsSSLEnabled ?
					Properties.Resources.SkyPathHTTPS :
					Properties.Resources.SkyPathHTTP;
			}
		}

	}
}
