using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.IO;

namespace BelveVo.Controller.Settings
{
	public static class StorageObjectExtension
	{
		public static int? toInt(this object o)
		{
			if (o == null)
				return null;
			int tmp;
			// "42" gives 42, while "4.2" or "abc" gives null.
			return int.TryParse(o.ToString(), out tmp) ? tmp : (int?)null;
		}

		public static double? toDouble(this object o)
		{
			if (o == null)
				return null;
			// Parse throws on unparsable text, unlike toInt.
			double tmp = double.Parse(o.ToString());
			return double.IsNaN(tmp) ? null : (double?)tmp;
		}

		public static bool? toBool(this object value)
		{
			if (value == null)
				return null;
			bool res = false;
			// Unparsable text such as "1" leaves res false, so only null input yields null.
			bool.TryParse(value.toString(), out res);
			return res;
		}

		public static string toString(this object value)
		{
			return value == null ? null : value.ToString();
		}
	}

	public static class StorageStringExtension
	{

		/// <summary>
		/// str is appended as it is, so "\\BelveVo.db" becomes %APPDATA%\BelveVo\BelveVo.db. The
		/// folder is created if missing.
		/// </summary>
		public static string toPath(this string str)
		{
			String dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BelveVo";

			DirectoryInfo dbDir = new DirectoryInfo(dir);
			if (!dbDir.Exists)
			{
				dbDir.Create();
			}
			return (dir + str);
		}
	}
}
