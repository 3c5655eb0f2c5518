/*
 * Turns log calls into single lines tagged with category, thread and level, and hands them to the
 * shared LogWriter and to the debugger output. Instances fix a category at construction, and their
 * lowercase methods forward to the static methods of the same level, which all end in the private
 * Log. That method drops anything above Preferences.LogLevel before it builds the line. LogWriter
 * reads CompanyName and ProductName when it picks its folder, so they count only if set before the
 * first record is written.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace BelveVo.Controller.Logger
{
    public class Logger
    {
		#region LogLevels
		/// <summary>
		/// Lower numbers are more severe, and a record passes when its number is at most the
		/// configured level: 0 drops everything and 9 keeps all. Critical ranks above Fatal here.
		/// </summary>
		public enum LogLevel
		{
			Silent = 0,
			Critical = 1,
			Fatal = 2,
			Error = 3,
			Warning = 4,
			Notice = 5,
			Info = 6,
			Debug = 7,
			Trace = 8,
			Traffic = 9
		};
		#endregion
		internal string Category;
		#region informations about program
		private static string companyName;

		public static string CompanyName
		{
			get { return companyName; }
			set { companyName = value; }
		}
		private static string productName;

		public static string ProductName
		{
			get { return productName; }
			set { productName = value; }
		}

		#endregion

		/// <summary>
		/// A string is used as is, a Type gives its full name, and anything else gives the full
		/// name of its runtime type. A null category throws in the last branch.
		/// </summary>
		public Logger(object category)
		{
			if (category is string)
				Category = (string)category;
			else if (category is Type)
				Category = (category as Type).FullName;
			else
				Category = category.GetType().FullName;
		}

		#region Logging functions

		#region fatal
		public void fatal(string message)
		{
			Fatal(Category, message);
		}
		public void fatal(Exception exception)
		{
			Fatal(Category, exception);
		}
		#endregion

		#region critical error
		public void critical(string message)
		{
			Critical(Category, message);
		}
		public void critical(Exception exception)
		{
			Critical(Category, exception);
		}
		#endregion

		#region error
		public void error(string message)
		{
			Error(Category, message);
		}
		public void error(Exception exception)
		{
			Error(Category, exception);
		}
		public void error(string message, params object[] list)
		{
			Error(Category, message, list);
		}
		#endregion

		public void warn(string message)
		{
			Warn(Category, message);
		}
		public void notice(string message)
		{
			Notice(Category, message);
		}
		public void info(string message)
		{
			Info(Category, message);
		}

		#region debug
		public void debug(string message)
		{
			Debug(Category, message);
		}
		public void debug(string message, params object[] list)
		{
			Debug(Category, message, list);
		}
		#endregion

		#region trace
		public void trace(string message)
		{
			Trace(Category, message);
		}
		public void trace(string message, params object[] list)
		{
			Trace(Category, message, list);
		}

		#endregion

		public void traffic(string message)
		{
			Traffic(Category, message);
		}


		#region static logging functions
		public static void Fatal(object category, string message)
		{
			Log(LogLevel.Fatal, category, message);
		}
		public static void Fatal(object category, Exception exception)
		{
			Log(LogLevel.Fatal, category, exception);
		}
		public static void Critical(object category, string message)
		{
			Log(LogLevel.Critical, category, message);
		}
		public static void Critical(object category, Exception exception)
		{
			Log(LogLevel.Critical, category, exception);
		}
		public static void Error(object category, string message)
		{
			Log(LogLevel.Error, category, message);
		}
		public static void Error(object category, Exception exception)
		{
			Log(LogLevel.Error, category, exception);
		}
		public static void Error(object category, string message, params object[] list)
		{
			Log(LogLevel.Error, category, message, list);
		}
		public static void Warn(object category, string message)
		{
			Log(LogLevel.Warning, category, message);
		}

		public static void Notice(object category, string message)
		{
			Log(LogLevel.Notice, category, message);
		}

		public static void Info(object category, string message)
		{
			Log(LogLevel.Info, category, message);
		}
		public static void Debug(object category, string message)
		{
			Log(LogLevel.Debug, category, message);
		}
		public static void Debug(object category, string message, params object[] list)
		{
			Log(LogLevel.Debug, category, message, list);
		}
		public static void Trace(object category, string message)
		{
			Log(LogLevel.Trace, category, message);
		}
		public static void Trace(object category, string message, params object[] list)
		{
			Log(LogLevel.Trace, category, message, list);
		}
		public static void Traffic(object category, string message)
		{
			Log(LogLevel.Traffic, category, message);
		}
		#endregion
		#endregion

		public static void Log(LogLevel level, object category, Exception exception)
		{
			Log(level, category, exception.ToString());
		}
		/// <summary>
		/// string.Format runs before the level check, so the arguments are formatted, and a bad
		/// format string throws, even when the record is then dropped.
		/// </summary>
		public static void Log(LogLevel level, object category, string message, params object[] list)
		{
			Log(level, category, string.Format(message, list));
		}
		/// <summary>
		/// Calls without format arguments bind here rather than to the params overload, so braces
		/// in a plain message are written literally.
		/// </summary>
		private static void Log(LogLevel level, object category, string message)
		{
			// Example: with LogLevel 4, Warning (4) and Error (3) are written, while Info (6)
			// returns here.
			if ((BelveVo.Controller.Settings.Preferences.LogLevel < (int)level)) return;

			string curCategory;
			if (category is string)
				curCategory = (string)category;
			else if (category is Type)
				curCategory = (category as Type).FullName;
			else
				curCategory = category.GetType().FullName;

			// Unnamed threads appear by their managed id, as in "[5]".
			string cur_thread_name = string.IsNullOrEmpty(Thread.CurrentThread.Name)
				? Thread.CurrentThread.ManagedThreadId.ToString()
				: Thread.CurrentThread.Name;

			// This gives a line like "BelveVo.Controller.Settings.Storage [5] Debug: GetValue:
			// ..."; LogWriter adds the timestamp in front.
			string txt = string.Format("{0} [{1}] {2}: {3}", curCategory, cur_thread_name, level, message);
			// Debug.Print has effect only in builds with DEBUG defined; the file record is written
			// either way.
			System.Diagnostics.Debug.Print(txt);
			LogWriter.Instance.WriteRecord(txt);
		}
		/// <summary>
		/// Walks the current stack, frame 0 being PrintStack itself, and logs it as one Debug
		/// record under this instance's category, with one "line: method: file" entry per frame.
		/// Without symbols the line is 0 and the file part is empty.
		/// </summary>
		public void PrintStack()
		{
			try
			{
				var stack = new StackTrace(true);
				string res = "";
				for (int i = 0; i < stack.FrameCount; ++i)
				{
					StackFrame stackFrame = stack.GetFrame(i);
					string str = (" " + stackFrame.GetFileLineNumber() + ": " + stackFrame.GetMethod() + ": " + stackFrame.GetFileName());
					res += "\n" + str;
					System.Diagnostics.Debug.Print(str);
				}
				debug(res);
			}
			catch (Exception e)
			{
				// Failures go to the console, not to the log.
				Console.WriteLine(e);
			}

		}
    }
}
