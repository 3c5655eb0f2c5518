/*
 * Exposes user settings as typed static properties over registry values kept by Storage, falling
 * back to defaults when a value is missing or does not parse. Most getters read the registry on
 * every access, while ParallelConnections, IsSSLEnabled and LogLevel keep the first value read in
 * a nullable field. The static constructor seeds the log level and the database location, so
 * Storage.Initialize must have run before any member is touched. The account password goes through
 * Storage in encrypted form.
 */
using System.Windows.Forms;
using System.Reflection;

namespace BelveVo.Controller.Settings
{
    /// <summary>
    /// Store user preferences like settings and account details.
    /// </summary>
    public static class Preferences
    {
        #region Storage location

        /// <summary>
        /// These names contain no dot, so Storage keeps them as values directly under its root key.
        /// </summary>
        private const string FolderLocation = "Folder";
		private const string DbLocation = "DataBaseLocation";
		#endregion
		#region bandwidth settings
		
		private const string IsUploadBandwidthLimitPresent = "IsUploadLimited";
		private const bool DefIsUploadBandwidthLimitPresent = false;

		private const string UploadBandwidthLimit = "UploadBandwidth";
		private const int DefUploadBandwidthLimit = 50;

		private const string IsDownloadBandwidthLimitPresent = "IsDownloadLimited";
		private const bool DefIsDownloadBandwidthLimitPresent = false;

		private const string DownloadBandwidthLimit = "DownloadBandwidth";
		private const int DefDownloadBandwidthLimit = 50;

		#endregion

        #region Max parallel connection settings

        private const string ParallelConnectionsLimit = "ParallelConnections";
		private static int DefParallelConnections = 1;
		/// <summary>
		/// Null until the first read. The setter fills it too, so later reads skip the registry.
		/// </summary>
		private static int? _ParallelConnections;

        #endregion

		#region Autorun settings

		private const string AutoStart = "AutoStart";
        private const bool DefAutoStart = false;

		/// <summary>
		/// The per-user Windows Run key; programs listed there start at logon.
		/// </summary>
		private const string AutoRunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

		#endregion

		#region Refresh interval settings

		private const string RefreshIntervalName = "RefreshInterval";
        private const int DefRefreshInterval = 60;

        #endregion

        #region Account settings

        private const string LoginName = "UserName";

        private const string LoginPassword = "pwd";

        #endregion

        #region Application settings
        private const string SslEnabled = "SSLEnabled";
        private static bool? _IsSSLEnabled;

		private const string LogLevelPath = "LogLevel";
        /// <summary>
        /// The static constructor stores Traffic whenever the stored value is missing or not an
        /// integer, so a fresh install logs every level.
        /// </summary>
        private const int DefLogLevel = (int)Logger.Logger.LogLevel.Silent;
        private static int? _LogLevel;
        #endregion
        /// <summary>
        /// The log level is read and written with logging off, because every debug record itself
        /// consults Preferences.LogLevel.
        /// </summary>
        static Preferences()
        {
            if (Storage.GetValue(LogLevelPath, false).toInt() == null)
                Storage.SetValue(LogLevelPath, (int)Logger.Logger.LogLevel.Traffic, false);

			// With no stored location, the database goes to %APPDATA%\BelveVo\BelveVo.db and is
			// flagged for recreation.
			if (DatabaseLocation == null)
			{
				Storage.SetValue(DbLocation, "\\BelveVo.db".toPath(), true);
				NeedRecreateDatabase = true;
			}
        }
		public static string DatabaseLocation
		{
			get
			{
				return Storage.GetValue(DbLocation, true).toString();
			}
		}
		/// <summary>
		/// True only when the static constructor had to set the database location during this run.
		/// </summary>
		public static bool NeedRecreateDatabase { get; private set;}
		
		/// <summary>
		/// Kept in memory only; nothing here writes it to the registry.
		/// </summary>
		public static string UserSawUpgrade { get; set; }

		/// <summary>
		/// Путь к папке сохранения файлов
		/// </summary>
        public static string Folder
        {
            get
            {
                return Storage.GetValue(FolderLocation, true).toString();
            }
            set
            {
                Storage.SetValue(FolderLocation, value, true);
            }

        }
		#region Bandwidth settings

		public static bool IsUploadBandwidthLimited
		{
			get
			{
				// A missing value gives false through the fallback, and text that is not a bool
				// gives false from toBool itself.
				return Storage.GetValue(IsUploadBandwidthLimitPresent, true).toBool() ?? false;
			}
			set
			{
				Storage.SetValue(IsUploadBandwidthLimitPresent, value, true);
			}
		}
		/// <summary>
		/// Скорость ограничения на upload.
		/// </summary>
		public static int UploadBandwidth
		{
			get
			{
				return Storage.GetValue(UploadBandwidthLimit, true).toInt() ?? DefUploadBandwidthLimit;
			}
			set
			{
				Storage.SetValue(UploadBandwidthLimit, value, true);
			}
		}

		public static bool IsDownloadBandwidthLimited
		{
			get
			{
				return Storage.GetValue(IsDownloadBandwidthLimitPresent, true).toBool() ?? false;
			}
			set
			{
				Storage.SetValue(IsDownloadBandwidthLimitPresent, value, true);
			}
		}
		/// <summary>
		/// Скорость ограничения на download.
		/// </summary>
		public static int DownloadBandwidth
		{
			get
			{
				return Storage.GetValue(DownloadBandwidthLimit, true).toInt() ?? DefDownloadBandwidthLimit;
			}
			set
			{
				Storage.SetValue(DownloadBandwidthLimit, value, true);
			}
		}

		#endregion

        #region Max parallel connection settings
        /// <summary>
        /// Max parallel connection settings
        /// </summary>
        public static int ParallelConnections
        {
            get
            {
				// Registry changes made after the first read are not seen until restart, unless
				// they come through the setter below.
				if (_ParallelConnections == null)
				{
					_ParallelConnections = Storage.GetValue(ParallelConnectionsLimit, true).toInt() ?? DefParallelConnections;
				}
				return _ParallelConnections.Value;
            }
            set
            {
                Storage.SetValue(ParallelConnectionsLimit, value, true);
				_ParallelConnections = value;
            }
        }
        #endregion

        #region Interval for updating remotly changed files
        public static int RefreshInterval
        {
            get
            {
                return Storage.GetValue(RefreshIntervalName, true).toInt() ?? DefRefreshInterval;
            }
            set
            {
                Storage.SetValue(RefreshIntervalName, value, true);
            }
        }

        #endregion

		#region Autorun
		public static bool AutoRun
		{
			get
			{
				return Storage.GetValue(AutoStart, true).toBool() ?? false;
			}
			set
			{
				// The getter reads the AutoStart flag. The Run entry, named after the product and
				// pointing at the entry assembly, is what makes Windows start the program.
				Storage.SetValue(AutoStart, value, true);

				// Добавление/Стирание запускного ключа
				if (value)
					Storage.SetValue(Microsoft.Win32.Registry.CurrentUser, AutoRunPath, System.Windows.Forms.Application.ProductName, Assembly.GetEntryAssembly().Location);
				else
					Storage.DeleteValue(Microsoft.Win32.Registry.CurrentUser, AutoRunPath, System.Windows.Forms.Application.ProductName);
			}
		}
		#endregion

        #region Account info

        public static string UserName
        {
			get
			{
				return Storage.GetValue(LoginName, true).toString();
			}
			set
			{
				// Null or empty deletes the value instead of storing an empty string; Password
				// below does the same.
				if (string.IsNullOrEmpty(value))
					Storage.DeleteValue(LoginName);
				else
					Storage.SetValue(LoginName, value, true);
			}
        }

        public static string Password
        {
			get
			{
				// The value is stored as Base64 DPAPI data, so only the same Windows user can read
				// it back.
				return Storage.GetValuePassword(LoginPassword).toString();
			}
			set
			{
				if (string.IsNullOrEmpty(value))
					Storage.DeleteValue(LoginPassword);
				else
					Storage.SetValuePassword(LoginPassword, value);
			}
        }
		#endregion
        #region SSL Support
        public static bool IsSSLEnabled
        {
			get
			{
				// Defaults to true when unset and has no setter, so the value is fixed for the
				// run.
				return _IsSSLEnabled ?? (bool)(_IsSSLEnabled = Storage.GetValue(SslEnabled, true).toBool() ?? true);
            }
        }
        #endregion

		public static int LogLevel
        {
            get
            {
                // Read once, so a changed stored level applies only after a restart.
                return _LogLevel ?? (int)(_LogLevel = Storage.GetValue(LogLevelPath, false).toInt() ?? DefLogLevel);
            }
        }
    }
}
