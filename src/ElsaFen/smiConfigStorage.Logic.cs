namespace ElsaFen
{
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;



    /// <summary>
    /// Saves and loads configuration objects as XML files through XmlSerializer. It can also keep a
    /// ".bak" copy beside each file.
    /// </summary>
    public class smiConfigStore
    {

        /// <summary>
        /// A common function to get the EXE path from the assembly
        /// </summary>
        public static string GetExePath()
        {
            // CodeBase is a path on the device. On desktop .NET it is a file URI instead, which
            // this code does not strip.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
        }

        /// <summary>
        /// Make sure that we can write to the specified file name
        /// </summary>
        private static bool MakeFilenameUsable(string aFilename)
        {
            try
            {
                File.Delete(aFilename);
                return true;
            }
            catch
            {
                // do nothing because we have an "aggressive" backup plan.
            }

            // zero through 9 at the end of the name.
            int wCount;

            try
            {
                for (wCount = 0; wCount < 10; wCount++)
                {
                    // The suffix goes after the extension, for example "a.smi3". Once all ten
                    // names exist, the loop falls through to the "_del" rename.
                    string newFilename = @"\Temp\" + Path.GetFileName(aFilename) + wCount;

                    if (!File.Exists(newFilename))
                    {
                        File.Move(aFilename, newFilename);
                        return true;
                    }
                }
            }
            catch
            {
                // do nothing because we have an "aggressive" backup plan.
            }

            try
            {
                File.Move(aFilename, aFilename + "_del");
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns false instead of throwing on serialization, IO or security failures.
        /// FileMode.Create truncates the existing file first, so a failed serialize can leave a
        /// partial file.
        /// </summary>
        private static bool WriteObjectToFile<T>(T aConfigObject, string aFilename)
        {
            bool retval = false;

            try
            {
                using (FileStream stream = new FileStream(aFilename, FileMode.Create))
                {
                    if (stream != null)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        if (serializer != null)
                        {
                            using (XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.Unicode))
                            {
                                if (writer != null)
                                {
                                    try
                                    {
                                        serializer.Serialize(writer, aConfigObject);
                                        retval = true;
                                    }
                                    catch (System.InvalidOperationException)
                                    { }
                                }
                            }
                        }

                        serializer = null;
                    }
                }
            }
            catch (System.Exception xception)
            {
                if ((xception is System.IO.IOException) || (xception is System.Security.SecurityException))
                {
                    return retval;
                }
            }

            return retval;
        }

        /// <summary>
        /// Leaves aConfigObject unchanged unless deserialization succeeds. Returns false for a
        /// missing file.
        /// </summary>
        private static bool ReadObjectFromFile<T>(ref T aConfigObject, string aFilename)
        {
            bool retval = false;

            // if the file doesn't exist, then we won't check futher
            if (!File.Exists(aFilename))
                return false;

            try
            {
                using (FileStream stream = new FileStream(aFilename, FileMode.Open, FileAccess.Read))
                {
                    if (stream != null)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        if (serializer != null)
                        {
                            using (XmlTextReader xmlReader = new XmlTextReader(stream))
                            {
                                if (xmlReader != null)
                                {
                                    // Rejects files that contain a DTD, so entity declarations are
                                    // never expanded.
                                    xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                                    try
                                    {
                                        aConfigObject = (T)serializer.Deserialize(xmlReader);
                                        retval = true;
                                    }
                                    catch (System.InvalidOperationException)
                                    {
                                    }
                                }
                            }
                        }

                        serializer = null;
                    }
                }
            }
            catch (System.Exception xception)
            {
                if ((xception is System.IO.IOException) || (xception is System.Security.SecurityException))
                {
                    return retval;
                }
            }

            return retval;
        }

        /// <summary>
        /// With no filename given, the name is the object's full runtime type name plus ".smi", in
        /// aDirectoryName or the EXE folder. A given filename is prefixed with aDirectoryName only
        /// when that is non-empty. GetType is used, so a null object throws here.
        /// </summary>
        private static string GetConfigurationFilename<T>(T aConfigObject, string aDirectoryName, string aFilename)
        {
            if (string.IsNullOrEmpty(aFilename))
            {
                if (string.IsNullOrEmpty(aDirectoryName))
                {
                    aDirectoryName = GetExePath();
                }

                aFilename = string.Format(@"{0}\{1}.smi", aDirectoryName, aConfigObject.GetType());
            }
            else
            {
                if (!string.IsNullOrEmpty(aDirectoryName))
                {
                    aFilename = aDirectoryName + @"\" + aFilename;
                }
            }

            return aFilename;
        }


        /// <summary>
        /// Append the backup extension to the file name.
        /// </summary>
        private static string GetConfigurationBackupFilename(string aFilename)
        {
            return string.Format("{0}{1}", aFilename, @".bak");
        }





        #region Public Static functions
        /// <summary>
        /// Given the object type itself, does the default or passed in source file name exist?
        /// </summary>
        public static bool DoesConfigurationFileExist<T>(T aConfigObject, string aDirectoryName, string aFilename)
        {
            aFilename = GetConfigurationFilename<T>(aConfigObject, aDirectoryName, aFilename);

            // now check it the file actually exists?
            return File.Exists(aFilename);
        }

        /// <summary>
        /// Given the object type itself, does the backup of the default or passed in source file name exist?
        /// </summary>
        public static bool DoesConfigurationBackupFileExist<T>(T aConfigObject, string aDirectoryName, string aFilename)
        {
            aFilename = GetConfigurationFilename<T>(aConfigObject, aDirectoryName, aFilename);
            aFilename = GetConfigurationBackupFilename(aFilename);

            // now check it the file actually exists?
            return File.Exists(aFilename);
        }


        /// <summary>
        /// A failed read is tried once more on the same file, which covers a transient sharing
        /// failure.
        /// </summary>
        private static bool LoadObjectFromFile<T>(ref T aObject, string aFilename)
        {
            bool retval = ReadObjectFromFile<T>(ref aObject, aFilename);

            if (!retval)
                retval = ReadObjectFromFile<T>(ref aObject, aFilename);

            return retval;
        }

        public static bool LoadConfiguration<T>(ref T aConfigObject, string aDirectoryName, string aFilename)
        {
            // get the actual configuration file name
            aFilename = GetConfigurationFilename(aConfigObject, aDirectoryName, aFilename);

            // read the main file!
            return LoadObjectFromFile<T>(ref aConfigObject, aFilename);
        }

        public static bool LoadConfigurationBackup<T>(ref T aConfigObject, string aDirectoryName, string aFilename)
        {
            // get the actual configuration file name
            aFilename = GetConfigurationFilename(aConfigObject, aDirectoryName, aFilename);

            // get the "back-up" filename
            aFilename = GetConfigurationBackupFilename(aFilename);

            // read the backup file!
            return LoadObjectFromFile<T>(ref aConfigObject, aFilename);
        }

        /// <summary>
        /// Writes the main file and, if asked, a ".bak" copy. Each write gets one retry after
        /// MakeFilenameUsable. The result is true only if every requested write succeeded.
        /// </summary>
        public static bool SaveConfiguration<T>(T aConfigObject, string aDirectoryName, string aFilename, bool aWantBackup)
        {
            bool retval = false;
            bool retvalFile = false;
            // Starts true when no backup is wanted, so it never fails the combined result.
            bool retvalBackup = !aWantBackup;

            aFilename = GetConfigurationFilename<T>(aConfigObject, aDirectoryName, aFilename);

            retvalFile = WriteObjectToFile<T>(aConfigObject, aFilename);

            // if this failed, we need to make the file writeable and try again.
            if (!retvalFile)
            {
                if (MakeFilenameUsable(aFilename))
                {
                    retvalFile = WriteObjectToFile<T>(aConfigObject, aFilename);
                }
            }

            // now do the backup file.
            if (aWantBackup)
            {
                // get the "back-up" filename
                aFilename = GetConfigurationBackupFilename(aFilename);


                retvalBackup = WriteObjectToFile<T>(aConfigObject, aFilename);

                // if this failed, we need to make the file writeable and try again.
                if (!retvalBackup)
                {
                    if (MakeFilenameUsable(aFilename))
                    {
                        retvalBackup = WriteObjectToFile<T>(aConfigObject, aFilename);
                    }
                }
            }
            // outcome for the configuration file.
            if (aWantBackup)
            {
                retval = retvalFile && retvalBackup;
            }
            else
            {
                retval = retvalFile;
            }

            return retval;
        }


        /// <summary>
        /// This simply saves the file with no backup file created.
        /// </summary>
        public static bool SaveConfiguration<T>(T aConfigObject, string aDirectoryName, string aFilename)
        {
            return SaveConfiguration<T>(aConfigObject, aDirectoryName, aFilename, false);
        }
        #endregion
    }
}
