using System;
using System.Drawing;

namespace TangoUI
{
    /// <summary>
    /// Method definition for method invokers
    /// </summary>
    public delegate void MethodInvoker();

    /// <summary>
    /// Event handler for when progress is reported
    /// </summary>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// Holds a message box title and message, each with its own brush.
    /// </summary>
    public struct MessageBoxInfo
    {
        public String Title;

        /// <summary>
        /// The brushes are only referenced here and are not disposed by this struct.
        /// </summary>
        public Brush TitleBrush;

        public String Message;

        public Brush MessageBrush;
    }
}
