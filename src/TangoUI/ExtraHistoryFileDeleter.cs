/*
 * Trims the folder named by BpHistoryPersistence.GetBpHistoryCompleteDirectoryName to
 * Program.FBpHistoryMaxCount .SBP files on a background thread started by the constructor. The
 * files are sorted with CompareFileInfoEntriesByNameDescending, and the entries past the limit at
 * the end of the array are deleted one by one, with CancelThread checked and the thread yielding
 * between steps. ForceThreadRun and ForceThreadEnd raise the worker's priority so it reaches its
 * next check sooner, while IsThreadInProgress and LastRunTime report progress to other threads.
 */
using System;
using System.Threading;
using System.IO;

namespace TangoUI
{
    class ExtraHistoryFileDeleter
    {
        Thread FThreadDeleteExtraHistoryFiles = null;
        /// <summary>
        /// Polled by the worker between steps; setting it true makes the worker return at the next
        /// check, possibly partway through the deletions.
        /// </summary>
        public bool CancelThread = false;
        bool FIsThreadInProgress;
        /// <summary>
        /// The boost lasts only until the worker deletes its next file, since the delete loop sets
        /// the priority back to BelowNormal on each pass.
        /// </summary>
        public void ForceThreadRun()
        {
            if (FThreadDeleteExtraHistoryFiles != null)
            {
                FThreadDeleteExtraHistoryFiles.Priority = ThreadPriority.AboveNormal;
                Thread.Sleep(0);
            }
        }

        public void ForceThreadEnd()
        {
            CancelThread = true;
            ForceThreadRun();
        }

        #region Diagnostic

        DateTime FLastRunTime = DateTime.Now;
        IntPtr FDeleteFilesThreadHandle = IntPtr.Zero;

        #endregion

        /// <summary>
        /// The thread starts at once; aThreadNumber only forms the thread name, and IsBackground
        /// keeps the thread from holding the process open.
        /// </summary>
        public ExtraHistoryFileDeleter(int aThreadNumber)
        {

            if (FThreadDeleteExtraHistoryFiles != null)
            {
                ForceThreadEnd();
            }

            ThreadStart lThreadDelegate = new ThreadStart(
                this.DoDeleteExtraHistoryFiles);
            FThreadDeleteExtraHistoryFiles = new Thread(lThreadDelegate);
            FThreadDeleteExtraHistoryFiles.Name = "DeleteHistoryFiles_" + aThreadNumber;
            FThreadDeleteExtraHistoryFiles.IsBackground = true;
            FThreadDeleteExtraHistoryFiles.Priority = ThreadPriority.BelowNormal;
            CancelThread = false;
            // Set before Start so IsThreadInProgress already reads true before the thread body
            // runs.
            FIsThreadInProgress = true;
            FThreadDeleteExtraHistoryFiles.Start();
        }

        public void DeleteExtraHistoryFiles()
        {
            FDeleteFilesThreadHandle = NativeCode.Win32.GetCurrentThread();

            // first see if we even need to do it.
            if (!System.IO.Directory.Exists(BpHistoryPersistence.GetBpHistoryCompleteDirectoryName()))
            {
                return;
            }


            DirectoryInfo lDirectory =
                new DirectoryInfo(BpHistoryPersistence.GetBpHistoryCompleteDirectoryName());

            if (lDirectory == null)
            {
                return;
            }

            // have to do a safety check since I've seen this fail
            if (!lDirectory.Exists)
            {
                return;
            }

            // Only files whose names match *.SBP are counted and deleted.
            FileInfo[] lFiles = lDirectory.GetFiles("*.SBP");
            int lCount = lFiles.GetLength(0);

            if (lCount <= Program.FBpHistoryMaxCount)
            {
                return;
            }

            if (CancelThread)
            {
                return;
            }

            Thread.Sleep(0);

            if (CancelThread)
            {
                return;
            }

            CompareFileInfoEntriesByNameDescending lComparer = new CompareFileInfoEntriesByNameDescending();
            Array.Sort(lFiles, lComparer);

            if (CancelThread)
            {
                return;
            }

            Thread.Sleep(0);

            if (CancelThread)
            {
                return;
            }

            // When the loop runs to the end, i is left one below the limit, e.g. 99 with a limit
            // of 100, and that value is stored as the approximate file count.
            int i = lCount - 1;

            // Stops below FBpHistoryMaxCount, so the newest max files remain; e.g. 105 files with a
            // limit of 100 deletes indices 104 to 100.
            for (; i >= Program.FBpHistoryMaxCount; i--)
            {
                try
                {
                    if (FThreadDeleteExtraHistoryFiles != null)
                    {
                        FThreadDeleteExtraHistoryFiles.Priority = ThreadPriority.BelowNormal;
                    }

                    // A file that fails to delete is skipped by the empty catch and the loop moves
                    // on to the next, so one failure does not stop the trim.
                    lFiles[i].Delete();
                    FLastRunTime = DateTime.Now;

                    // A cancel here returns before FApproximateBpFileCount is updated.
                    if (CancelThread)
                    {
                        return;
                    }

                    Thread.Sleep(0);

                    if (CancelThread)
                    {
                        return;
                    }
                }
                catch
                {
                }
            }

            // one last count so we don't trigger deletion again if this fails.
            BpHistoryPersistence.FApproximateBpFileCount = i;
        }

        private void DoDeleteExtraHistoryFiles()
        {
            FIsThreadInProgress = true;

            DeleteExtraHistoryFiles();

            // Clearing the field makes ForceThreadRun do nothing once the work is done.
            FThreadDeleteExtraHistoryFiles = null;

            FIsThreadInProgress = false;
        }

        #region Public Interface

        public bool IsThreadInProgress { get { return FIsThreadInProgress; } }

        public DateTime LastRunTime { get { return FLastRunTime; } }

        #endregion
    }
}
