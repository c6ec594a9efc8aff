/*
 * Imitates a few Win32 registry calls on top of Microsoft.Win32.RegistryKey, returning Win32 error
 * codes instead of throwing. Handles are counters mapped to open keys in a static dictionary, and
 * HKCU is the only root they can start from. Callers open or create a key, read or write values
 * through its handle, then release it with RegCloseKey. Every value is stored and returned as a
 * UTF-16 string, whatever type is asked for.
 */
using System;
using System.Collections.Generic;


namespace ISE
{
	#region Registry
	public class Registry
	{
		public static readonly UIntPtr HKCU = new UIntPtr(0x80000001);
		private const int ERROR_SUCCESS = 0;
		private const int ERROR_FILE_NOT_FOUND = 2;
		private const int ERROR_INVALID_HANDLE = 6;
		private const int ERROR_MORE_DATA = 234;
		private static Dictionary<UIntPtr, Microsoft.Win32.RegistryKey> OpenKeys = new Dictionary<UIntPtr, Microsoft.Win32.RegistryKey>();
		/// <summary>
		/// The counter is pre-incremented, so the first handle is 1; closed handles are never
		/// handed out again.
		/// </summary>
		private static uint LastHandle = 0;

		public enum KeyAccess
		{
			None = 0
		}

		public enum KeyType
		{
			None = 0,
			String = 1
		}

		/// <summary>
		/// An unknown or already closed handle gives null, which every caller turns into
		/// ERROR_INVALID_HANDLE.
		/// </summary>
		private static Microsoft.Win32.RegistryKey GetKey(UIntPtr hKey)
		{
			Microsoft.Win32.RegistryKey Key = null;
			if(hKey == HKCU) return Microsoft.Win32.Registry.CurrentUser;
			OpenKeys.TryGetValue(hKey, out Key);
			return Key;
		}

		private static UIntPtr AddKey(Microsoft.Win32.RegistryKey Key)
		{
			UIntPtr hKey = new UIntPtr(++LastHandle);
			OpenKeys.Add(hKey, Key);
			return hKey;
		}

		public static int RegCreateKeyEx(UIntPtr hKey, string lpSubKey, UInt32 Reserved, string lpClass, UInt32 dwOptions, KeyAccess samDesired, IntPtr lpSecurityAttributes, ref UIntPtr phkResult, ref UInt32 lpdwDisposition)
		{
			Microsoft.Win32.RegistryKey Parent = GetKey(hKey);
			if(Parent == null) return ERROR_INVALID_HANDLE;
			Microsoft.Win32.RegistryKey Existing = Parent.OpenSubKey(lpSubKey);
			// The disposition is 1 when the key is new and 2 when it already existed. The probe
			// key is closed so that the only key left open is the one from CreateSubKey.
			lpdwDisposition = (Existing == null) ? 1u : 2u;
			if(Existing != null) Existing.Close();
			phkResult = AddKey(Parent.CreateSubKey(lpSubKey));
			return ERROR_SUCCESS;
		}

		public static int RegOpenKeyEx(UIntPtr hKey, string lpSubKey, UInt32 ulOptions, KeyAccess samDesired, ref UIntPtr phkResult)
		{
			Microsoft.Win32.RegistryKey Parent = GetKey(hKey);
			if(Parent == null) return ERROR_INVALID_HANDLE;
			// Windows CE ignores samDesired: a key opened with KeyAccess.None may be written.
			Microsoft.Win32.RegistryKey Key = Parent.OpenSubKey(lpSubKey, true);
			// When the subkey is missing, no handle is allocated and phkResult keeps its old
			// value.
			if(Key == null) return ERROR_FILE_NOT_FOUND;
			phkResult = AddKey(Key);
			return ERROR_SUCCESS;
		}

		public static int RegQueryValueEx(UIntPtr hKey, string lpValueName, IntPtr lpReserved, ref KeyType lpType, byte[] lpData, ref UInt32 lpcbData)
		{
			Microsoft.Win32.RegistryKey Key = GetKey(hKey);
			if(Key == null) return ERROR_INVALID_HANDLE;
			object Value = Key.GetValue(lpValueName);
			if(Value == null) return ERROR_FILE_NOT_FOUND;
			// The value goes through ToString with no terminator, so "abc" becomes 6 bytes.
			byte[] Data = System.Text.Encoding.Unicode.GetBytes(Value.ToString());
			lpType = KeyType.String;
			// The smaller of the array length and lpcbData bounds the copy. For example, "abc"
			// with a 4-byte buffer sets lpcbData to 6 and returns ERROR_MORE_DATA. A null lpData
			// is a size query that succeeds and only sets lpcbData.
			if(lpData != null && Math.Min(lpData.Length, lpcbData) < Data.Length)
			{
				lpcbData = (UInt32) Data.Length;
				return ERROR_MORE_DATA;
			}
			if(lpData != null) Array.Copy(Data, lpData, Data.Length);
			lpcbData = (UInt32) Data.Length;
			return ERROR_SUCCESS;
		}

		public static int RegSetValueEx(UIntPtr hKey, string lpValueName, UInt32 Reserved, KeyType dwType, byte[] lpData, UInt32 cbData)
		{
			Microsoft.Win32.RegistryKey Key = GetKey(hKey);
			if(Key == null) return ERROR_INVALID_HANDLE;
			// cbData is a byte count decoded as UTF-16, and dwType is ignored: the value is always
			// written as a string.
			Key.SetValue(lpValueName, System.Text.Encoding.Unicode.GetString(lpData, 0, (int) cbData), Microsoft.Win32.RegistryValueKind.String);
			return ERROR_SUCCESS;
		}

		public static int RegCloseKey(UIntPtr hKey)
		{
			Microsoft.Win32.RegistryKey Key = null;
			// HKCU is never in the dictionary, so closing it returns ERROR_INVALID_HANDLE and
			// leaves CurrentUser open. The handle is removed before Close, so it is invalid
			// afterwards.
			if(!OpenKeys.TryGetValue(hKey, out Key)) return ERROR_INVALID_HANDLE;
			OpenKeys.Remove(hKey);
			Key.Close();
			return ERROR_SUCCESS;
		}
	}
	#endregion
}
