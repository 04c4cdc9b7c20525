/*
 * Gathers Windows CE platform calls from coredll into one static class, along with the constants,
 * enums and SYSTEMTIME layout they take and a few helpers. The window helpers pass fixed show
 * codes to ShowWindow. The taskbar pair finds the shell taskbar by class name and either hides and
 * disables it or enables and shows it. GetCurrentThread builds a thread pseudo-handle locally for
 * the priority and quantum calls.
 */
using System;
namespace NativeCode
{
	internal class Win32
	{
		#region Constants

		private const int SW_HIDEWINDOW = 0;
		private const int SW_SHOWNORMAL = 1;
		private const int SW_MINIMIZE = 6;
		/// <summary>
		/// SW_HIDE and SW_HIDEWINDOW share the value 0, so both hide a window.
		/// </summary>
		private const int SW_HIDE = 0;
		
		/// <summary>
		/// GetCurrentThread adds SH_CURTHREAD to this base to form its handle value.
		/// </summary>
		private const int SYS_HANDLE_BASE = 64;
		private const int SH_WIN32 = 0;
		private const int SH_CURTHREAD = 1;
		private const int SH_CURPROC = 2;
		#endregion				
		
		#region Enums

		/// <summary>
		/// Flags combine with bitwise OR, and some values already contain others: SND_RESOURCE
		/// 0x00040004 carries the SND_MEMORY bit 0x0004, and SND_ALIAS_ID 0x00110000 carries
		/// SND_ALIAS 0x00010000.
		/// </summary>
		public enum PlaySoundFlags : int 
		{
			SND_SYNC = 0x0000, 
			SND_ASYNC = 0x0001, 
			SND_NODEFAULT = 0x0002,  
			SND_MEMORY = 0x0004, 
			SND_LOOP = 0x0008, 
			SND_NOSTOP = 0x0010, 
			SND_NOWAIT = 0x00002000, 
			SND_ALIAS = 0x00010000, 
			SND_ALIAS_ID = 0x00110000, 
			SND_FILENAME = 0x00020000, 
			SND_RESOURCE = 0x00040004,
		}

		#region ThreadPriority
		/// <summary>
		/// Enum for the thread priority.
		/// </summary>
		/// <remarks>For reference see TangoConstants - winbase.h.</remarks>
		public enum ThreadPriority : int
		{
			/// <summary>
			/// The enum is int-backed, so SetThreadPriority and GetThreadPriority marshal it as the
			/// plain integer level; IDLE at -15 and TIME_CRITICAL at 15 bound the priority range.
			/// </summary>
			THREAD_MODE_BACKGROUND_BEGIN = 0x00010000,
			THREAD_MODE_BACKGROUND_END = 0x00020000,
			THREAD_PRIORITY_ABOVE_NORMAL = 1,
			THREAD_PRIORITY_BELOW_NORMAL = -1,
			THREAD_PRIORITY_HIGHEST = 2,
			THREAD_PRIORITY_IDLE = -15,
			THREAD_PRIORITY_LOWEST = -2,
			THREAD_PRIORITY_NORMAL = 0,
			THREAD_PRIORITY_TIME_CRITICAL = 15,
		};
		#endregion ThreadPriority				
		#endregion				

		#region Structs

		/// <summary>
		/// Fields are declared in the order of the Win32 SYSTEMTIME layout, each marshalled as an
		/// unsigned 16-bit value, so a value passed by ref to SetLocalTime or SetSystemTime lines
		/// up field for field.
		/// </summary>
		public struct SYSTEMTIME 
		{
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public short Year;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public short Month;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public short DayOfWeek;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public short Day;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public short Hour;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public short Minute;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public short Second;

			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public short Milliseconds;

			public SYSTEMTIME(System.DateTime dt) 
			{
				Year = (short)dt.Year;
				Month = (short)dt.Month;
				// DayOfWeek casts the .NET enum, where Sunday is 0, giving values 0 to 6.
				DayOfWeek = (short)dt.DayOfWeek;
				Day = (short)dt.Day;
				Hour = (short)dt.Hour;
				Minute = (short)dt.Minute;
				Second = (short)dt.Second;
				Milliseconds = (short)dt.Millisecond;
			}
		}
		#endregion				

		/// <summary>
		/// KEY_PRESSED tests the high bit of GetKeyState's short result for a key that is held
		/// down; the short widens to int with its sign, so -32768 &amp; 0x8000 is still 0x8000.
		/// KEY_TOGGLED tests the low bit for a toggle key such as VK_CAPITAL or VK_NUMLOCK.
		/// </summary>
		public static int VK_NUMLOCK = 0x90;
		public static int VK_SHIFT = 0x10;
		public static int VK_CONTROL = 0x11;
		public static int VK_MENU = 0x12;
		public static int VK_CAPITAL = 0x14;
		public static int KEY_TOGGLED = 0x1;
		public static int KEY_PRESSED = 0x8000;

		#region Imports

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="GetKeyState")]
		public static extern short GetKeyState(int aVirtualKey);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="PostMessage")]
		public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="ShowCursor")]
		public static extern int ShowCursor([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]bool bShow);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="ShowWindow")]
		public static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="EnableWindow")]
		public static extern bool EnableWindow(IntPtr hWnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]bool enable);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="FindWindow")]
		public static extern IntPtr FindWindow(string className, string windowName);

		/// <summary>
		/// Reports in pages how RAM is split between object store and program memory, along with
		/// the page size; SetSystemMemoryDivision takes the new store page count.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError=true)]
		public static extern bool GetSystemMemoryDivision(ref int lpdwStorePages, ref int lpdwRamPages, ref int lpdwPageSize);

		[System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError=true)]
		public static extern bool SetSystemMemoryDivision(int dwStorePages);
			
		/// <summary>
		/// szSound is read as a file name, an alias or a resource depending on the PlaySoundFlags
		/// passed.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll", SetLastError=true)]
		public static extern bool PlaySound(string szSound, IntPtr hMod, PlaySoundFlags flags);

		[System.Runtime.InteropServices.DllImport("coredll")]
		public static extern bool MessageBeep(int uType);
		#endregion				

		#region Imports from xbo				
		#region smiSystemEvent handling

		[System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError=true)]
		public static extern int GetLastError();

		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		public static extern void SystemIdleTimerReset();

		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		public static extern int GetIdleTime();

		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		public static extern uint GetTickCount();

		/// <summary>
		/// SetLocalTime reads the SYSTEMTIME as local time, while SetSystemTime reads it as UTC.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		public static extern bool SetLocalTime(ref SYSTEMTIME lpSystemTime);

		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		public static extern bool SetSystemTime(ref SYSTEMTIME lpSystemTime);

		#endregion
				
		#region Boost

		/// <summary>
		/// The quantum is the thread's time slice in milliseconds; these calls and the priority
		/// calls can take the handle from GetCurrentThread.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CeGetThreadQuantum")]
		public static extern uint CeGetThreadQuantum(IntPtr aThreadHandle);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CeSetThreadQuantum")]
		public static extern bool CeSetThreadQuantum(IntPtr aThreadHandle, uint aTime);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="SetThreadPriority")]
		public static extern bool SetThreadPriority(IntPtr aThreadHandle, ThreadPriority aThreadPriority);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="GetThreadPriority")]
		public static extern ThreadPriority GetThreadPriority(IntPtr aThreadHandle);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="SuspendThread")]
		public static extern uint SuspendThread(IntPtr hThread);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="ResumeThread")]
		public static extern uint ResumeThread(IntPtr hThread);

		#endregion

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="AddFontResource")]
		public static extern int AddFontResource(string lpszFilename);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="waveOutMessage")]
		public static extern uint waveOutMessage(IntPtr aMultiMediaHandle, uint aMessage, ref uint aDWord1, ref uint aDWord2);
				
		#endregion

		#region Public Methods

		public static void Win32HideWindow(IntPtr aWindowHandle)
		{
			ShowWindow(aWindowHandle, SW_HIDEWINDOW);
		}

		public static void Win32MinimizeWindow(IntPtr aWindowHandle)
		{
			ShowWindow(aWindowHandle, SW_MINIMIZE);
		}

		public static void Win32ShowWindow(IntPtr aWindowHandle)
		{
			ShowWindow(aWindowHandle, SW_SHOWNORMAL);
		}

		/// <summary>
		/// The taskbar is hidden before it is disabled, and Win32ShowTaskbar undoes this in reverse
		/// order, enabling before showing.
		/// </summary>
		public static void Win32HideTaskbar() 
		{
			IntPtr hndTaskbar = FindWindow("HHTaskBar", string.Empty);
			ShowWindow(hndTaskbar, SW_HIDE);				
			EnableWindow(hndTaskbar, false);				
		}
		
		public static void Win32ShowTaskbar()
		{
			IntPtr hndTaskbar = FindWindow("HHTaskBar", String.Empty);
			EnableWindow(hndTaskbar, true);
			ShowWindow(hndTaskbar, SW_SHOWNORMAL);
		}
		
		#region xbo imports

		/// <summary>
		/// Returns the pseudo-handle value 64 + 1 = 65 built from the constants instead of calling
		/// the system, so it always refers to the thread that uses it and needs no closing.
		/// </summary>
		public static IntPtr GetCurrentThread()
		{
			return new IntPtr(SYS_HANDLE_BASE + SH_CURTHREAD);
		}

		#endregion
		#endregion
	}    
}
