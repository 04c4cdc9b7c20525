// Stand-in for the .NET Compact Framework assembly Microsoft.WindowsCE.Forms, which exists only on
// Windows CE and is served by no registry. Only the members the program uses: MessageWindow with
// its Message, and LogFont with its enums (laid out as the native LOGFONT, so that
// System.Drawing.Font.FromLogFont can marshal it).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>A window message as a MessageWindow receives it.</summary>
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
        public IntPtr Result;

        public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            Message lMessage = new Message();
            lMessage.HWnd = hWnd;
            lMessage.Msg = msg;
            lMessage.WParam = wparam;
            lMessage.LParam = lparam;
            return lMessage;
        }
    }

    /// <summary>
    /// A window that only receives messages. Messages posted to its Hwnd (coredll PostMessage in
    /// the device stand-in) reach WndProc on the thread that created the window, asynchronously.
    /// </summary>
    public class MessageWindow : IDisposable
    {
        /// <summary>Called by the coredll stand-in for each PostMessage.</summary>
        public delegate bool PostMessageSink(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private static readonly Dictionary<IntPtr, MessageWindow> sWindows = new Dictionary<IntPtr, MessageWindow>();
        private static int sLastHandle = 0x1000;
        private static readonly PostMessageSink sSink = Post;

        [DllImport("coredll.dll")]
        private static extern void StubSetPostMessageSink(PostMessageSink aSink);

        private readonly IntPtr FHwnd;
        private readonly System.Windows.Forms.Control FControl = new System.Windows.Forms.Control();

        static MessageWindow()
        {
            try
            {
                StubSetPostMessageSink(sSink);
            }
            catch (DllNotFoundException)
            {
                // Without the device stand-in, Post is the only way in.
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        public MessageWindow()
        {
            // The hidden control's handle ties the window to the thread that creates it.
            IntPtr lHandle = FControl.Handle;
            lock (sWindows)
            {
                FHwnd = (IntPtr)Interlocked.Increment(ref sLastHandle);
                sWindows[FHwnd] = this;
            }
        }

        public IntPtr Hwnd
        {
            get { return FHwnd; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        /// <summary>Queues a message for the window with this handle; false when there is none.</summary>
        public static bool Post(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            MessageWindow lWindow;
            lock (sWindows)
            {
                if (!sWindows.TryGetValue(hWnd, out lWindow))
                {
                    return false;
                }
            }
            Message lMessage = Message.Create(hWnd, (int)msg, wParam, lParam);
            lWindow.FControl.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate
            {
                lWindow.WndProc(ref lMessage);
            });
            return true;
        }

        public void Dispose()
        {
            lock (sWindows)
            {
                sWindows.Remove(FHwnd);
            }
            FControl.Dispose();
        }
    }

    public enum LogFontWeight
    {
        DoNotCare = 0,
        Thin = 100,
        Normal = 400,
        Bold = 700,
    }

    public enum LogFontCharSet : byte
    {
        Default = 1,
    }

    public enum LogFontPrecision : byte
    {
        Default = 0,
    }

    public enum LogFontClipPrecision : byte
    {
        Default = 0,
    }

    public enum LogFontQuality : byte
    {
        Default = 0,
        ClearType = 5,
    }

    public enum LogFontPitchAndFamily : byte
    {
        Default = 0,
    }

    /// <summary>The native LOGFONT (Unicode), field for field.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public class LogFont
    {
        public int Height;
        public int Width;
        public int Escapement;
        public int Orientation;
        public LogFontWeight Weight;
        public byte Italic;
        public byte Underline;
        public byte StrikeOut;
        public LogFontCharSet CharSet;
        public LogFontPrecision OutPrecision;
        public LogFontClipPrecision ClipPrecision;
        public LogFontQuality Quality;
        public LogFontPitchAndFamily PitchAndFamily;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string FaceName;
    }
}
