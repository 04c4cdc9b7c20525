/*
 * Keeps the blood-pressure reading history on disk, one reading per file, in the Results folder
 * under TangoPersistence.PersistenceDirectoryName. Each file is named by an eight-digit number
 * with the extension .SBP. FCurrentPersistenceNumber caches the highest number in use;
 * GetNextBpHistoryFilename scans the folder for it only while it is still unknown. Both loaders
 * read files from the highest number down and insert each reading at the front, so the list runs
 * oldest to newest and Save can write just its last element.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ElsaFen;
using ElsaFen.BpControl;

namespace TangoUI
{
    // Each reading of the history is kept in its own numbered file ("00000001.SBP").
    static class BpHistoryPersistence
    {
        private const string cBpHistoryFileName = "\\BpHistory";

        /// <summary>
        /// -1 means not yet known; 0 means no files exist, so the next file gets number 1.
        /// </summary>
        private static long FCurrentPersistenceNumber = -1;
        /// <summary>
        /// Set from the scan in GetInitialHistoryReadingNumber and raised by one for each file Save
        /// writes; -1 before that scan.
        /// </summary>
        public static int FApproximateBpFileCount = -1;

        private static string GetBpHistoryCompleteFilename()
        {
            return TangoPersistence.PersistenceDirectoryName + cBpHistoryFileName;
        }

        public static string GetBpHistoryCompleteDirectoryName()
        {
            return TangoPersistence.PersistenceDirectoryName + "\\Results";
        }

        private static string GetNextBpHistoryFilename()
        {
            // Only the first call after startup scans the folder; later calls just increment the
            // cached number.
            if(FCurrentPersistenceNumber < 0)
            {	// not known yet: find the highest number on disk
                DirectoryInfo tDirectory = Directory.CreateDirectory(GetBpHistoryCompleteDirectoryName());
                FileInfo[] tFiles = tDirectory.GetFiles("*.SBP");
                foreach(FileInfo tFile in tFiles)
                {
                    // The part before the first dot is the number, e.g. "00000042.SBP" gives 42.
                    long tNumber = Convert.ToInt64(tFile.Name.Split('.')[0]);
                    if(tNumber > FCurrentPersistenceNumber) FCurrentPersistenceNumber = tNumber;
                }
            }
            FCurrentPersistenceNumber++;

            // Numbers start at 1: with no files the scan leaves -1, the increment gives 0, and
            // this sets 1.
            if(FCurrentPersistenceNumber <= 0) FCurrentPersistenceNumber = 1;

            // D8 zero-pads to eight digits, e.g. 42 becomes "00000042.SBP", so names sort as text
            // in the same order as their numbers.
            return FCurrentPersistenceNumber.ToString("D8") + ".SBP";
        }

        // Loads the newest readings (at most 8) and the highest file number in use.
        public static void GetInitialHistoryReadingNumber(ref smiBpCycleHistory aBpHistory)
        {
            // The ref parameter lets a null history be created here with
            // Program.FBpHistoryMaxCount; an existing one is emptied in place.
            if(null == aBpHistory) aBpHistory = new smiBpCycleHistory(Program.FBpHistoryMaxCount);
            else                   aBpHistory.FBpHistory.Clear();

            DirectoryInfo tDirectory = Directory.CreateDirectory(GetBpHistoryCompleteDirectoryName());
            FileInfo[] tFiles = tDirectory.GetFiles("*.SBP");
            int tFileCount = tFiles.Length;
            FApproximateBpFileCount = tFileCount;

            if(0 == tFileCount)
            {
                FCurrentPersistenceNumber = 0;
                return;
            }

            IComparer<FileInfo> tComparer = new CompareFileInfoEntriesByNameAscending();
            Array.Sort(tFiles, tComparer);

            // After the ascending sort the last entries have the highest numbers, so the newest
            // readings are read first.
            for(int tIndex = tFileCount - 1; tIndex >= 0; tIndex--)
            {	// newest file first
                try
                {
                    long tNumber = Convert.ToInt64(tFiles[tIndex].Name.Split('.')[0]);
                    // Keeps the largest number seen; files left unread after the break below are
                    // not counted.
                    if(FCurrentPersistenceNumber < tNumber) FCurrentPersistenceNumber = tNumber;

                    // A file numbered 0 still counts toward the number but is never loaded as a
                    // reading.
                    if(tNumber > 0)
                    {
                        smiBpReading tReading = new smiBpReading();
                        if(smiConfigStore.LoadConfiguration<smiBpReading>(ref tReading, String.Empty, tFiles[tIndex].FullName))
                        {
                            aBpHistory.FBpHistory.Insert(0, tReading);
                        }
                    }

                    // Stops after eight readings; a file that fails to load adds nothing, so it
                    // does not count toward the eight.
                    if(aBpHistory.Count >= 8) break;
                }
                catch
                {	// skip a file that can't be read
                }
            }
        }

        // Loads the whole history; files beyond the maximum count are deleted.
        public static bool Load(ref smiBpCycleHistory aBpHistory, bool aWantReleaseThreadBetweenFiles, ref bool aWantCancel)
        {
            // Readings go into a new history, so the caller's history stays as it was until the
            // loop completes.
            smiBpCycleHistory tHistory = new smiBpCycleHistory(Program.FBpHistoryMaxCount);

            DirectoryInfo tDirectory = Directory.CreateDirectory(GetBpHistoryCompleteDirectoryName());
            FileInfo[] tFiles = tDirectory.GetFiles("*.SBP");
            int tFileCount = tFiles.Length;

            if(0 == tFileCount)
            {
                // Clear also calls Save with the now-empty history, which deletes the Results
                // folder and resets the file number to 0.
                aBpHistory.Clear();
                return true;
            }

            IComparer<FileInfo> tComparer = new CompareFileInfoEntriesByNameAscending();
            Array.Sort(tFiles, tComparer);

            for(int tIndex = tFileCount - 1; tIndex >= 0; tIndex--)
            {	// newest file first
                // Checked before each file: a cancel returns false and leaves the caller's history
                // unchanged, though files already deleted stay deleted.
                if(aWantCancel) return false;
                if(aWantReleaseThreadBetweenFiles) System.Threading.Thread.Sleep(0);

                // Once MaxCount readings are held, every older file is deleted; e.g. with MaxCount
                // 3 and files 1 to 5 that all load, files 5, 4 and 3 are kept and files 2 and 1
                // are deleted.
                if(tHistory.Count >= tHistory.MaxCount)
                {
                    tFiles[tIndex].Delete();
                }
                else
                {
                    try
                    {
                        long tNumber = Convert.ToInt64(tFiles[tIndex].Name.Split('.')[0]);
                        if(tNumber > FCurrentPersistenceNumber) FCurrentPersistenceNumber = tNumber;

                        if(tNumber > 0)
                        {
                            smiBpReading tReading = new smiBpReading();
                            if(smiConfigStore.LoadConfiguration<smiBpReading>(ref tReading, String.Empty, tFiles[tIndex].FullName))
                            {
                                tHistory.FBpHistory.Insert(0, tReading);
                            }
                        }
                    }
                    catch
                    {	// skip a file that can't be read
                    }
                }
            }

            aBpHistory = tHistory;
            return true;
        }

        // An empty history removes all files; otherwise the newest reading is written to a new file.
        public static void Save(smiBpCycleHistory aBpHistory)
        {
            DirectoryInfo tDirectory = Directory.CreateDirectory(GetBpHistoryCompleteDirectoryName());

            // An empty history removes the whole Results folder; a failure is logged with code
            // -1000 and the file number is left unchanged.
            if(aBpHistory.Count <= 0)
            {
                try
                {
                    tDirectory.Delete(true);
                    FCurrentPersistenceNumber = 0;
                    Program.FIsBpHistoryLoaded = true;
                }
                catch(Exception tException)
                {
                    Program.LogException(-1000, String.Format("Error deleting reading history directory.\n[{0}]", tException.ToString()));
                }
            }
            else
            {
                // Only the last reading is written, so each Save adds one file; earlier readings
                // were written by earlier calls.
                smiBpReading tNewest = aBpHistory.FBpHistory[aBpHistory.FBpHistory.Count - 1];
                smiConfigStore.SaveConfiguration<smiBpReading>(tNewest, GetBpHistoryCompleteDirectoryName(), GetNextBpHistoryFilename());
                FApproximateBpFileCount++;
            }
        }
    }
}
