/*
 * Wraps GDI drawing calls for both Windows CE and desktop Windows. Most functions are imported
 * twice as private externs, once from coredll and once from gdi32. Each internal wrapper checks
 * Environment.OSVersion.Platform on every call to pick one of them, while BitBlt, InvertRect and
 * CreatePatternBrush are bound to coredll alone. ColorToWin32 packs a Color into the integer form
 * that the brush and pen creators take.
 */
using System;
namespace NativeCode
{
	internal class Win32Graphics
	{
		/// <summary>
		/// dwRop is the raster operation that combines source and destination pixels.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="BitBlt")]
		public static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest, 
			int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, 
			uint dwRop);

		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="InvertRect")]
		public static extern bool InvertRect(IntPtr hDC, [System.Runtime.InteropServices.In] ref RECT lprc);

		#region GDI types and imports

		public enum PenStyles : int
		{
			PS_SOLID = 0,
			PS_DASH = 1,
			PS_DOT = 2,
			PS_DASHDOT = 3,
			PS_DASHDOTDOT = 4,
		}		
		
		/// <summary>
		/// Fields follow the GDI RECT order of left, top, right, bottom, so InvertRect can read the
		/// struct through the [In] ref.
		/// </summary>
		public struct RECT 
		{
			internal int _Left;
			internal int _Top;
			internal int _Right;
			internal int _Bottom;
		}

		/// <summary>
		/// nWidth and nHeight are the width and height of the ellipse that rounds each corner.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="RoundRect")]
		private static extern bool RoundRectCE(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);

		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="CreateSolidBrush")]
		private static extern IntPtr CreateSolidBrushCE(int crColor);

		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="CreatePatternBrush")]
		public static extern IntPtr CreatePatternBrush(IntPtr aBitmapHandle);

		/// <summary>
		/// fnPenStyle takes a PenStyles value cast to int, and crColor takes a value from
		/// ColorToWin32.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="CreatePen")]
		private static extern IntPtr CreatePenCE(int fnPenStyle, int nWidth,  int crColor);

		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="SelectObject")]
		private static extern IntPtr SelectObjectCE(IntPtr hdc, IntPtr hgdiobj);

		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="DeleteObject")]
		private static extern bool DeleteObjectCE(IntPtr hObject);

		[System.Runtime.InteropServices.DllImport("coredll", EntryPoint="GetStockObject")]
		private static extern IntPtr GetStockObjectCE(int fnObject);
		

		//Windows
		[System.Runtime.InteropServices.DllImport("gdi32", EntryPoint="RoundRect")]
		private static extern bool RoundRectWin(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);

		[System.Runtime.InteropServices.DllImport("gdi32", EntryPoint="CreateSolidBrush")]
		private static extern IntPtr CreateSolidBrushWin(int crColor);

		[System.Runtime.InteropServices.DllImport("gdi32", EntryPoint="CreatePen")]
		private static extern IntPtr CreatePenWin(int fnPenStyle, int nWidth,  int crColor);

		[System.Runtime.InteropServices.DllImport("gdi32", EntryPoint="SelectObject")]
		private static extern IntPtr SelectObjectWin(IntPtr hdc, IntPtr hgdiobj);

		[System.Runtime.InteropServices.DllImport("gdi32", EntryPoint="DeleteObject")]
		private static extern bool DeleteObjectWin(IntPtr hObject);

		[System.Runtime.InteropServices.DllImport("gdi32", EntryPoint="GetStockObject")]
		private static extern IntPtr GetStockObjectWin(int fnObject);
				
		
		/// <summary>
		/// P/Invoke binds an import on its first call, so the branch not taken never loads the
		/// other platform's library.
		/// </summary>
		internal static bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight)
		{
			bool retval = false;
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
				retval = RoundRectCE(hdc, nLeftRect,  nTopRect,nRightRect,  nBottomRect, nWidth, nHeight);
			else
				retval = RoundRectWin(hdc, nLeftRect,  nTopRect,nRightRect,  nBottomRect, nWidth, nHeight);
			
			return retval;
		}
		
		internal static IntPtr CreateSolidBrush(int crColor)
		{
			IntPtr retval = IntPtr.Zero;
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
				retval = CreateSolidBrushCE(crColor);
			else
				retval = CreateSolidBrushWin(crColor);

			return retval;
		}

		/// <summary>
		/// Pens and solid brushes created here belong to the caller, who must select the previous
		/// object back into the DC and then free them with DeleteObject.
		/// </summary>
		internal static IntPtr CreatePen(int aPenStyle, int aWidth, int aColor)
		{
			IntPtr retval = IntPtr.Zero;
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
				retval = CreatePenCE(aPenStyle,  aWidth,  aColor);
			else
				retval = CreatePenWin(aPenStyle, aWidth,  aColor);

			return retval;
		}
		
		/// <summary>
		/// Returns the object that was selected before, which the caller keeps in order to restore
		/// the DC.
		/// </summary>
		internal static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj)
		{
			IntPtr retval = IntPtr.Zero;
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
				retval = SelectObjectCE(hdc, hgdiobj);
			else
				retval = SelectObjectWin(hdc, hgdiobj);

			return retval;
		}

		internal static bool DeleteObject(IntPtr hObject)
		{
			bool retval = false;
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
				retval = DeleteObjectCE(hObject);
			else
				retval = DeleteObjectWin(hObject);

			return retval;
		}

		/// <summary>
		/// Stock objects are owned by the system and are not passed to DeleteObject.
		/// </summary>
		internal static IntPtr GetStockObject(int fnObject)
		{
			IntPtr retval = IntPtr.Zero;
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
				retval = GetStockObjectCE(fnObject);
			else
				retval = GetStockObjectWin(fnObject);

			return retval;
		}

		
		#endregion



		#region Public Methods

		/// <summary>
		/// Builds a COLORREF laid out as 0x00BBGGRR and drops alpha; for R=255, G=128, B=0 the
		/// result is 0xFF | 0x8000 | 0 = 0x80FF.
		/// </summary>
		public static int ColorToWin32(System.Drawing.Color color)
		{
			return color.R | (color.G << 8) | (color.B << 16);
		}

		#endregion
	}
}
