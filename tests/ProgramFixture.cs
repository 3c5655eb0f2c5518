using BelveVo.Controller;
using BelveVo.Controller.Settings;
using BelveVo.Controller.SyncService;
using BelveVo.Database;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using Xunit;

// The program's services are process-wide singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkyPath.Tests
{
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    /// <summary>
    /// The settings store as the program starts it, pointed at a temporary synced folder and data
    /// base, with plain http so the SynoRia stand-in can answer as the HTTP proxy.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "SkyPathTests" + Guid.NewGuid().ToString("N"));

        public string SyncFolder { get { return Path.Combine(Home, "SkyPath"); } }

        public ProgramFixture()
        {
            BelveVo.Controller.Logger.Logger.CompanyName = "Synoria";
            BelveVo.Controller.Logger.Logger.ProductName = "SkyPath";
            Storage.Initialize("Synoria\\SkyPath");
            Storage.SetValue("SSLEnabled", "False");
            Storage.SetValue("DataBaseLocation", Path.Combine(Home, "BelveVo.db"));
            Storage.SetValue("Folder", SyncFolder);
            Directory.CreateDirectory(SyncFolder);
            DB.Init();
        }

        /// <summary>
        /// Undoes what earlier tests leave: a stopped sync (the tray's Exit), a session, records and
        /// files.
        /// </summary>
        public void Reset()
        {
            typeof(SyncManager).GetProperty("IsStoped").SetValue(Services.SyncManager, false);
            Services.ImageService.Logout();
            Services.ImageService.Reset();
            DB.DropDB();
            Directory.Delete(SyncFolder, true);
            Directory.CreateDirectory(SyncFolder);
            Services.FileManager.Folder = SyncFolder;
        }

        /// <summary>
        /// Without a running program, a context and tray made without their constructors (which
        /// would start everything), holding only the tray's list of renamed files that the monitor
        /// writes; true when one was set.
        /// </summary>
        public static bool ContextWithoutProgram()
        {
            if (Program.ApplicationProperties.AppContext != null)
                return false;
            var tray = (TrayIconManager)FormatterServices.GetUninitializedObject(typeof(TrayIconManager));
            typeof(TrayIconManager).GetProperty("RenamedFiles").SetValue(tray, new List<string>());
            var context = (SkyPathApplicationContext)FormatterServices.GetUninitializedObject(typeof(SkyPathApplicationContext));
            typeof(SkyPathApplicationContext).GetProperty("TrayIcon").SetValue(context, tray);
            Program.ApplicationProperties.AppContext = context;
            return true;
        }

        public void Dispose()
        {
            DB.Release();
        }
    }

    /// <summary>
    /// The SynoRia stand-in server (stubs/SynoRiaServer) on a free port, set as the HTTP proxy of
    /// this process.
    /// </summary>
    public sealed class SynoRiaStub : IDisposable
    {
        private readonly Process _process;
        public readonly int Port;

        public SynoRiaStub(params string[] args)
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(SynoRiaStub).Assembly.Location));
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            var exe = Path.Combine(dir.FullName, "stubs", "SynoRiaServer", "bin", "Debug", "net48", "SynoRiaServer.exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port 0 " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            var line = _process.StandardOutput.ReadLine();
            Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public void Dispose()
        {
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
