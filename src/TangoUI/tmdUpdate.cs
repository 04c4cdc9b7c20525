/*
 * Applies updates from a USB disk to the device's flash storage. It covers the program's own
 * folder, the BP firmware and three support folders. VerifyUpdatePrecondition must run first: it
 * checks which update folders hold an update info file and sets the FNeedUpdate flags. Update then
 * runs each flagged step in a fixed order and appends each step's status text to the caller's
 * message. Every folder step goes through NewUpdateDirectory, which reads expected sizes and a
 * version from the info file and decompresses the gzip files into a temporary "Update" sibling
 * folder. It then swaps that folder in for the destination and keeps the old one under a "Backup"
 * name. Copy progress flows through DoOnProgressUpdate into shared static fields and, when set,
 * into the status message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

using ElsaFen;

namespace TangoUI
{
    /// <summary>
    /// Summary description for tmdUpdate.
    /// </summary>
    internal static class tmdUpdate
    {
        #region private constants
        /// <summary>
        /// Labels passed as the update type to UpdateDirectory, so each support folder step names
        /// itself in the success or failure text it returns.
        /// </summary>
        private const string cStrIFNotes = "IF Notes";
        private const string cStrTutorials = "Tutorials";
        private const string cStrStatusMessages = "Status Messages";
        /// <summary>
        /// Set by Update only when its message is a UserMessageMenuStatus. DoOnProgressUpdate
        /// pushes percent and text into it when it is non-null; otherwise progress only lands in
        /// FProgress and FProgressText.
        /// </summary>
        private static UserMessageMenuStatus FUserMessage;
        #endregion private constants
        #region private variables
        /// <summary>
        /// Cleared at the start of UpdateUi and set only after the UI folder swap reports success.
        /// </summary>
        private static bool FNeedRestart = false;
        /// <summary>
        /// The three exe path fields are filled lazily by GetExeNames. An empty string means "not
        /// yet read", which the property getters test.
        /// </summary>
        private static string FParentDirectoryName = string.Empty;
        private static string FExeDirectoryName = string.Empty;
        private static string FExeFilename = string.Empty;
        /// <summary>
        /// Captured by CreateProgramBackup. Because DirectoryInfo.MoveTo retargets the instance,
        /// after that method it points at the renamed UIBack_ folder, which RestoreProgamFromBackup
        /// later moves back into place.
        /// </summary>
        private static DirectoryInfo FProgramDirectoryInfo = null;

        /// <summary>
        /// Percentage from 0 to 100, written only by DoOnProgressUpdate.
        /// </summary>
        private static int FProgress = 0;
        private static string FProgressText = string.Empty;
        /// <summary>
        /// Held and returned through the UpdateProgress property.
        /// </summary>
        private static MethodInvoker FUpdateProgress = null;
        #endregion // private variables

        #region private methods

        /// <summary>
        /// Move one directory and all of it's contents to a new location.  Source directory must exist, destination directory must not.
        /// </summary>
        /// <param name="aSourceDirectoryName"></param>
        /// <param name="aDestDirectoryName"></param>
        public static void MoveDirectory(ProgressEventHandler aProgressHandler, string aSourceDirectoryName, string aDestDirectoryName, bool aDeleteSourceDirectory)
        {
            // Does nothing, and throws nothing, when the source is missing. The work is a
            // recursive copy followed by an optional delete, so source and destination may sit on
            // different volumes. With aDeleteSourceDirectory false the source stays intact.
            // CopyDirectory calls CopyTo without overwrite, so any file already present at the
            // destination makes the copy throw. That is why the destination must not exist.
            if (true == Directory.Exists(aSourceDirectoryName))
            {
                // just in case directory names are not right, directory.move won't handle empty directory name, so correct it first
                string Source, Dest;

                Source = aSourceDirectoryName.TrimStart(new char[] { '\\' });
                Dest = aDestDirectoryName.TrimStart(new char[] { '\\' });
                Source = Path.GetPathRoot(Source);
                Dest = Path.GetPathRoot(Dest);

                try
                {
                    CopyDirectory(aProgressHandler, new DirectoryInfo(aSourceDirectoryName), new DirectoryInfo(aDestDirectoryName));

                    // The source is removed only after the whole copy returned without an
                    // exception. Any failure in either step propagates to the caller.
                    if (true == aDeleteSourceDirectory)
                    {
                        Directory.Delete(aSourceDirectoryName, true);
                    }
                }
                catch (System.Exception aException)
                {
                    throw aException;
                }
            }
        }

        /// <summary>
        /// Maps one hexadecimal digit, in either case, to 0–15 through aValue. Any other character
        /// sets aValue to 0 and returns false, which FileSizeTextToInt uses as its stop signal.
        /// </summary>
        private static bool IsHexChar(char aCharacter, ref int aValue)
        {
            switch (aCharacter)
            {
                case '0':
                    aValue = 0;
                    break;
                case '1':
                    aValue = 1;
                    break;
                case '2':
                    aValue = 2;
                    break;
                case '3':
                    aValue = 3;
                    break;
                case '4':
                    aValue = 4;
                    break;
                case '5':
                    aValue = 5;
                    break;
                case '6':
                    aValue = 6;
                    break;
                case '7':
                    aValue = 7;
                    break;
                case '8':
                    aValue = 8;
                    break;
                case '9':
                    aValue = 9;
                    break;
                case 'A':
                case 'a':
                    aValue = 10;
                    break;
                case 'B':
                case 'b':
                    aValue = 11;
                    break;
                case 'C':
                case 'c':
                    aValue = 12;
                    break;
                case 'D':
                case 'd':
                    aValue = 13;
                    break;
                case 'E':
                case 'e':
                    aValue = 14;
                    break;
                case 'F':
                case 'f':
                    aValue = 15;
                    break;
                default:
                    aValue = 0;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the leading hex digits of the text and stops silently at the first other
        /// character. For example, "1A3" goes 1, then 1*16+10 = 26, then 26*16+3 = 419. "1A 3"
        /// stops at the space and gives 26, and an empty string gives 0.
        /// </summary>
        private static int FileSizeTextToInt(string aSizeText)
        {
            int Result = 0;
            int Value = 0;

            foreach (char aChar in aSizeText.ToCharArray())
            {
                if (false == IsHexChar(aChar, ref Value))
                {
                    break;
                }

                // Shifting leaves the low four bits zero, so the addition below never carries.
                // From the ninth digit on, the shift drops the top bits, so only the last eight
                // digits count. Eight digits starting at 8 or above yield a negative int.
                Result <<= 4;
                Result += Value;
            }

            return Result;
        }

        /// <summary>
        /// read the udt file for a component
        /// </summary>
        /// <param name="aDirectoryName"></param>
        /// <param name="aVersion">needs to exist as a valid string ref.</param>
        /// <returns></returns>
        private static List<NameValue> GetUpdateInfoFromFile(string aDirectoryName, ref string aVersion)
        {
            // A missing info file yields an empty list. Callers treat this as "no files expected",
            // which makes every non-empty file in that folder fail the size check in
            // CopyUpdateDirectory.
            List<NameValue> Result = new List<NameValue>();

            string Filename = Path.Combine(aDirectoryName, cUpdateInfoFileName);

            if (false == File.Exists(Filename))
            {
                return Result;
            }
            StreamReader Reader = File.OpenText(Filename);
            if (null == Reader)
            {
                return Result;
            }

            string Line;
            // Only two case-sensitive line forms are used: "z<name>=<hexsize>" adds a file entry
            // and "v<version>" sets the version. All other lines, including blank ones, are
            // skipped.
            while (null != (Line = Reader.ReadLine()))
            {
                
                if (false == string.IsNullOrEmpty(Line))
                {
                    if (true == Line.StartsWith("z"))
                    {
                        int Index = Line.IndexOf("=");
                        // The line starts with 'z', so '=' can never be at index 0. This test only
                        // drops lines with no '=' at all.
                        if (0 < Index)
                        {
                            // Substring from 1 drops the 'z' prefix. For "zSetup.ttl=1F4" the key
                            // is "Setup.ttl" and the value text is "1F4", which parses to 500.
                            string Key = Line.Substring(1, Index - 1);
                            string Value = Line.Substring(Index + 1);
                            int ValueInt = FileSizeTextToInt(Value);

                            Result.Add(new NameValue(Key, ValueInt));
                        }
                    }
                    else if (true == Line.StartsWith("v"))
                    {
                        // A caller that passes null gets no version parsing; CopyUpdateDirectory
                        // does this for subfolders. If several "v" lines appear, the last one
                        // wins, keeping only digits and dots.
                        if( null != aVersion )
                        {
                            aVersion = smiStringUtils.GetOnlySpecificCharactersFromString(Line.Substring(1), new smiStringUtils.CharacterTestDelegate(smiStringUtils.CheckIsDigitOrDot));
                        }
                    }
                }
            }
            Reader.Close();

            return Result;
        }

        /// <summary>
        /// Pairs a file name from an update info file with its expected decompressed size. It is
        /// only built by GetUpdateInfoFromFile.
        /// </summary>
        private class NameValue
        {
            public string Name = string.Empty;
            public int value = -1;

            public NameValue( string aName, int aValue )
            {
                Name = aName;
                value = aValue;
            }
        }

        /// <summary>
        /// Matches names case-insensitively and returns the first entry when a name is listed
        /// twice. An unlisted file returns 0, so in CopyUpdateDirectory it passes only if it
        /// decompresses to zero bytes.
        /// </summary>
        private static int GetTargetFileSize(List<NameValue> aFileSizes, string aFilename)
        {
            for (int Index = 0; Index < aFileSizes.Count; Index++)
            {
                if (aFileSizes[Index].Name.ToLower() == aFilename.ToLower())
                {
                    return aFileSizes[Index].value;
                }
            }

            return 0;   // not in the list
        }

        /// <summary>
        /// Plain recursive copy with no decompression, used for backups. Files are copied first,
        /// then each subfolder is recursed into. Each level builds its own ProgressEventArgs
        /// counting from 0 to files plus subfolders, so the reported percentage restarts inside
        /// every subfolder. The handler always receives a null sender.
        /// </summary>
        private static void CopyDirectory(ProgressEventHandler aProgressHandler, DirectoryInfo aSourceDirInfo, DirectoryInfo aDestDirInfo)
        {
            if (false == aSourceDirInfo.Exists)
            {
                return;
            }

            List<NameValue> FileSizes = new List<NameValue>();

            // create target directory if it does not exist
            if (false == aDestDirInfo.Exists)
            {
                aDestDirInfo.Create();
            }

            // Copy the files and overwrite destination files if they already exist.
            FileInfo[] Files = aSourceDirInfo.GetFiles();
            DirectoryInfo[] SubDirectories = aSourceDirInfo.GetDirectories();

            // The bar counts items at this level only, one step per file and one per whole
            // subfolder. An empty folder never calls the handler, so MaxValue 0 never reaches the
            // division in DoOnProgressUpdate.
            ProgressEventArgs Progress = new ProgressEventArgs(0, (Files.Length + SubDirectories.Length), ProgressResults.Initialize);

            // copy each file
            foreach (FileInfo aFile in Files)
            {
                // copy this file
                aFile.CopyTo(Path.Combine(aDestDirInfo.FullName, aFile.Name));

                // increment and update
                Progress.CurrentValue++;
                if( null != aProgressHandler )
                {
                    aProgressHandler(null, Progress);
                }
            }

            //If copying subdirectories, copy them and their contents to new location.
            foreach (DirectoryInfo aSubDir in SubDirectories)
            {
                // The destination subfolder keeps the same name under the new parent and is
                // created by the recursive call.
                CopyDirectory(aProgressHandler, aSubDir, new DirectoryInfo(Path.Combine(aDestDirInfo.FullName, aSubDir.Name)));

                Progress.CurrentValue++;
                if (null != aProgressHandler)
                {
                    aProgressHandler(null, Progress);
                }
            }
        }

        /// <summary>
        /// Copies one update folder level into the target, decompressing each file. Every listed
        /// file is checked before anything is created, so a missing one throws tmdUpdateException
        /// and leaves no target folder at this level. Subfolders are handled recursively with their
        /// own info files.
        /// </summary>
        private static void CopyUpdateDirectory(ProgressEventHandler aProgressHandler, List<NameValue> aFileList, DirectoryInfo aSourceDirInfo, DirectoryInfo aDestDirInfo)
        {
            // be sure we have all of the files we need
            int I;
            string FullFilename;

            // Only the files named in the info list are required. Extra files in the source are
            // still copied below, but they must pass the size check against a limit of 0.
            for (I=0; I < aFileList.Count; I++)
            {
                FullFilename = Path.Combine(aSourceDirInfo.FullName, aFileList[I].Name);
                if (!File.Exists(FullFilename))
                    {
                        throw new tmdUpdateException(string.Format(tmdExceptionMessagesGeneral.MissingUpdateFileFormat, aFileList[I].Name));
                    
                }
            }

            // create target directory if it does not exist
            if (false == aDestDirInfo.Exists)
            {
                // Created only after the existence check passed. A failure from here on can leave
                // a partial folder, which NewUpdateDirectory removes in its catch block.
                aDestDirInfo.Create();
            }

            // Copy the files and overwrite destination files if they already exist.
            FileInfo[] Files = aSourceDirInfo.GetFiles();
            DirectoryInfo[] SubDirectories = aSourceDirInfo.GetDirectories();

            ProgressEventArgs Progress = new ProgressEventArgs(0, (Files.Length + SubDirectories.Length), ProgressResults.Initialize);

            // copy each file (and update the file size per index as it exists in project.
            foreach (FileInfo aFile in Files)
            {
                // skip the udt file
                if (cUpdateInfoFileName.ToUpper() != aFile.Name.ToUpper())
                {
                    // copy this file
                    string FromName = aFile.FullName;
                    string ToName = Path.Combine(aDestDirInfo.FullName, aFile.Name);
                    // The info file itself is skipped by the case-insensitive name test above.
                    // Every other file is treated as gzip data and written under the same name,
                    // uncompressed.
                    int TargetFileSize = GetTargetFileSize(aFileList, aFile.Name);

                    // A file that is not valid gzip data makes the stream throw, which aborts the
                    // whole update through the caller's catch block.
                    using (GZipInputStream Input = new GZipInputStream(File.Open(FromName, FileMode.Open, FileAccess.Read)))
                    {
                        // BytesToCopy is both the request size and the count just read. After a
                        // short read, the next request asks for only that many bytes.
                        int BytesToCopy = cBufferSize;
                        byte[] Buffer = new byte[cBufferSize];

                        using (FileStream Output = File.Open(ToName, FileMode.Create))
                        {
                            // write a file using dynamic buffer size until we have copied the target number of bytes
                            int TotalCopied = 0;
                            // Reading continues while the total is within the listed size. For a
                            // limit of 5000 bytes, reads of 2048, 2048 and 904 reach exactly 5000,
                            // and the next read returns 0 and ends the loop. With 5001 bytes of
                            // data, the third read returns 905, the total of 5001 exits the loop
                            // and the check below throws.
                            do
                            {
                                BytesToCopy = Input.Read(Buffer, 0, BytesToCopy);
                                if (0 >= BytesToCopy)
                                {
                                    break;
                                }

                                Output.Write(Buffer, 0, BytesToCopy);
                                TotalCopied += BytesToCopy;

                            } while (TotalCopied <= TargetFileSize);

                            // the file must not hold more data than the size given in the update info
                            if (TotalCopied > TargetFileSize)
                            {
                                // Only an excess is rejected; a shorter file passes. The partly
                                // written output is already on disk when this throws, and it is
                                // deleted along with the temporary folder by NewUpdateDirectory.
                                throw new tmdUpdateException(string.Format(tmdExceptionMessagesGeneral.InvalidUpdateFileSizeFormat, aFile.Name));
                            }
                        }
                    }

                
                    // Progress is counted only for files actually decompressed.
                    Progress.CurrentValue++;
                    if (null != aProgressHandler)
                    {
                        aProgressHandler(null, Progress);
                    }
                }
            }

            //If copying subdirectories, copy them and their contents to new location (but not the update directory)
            List<NameValue> SubDirFileSizes;
            string SubDirVersion;
            foreach (DirectoryInfo aSubDir in SubDirectories)
            {
                // Each subfolder reads its own info file. Passing a null version keeps the "v"
                // lines unparsed there, and a subfolder without an info file gets an empty list,
                // so any non-empty file in it throws.
                SubDirFileSizes = new List<NameValue>();
                SubDirVersion = null;
                SubDirFileSizes = GetUpdateInfoFromFile(aSubDir.FullName, ref SubDirVersion);

                // The subfolder's name is reproduced under the destination, and its files are
                // decompressed by the recursive call.
                CopyUpdateDirectory(aProgressHandler, SubDirFileSizes, aSubDir, new DirectoryInfo(Path.Combine(aDestDirInfo.FullName, aSubDir.Name)));

                Progress.CurrentValue++;
                if (null != aProgressHandler)
                {
                    aProgressHandler(null, Progress);
                }
            }
        }

        /// <summary>
        /// restore the program folder from the backup folder, if a backup exists.
        /// </summary>
        private static void RestoreProgamFromBackup()
        {
            // keep track of where the running exe is located - we may need to delete it first before we restore the backup
            DirectoryInfo FlashElsaFenDirInfo = new DirectoryInfo(cDirectoryNameProgramBackup);
            // ExeDirInfo falls back to the fixed cDirectoryNameProgramExe path only when
            // ExeDirectoryName is empty. The method does nothing at all unless the backup folder
            // under cDirectoryNameProgramBackup exists.
            DirectoryInfo ExeDirInfo;
            if (string.IsNullOrEmpty(ExeDirectoryName))
            {
                ExeDirInfo = new DirectoryInfo(cDirectoryNameProgramExe);
            }
            else
            {
                ExeDirInfo = new DirectoryInfo(ExeDirectoryName);
            }

            // if a backup exists, rename the current exe-containing directory to a backup
            if (true == FlashElsaFenDirInfo.Exists)
            {
                // The current exe folder is renamed aside rather than deleted, which frees its
                // path for the restored folder.
                if( true == ExeDirInfo.Exists )
                {
                    // The format string gives a literal NoUI_ prefix followed by a date and time
                    // stamp, forming a sibling name next to the current folder.
                    ExeDirInfo.MoveTo(Path.Combine(ExeDirInfo.Parent.FullName, DateTime.Now.ToString("\"NoUI_\"yyyyMMdd\"T\"HHmmsss")));
                }

                // if we have the remembered dir info restore it to where it originally came from
                if (null != FProgramDirectoryInfo)
                {
                    // Refresh re-reads the folder state so MoveTo works from the current disk
                    // state rather than from data cached when the instance was captured.
                    FProgramDirectoryInfo.Refresh();
                    // ExeDirectoryName still holds the original path, because the cached string is
                    // not changed by the renames. It is therefore the path that was just vacated.
                    FProgramDirectoryInfo.MoveTo(ExeDirectoryName);
                }
                else
                {
                    // recovery mode - should not happen
                    MoveDirectory(null, cDirectoryNameProgramBackup, ExeDirectoryName, true);
                }
            }
        }

        /// <summary>
        /// capture the running exe filename
        /// </summary>
        private static void GetExeNames()
        {  
            // The local path of the assembly containing this class is split into its folder and
            // file name. The parent is stored only when that folder exists. If it does not,
            // ParentDirectoryName stays empty and every read of it re-runs this method.
            string ExeName = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
            FExeDirectoryName = Path.GetDirectoryName(ExeName);
            DirectoryInfo ExeDirInfo = new DirectoryInfo(FExeDirectoryName);
            if (ExeDirInfo.Exists)
            {
                FParentDirectoryName = ExeDirInfo.Parent.FullName;
            }

            FExeFilename = Path.GetFileName(ExeName);
        }


        #region properties

        public static string ExeFilename
        {
            get
            {
                // Filled on first access; later reads return the cached value.
                if (string.IsNullOrEmpty(FExeFilename))
                {
                    GetExeNames();
                }

                return FExeFilename;
            }
        }


        public static string ExeDirectoryName
        {
            get
            {
                // The cached path is not updated by later renames of that folder in
                // CreateProgramBackup, so it always names the original install location.
                if (string.IsNullOrEmpty(FExeDirectoryName))
                {
                    GetExeNames();
                }

                return FExeDirectoryName;
            }
        }

        public static string ParentDirectoryName
        {
            get
            {
                // For the UI update this parent is where NewUpdateDirectory builds the TangoUI
                // destination and its Update and Backup siblings.
                if (string.IsNullOrEmpty(FParentDirectoryName))
                {
                    GetExeNames();
                }

                return FParentDirectoryName;
            }
        }



        public static void CreateProgramBackup()
        {
            // Order matters here. First the program folder is remembered, then the old backup is
            // deleted, then the live folder is copied with its source kept, and finally the live
            // folder is renamed to a UIBack_ timestamp name. After this the original exe path is
            // vacant until something is moved into it.
            DirectoryInfo ProgramBackupDirInfo = new DirectoryInfo(cDirectoryNameProgramBackup);

            // remember the program folder
            if (null == FProgramDirectoryInfo)
            {
                // Only the first call captures the folder. Later calls reuse the instance, which
                // by then points at the renamed folder.
                FProgramDirectoryInfo = new DirectoryInfo(ExeDirectoryName);
            }        
                    
            // if a backup already exists, just delete it
            if (null != ProgramBackupDirInfo)
            {
                // The previous backup tree is removed entirely, because the copy below throws on
                // any file that already exists.
                if (ProgramBackupDirInfo.Exists)
                {
                    ProgramBackupDirInfo.Delete(true);
                }
            }

            // copy the TangoUI folder to the flash backup folder
            MoveDirectory(null, ExeDirectoryName, cDirectoryNameProgramBackup, false);

            // update our savedDirInfo
            FProgramDirectoryInfo.MoveTo(Path.Combine(FProgramDirectoryInfo.Parent.FullName, DateTime.Now.ToString("\"UIBack_\"yyyyMMdd\"T\"HHmmsss")));
        }
        #endregion // properties

        /// <summary>
        /// Replaces the program's own folder from the USB UI update folder. It does nothing and
        /// returns the no-valid-update text unless the new folder holds a file with the running
        /// exe's name. The current version comes from the application version string reduced to
        /// digits and dots. A copy of the current TangoUI folder goes to
        /// cDirectoryNameProgramBackup before the swap.
        /// </summary>
        private static string UpdateUi()
        {
            bool IsSuccess = false;
            // Reset here so a failed UI update never reports that a restart is needed.
            FNeedRestart = false;

            ProgressEventArgs Progress = new ProgressEventArgs(0, ProgressResults.Initialize);
            Progress.Text = tmdCommonText.ProgressPrepareUserInterface;
            DoOnProgressUpdate(null, Progress);

            // check pre-conditions (and also just being paranoid).
            string SourceAppPath = cUpdateDirectoryNameUserInterface + "\\" + ExeFilename;
            
            if (false == File.Exists(SourceAppPath))
            {
                return tmdCommonText.UpdateResultNoValidUiUpdate;
            }

            // NewUpdateDirectory reports its outcome both as the returned text and through
            // IsSuccess. Only the flag decides the restart; the text is passed on to Update
            // unchanged.
            Progress.Text = tmdCommonText.ProgressStartUiUpdate;
            DoOnProgressUpdate(null, Progress);

            // ui update should make the parent copy of the exe directory
            string ReturnMessage = NewUpdateDirectory("UI", smiStringUtils.GetOnlySpecificCharactersFromString(Program.GetApplicationVersionString(), new smiStringUtils.CharacterTestDelegate(smiStringUtils.CheckIsDigitOrDot)), cDirectoryNameUserInterface, "TangoUI", cDirectoryNameProgramBackup, ref IsSuccess);
            if (IsSuccess)
            {
                // set the restart flag so we can signal the user to cycle system power
                FNeedRestart = true;
            }

            Progress.Text = tmdCommonText.ProgressUiUpdateFinished;
            // The bar is forced to full and Done whether the update succeeded, failed or was
            // skipped as not newer.
            Progress.CurrentValue = Progress.MaxValue;
            Progress.Result = ProgressResults.Done;
            DoOnProgressUpdate(null, Progress);

            return ReturnMessage;
        }

        /// <summary>
        /// Only if we support update when ver mismatch
        /// </summary>
        /// <param name="aCurrentVersion"></param>
        /// <param name="aNewVersion"></param>
        /// <returns></returns>
        private static bool CheckUpdateVersion(string aCurrentVersion, string aNewVersion)
        {
            // if either version is unknown, signal caller to proceed.
            if (string.IsNullOrEmpty(aCurrentVersion))
            {
                // Returns true when the update should proceed. A missing or unparsable version on
                // either side always proceeds. Otherwise the dot-separated parts are compared
                // numerically, and the first difference decides.
                return true;
            }

            if (string.IsNullOrEmpty(aNewVersion))
            {
                return true;
            }

            // if we can't parse it, just proceed
            string CurrentVersionCleaned = smiStringUtils.GetOnlySpecificCharactersFromString(aCurrentVersion, new smiStringUtils.CharacterTestDelegate(smiStringUtils.CheckIsDigitOrDot));
            string NewVersionCleaned = smiStringUtils.GetOnlySpecificCharactersFromString(aNewVersion, new smiStringUtils.CharacterTestDelegate(smiStringUtils.CheckIsDigitOrDot));

            if (string.IsNullOrEmpty(CurrentVersionCleaned))
            {
                return true;
            }
            if (string.IsNullOrEmpty(NewVersionCleaned))
            {
                return true;
            }

            // For example, "1.2.3" against "1.10" compares 1 with 1, then 2 with 10, and proceeds.
            // "1.2" against "1.2.1" finds the shared parts equal and does not proceed.
            string[] CurrentVersionParts = CurrentVersionCleaned.Split('.');
            string[] NewVersionParts = NewVersionCleaned.Split('.');

            // only compare as many parts as we have in the current parts
            for (int I = 0; I < CurrentVersionParts.Length; I++)
            {
                // if we're out of parts (different nr of digits)
                if (I >= NewVersionParts.Length)
                {
                    // When the new version has fewer parts and all shared parts match, the loop
                    // ends and the method returns false. For example, "1.2.3" against "1.2" does
                    // not proceed.
                    break;
                }

                // if we're out of parts (different nr of digits)
                // should never happpen.
                if (I >= CurrentVersionParts.Length)
                {
                    return true;
                }

                // convert to ints for the compare
                int CurrentPart = Convert.ToInt32(CurrentVersionParts[I]);
                // An empty part, as in "1..2", makes Convert.ToInt32 throw FormatException, and a
                // part too large for int throws OverflowException. NewUpdateDirectory catches both
                // and returns them as failure text.
                int NewPart = Convert.ToInt32(NewVersionParts[I]);

              // if true, we have a newer version to install.
                if (CurrentPart < NewPart)
                {
                    // A higher new part wins regardless of the later parts, so "1.9.9" against
                    // "2.0" proceeds.
                    return true;
                }
                else if (CurrentPart > NewPart)
                {
                    // A lower new part stops the update here, even if later parts are higher.
                    return false;
                }

                // if equal, don't do anything - check next part
            }

            // if we get here, the two parts are identical.
            return false;
        }

        /// <summary>
        /// one version of the new directory upload method - all items will happen the same way if the precondition is on the SUSB,
        /// targets and prior (update) locations are predetermined.
        /// </summary>
        /// <param name="IsUpdateTypeUi"></param>
        /// 
        private static string NewUpdateDirectory(string aUpdateType, string aCurrentVersion, string aSourceDirectoryName, string aDestinationDirectoryName, string aBackupDirectoryName, ref bool aIsSuccess)
        {
            // make sure we don't come back and think we upgraded when we didn't 
            aIsSuccess = false;

            // standard directories for update
            string RealDestDirectoryName;
            // For "UI" the destination sits beside the running exe's folder; every other type sits
            // under cDirectoryNameFlashElsaFen. For Tutorials the paths become
            // \FlashDisk\ElsaFen\Tutorials, a TutorialsUpdate temporary folder, a TutorialsBackup
            // folder, and the source \USB HD\ElsaFen\Tutorials.
            string RealParentDirectoryName;
            if (aUpdateType.Equals("UI"))
            {
                RealParentDirectoryName = ParentDirectoryName;
            }
            else
            {
                RealParentDirectoryName = cDirectoryNameFlashElsaFen;
            }

            // use passed values if set; otherwise assume dest name is same as src name
            if (string.IsNullOrEmpty(aDestinationDirectoryName))
            {
                // With no destination name given, the installed folder takes the same name as the
                // update folder on the USB disk.
                RealDestDirectoryName = Path.Combine(RealParentDirectoryName, aSourceDirectoryName);
            }
            else
            {
                RealDestDirectoryName = Path.Combine(RealParentDirectoryName, aDestinationDirectoryName);
            }

           
            string RealSourceDirectoryName = Path.Combine(cUpdateDirectoryName, aSourceDirectoryName);
            // The temporary folder is a sibling of the destination, so the final MoveTo stays on
            // the same volume and only renames.
            string RealTempDirectoryName = RealDestDirectoryName + "Update";

            // be sure this doesn't already exist
            DirectoryInfo UpdateDir = new DirectoryInfo(RealTempDirectoryName);
            DirectoryInfo UpdateSourceDir = new DirectoryInfo(RealSourceDirectoryName);
            DirectoryInfo DestDir = new DirectoryInfo(RealDestDirectoryName);


            // set up the real backup name and be sure that doesn't exist
            string RealBackupDirectoryName = DestDir.FullName + "Backup";
            // A backup left by an earlier run of this component is discarded first. On success the
            // new backup is left in place until the next run reaches this line.
            if (Directory.Exists(RealBackupDirectoryName))
            {
                Directory.Delete(RealBackupDirectoryName, true);
            }

            // Removes any partial temporary folder left by an earlier failed run, so the copy
            // starts from an empty target.
            if (UpdateDir.Exists)
            {
                UpdateDir.Delete(true);
            }

            // read the update file list and version for this component, and only update if the new version is newer.
            List<NameValue> NewFileSizes = null;
            try
            {
                string NewVersion = string.Empty;

                // NewVersion starts as an empty, non-null string, so any "v" line is parsed. If
                // the info file has no version, the empty result makes CheckUpdateVersion proceed.
                NewFileSizes = GetUpdateInfoFromFile(RealSourceDirectoryName, ref NewVersion);
                // The exception thrown below is caught by this method's own catch block, which
                // turns it into a failure message naming the found version.
                if (!CheckUpdateVersion(aCurrentVersion, NewVersion))
                {
                    throw new tmdException(string.Format(tmdExceptionMessagesGeneral.NewerVersionNotFoundFormat, NewVersion));
                }

                // puts upgrade into it's temp directory
                CopyUpdateDirectory(new ProgressEventHandler(DoOnProgressUpdate), NewFileSizes, UpdateSourceDir, UpdateDir);

                // ensure the copy was good
                UpdateDir.Refresh();
                // Refresh is needed because Exists on a DirectoryInfo is cached from its creation,
                // before the copy made the folder.
                if (false == UpdateDir.Exists)
                {
                    throw new tmdUpdateException(tmdExceptionMessagesGeneral.UnknownError);
                }

                // option to copy orig folder to a backup location if it's included
                if (!string.IsNullOrEmpty(aBackupDirectoryName))
                {
                    // delete it, then copy the dest folder to the backup folder
                    DirectoryInfo PreviousBackupDir = new DirectoryInfo(aBackupDirectoryName);
                    // The optional backup is a full plain copy of the current destination. If the
                    // destination does not exist, CopyDirectory returns without creating any
                    // backup. The Refresh after Delete lets the copy see the folder as gone and
                    // recreate it.
                    if (PreviousBackupDir.Exists)
                    {
                        PreviousBackupDir.Delete(true);
                        PreviousBackupDir.Refresh();
                    }
                    CopyDirectory(new ProgressEventHandler(DoOnProgressUpdate), DestDir, PreviousBackupDir);
                
                }

                // only move the upgrade into place if it wasn't already moved in place.
                if (DestDir.Exists)
                {
                    // true install and continue - move the original to a temporary realBackup name
                    DestDir.MoveTo(RealBackupDirectoryName);

                    // ensure the update copy didn't get lost, and move it to final location
                    UpdateDir.Refresh();
                    // MoveTo on DestDir retargets that instance to the Backup path, and the catch
                    // block relies on this to move it back. If the second move fails, the original
                    // sits under the Backup name and the destination path is empty.
                    UpdateDir.MoveTo(RealDestDirectoryName);
                }
                else
                {
                    // already have it in the desitnation, just rename the update folder
                    UpdateDir.Refresh();
                    // With no existing destination, there is nothing to set aside, so the
                    // temporary folder is just renamed into place.
                    UpdateDir.MoveTo(RealDestDirectoryName);

                }

                // Update is complete, signal main thread to finish up.
                aIsSuccess = true;
                // Success text uses the update type as its only argument.
                return string.Format(cUpdateStatusFormatSuccess, aUpdateType);
            }
            catch (System.Exception aException)
            {
                // if we have not yet copied the old to the new (backup), don't attempt to delete the original
                // folder, as our orignal (destination) contents will be destroyed.
                if (true == Directory.Exists(RealBackupDirectoryName))
                {
                    // The Backup folder exists and the destination is empty: the failure happened
                    // between the two moves. DestDir, now pointing at Backup, is moved back under
                    // the original name, and the leftover temporary folder is removed.
                    if (false == Directory.Exists(RealDestDirectoryName))
                    {
                        // we couldn't finish the update, don't delete the original because of this
                        DestDir.Refresh();
                        DestDir.MoveTo(RealDestDirectoryName);

                        // need to make sure if the download wasn't complete, to delete the temp directory
                        UpdateDir.Refresh();
                        if (UpdateDir.Exists)
                        {
                            UpdateDir.Delete(true);
                        }
                    }
                }
                else
                {
                    // original directory is already backed up to backup folder, but the update was not completed,
                    // remove any partial updates.
                    UpdateDir.Refresh();
                    // The Backup folder does not exist: the failure happened before the swap. The
                    // destination was never touched, so only the partial temporary folder is
                    // deleted.
                    if (UpdateDir.Exists)
                    {
                        UpdateDir.Delete(true);
                    }
                }

                // we're done here, just pass up the props
                if (aException is tmdException)
                {
                    // Update-step exceptions end as returned text with the update type and the
                    // exception message. An exception raised during the cleanup moves and deletes
                    // above still propagates to the caller.
                    return string.Format(cUpdateStatusFormatFailExtended, aUpdateType, aException.Message);
                }
                else
                {
                    return string.Format(cUpdateStatusFormatFailExtended, aUpdateType, aException.Message);
                }
            }
        }

        /// <summary>
        /// Returns the digits and dots of the first line that starts with "VERSION" in any case, so
        /// "Version=2.1.0" gives "2.1.0". Digits anywhere on that line are kept, key included. A
        /// missing file or no matching line gives an empty string, which makes CheckUpdateVersion
        /// proceed.
        /// </summary>
        private static string GetCurrentVersionFromTitleFile(string aFilename)
        {
            string Result = string.Empty;
            if (File.Exists(aFilename))
            {
                using (TextReader Reader = new StreamReader(File.Open(aFilename, FileMode.Open, FileAccess.Read)))
                {
                    string Line;

                    while ((Line = Reader.ReadLine()) != null)
                    {
                        if (Line.ToUpper().StartsWith("VERSION"))
                        {
                            Result = smiStringUtils.GetOnlySpecificCharactersFromString(Line, new smiStringUtils.CharacterTestDelegate(smiStringUtils.CheckIsDigitOrDot));
                            break;
                        }
                    }
                }
            }

            return Result;
        }
        /// <summary>
        /// standard update method for support folders with the original agreed upon format
        /// </summary>
        /// <param name="aDirectoryName"></param>
        /// <returns></returns>
        private static string UpdateDirectory(string aUpdateType, string aDirectoryName)
        {
            bool IsSuccess = false;
            // The installed folder lives under cDirectoryNameFlashElsaFen with the same name as
            // its update folder, and its title file supplies the current version.
            string RealDestDirectoryName = Path.Combine(cDirectoryNameFlashElsaFen, aDirectoryName);
            string RealTitleFilename = Path.Combine(RealDestDirectoryName, cTitleFilename);

            // get current version from the title file on the system, so we can update if it mismatches
            string RealVersion = GetCurrentVersionFromTitleFile(RealTitleFilename);

            // A null destination name keeps the source name, and a null backup name skips the
            // extra backup copy. The success flag is not used; callers get only the status text.
            return NewUpdateDirectory(aUpdateType, RealVersion, aDirectoryName, null, null, ref IsSuccess);
        }

        /// <summary>
        /// Update the Tutorials folder if needed/present
        /// </summary>
        private static string UpdateTutorials()
        {
            // UpdateTutorials, UpdateIFNotes and UpdateStatusMessages differ only in their label
            // and folder name.
            return UpdateDirectory(cStrTutorials, cDirectoryNameTutorials);
        }

        private static string UpdateIFNotes()
        {
            return UpdateDirectory(cStrIFNotes, cDirectoryNameInterfaceNotes);
        }

        private static string UpdateStatusMessages()
        {
            return UpdateDirectory(cStrStatusMessages, cDirectoryNameStatusMessages);
        }

        /// <summary>
        /// BP firmware update via file copy if needed/present
        /// </summary>
        private static string UpdateBp()
        {
            BpUpdate BpUp;

            bool IsSuccessful = false;

            // The BP firmware folder is copied to flash like any other folder, with the firmware
            // version reported by the BP control as the current version. Only a successful copy
            // goes on to flashing; a failure or a not-newer version returns the copy's text at
            // once.
            string Result = NewUpdateDirectory("BP", Program.FMainForm.BpControl.FirmwareVersion, cDirectoryNameBpFirmware, null, null, ref IsSuccessful);
            if (!IsSuccessful)
            {
                return Result;
            }

            // after the file copy is complete, load the firmware file into the BP module
            string Filename = Path.Combine(Path.Combine(cDirectoryNameFlashElsaFen, cDirectoryNameBpFirmware), cFilenameBpFirmware);
            // The firmware file is taken from the freshly installed flash copy, not from the USB
            // disk.
            if (false == File.Exists(Filename))
            {
                return string.Format(cUpdateStatusFormatFailExtended, tmdCommonText.UpdateItemBp, tmdCommonText.UpdateBpFailHexFileAvailable);
            }

            // close the BP port before the bootloader takes it over
            Program.FMainForm.BpControl.Close();

            // The BP control's port is closed just before this, so BpUpdate can use the same port
            // name. Every return inside the try runs the finally block. That block leaves the
            // bootloader, reopens the port and waits for the module, whatever the outcome.
            BpUp = new BpUpdate(new ProgressEventHandler(DoOnProgressUpdate), Program.FMainForm.BpControl.PortName);
            try
            {
                // load the .hex file
                if (BpUp.LoadHexFile(Filename))
                {
                    // attempt ot move to bootloader mode using TangoBP firmware
                    if (!BpUp.IsInBootloaderMode())
                    {
                        // if we fail to enter bootloader mode one time give it another chance
                        if (!BpUp.EnterBootloader())
                        {
                            // A second entry attempt is made only when the first returned false.
                            BpUp.EnterBootloader();
                        }

                        // Bootloader mode is queried at most twice. If neither query sees it, the
                        // method returns the bootloader-start failure.
                        if (!BpUp.IsInBootloaderMode() && !BpUp.IsInBootloaderMode())
                        {
                            return string.Format(cUpdateStatusFormatFailExtended, tmdCommonText.UpdateItemBp, tmdCommonText.UpdateBpFailBootloaderStart);
                        }
                    }

                    // UpdateFirmware returning false falls through to the basic failure text
                    // below.
                    if (BpUp.UpdateFirmware())
                    {
                        return string.Format(cUpdateStatusFormatSuccess, tmdCommonText.UpdateItemBp);
                    }
                }
                else
                {
                    // A hex file that cannot be loaded skips the bootloader entirely and returns
                    // its own failure text.
                    return string.Format(cUpdateStatusFormatFailExtended, tmdCommonText.UpdateItemBp, tmdCommonText.UpdateBpFailLoadingHexFile);
                }

                return string.Format(cUpdateStatusFormatFailBasic, tmdCommonText.UpdateItemBp);
            }
            finally
            {
                // Leaving bootloader mode is retried once when the first call returns false. The
                // updater is then disposed before the port is reopened.
                if (BpUp != null)
                {
                    if (!BpUp.LeaveBootloadMode())
                    {
                        BpUp.LeaveBootloadMode();
                    }
                    BpUp.Dispose();
                    BpUp = null;
                }

                // reopen regardless of errors
                Program.FMainForm.BpControl.Open();

                // ignore port glitches until normal running
                const uint MaxTimeForReset = 5000;
                // MaxTimeForReset of 5000 split into ResetActionTimeSlice steps of 500 gives ten
                // steps, matching the progress MaxValue of 10. The wait loop below spins without
                // sleeping, so it holds the calling thread for the whole period.
                const uint ResetActionTimeSlice = 500;
                smiTickCountTimer ResetTimer = new smiTickCountTimer(MaxTimeForReset);
                smiTickCountTimer ResetSliceTimer = new smiTickCountTimer(ResetActionTimeSlice);

                // bar based on percent of total time.
                ProgressEventArgs Progress = new ProgressEventArgs(0, 10, ProgressResults.Initialize);
                // This text stays on the Progress object and is shown for every later report from
                // this method, including the firmware-read loop.
                Progress.Text = tmdCommonText.ProgressWaitForBPRestart;

                // wait for power cycle
                while (false == ResetTimer.IsExpired())
                {
                    // One progress step per slice, so the bar advances roughly one tenth per
                    // slice.
                    if (ResetSliceTimer.IsExpired())
                    {
                        ResetSliceTimer.Restart();
                        Progress.CurrentValue++;
                        DoOnProgressUpdate(null, Progress);
                    }
                }

                // refresh ports just in case
                Program.FMainForm.BpControl.ResetBpComms();

                // clear any leftover command complete
                Program.FMainForm.BpControl.IsForegroundCommandComplete = false;

                // now tell main form to read the firmware up to N times and
                // continue until read or timeout
                Program.FMainForm.StartGetBpFirmwareVersion();
                // The firmware-read window of 10050 split into CommandTimeout slices of 1000 gives
                // about ten steps, again matching MaxValue 10.
                const uint MaxTimeForResult = 10050;
                const uint CommandTimeout = 1000;

                // clear version (for use in the loop), and reset both timers
                Program.FMainForm.BpControl.ClearFirmwareVersion();

                // Both timers restart with the new periods and the bar returns to zero. The
                // firmware version was cleared just before this, so any non-empty version seen
                // below is a fresh reply.
                ResetTimer.Restart(MaxTimeForResult);
                ResetSliceTimer.Restart(CommandTimeout);
                Progress.CurrentValue = 0;
                bool NeedResend = false;

                // loop attempting to read firmware for a few seconds after power cycle is complete.
                while (false == ResetTimer.IsExpired())
                {
                    // check for the item we're waiting to be read.
                    if (string.Empty != Program.FMainForm.BpControl.FirmwareVersion)
                    {
                        // A non-empty version ends the wait early and fills the bar.
                        Progress.CurrentValue = Progress.MaxValue;
                        DoOnProgressUpdate(null, Progress);

                        break;
                    }

                    // resend if we didn't finish it.
                    if (ResetSliceTimer.IsExpired())
                    {
                        if (false == Program.FMainForm.BpControl.IsForegroundCommandComplete)
                        {
                            // When the foreground command has not completed by the end of a slice,
                            // NeedResend is cleared. That sends this slice down the full
                            // reset-and-restart path below.
                            NeedResend = false;
                        }

                        Progress.CurrentValue++;
                        DoOnProgressUpdate(null, Progress);

                        if (NeedResend)
                        {
                            // The continue path runs only on a slice that follows a restart whose
                            // command completed. It re-requests with false and then arms the
                            // restart path for the next slice.
                            Program.FMainForm.ContinueGetBpFirmwareVersion(false);
                            Program.FMainForm.BpControl.IsForegroundCommandComplete = false;
                            NeedResend = false;
                        }
                        else
                        {
                            // The restart path resets the BP communications, clears the completion
                            // flag and starts a new firmware-version request. It then marks the
                            // next slice for the continue path.
                            Program.FMainForm.BpControl.ResetBpComms();
                            Program.FMainForm.BpControl.IsForegroundCommandComplete = false;
                            Program.FMainForm.StartGetBpFirmwareVersion();
                            NeedResend = true;
                        }

                        // start a new time for the update command
                        ResetSliceTimer.Restart();
                    }
                }

                // Runs on every exit from the method, success or failure. If no version arrived
                // within the window, ContinueGetBpFirmwareVersion is called once more with true.
                if (string.IsNullOrEmpty(Program.FMainForm.BpControl.FirmwareVersion))
                {
                    Program.FMainForm.ContinueGetBpFirmwareVersion(true);
                }
            }
        }
        #endregion private methods

        #region public properties

        /// <summary>
        /// need to restart after we finish updating (only if we updated the ui itself
        /// </summary>
        /// <returns></returns>
        public static bool NeedRestart
        {
            // True only after a successful UI folder swap in the last UpdateUi run.
            get { return FNeedRestart; }
        }

        /// <summary>
        /// The five NeedUpdate flags are set by VerifyUpdatePrecondition and read by Update to
        /// choose its steps.
        /// </summary>
        public static bool NeedUpdateBp
        {
            get { return FNeedUpdateBp; }
        }

        public static bool NeedUpdateIFNotes
        {
            get { return FNeedUpdateIFNotes; }
        }

        public static bool NeedUpdateStatusMessages
        {
            get { return FNeedUpdateStatusMessages; }
        }

        public static bool NeedUpdateTutorials
        {
            get { return FNeedUpdateTutorials; }
        }

        public static bool NeedUpdateUi
        {
            get { return FNeedUpdateUi; }
        }

        /// <summary>
        /// Last percentage computed by DoOnProgressUpdate.
        /// </summary>
        public static int Progress
        {
            get { return FProgress; }
        }

        public static string ProgressText
        {
            get { return FProgressText; }
        }

        /// <summary>
        /// Stored and returned as set; nothing shown here reads it internally.
        /// </summary>
        public static MethodInvoker UpdateProgress
        {
            get { return FUpdateProgress; }
            set { FUpdateProgress = value; }
        }
       

        /// <summary>
        /// Size of the decompression buffer and the largest single read request in
        /// CopyUpdateDirectory.
        /// </summary>
        private static readonly int cBufferSize = 2048;

        // name of update info file in each update folder
        private static readonly string cUpdateInfoFileName = "Tango.udt"; 


        // title file included in many updated folders
        public static readonly string cTitleFilename = "Setup.ttl";

        // flash root-anchored folders
        public static readonly string cDirectoryNameUsb = "\\USB HD";
        /// <summary>
        /// These flash paths are rooted at the device root with no drive letter. For example,
        /// cDirectoryNameProgramExe resolves to "\FlashDisk\ElsaFen\TangoUI".
        /// </summary>
        public static readonly string cDirectoryNameFlash = "\\FlashDisk";
        public static readonly string cDirectoryNameProgramBackup = cDirectoryNameFlash + "\\MDPrevious";
        public static readonly string cDirectoryNameFlashElsaFen = cDirectoryNameFlash + "\\ElsaFen";
        public static readonly string cDirectoryNameProgramExe = cDirectoryNameFlashElsaFen + "\\TangoUI";
        
        // usb-disk relative folders
        public static readonly string cUpdateDirectoryName = cDirectoryNameUsb + "\\ElsaFen";

        /// <summary>
        /// The trailing backslash lets the names below be joined by plain concatenation, giving
        /// paths such as "\USB HD\ElsaFen\Tutorials".
        /// </summary>
        public static readonly string cUpdateDirectoryPath = cUpdateDirectoryName + "\\";

        // UI Update
        public static readonly string cDirectoryNameUserInterface = "a8280";

        /// <summary>
        /// UpdateUi expects the new exe, under the running exe's file name, directly inside this
        /// folder.
        /// </summary>
        public static readonly string cUpdateDirectoryNameUserInterface = cUpdateDirectoryPath + cDirectoryNameUserInterface;

        // BP firmware update folder (NEW IF UPDATE METHOD)
        public static readonly string cDirectoryNameBpFirmware = "b8280";

        /// <summary>
        /// The firmware file path built from these names is what VerifyUpdatePrecondition requires
        /// before it sets FNeedUpdateBp.
        /// </summary>
        public static readonly string cUpdateDirectoryNameBpFirmware = cUpdateDirectoryPath + cDirectoryNameBpFirmware;

        public static readonly string cUpdateDirectoryPathBpFirmware = cUpdateDirectoryNameBpFirmware + "\\";

        public static readonly string cFilenameBpFirmware = "234.567";

        /// <summary>
        /// This USB copy is only tested for existence. UpdateBp flashes the copy installed under
        /// cDirectoryNameFlashElsaFen.
        /// </summary>
        public static readonly string cUpdateFilenameBpFirmware = cUpdateDirectoryPathBpFirmware + cFilenameBpFirmware;

        // Tutorial Update
        public static readonly string cDirectoryNameTutorials = "Tutorials";

        /// <summary>
        /// The three support folders use the same name on the USB disk and on flash.
        /// </summary>
        public static readonly string cUpdateDirectoryNameTutorials = cUpdateDirectoryPath + cDirectoryNameTutorials;

        // InterfaceNote Update
        public static readonly string cDirectoryNameInterfaceNotes = "IFNotes";

        public static readonly string cUpdateDirectoryNameInterfaceNotes = cUpdateDirectoryPath + cDirectoryNameInterfaceNotes;

        // StatusMessages Update
        public static readonly string cDirectoryNameStatusMessages = "StatusMessages";

        public static readonly string cUpdateDirectoryNameStatusMessages = cUpdateDirectoryPath + cDirectoryNameStatusMessages;

        /// <summary>
        /// Formatted with the update type alone. The extended failure format below also takes a
        /// reason text, and the basic one takes only the item.
        /// </summary>
        public static string cUpdateStatusFormatSuccess = tmdCommonText.UpdateResultCompleteFormat;

        public static string cUpdateStatusFormatFailBasic = tmdCommonText.UpdateResultFailedBasicFormat;

        public static string cUpdateStatusFormatFailExtended = tmdCommonText.UpdateResultFailedExtendedFormat;

        /// <summary>
        /// All false until VerifyUpdatePrecondition runs, and reset at its start on every call.
        /// </summary>
        private static bool FNeedUpdateUi = false;
        private static bool FNeedUpdateBp = false;
        private static bool FNeedUpdateTutorials = false;
        private static bool FNeedUpdateIFNotes = false;
        private static bool FNeedUpdateStatusMessages = false;
        #endregion public properties

        #region public methods

        /// <summary>
        /// update proc, typically called on a mouse down command to actually perform the update.
        /// </summary>
        public static void Update(UserMessage aUserMessage)
        {
            // Steps run in the fixed order UI, BP, Tutorials, IF Notes, status messages. Each step
            // returns failure text instead of throwing, so one failed step does not stop the later
            // ones. Their texts are appended to this opening text.
            string ReturnMessage = tmdCommonText.TitleUpdateCompleteStatusN;
            // A message of another type leaves FUserMessage as it was from any earlier call.
            if (aUserMessage is UserMessageMenuStatus)
            {
                FUserMessage = aUserMessage as UserMessageMenuStatus;
            }


            if (FNeedUpdateUi)
            {
                ReturnMessage += UpdateUi();
            }

            if (FNeedUpdateBp)
            {
                ReturnMessage += UpdateBp();
            }

            if (FNeedUpdateTutorials)
            {
                ReturnMessage += UpdateTutorials();
            }

            if (FNeedUpdateIFNotes)
            {
                ReturnMessage += UpdateIFNotes();
            }

            if (FNeedUpdateStatusMessages)
            {
                ReturnMessage += UpdateStatusMessages();
            }


            // The combined result replaces the message text, and a resize is forced because its
            // length varies with the steps that ran.
            aUserMessage.FMessage = ReturnMessage;
            aUserMessage.ForceTextResize = true;
        }

        private static void DoOnProgressUpdate(object sender, ProgressEventArgs e)
        {
            // Integer percentage, so 3 of 8 gives 37. MaxValue must be non-zero, or the division
            // throws DivideByZeroException.
            FProgress = (((e.CurrentValue * 100) / e.MaxValue));
            // With no text, an "x of y" count is shown instead, for example 3 and 8.
            if ((null != e.Text) && (string.Empty != e.Text))
            {
                FProgressText = e.Text;
            }
            else
            {
                // default to an x of y indication for the show
                FProgressText = string.Format(tmdCommonText.ProgressGeneralXOfXFormat, e.CurrentValue, e.MaxValue);
            }
            
            // Progress reaches the screen only through the status message captured by Update.
            if( null !=  FUserMessage)
            {
                FUserMessage.SetProgressPercent(FProgress);
                FUserMessage.SetProgressMessage(FProgressText);
            }
        }

        /// <summary>
        /// checks for a specific update folder on the usb disk
        /// </summary>
        /// <param name="aDirectoryName"></param>
        /// <returns></returns>
        private static bool CheckUpdatePrecondition(string aDirectoryName)
        {
            // a valid update precondition is as follows:
            // 1) It has a directory of this name in the update folder
            // 2) It has a valid udt file in this directory

            string UpdateDirectoryName = Path.Combine(cUpdateDirectoryPath, aDirectoryName);
            // A step qualifies when its folder exists under the USB update path and contains the
            // update info file. The file is not parsed here.
            if (!Directory.Exists(UpdateDirectoryName))
            {
                return false;
            }

            // make sure there's a udt in there
            string UpdateFullFilename = Path.Combine(UpdateDirectoryName, cUpdateInfoFileName);
            if (!File.Exists(UpdateFullFilename))
            {
                return false;
            }

            return true;
        }

        public static bool VerifyUpdatePrecondition(ref bool aIsUsbPresent)
        {
            // All flags are cleared first, so the early returns below leave every step disabled
            // and no flag from an earlier check survives.
            FNeedUpdateUi = false;
            FNeedUpdateBp = false;
            FNeedUpdateTutorials = false;
            FNeedUpdateIFNotes = false;
            FNeedUpdateStatusMessages = false;

            // No USB root: aIsUsbPresent is false and nothing qualifies.
            if (false == Directory.Exists(cDirectoryNameUsb))
            {
                aIsUsbPresent = false;
                return false;
            }

            aIsUsbPresent = true;

            // With the USB root present but no update folder, aIsUsbPresent stays true and the
            // method still returns false.
            if (false == Directory.Exists(cUpdateDirectoryName))
            {
                // we have usb but don't have valid update content
                return false;
            }

            FNeedUpdateUi = CheckUpdatePrecondition(cDirectoryNameUserInterface);

            // The BP step also needs the firmware file itself inside its update folder.
            if (true == CheckUpdatePrecondition(cDirectoryNameBpFirmware))
            {
                FNeedUpdateBp = File.Exists(cUpdateFilenameBpFirmware);
            }
            FNeedUpdateTutorials = CheckUpdatePrecondition(cDirectoryNameTutorials);
                FNeedUpdateIFNotes = CheckUpdatePrecondition(cDirectoryNameInterfaceNotes);




                // The overall result is true when at least one of the five steps qualifies.
                FNeedUpdateStatusMessages = CheckUpdatePrecondition(cDirectoryNameStatusMessages);

            // return true if we have the precondition on any one item we need to update.
            return (FNeedUpdateUi || FNeedUpdateBp || FNeedUpdateTutorials || FNeedUpdateIFNotes || FNeedUpdateStatusMessages);
        }

        #endregion public methods
    }
}
