/*
 * Holds one bootloading progress report: a page number, a ProgrammingResults outcome and an
 * optional exception. The constructor fixes all three values, and the properties only read them.
 */
using System;

namespace ElsaFen.KadenzDKA.BootServices
{
    public class BootProgrammingEventArgs : EventArgs
    {
        private int _pageNum;
        public int PageNum
        {
            get { return _pageNum; }
        }

        private ProgrammingResults _result;
        public ProgrammingResults Result
        {
            get { return _result; }
        }

        private Exception _error;
        public Exception Error
        {
            get { return _error; }
        }

        /// <summary>
        /// For reports without a failure; Error stays null, so handlers can test it to pick out
        /// error reports.
        /// </summary>
        public BootProgrammingEventArgs(int p, ProgrammingResults r)
        {
            _pageNum = p;
            _result = r;
            _error = null;
        }

        public BootProgrammingEventArgs(int p, ProgrammingResults r, Exception e)
        {
            _pageNum = p;
            _result = r;
            _error = e;
        }
    }
}
