/*
 * Starts the application as one instance per session and runs its message loop until the
 * application context ends. InitializeProperties fills the logger names, storage root and version
 * before anything else reads them. A named mutex decides whether this process carries on or
 * returns at once. Exception handlers are hooked before the context is created so that failures in
 * the UI thread or elsewhere reach the logger. Services are released only after Application.Run
 * returns.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

using BelveVo.Controller.Logger;
using BelveVo.Controller.Settings;

namespace BelveVo.Controller
{
    static class Program
    {
        #region Properties

        public static class ApplicationProperties
        {
            public static SkyPathApplicationContext AppContext;

            public static string Version;
            public static string CompanyName = "Synoria";
            public static string ProductName = "SkyPath";
            public static string SYNORIA_DEVKEY = "YOUR_DEVELOPER_KEY";
        }
        #endregion

        [STAThread]
        static void Main()
        {
            InitializeProperties();

            bool single;
            // The "Local\" prefix scopes the mutex name to the current Windows session, so
            // instances in other sessions do not block each other.
            string AppMutexName = "Local\\" + Assembly.GetExecutingAssembly().GetName().Name;
            try
            {
                mutex = new Mutex(false, AppMutexName, out single);
            }
            catch (Exception ec)
            {
                Logger.Logger.Error("Main", ec);
                Application.Exit();
                return;
            }

            // single is false when another process in this session already created the mutex, and
            // this process then exits without showing anything.
            if (single == false)
                return;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.ThreadException += UiThreadException;
            // This call has to come before any control is created, which is why it sits ahead of
            // the application context.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            ApplicationProperties.AppContext = new SkyPathApplicationContext();
            Application.Run(ApplicationProperties.AppContext);
            
            // Runs only once the message loop started by Application.Run has ended.
            Services.Release();
        }

        private static void InitializeProperties()
        {
            //logger init
            Logger.Logger.CompanyName = ApplicationProperties.CompanyName;
            // The logger and storage both take their names from ApplicationProperties, so these
            // have to be set before either is used.
            Logger.Logger.ProductName = ApplicationProperties.ProductName;

            //settings init
            Storage.Initialize(ApplicationProperties.CompanyName + "\\" + ApplicationProperties.ProductName);

            // version
            ApplicationProperties.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ApplicationProperties.Version = ApplicationProperties.Version.Substring(0, ApplicationProperties.Version.LastIndexOf('.'));

            // On first start the explorer process is force-stopped, and it is started again only
            // if taskkill exits with code 0.
            if (Storage.FirstStart)
            {
                var tasker = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "taskkill.exe",
                        Arguments = "/f /im explorer.exe",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true
                    }
                };
                tasker.Start();
                tasker.WaitForExit();

                // Standard error is read only after WaitForExit, and whatever it holds is logged
                // at debug level.
                string err = tasker.StandardError.ReadToEnd();
                Logger.Logger.Debug("Main", err);

                if(tasker.ExitCode == 0)
                    Process.Start("explorer");
            }
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a thrown value that is not an Exception is
            // logged as a fixed message instead.
            if(e.ExceptionObject is Exception)
                Logger.Logger.Fatal(sender, (Exception)e.ExceptionObject);
            else
                Logger.Logger.Fatal(sender, "Unhandled exception was catch");
        }

        private static void UiThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.Logger.Fatal(sender, e.Exception);
        }

        #region Members

        /// <summary>
        /// The static field keeps the mutex referenced for the whole process lifetime, so the
        /// single-instance claim holds while the application runs.
        /// </summary>
        private static Mutex mutex = null;
        #endregion
    }
}
