using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace TangoUI
{
    /// <summary>
    /// Base of the full-screen forms. Key changes (0x8070, lParam = pressed-key mask) and the BP
    /// restart request (0x8071) are posted to FMessageWindow and handed to the form on its thread.
    /// </summary>
    public class TangoMdBase : Form
    {
        public const int cMessageKeyChange = 0x8070;
        public const int cMessageRetryStartBp = 0x8071;

        internal TangoMdMessageWindow FMessageWindow;

        public TangoMdBase()
        {
            FMessageWindow = new TangoMdMessageWindow(this);
        }

        public virtual void DoButtonActivity(int aButtonValue)
        {
        }

        public virtual void DoRetryStartBp(int aData)
        {
        }

        internal class TangoMdMessageWindow : MessageWindow
        {
            private readonly TangoMdBase FForm;

            public TangoMdMessageWindow(TangoMdBase aForm)
            {
                FForm = aForm;
            }

            protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
            {
                if (cMessageKeyChange == m.Msg)
                {
                    FForm.DoButtonActivity((int)m.LParam);
                }
                else if (cMessageRetryStartBp == m.Msg)
                {
                    FForm.DoRetryStartBp((int)m.LParam);
                }
                base.WndProc(ref m);
            }
        }
    }
}
