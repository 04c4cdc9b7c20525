/*
 * Builds stress-system protocol handlers, links each one to a Sink that records every byte sent,
 * feeds it command text and compares the recorded replies. Create maps a StressSystem to its
 * protocol as the program does, and Link attaches a fresh sink. Feed and NewBp return only what
 * the handler sent since the last Take, because Take empties the sink. OnBpScreen makes a bare
 * form current only for the duration of one action. Later commands see whatever reading the
 * handler last received.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using ElsaFen.BpControl;
using Xunit;

namespace TangoUI.Tests
{
    /// <summary>
    /// Each protocol is built as LoadStressSystem builds it and sends into a recording link. The
    /// protocols act only while Program.FMainForm is the current form; a main form whose
    /// constructor never ran (no window, no hardware) stands in for it where commands are fed.
    /// </summary>
    [Collection("device files")] // with the other tests that use Program's static state
    public class StressProtocolTests
    {
        /// <summary>
        /// Each byte becomes one char of the same value, so the expected strings are written as
        /// byte values, with control codes as \x escapes.
        /// </summary>
        internal class Sink : SendBytes
        {
            public StringBuilder FText = new StringBuilder();
            public void Send(uint aOffset, uint aCount, byte[] aBytes)
            {
                // Only aCount bytes starting at aOffset are recorded, so a larger buffer adds
                // nothing.
                for (uint i = aOffset; i < aOffset + aCount; i++) FText.Append((char)aBytes[i]);
            }
            public string Take() { string s = FText.ToString(); FText.Clear(); return s; }
        }

        /// <summary>
        /// Static: each Create or Link replaces it, and Feed, NewBp and Take use the sink of the
        /// protocol linked last.
        /// </summary>
        internal static Sink FSink;

        internal static tmdProtocolBase Create(StressSystem aSystem)
        {
            StressProtocol lProtocol;
            EcgTrigger lTrigger;
            // The ECG trigger is not used by these tests.
            tmdStressProtocols.GetStressProtocolFromStressSystem(aSystem, out lProtocol, out lTrigger);
            return Link(tmdStressProtocols.CreateStressSystemHandler(lProtocol, null));
        }

        internal static tmdProtocolBase Link(tmdProtocolBase aProtocol)
        {
            FSink = new Sink();
            aProtocol.SetCommLinkToStressSystem(FSink);
            return aProtocol;
        }

        internal static string Feed(tmdProtocolBase aProtocol, string aText)
        {
            byte[] lBytes = new byte[aText.Length];
            // Only the low byte of each char is kept; the tests send ASCII and control characters
            // only.
            for (int i = 0; i < aText.Length; i++) lBytes[i] = (byte)aText[i];
            // Replies sent during this call are collected by the Take below. Replies sent later
            // from elsewhere show up only at a later Take.
            aProtocol.ProcessCharacters((uint)lBytes.Length, lBytes);
            return FSink.Take();
        }

        internal static smiBpReading Reading(int aSystolic, int aDiastolic, int aHeartRate, uint aNumber)
        {
            smiBpReading lBp = new smiBpReading();
            lBp.Systolic = aSystolic;
            lBp.Diastolic = aDiastolic;
            lBp.HeartRate = aHeartRate;
            lBp.ReadingNumber = aNumber;
            return lBp;
        }

        internal static string NewBp(tmdProtocolBase aProtocol, smiBpReading aBp)
        {
            aProtocol.SetNewBp(aBp, false);
            return FSink.Take();
        }

        internal static void SetField(object aObject, string aName, object aValue)
        {
            // The field is looked up on the runtime type only, so a private field declared in a
            // base class is not found, and SetValue then throws on the null.
            aObject.GetType().GetField(aName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(aObject, aValue);
        }

        /// <summary>
        /// Runs aAction with a bare main form as the current form, with a BP control at rest.
        /// </summary>
        internal static void OnBpScreen(Action<MainForm> aAction)
        {
            MainForm lForm = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
            GC.SuppressFinalize(lForm);
            SetField(lForm, "FBpControl", FormatterServices.GetUninitializedObject(typeof(smiBpControl)));
            Program.FMainForm = lForm;
            Program.FCurrentForm = lForm;
            try { aAction(lForm); }
            finally { Program.FMainForm = null; Program.FCurrentForm = null; }
        }

        [Fact]
        public void ElsaFenAnswersDataWithTheLastReading()
        {
            tmdProtocolBase p = Create(StressSystem.CardioSys);
            p.SendInitString();
            // The init string is INITR followed by three zero values, each line ended with \n\r.
            Assert.Equal("INITR\n\r00000\n\r00000\n\r00000\n\r", FSink.Take());
            Assert.Equal("", Feed(p, "DATA\n\r")); // no main form yet: ignored
            // A new reading is sent at once: 0000T, then systolic, diastolic and rate as five
            // digits each, so 120 becomes 00120.
            Assert.Equal("0000T\n\r00120\n\r00080\n\r00072\n\r", NewBp(p, Reading(120, 80, 72, 1)));
            OnBpScreen(f =>
            {
                // A command split over two calls is still joined: DA then TA\n\r makes DATA,
                // answered with the last reading.
                Assert.Equal("0000T\n\r00120\n\r00080\n\r00072\n\r", Feed(p, "DA") + Feed(p, "TA\n\r"));
                // A command ended by \r alone, an unknown word and DEFL with an argument all get
                // no reply.
                Assert.Equal("", Feed(p, "DATA\r") + Feed(p, "DATX\n\r") + Feed(p, "DEFL 20\r"));
            });
        }

        [Fact]
        public void BoschAndErgolineSendEachReadingInTheirFormat()
        {
            // Reading number 107 goes out as 07, followed by three-digit values.
            Assert.Equal("07,120,080,072\r", NewBp(Create(StressSystem.AT10_60), Reading(120, 80, 72, 107)));
            // Mac5000 sends systolic and diastolic only, without the rate or a reading number.
            Assert.Equal("SYST: 120 DIAST: 080\r", NewBp(Create(StressSystem.Mac5000), Reading(120, 80, 72, 1)));
            smiBpReading lBad = Reading(120, 80, 72, 3);
            lBad.ErrorCode = 1;
            // With an error code set, zeros replace all three values, and reading number 3 goes
            // out as 03.
            Assert.Equal("03,000,000,000\r", NewBp(Create(StressSystem.CS200), lBad));
        }

        [Fact]
        public void BosotronAnswersMWithTheLastReading()
        {
            tmdProtocolBase p = Create(StressSystem.Medset);
            // Reading number 123 appears as 23.
            string lLine = "Nr.23, SYST: 120 mmHg , DIAST: 080 mmHg ,PULS: 072/min\r\n";
            Assert.Equal(lLine, NewBp(p, Reading(120, 80, 72, 123)));
            // M repeats the same line built from the last reading.
            OnBpScreen(f => Assert.Equal(lLine, Feed(p, "M")));
        }

        [Fact]
        public void MarquetteSignalsDoneAndAnswersTWithTheReading()
        {
            tmdProtocolBase p = Create(StressSystem.MacVuStress);
            OnBpScreen(f =>
            {
                // Before any reading, T answers with zero pressures and R9.
                Assert.Equal("p000 000/R9/", Feed(p, "T"));
                // A new reading is only announced, with MOs; the values go out when T asks for
                // them.
                Assert.Equal("MOs", NewBp(p, Reading(120, 80, 72, 1)));
                // U brings no output of its own; T then answers 120 080 with R0.
                Assert.Equal("p120 080/R0/", Feed(p, "UT"));
                Assert.StartsWith("ElsaFen TangoM2 V", Feed(p, "V"));
            });
        }

        [Fact]
        public void StresslinkAcksWithTheReadingAndNaksUnknownCommands()
        {
            // Stresslink is looked up by protocol name rather than through a StressSystem value.
            tmdProtocolBase p = Link(tmdStressProtocols.CreateStressSystemHandler(tmdStressProtocols.GetStressProtocol(tmdStressProtocols.Stresslink), null));
            OnBpScreen(f =>
            {
                Assert.Equal("MOs", NewBp(p, Reading(120, 80, 72, 1)));
                // T is answered with ACK (0x06) and the reading; X, which is not a known command,
                // gets NAK (0x15).
                Assert.Equal("\x06p120 080/R0/\x15", Feed(p, "TX"));
            });
        }

        [Fact]
        public void BiosoundAnswersTWithTheReadingInHex()
        {
            tmdProtocolBase p = Create(StressSystem.Formula);
            OnBpScreen(f =>
            {
                Assert.Equal("OsM", NewBp(p, Reading(120, 80, 72, 1)));
                // On any link but USB the reading goes out with bit 7 set; the 7N2 framing drops it
                string lReply = Feed(p, "TU");
                // Masking each char with 0x7F drops bit 7 as the framing would. 120 and 80 then
                // read as hex 0078 and 0050.
                Assert.Equal("p0078 0050 /q", new string(Array.ConvertAll(lReply.ToCharArray(), c => (char)(c & 0x7F))));
                // A reading of zeros is announced as -sM instead of OsM.
                Assert.Equal("-sM", NewBp(p, Reading(0, 0, 0, 2)));
            });
        }

        [Fact]
        public void SolberelSendsReadingsInTheModeTheStressSystemChose()
        {
            tmdProtocolBase p = Create(StressSystem.QStress);
            p.SendInitString();
            // The QStress init ends with ENDP, EOT and \n\r.
            Assert.Equal("INITS\n\r00000\n\r00000\n\r00000\n\rENDP\x04\n\r", FSink.Take());
            OnBpScreen(f =>
            {
                // Neither command gets a reply. The reading that follows carries E where the
                // CardioSys format has T.
                Assert.Equal("", Feed(p, "EXERS\n\r") + Feed(p, "POSTS\r"));
                Assert.Equal("0000E\n\r00120\n\r00080\n\r00072\n\rENDP\x04\n\r", NewBp(p, Reading(120, 80, 72, 1)));
            });
        }

        [Fact]
        public void BelrilixReportsModeMeanAndElapsedTimeBeyondAnHour()
        {
            tmdProtocolBase p = Create(StressSystem.Sts2100);
            OnBpScreen(f =>
            {
                // E gets no reply of its own.
                Assert.Equal("", Feed(p, "E"));
                // Setting the start 65 minutes back makes the elapsed time go out as 06500, with
                // the minutes past 60 and no roll into hours.
                SetField(p, "FDateTimeStart", DateTime.Now.AddMinutes(-65));
                // After mode E and the values 120, 80 and 70 come 00084, the elapsed time, and
                // EOT.
                Assert.Equal("0000E\n\r00120\n\r00080\n\r00070\n\r00084\n\r06500\n\r\x04\n\r", NewBp(p, Reading(120, 80, 70, 1)));
            });
        }

        /// <summary>
        /// Builds the framed block a Fukuda stress system sends or expects. Callers put ETX at the
        /// end of the body, so the check covers it.
        /// </summary>
        private static string FukudaBlock(string aBody)
        {
            // STX, body up to ETX, space, two check bytes over the body
            byte lXor = 0;
            foreach (char c in aBody) lXor ^= (byte)c;
            // The XOR of all body chars gives two check chars: bits 4 to 6 plus 0x30, then the low
            // nibble plus 0x30. For the body "AB", 0x41 ^ 0x42 = 0x03 gives "03".
            return "\x02" + aBody + " " + (char)(((lXor >> 4) & 7) | 0x30) + (char)((lXor & 0x0F) | 0x30);
        }

        [Fact]
        public void FukudaTakesATimedCommandAndSendsTheReadingAsABlock()
        {
            tmdProtocolBase p = Create(StressSystem.ML9000);
            Assert.Equal("\x15", Feed(p, "\x05")); // no main form yet: ENQ refused
            p.ResetInputBuffer(); // as after a pause on the line: idle, start-up self-check timer stopped
            OnBpScreen(f =>
            {
                // With a main form current, ENQ is now answered with ACK.
                Assert.Equal("\x06", Feed(p, "\x05"));
                // The command block is acknowledged, and the EOT after it gets no reply.
                Assert.Equal("\x06", Feed(p, FukudaBlock(" S T R 0530\x03")));
                Assert.Equal("", Feed(p, "\x04"));
                // A reading makes the handler start its own send with ENQ. The ACK that follows
                // releases the block, which carries 0530 as the command did, then 120 080.
                Assert.Equal("\x05", NewBp(p, Reading(120, 80, 72, 1)));
                string lBlock = Feed(p, "\x06");
                Assert.Equal(FukudaBlock(" A 00R 0530120 080 \x03"), lBlock);
                // A reading that comes while the block is out goes next, once the block is acknowledged.
                Assert.Equal("", NewBp(p, Reading(130, 85, 72, 2)));
                // The ACK of the first block is answered with EOT. The ENQ for the waiting reading
                // is sent afterwards rather than inside Feed, so the sink is polled for it.
                Assert.Equal("\x04", Feed(p, "\x06"));
                Assert.True(ProgramRunTests.WaitFor(() => FSink.FText.Length > 0, 2));
                Assert.Equal("\x05", FSink.Take());
                // The second block carries 130 085, and its ACK ends the exchange with EOT.
                Assert.Contains("130 085 \x03", Feed(p, "\x06"));
                Assert.Equal("\x04", Feed(p, "\x06"));

                // A block with a wrong check byte gets NAK and the expected check bytes
                string lGood = FukudaBlock(" S T R 0530\x03");
                Assert.Equal("\x06", Feed(p, "\x05"));
                // STX, 12 body chars and a space fill indexes 0 to 13, so index 14 is the first
                // check byte and index 15 the second. Flipping bit 0 of the second check byte
                // makes the block fail the check. The reply is NAK, then the two correct check
                // bytes taken from lGood at index 14.
                Assert.Equal("\x15" + lGood.Substring(14), Feed(p, lGood.Substring(0, 15) + (char)(lGood[15] ^ 1)));
            });
        }
    }
}
