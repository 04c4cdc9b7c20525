/*
 * Chooses the folder for persistent files: "\FlashDisk\ElsaFen" when a "\FlashDisk" folder exists,
 * creating that subfolder on first use, otherwise the root folder.
 */
using System.IO;

namespace TangoUI
{
    static class TangoPersistence
    {
        private static string FFlashDisk = "\\FlashDisk";
        private static string FPersistenceDirectory = "\\FlashDisk\\ElsaFen";

        // Persistent files live on the flash disk when there is one, otherwise in the root folder.
        public static string PersistenceDirectoryName
        {
            get
            {
                // With no flash disk, or below when the subfolder can't be created, files go to
                // the root folder.
                if(!Directory.Exists(FFlashDisk)) return "\\";

                if(!Directory.Exists(FPersistenceDirectory))
                {
                    try
                    {
                        Directory.CreateDirectory(FPersistenceDirectory);
                    }
                    catch
                    {
                        return "\\";
                    }
                }
                return FPersistenceDirectory;
            }
        }
    }
}
