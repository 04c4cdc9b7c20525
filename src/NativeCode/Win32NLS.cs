using System;

namespace NativeCode 
{
	/// <summary>
	/// National Language Support
	/// </summary>
	internal class Win32NLS
	{
		/// <summary>
		/// The locale takes a ulong parameter, and any failure code is read through SetLastError.
		/// </summary>
		public static bool SetUserDefaultLCID(ulong Locale)
		{
			return SetUserDefaultLCIDNative((uint)Locale);
		}

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="SetUserDefaultLCID", SetLastError=true)]
		private static extern bool SetUserDefaultLCIDNative(uint Locale);

		public static bool SetUserDefaultUILanguage(ulong Language)
		{
			return SetUserDefaultUILanguageNative((ushort)Language);
		}

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="SetUserDefaultUILanguage", SetLastError=true)]
		private static extern bool SetUserDefaultUILanguageNative(ushort Language);

		public static uint WM_WININICHANGE = 0x001A;
		/// <summary>
		/// 0xffff sends the message to all top-level windows. It is used with WM_WININICHANGE and
		/// INI_INTL after a locale change.
		/// </summary>
		public static IntPtr HWND_BROADCAST = new IntPtr(0xffff);
		public static IntPtr INI_INTL = new IntPtr(0x0001);
	}
}
