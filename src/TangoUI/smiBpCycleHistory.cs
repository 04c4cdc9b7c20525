using System;
using System.Collections.Generic;

using ElsaFen.BpControl;

namespace TangoUI
{
	/// <summary>
	/// Keeps at most FMaxCount readings, oldest first, and saves each new one to disk.
	/// </summary>
	public class smiBpCycleHistory
	{
         public List<smiBpReading>        FBpHistory;

		#region Constructors
		public smiBpCycleHistory(int aCount) 
		{
            FBpHistory = new List<smiBpReading>();
			
			FMaxCount = aCount;
		}
		#endregion

        private readonly int FMaxCount;

        private readonly object FLock = new object();

        /// <summary>
        /// Runs on a pool thread; it shortens the time slice and lowers priority so file writes do
        /// not hold up the UI.
        /// </summary>
        private void DoSaveBpHistory(object aClass)
        {
            smiBpCycleHistory tHistory = aClass as smiBpCycleHistory;

            if(null != tHistory)
            {	// set own thread priority:
                IntPtr tThisThread = NativeCode.Win32.GetCurrentThread();
                UInt32 tOriginal = NativeCode.Win32.CeGetThreadQuantum(tThisThread);
                NativeCode.Win32.ThreadPriority tOriginalPriority = NativeCode.Win32.GetThreadPriority(tThisThread);
                // The quantum is only ever lowered to 25, and is put back to its original value afterwards.
                if(tOriginal > 25u) NativeCode.Win32.CeSetThreadQuantum(tThisThread, 25u);
                NativeCode.Win32.SetThreadPriority(tThisThread, NativeCode.Win32.ThreadPriority.THREAD_PRIORITY_LOWEST);

                try
                {
                    tHistory.Resave();
                }
                finally
                {
                    if(tOriginal > 25u) NativeCode.Win32.CeSetThreadQuantum(tThisThread, tOriginal);
                    NativeCode.Win32.SetThreadPriority(tThisThread, tOriginalPriority);
                }
            }
        }

        public void Add(smiBpReading aBpReading)       
		{
            lock (FLock)
            {
            FBpHistory.Add(aBpReading);
            // Only one reading is removed at a time, which is enough because Add grows the list by
            // one.
            if (FBpHistory.Count > FMaxCount)
            {
                FBpHistory.RemoveAt(0);
            }
            }

            // Save Blood Pressure History:
            // done on a worker thread so the caller doesn't wait for the file system.
            System.Threading.ThreadPool.QueueUserWorkItem(DoSaveBpHistory, this);
		}

		public smiBpReading Readings(int aIndex) 
		{	
            // Index 0 is the oldest reading; an out-of-range index throws.
            return FBpHistory[aIndex]; 		
        }

        public int Count
        {
            get { return FBpHistory.Count; }
        }

		/******************************************************************
			FUNCTION:		Clear
		
			DESCRIPTION:	
				Clear the blood pressure history and its saved files.
		******************************************************************/
		public void Clear()
		{	// Clear the blood pressure history:
			lock (FLock)
			{
			FBpHistory.Clear();      
			// With an empty list Save deletes the whole results directory.
			BpHistoryPersistence.Save(this);
			}
		}

        public void Resave()
        {
			lock (FLock)
			{
			BpHistoryPersistence.Save(this);
			}
        }

		public int MaxCount  { get { return FMaxCount; } }
	}
}
