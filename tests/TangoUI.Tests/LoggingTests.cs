/*
 * Checks both logs. Program.LogException appends an entry to TangoUI.Log under the device folder.
 * smiLogger writes a comma-separated file with a header line and one line per entry. The program
 * log is set aside first, and both files are removed in finally.
 */
using System.IO;
using ElsaFen;
using Xunit;

namespace TangoUI.Tests
{
    [Collection("device files")]
    public class LoggingTests
    {
        [Fact]
        public void ExceptionsGoToTangoUILogAndEventsToTheLogger()
        {
            string lLog = "/FlashDisk/ElsaFen/TangoUI.Log";
            string lMachineLog = Path.GetTempFileName();
            UpdateTests.SetAside(lLog);
            try
            {
                Directory.CreateDirectory("/FlashDisk/ElsaFen");
                Program.LogException(Program.cErrorNumberBackgroundException, "No communication link");
                string[] lLines = File.ReadAllLines(lLog);
                // An entry starts with an empty line, then a line that begins with the error
                // number (-1000 here), then the message.
                Assert.Equal(new[] { "", "-1000" }, new[] { lLines[0], lLines[1].Split(' ')[0] });
                Assert.Equal("No communication link", lLines[2]);

                // The temporary file is deleted so the logger creates the file itself and writes
                // its header.
                File.Delete(lMachineLog);
                smiLogger lLogger = new smiLogger(lMachineLog);
                byte[] lBytes = { 0x0A, 0xFF, 1 };
                // The count of 2 limits the dump to the first two bytes, each written as two hex
                // digits in brackets, so the third byte never appears.
                lLogger.LogByteArray(smiLoggerStatusLevel.Info, "RawCharsToBp -> ", 2, ref lBytes);
                lLines = File.ReadAllLines(lMachineLog);
                Assert.Equal("     Ticks,Level,Message", lLines[0]);
                Assert.EndsWith(",Info,RawCharsToBp -> [0A][FF]", lLines[1]);
            }
            finally
            {
                File.Delete(lMachineLog);
                UpdateTests.Remove(lLog);
            }
        }
    }
}
