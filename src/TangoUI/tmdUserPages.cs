/*
 * Plain containers: a titled list of pages, each with a title and a display page assigned after
 * construction; nothing here checks or links them.
 */
#region Using directives

using System.Net.Sockets;
using ElsaFen;
using ElsaFen.BpControl;

#endregion

namespace TangoUI
{
    public class tmdUserPages
    {
        private string FTitle;
        private System.Collections.Generic.List<tmdUserPage> FPages = new System.Collections.Generic.List<tmdUserPage>();

        public tmdUserPages(string aTitle)
        {
            FTitle = aTitle;
        }

        public string Title
        {
            get { return FTitle; }
            set { FTitle = value; }
        }

        public System.Collections.Generic.List<tmdUserPage> Pages
        {
            get { return FPages; }
            // Replaces the whole list, and Count then reflects the new one.
            set { FPages = value; }
        }

        public int Count
        {
            get { return FPages.Count; }
        }
    }

    public class tmdUserPage
    {
        private string FTitle;
        /// <summary>
        /// Null until assigned through DisplayPage.
        /// </summary>
        private smiDisplayPage FDisplayPage;

        public tmdUserPage(string aPageTitle)
        {
            FTitle = aPageTitle;
        }

        public string Title
        {
            get { return FTitle; }
            set { FTitle = value; }
        }

        public smiDisplayPage DisplayPage
        {
            get { return FDisplayPage; }
            set { FDisplayPage = value; }
        }
    }
}
