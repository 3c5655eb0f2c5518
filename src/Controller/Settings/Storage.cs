/*
 * Reads and writes values under HKCU\Software\<instanceName>, a key opened by Initialize, which
 * must run before any other member. A dotted name is split at its last dot: the part before it
 * becomes a subkey path, with dots turned into backslashes, and the rest is the value name.
 * Passwords are encrypted with DPAPI for the current user and stored as Base64 text.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace BelveVo.Controller.Settings
{
	public static class Storage
	{
		#region Registry utilities

		private static Microsoft.Win32.RegistryKey root;

		public static bool IsInitialized { get; private set; }

		public static bool FirstStart { get; private set; }

		/// <summary>
		/// Opens the key writable, or creates it and sets FirstStart when it did not exist.
		/// </summary>
		public static void Initialize(string instanceName)
		{
			string subkey = "Software\\" + instanceName;

			root = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey, true);
			if (root == null)
			{
				root = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subkey);
				FirstStart = true;
			}
			else
				FirstStart = false;
			IsInitialized = true;
		}

		public static void SetValue(Microsoft.Win32.RegistryKey root, string path, string name, object value)
		{
			logger.debug("SetValue: " + path + name + "=" + value.toString());
			Microsoft.Win32.RegistryKey key = root.CreateSubKey(path);
			if(key != null) { key.SetValue(name, value); key.Close(); }
		}

		public static void SetValue(string pathAndName, object value, bool isLogEnabled = true)
		{
			if (isLogEnabled)
				logger.debug("SetValue: " + pathAndName + "=" + value.toString());
			// Example: "A.B.C" splits at position 3 into path "A.B", which becomes subkey A\B, and
			// value name "C".
			int pos = pathAndName.LastIndexOf(".");
			if (pos < 0)
			{
				root.SetValue(pathAndName, value);
			}
			else
			{
				string name = pathAndName.Substring(pos + 1);
				string path = pathAndName.Substring(0, pos);
				path = path.Replace('.', '\\');
				Microsoft.Win32.RegistryKey key = root.CreateSubKey(path);
				if(key != null) { key.SetValue(name, value); key.Close(); }
			}
		}

		/// <summary>
		/// Returns null when the value is missing.
		/// </summary>
		public static object GetValue(string pathAndName, bool isLogEnabled = true)
		{
			object res = null;
			int pos = pathAndName.LastIndexOf(".");
			if (pos < 0)
			{
				res = root.GetValue(pathAndName);
			}
			else
			{
				string name = pathAndName.Substring(pos + 1);
				string path = pathAndName.Substring(0, pos);
				path = path.Replace('.', '\\');
				// Uses CreateSubKey, not OpenSubKey, so reading a dotted name creates its subkeys
				// if they are absent.
				Microsoft.Win32.RegistryKey key = root.CreateSubKey(path);
				if (key != null) { res = key.GetValue(name); key.Close(); }
			}
			if(isLogEnabled) logger.debug("GetValue: " + pathAndName + "=" + res.toString());
			return res;
		}

		public static void DeleteValue(string pathAndName)
		{
			logger.debug("DeleteValue: " + pathAndName);
			int pos = pathAndName.LastIndexOf(".");
			if (pos < 0)
			{
				// Deleting a missing value does nothing, and below, a missing subkey is skipped.
				root.DeleteValue(pathAndName, false);
			}
			else
			{
				string name = pathAndName.Substring(pos + 1);
				string path = pathAndName.Substring(0, pos);
				path = path.Replace('.', '\\');
				Microsoft.Win32.RegistryKey key = root.OpenSubKey(path, true);
				if(key != null) { key.DeleteValue(name, false); key.Close(); }
			}
		}

		public static void DeleteValue(Microsoft.Win32.RegistryKey root, string path, string name)
		{
			logger.debug("DeleteValue: " + path + name);
			Microsoft.Win32.RegistryKey key = root.OpenSubKey(path, true);
			if (key != null) { key.DeleteValue(name, false); key.Close(); }
		}

		public static void SetValuePassword(string pathAndName, object value)
		{
			if (value == null || !(value is string))
				return;
			// Encodes as UTF-16, protects with no extra entropy in CurrentUser scope, then uses
			// Base64 so the result fits a string value.
			byte[] toEncrypt = System.Text.Encoding.Unicode.GetBytes(value as string);
			byte[] encrypted = ProtectedData.Protect(toEncrypt, null, DataProtectionScope.CurrentUser);
			SetValue(pathAndName, Convert.ToBase64String(encrypted), true);
		}

		public static object GetValuePassword(string pathAndName)
		{
			object res = GetValue(pathAndName);

			// Missing or non-string values are returned unchanged, without decryption.
			if (res == null || !(res is string))
				return res;

			// Text that is not Base64, or data protected for another user, throws here to the
			// caller.
			byte[] toDecrypt = Convert.FromBase64String(res as string);
			byte[] decrypted = ProtectedData.Unprotect(toDecrypt, null, DataProtectionScope.CurrentUser);
			res = System.Text.Encoding.Unicode.GetString(decrypted);
			return res;
		}

		#endregion
		private static Controller.Logger.Logger logger = new Controller.Logger.Logger(typeof(Storage));
	}
}
