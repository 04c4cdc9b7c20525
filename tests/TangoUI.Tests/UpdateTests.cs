/*
 * Tests build update folders on the USB path, run tmdUpdate's precondition check and Update, and
 * check the files left in flash. SetAside and Remove, also used by other test classes, move
 * existing device paths to ".kept" and back, so a test works on empty paths and leaves the disk as
 * it found it. VerifyUpdatePrecondition must run first: it sets the NeedUpdate flags that Update
 * then acts on.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace TangoUI.Tests
{
    [Collection("device files")]
    public class UpdateTests
    {
        // A component folder on the stick: each file gzip'd under its own name, Tango.udt listing
        // the unpacked sizes in hex ("z<name>=<size>") and the version ("v<version>").
        internal static void MakeUpdateSet(string aDirectory, string aVersion, params string[] aNamesAndTexts)
        {
            Directory.CreateDirectory(aDirectory);
            StringBuilder lUdt = new StringBuilder("v" + aVersion + "\r\n");
            // Arguments come in name and text pairs.
            for (int i = 0; i < aNamesAndTexts.Length; i += 2)
            {
                byte[] lData = Encoding.ASCII.GetBytes(aNamesAndTexts[i + 1]);
                // Disposing the GZipStream also closes the file stream it wraps, so each file is
                // complete before the list is written.
                using (GZipStream lZip = new GZipStream(File.Create(Path.Combine(aDirectory, aNamesAndTexts[i])), CompressionMode.Compress))
                {
                    lZip.Write(lData, 0, lData.Length);
                }
                // The size is the unpacked length in hex; "Text 1 2 0 0 Hi" is 15 characters and
                // is listed as "zPage1.Pge=F".
                lUdt.AppendFormat("z{0}={1:X}\r\n", aNamesAndTexts[i], lData.Length);
            }
            File.WriteAllText(Path.Combine(aDirectory, "Tango.udt"), lUdt.ToString());
        }

        // Sets aside what a program run left on the device paths a test uses; Remove gives it back.
        internal static void SetAside(params string[] aPaths)
        {
            foreach (string lPath in aPaths)
            {
                if (Directory.Exists(lPath)) Directory.Move(lPath, lPath + ".kept");
                if (File.Exists(lPath)) File.Move(lPath, lPath + ".kept");
            }
        }

        // Deletes what a test made on the device folders, and parents it leaves empty.
        internal static void Remove(params string[] aPaths)
        {
            foreach (string lPath in aPaths)
            {
                if (Directory.Exists(lPath)) Directory.Delete(lPath, true);
                // The path is cleared before anything is moved back from ".kept".
                File.Delete(lPath);
                if (Directory.Exists(lPath + ".kept")) Directory.Move(lPath + ".kept", lPath);
                if (File.Exists(lPath + ".kept")) File.Move(lPath + ".kept", lPath);
                // The walk up deletes each parent only while it exists and is empty, and stops
                // below the root; removing "/USB HD/ElsaFen" also deletes "/USB HD" if nothing
                // else is in it.
                for (DirectoryInfo lParent = new DirectoryInfo(lPath).Parent; lParent.Parent != null && lParent.Exists && lParent.GetFileSystemInfos().Length == 0; lParent = lParent.Parent)
                {
                    lParent.Delete();
                }
            }
        }

        [Fact]
        public void UpdateFromUsbUnpacksANewerFolderIntoFlash()
        {
            // Names keep their case in Tango.udt: the device's disk ignores case, this one does not.
            string lTarget = "/FlashDisk/ElsaFen/Tutorials";
            SetAside("/USB HD/ElsaFen", lTarget);
            try
            {
                Directory.CreateDirectory(lTarget);
                File.WriteAllText(lTarget + "/Setup.ttl", "VERSION 1.2\r\n");
                File.WriteAllText(lTarget + "/Old.Pge", "old");
                MakeUpdateSet("/USB HD/ElsaFen/Tutorials", "1.10", "Setup.ttl", "VERSION 1.10\r\nCuff=Cuff\r\n");
                MakeUpdateSet("/USB HD/ElsaFen/Tutorials/Cuff", "1.10", "Page1.Pge", "Text 1 2 0 0 Hi");

                bool lIsUsbPresent = false;
                // The precondition check reports through the ref argument whether the USB stick is
                // present.
                Assert.True(tmdUpdate.VerifyUpdatePrecondition(ref lIsUsbPresent));
                // Only tutorials need an update, and version 1.10 counts as newer than 1.2, so
                // versions are compared part by part and not as decimals.
                Assert.True(lIsUsbPresent && tmdUpdate.NeedUpdateTutorials && !tmdUpdate.NeedUpdateUi && !tmdUpdate.NeedUpdateIFNotes);
                UserMessage lMessage = new UserMessage(string.Empty);
                tmdUpdate.Update(lMessage);

                Assert.Equal(tmdCommonText.TitleUpdateCompleteStatusN + string.Format(tmdUpdate.cUpdateStatusFormatSuccess, "Tutorials"), lMessage.FMessage);
                Assert.Equal("VERSION 1.10\r\nCuff=Cuff\r\n", File.ReadAllText(lTarget + "/Setup.ttl"));
                Assert.Equal("Text 1 2 0 0 Hi", File.ReadAllText(lTarget + "/Cuff/Page1.Pge"));
                // Files missing from the update set are gone afterwards, and no Tango.udt list is
                // copied into flash.
                Assert.False(File.Exists(lTarget + "/Old.Pge") || File.Exists(lTarget + "/Tango.udt") || File.Exists(lTarget + "/Cuff/Tango.udt"));
            }
            finally
            {
                // Cleanup also covers a "Backup" folder beside the target that the update run may
                // leave.
                Remove("/USB HD/ElsaFen", lTarget, lTarget + "Backup");
            }
        }

        // The program's folder "TangoUI" sits beside the running program's; CodeBase is a file URI here.
        [Fact]
        public void UiUpdateReplacesTheProgramFolderAndKeepsTheOldOne()
        {
            // The program folder is found from the test assembly's location, one level up and then
            // into "TangoUI".
            string lProgramDir = Path.GetFullPath(Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath) + "/../TangoUI");
            SetAside("/USB HD/ElsaFen", lProgramDir, "/FlashDisk/MDPrevious");
            try
            {
                // Setting the running version to 1.2 makes the 1.3 set on the stick newer.
                Program.SetApplicationVersion(new Version(1, 2));
                Directory.CreateDirectory(lProgramDir);
                File.WriteAllText(Path.Combine(lProgramDir, "TangoUI.exe"), "old");
                MakeUpdateSet("/USB HD/ElsaFen/a8280", "1.3", "TangoUI.exe", "new");

                bool lIsUsbPresent = false;
                Assert.True(tmdUpdate.VerifyUpdatePrecondition(ref lIsUsbPresent) && tmdUpdate.NeedUpdateUi);
                tmdUpdate.Update(new UserMessage(string.Empty));

                Assert.True(tmdUpdate.NeedRestart);
                Assert.Equal("new", File.ReadAllText(Path.Combine(lProgramDir, "TangoUI.exe")));
                // The replaced program is kept under /FlashDisk/MDPrevious, and NeedRestart is
                // raised after a program update.
                Assert.Equal("old", File.ReadAllText("/FlashDisk/MDPrevious/TangoUI.exe"));
            }
            finally
            {
                Remove("/USB HD/ElsaFen", lProgramDir, lProgramDir + "Backup", "/FlashDisk/MDPrevious");
            }
        }
    }
}
