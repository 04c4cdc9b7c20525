using System;

namespace NativeCode 
{
	/// <summary>
	/// National Language Support
	/// </summary>
	internal class Win32NLS
	{
		/// <summary>
		/// The locale is a 32-bit LCID, and any failure code is read through SetLastError.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="SetUserDefaultLCID", SetLastError=true)]
		public static extern bool SetUserDefaultLCID(uint Locale);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="SetUserDefaultUILanguage", SetLastError=true)]
		public static extern bool SetUserDefaultUILanguage(ushort Language);

		public static uint WM_WININICHANGE = 0x001A;
		/// <summary>
		/// 0xffff sends the message to all top-level windows. It is used with WM_WININICHANGE and
		/// INI_INTL after a locale change.
		/// </summary>
		public static IntPtr HWND_BROADCAST = new IntPtr(0xffff);
		public static IntPtr INI_INTL = new IntPtr(0x0001);
	}
}
