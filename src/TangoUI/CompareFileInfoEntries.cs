/*
 * Two IComparer<FileInfo> orderings by file name, both using culture-sensitive string.Compare. The
 * descending one swaps the arguments rather than negating the result. A null FileInfo throws when
 * its Name is read.
 */
using System.Collections.Generic;
using System.IO;

namespace TangoUI
{
    #region CompareFileInfoEntries classes

    public class CompareFileInfoEntriesByNameAscending : System.Collections.Generic.IComparer<FileInfo>
    {
        public int Compare(FileInfo aFile1, FileInfo aFile2)
        {
            return string.Compare(aFile1.Name, aFile2.Name);
        }
    }

    public class CompareFileInfoEntriesByNameDescending : System.Collections.Generic.IComparer<FileInfo>
    {
        public int Compare(FileInfo aFile1, FileInfo aFile2)
        {
            return string.Compare(aFile2.Name, aFile1.Name);
        }
    }

    #endregion
}
