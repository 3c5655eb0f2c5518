/*
 * Appends timestamped records to one text file per run, created under the temp folder, through a
 * single process-wide instance built on first use. The Instance getter opens the file and writes a
 * header about the process before it publishes the instance. WriteRecord then adds one line per
 * call under a shared lock. If opening fails, the stream stays null and every later record is
 * dropped without error. Close, run from the finalizer, clears the stream under the same lock.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Diagnostics;

namespace BelveVo.Controller.Logger
{
	class LogWriter
    {
		private static LogWriter _instance;
		private static readonly object _InstanceMutex = new object();
		private static readonly object _Mutex = new object();
		private StreamWriter _logStream;

		public static LogWriter Instance
		{
			get
			{
				// Unlocked fast path. The lock below guards only the first creation, and the
				// second null check stops two racing threads from each opening a file.
				if (_instance != null)
				{
					return _instance;
				}

				lock (_InstanceMutex)
				{
					if (_instance == null)
					{
						// Published only once open, so the fast path never finds it without its stream.
						var writer = new LogWriter();
						writer.Open();
						_instance = writer;
					}
				}

				return _instance;
			}
		}
		~LogWriter()
		{
			Close();
		}

		private LogWriter()
		{

		}
		/// <summary>
		/// Builds TempPath\CompanyName\ProductName\yyyy-MM-dd\HH-mm-ss-log.txt and skips an empty
		/// name. Two runs started in the same second get the same file, which Open appends to.
		/// </summary>
		private static string GetFileName()
		{
			string directory = Path.GetTempPath();
			
			if (!string.IsNullOrEmpty(Logger.CompanyName)) directory += Logger.CompanyName + "\\";
			if (!string.IsNullOrEmpty(Logger.ProductName)) directory += Logger.ProductName + "\\";
			
			DateTime now = DateTime.Now;

			string dir = string.Format("{0:yyyy-MM-dd}", now);
			directory += dir + "\\";

			string file = string.Format("{0:HH-mm-ss}-log.txt", now);

			return directory + file;
		}
		private void Open()
		{
			try
			{
				string fileName = GetFileName();
				string dirName = Path.GetDirectoryName(fileName);

				if (!Directory.Exists(dirName))
					Directory.CreateDirectory(dirName);

				// Append mode creates the file if it is missing; any failure here or below lands
				// in the catch.
				FileStream stream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Write);
				stream.Close();

				// A fixed en-US format keeps the month abbreviations in the timestamp independent
				// of the user's culture.
				DateTimeFormat = new CultureInfo("en-US", false).DateTimeFormat;

				// AutoFlush makes each record reach the file as soon as it is written.
				_logStream = new StreamWriter(fileName, true, Encoding.UTF8) { AutoFlush = true };

				Process p = Process.GetCurrentProcess();
				_logStream.WriteLine("Process: {0}", p.ProcessName);
				_logStream.WriteLine("Assembly: {0}", (System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly()).Location);
				_logStream.WriteLine("Version: {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
				_logStream.WriteLine("Command Line: {0}", Environment.CommandLine);
				_logStream.WriteLine();
			}
			catch (Exception e)
			{
				_logStream = null;
				Debug.Print(e.ToString());
				Debug.Print(e.StackTrace);
			}
		}
		private void Close()
		{
			lock (_Mutex)
			{
				if (_logStream == null) return;

				try
				{
					_logStream = null;
				}
				catch (Exception e)
				{
					_logStream = null;
					Debug.Print(e.ToString());
					Debug.Print(e.StackTrace);
				}
			}
		}

		private IFormatProvider _DateTimeFormat;

		private IFormatProvider DateTimeFormat
		{
			get { return _DateTimeFormat; }
			set { _DateTimeFormat = value; }
		}

		public void WriteRecord(string text)
		{
			lock (_Mutex)
			{
				if (_logStream == null) return;

				// Each line starts with the MMM dd HH:mm:ss.fff stamp and a space, followed by the
				// text built by Logger.Log.
				_logStream.WriteLine(DateTime.Now.ToString("MMM dd HH:mm:ss.fff ", DateTimeFormat) + text);
			}
		}

    }
}
