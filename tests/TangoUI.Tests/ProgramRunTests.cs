/*
 * Runs the built TangoUI.exe under mono as a separate process and drives it from outside. Three
 * socat processes each join a program-side port name in a temporary run folder to a far end the
 * test uses. Keys are appended to the file named by TANGO_KEYS, and a background thread collects
 * everything the program writes to the stress port. The constructor sets the stored settings aside
 * and waits for the links, and Dispose stops the program and socat and restores the settings.
 * Start must come before Press or SendToProgram.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TangoUI.Tests
{
    /// <summary>
    /// The whole program as ./start runs it: its serial ports linked to pseudo-terminals, keys from
    /// the key file, started in demo mode.
    /// </summary>
    [Collection("device files")]
    public class ProgramRunTests : IDisposable
    {
        private const string cResults = "/FlashDisk/ElsaFen/Results";
        private static readonly string[] cSettings = { "/FlashDisk/ElsaFen/TangoUI.TangoMdSettingsStore.smi", "/FlashDisk/ElsaFen/TangoUI.TangoMdSettingsStore.smi.bak" };
        /// <summary>
        /// A fresh folder for each test object, so runs never share links or key files.
        /// </summary>
        private readonly string FRun = Path.Combine(Path.GetTempPath(), "run" + Guid.NewGuid().ToString("N"));
        private readonly Process[] FSocat = new Process[3];
        private Process FProgram;
        private readonly StringBuilder FStressOutput = new StringBuilder();

        public ProgramRunTests()
        {
            Directory.CreateDirectory(FRun);
            // The program starts on its factory settings.
            UpdateTests.SetAside(cSettings);
            // Each pair is the program-side name, then the test-side name, so COM1's far end is
            // "stress".
            string[] lPairs = { "COM1 stress", "COM2 spo2", "COM3 bp" };
            for (int i = 0; i < lPairs.Length; i++)
            {
                string[] lNames = lPairs[i].Split(' ');
                // Joins two raw pseudo-terminals without echo, each linked into the run folder
                // under its name.
                FSocat[i] = Process.Start(new ProcessStartInfo("socat", string.Format(
                    "pty,raw,echo=0,link={0}/{1} pty,raw,echo=0,link={0}/{2}", FRun, lNames[0], lNames[1])) { UseShellExecute = false });
            }
            // socat makes the links after it starts, so the test waits up to 5 seconds for all
            // three.
            Assert.True(WaitFor(() => File.Exists(FRun + "/COM1") && File.Exists(FRun + "/COM2") && File.Exists(FRun + "/COM3"), 5));
        }

        public void Dispose()
        {
            // A program that has already exited is not killed again, since Kill on an exited
            // process throws.
            if (FProgram != null && !FProgram.HasExited)
            {
                FProgram.Kill();
                FProgram.WaitForExit();
            }
            foreach (Process lSocat in FSocat)
            {
                lSocat.Kill();
                lSocat.WaitForExit();
            }
            Directory.Delete(FRun, true);
            UpdateTests.Remove(cSettings);
        }

        internal static bool WaitFor(Func<bool> aCondition, int aSeconds)
        {
            DateTime lEnd = DateTime.Now.AddSeconds(aSeconds);
            // Polls every 100 ms and checks once more at the end, so a condition met at the
            // deadline still counts.
            while (!aCondition() && DateTime.Now < lEnd)
            {
                Thread.Sleep(100);
            }
            return aCondition();
        }

        private string StressOutput()
        {
            // Shares the lock with the reader thread that appends, so a string is never taken
            // mid-append.
            lock (FStressOutput) return FStressOutput.ToString();
        }

        private static int ReadingFileCount()
        {
            // Gives 0 before the results folder exists, which is before the first reading is
            // saved.
            return Directory.Exists(cResults) ? Directory.GetFiles(cResults, "*.SBP").Length : 0;
        }

        private void Start(string aKeys)
        {
            File.WriteAllText(FRun + "/keys", aKeys);
            // The executable is taken from the test run's own base directory.
            ProcessStartInfo lInfo = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TangoUI.exe"));
            lInfo.UseShellExecute = false;
            // The program starts in the run folder, where the port links and the keys file live.
            lInfo.WorkingDirectory = FRun;
            lInfo.EnvironmentVariables["TANGO_KEYS"] = FRun + "/keys";
            // MONO_IOMAP=all lets mono ignore case and accept backslash paths on this file system.
            lInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            FProgram = Process.Start(lInfo);
            // Shared for read and write so SendToProgram can open the same far end while this
            // reader stays open.
            FileStream lStress = new FileStream(FRun + "/stress", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Thread lReader = new Thread(delegate()
            {
                byte[] lBuffer = new byte[256];
                int lCount;
                try
                {
                    // Read returns 0 at end of data. An IOException when the link goes away ends
                    // the thread quietly.
                    while ((lCount = lStress.Read(lBuffer, 0, lBuffer.Length)) > 0)
                    {
                        lock (FStressOutput) FStressOutput.Append(Encoding.ASCII.GetString(lBuffer, 0, lCount));
                    }
                }
                catch (IOException)
                {
                }
            });
            // A background thread blocked in Read does not keep the test process alive.
            lReader.IsBackground = true;
            lReader.Start();
            // The program greets the stress system until it answers.
            Assert.True(WaitFor(() => StressOutput().Contains("INITR"), 90));
        }

        private void Press(string aKeys)
        {
            File.AppendAllText(FRun + "/keys", aKeys);
        }

        private void SendToProgram(string aText)
        {
            using (FileStream lStress = new FileStream(FRun + "/stress", FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                // ASCII gives one byte per character, so aText.Length is the byte count.
                lStress.Write(Encoding.ASCII.GetBytes(aText), 0, aText.Length);
            }
        }

        [Fact]
        public void DemoReadingStartedByTheStressSystemIsSavedAndAnswered()
        {
            // Every test starts with the same key sequence, which the program reads from the keys
            // file.
            Start("10\n11\n10\n12\n10\n00\n");
            int lFilesBefore = ReadingFileCount();

            // STRT from the stress side starts a reading.
            SendToProgram("STRT\n\r");

            // A reading counts as saved once the number of .SBP files grows, which may take up to
            // 120 seconds.
            Assert.True(WaitFor(() => ReadingFileCount() > lFilesBefore, 120));
            // The reading goes to the stress system as its values.
            Assert.True(WaitFor(() => Regex.IsMatch(StressOutput(), "0000T\n\r0[0-9]{3}[1-9]\n\r0[0-9]{4}\n\r0[0-9]{4}\n\r"), 20), StressOutput());
            // The program must still be running after the reading is sent.
            Assert.False(FProgram.HasExited);
        }

        [Fact]
        public void StartStopDuringAReadingAbortsIt()
        {
            Start("10\n11\n10\n12\n10\n00\n");
            SendToProgram("STRT\n\r");
            // The cuff inflates.
            Assert.True(WaitFor(delegate
            {
                // CUFF is sent every 500 ms until the answer "C:" shows a pressure whose last
                // digit is not zero.
                SendToProgram("CUFF\n\r");
                Thread.Sleep(500);
                return Regex.IsMatch(StressOutput(), "C:0[0-9]{2}[1-9]");
            }, 30), StressOutput());
            // Only output after this point is checked for a reading.
            int lSent = StressOutput().Length;

            // The key press this test uses to stop a running reading.
            Press("02\n00\n");

            // No reading follows: at most the stopped one, without values.
            Thread.Sleep(40000);
            // After 40 seconds the program must still run, and no line with values follows a 0000T
            // line.
            Assert.False(FProgram.HasExited);
            Assert.DoesNotMatch("0000T\n\r0[0-9]{3}[1-9]", StressOutput().Substring(lSent));
        }

        [Fact]
        public void SleepStopsTheStressSystemGreetingAndAKeyWakesTheUnit()
        {
            Start("10\n11\n10\n12\n10\n00\n");
            // The sleep command goes to the program, with 3 seconds for it to take effect.
            SendToProgram("Sleep! 1\n\r");
            Thread.Sleep(3000);
            int lAsleep = StressOutput().Length;

            // Awake, the program greets the stress system every 5 s; asleep it is silent.
            Thread.Sleep(12000);
            // Twelve seconds covers two 5-second greeting periods, so an unchanged length shows
            // the greeting stopped.
            Assert.Equal(lAsleep, StressOutput().Length);

            Press("04\n00\n");
            // A key press must bring the greeting back within 15 seconds.
            Assert.True(WaitFor(() => StressOutput().Substring(lAsleep).Contains("INITR"), 15));
        }
    }
}
