/*
 * Posts a key-change message to a form's message window with the native PostMessage, then checks
 * that DoButtonActivity gets the posted value. It must get it only once the message loop runs, and
 * on the test thread. The nested form records the value and the calling thread's id, and -1 means
 * nothing has arrived yet.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TangoUI.Tests
{
    public class KeyRoutingTests
    {
        private class KeyForm : TangoMdBase
        {
            public int FButtons = -1;
            public int FThreadId;

            public override void DoButtonActivity(int aButtonValue)
            {
                FButtons = aButtonValue;
                FThreadId = Thread.CurrentThread.ManagedThreadId;
            }
        }

        [Fact]
        public void KeyMessagePostedThroughCoredllReachesTheFormLaterOnItsThread()
        {
            using (KeyForm lForm = new KeyForm())
            {
                Assert.True(NativeCode.Win32.PostMessage(lForm.FMessageWindow.Hwnd, TangoMdBase.cMessageKeyChange, IntPtr.Zero, (IntPtr)0x02));
                // PostMessage only queues the message, so the handler cannot have run yet.
                Assert.Equal(-1, lForm.FButtons);

                DateTime lEnd = DateTime.Now.AddSeconds(5);
                // Application.DoEvents pumps the queue. After 5 seconds the loop gives up, leaving
                // -1 to fail the next assertion.
                while ((lForm.FButtons < 0) && (DateTime.Now < lEnd))
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Equal(0x02, lForm.FButtons);
                // A matching thread id shows the handler ran from this thread's message loop.
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, lForm.FThreadId);
            }
        }
    }
}
