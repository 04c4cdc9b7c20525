/*
 * Runs the single-letter command protocol of the stress system and formats blood-pressure results
 * for it. ProcessCharacters reads 7-bit command letters, starts or aborts a reading on the main
 * form, and tracks a mode letter together with the time the current phase started. StoreBpReading
 * turns a reading, the mode and the time since the last mode change into seven CR-terminated ASCII
 * lines and keeps them in FCurrentBp. SetNewBp stores a reading and then sends it, while
 * ClearCurrentBpReading only stores an empty one.
 */
using System;
using System.Text;

using ElsaFen.BpControl;
using ElsaFen.Tango.Screen;

namespace TangoUI
{
    class tmdProtocolBelrilix : tmdProtocolBase
    {
        /// <summary>
        /// Mode letter: 'r' means idle, 'R' means a reading was requested, 'E' exercise and 'P'
        /// patient start. When sent, it is reported as the quality character, with 'r' mapped to
        /// 'R'.
        /// </summary>
        private byte FCurrentMode = (byte)'r';
        private readonly int cMaxAllowableCharactersToProcess = 5; 
        // add 5 to anything new,  sized based on number of character commands

        private Byte[] FCurrentBp;
        /// <summary>
        /// Caps the time field at 99 minutes 59 seconds, which encodes as 9959 and still fits four
        /// digits.
        /// </summary>
        private TimeSpan FMaxPeriod = new TimeSpan(1, 39, 59); // 1 hour 39 minutes 59 seconds
        private DateTime FDateTimeStart;

        public tmdProtocolBelrilix()
        {
            FDateTimeStart = DateTime.Now;
        }
        private void ResetTimer()
        {
            FDateTimeStart = DateTime.Now;
        }

        public override void ProcessCharacters(UInt32 aCount, byte[] aNewCharacters)
        {
            base.ProcessCharacters(aCount, aNewCharacters);

            if (!IsBpScreen())
                return;

            int i;

            // A chunk longer than five bytes is dropped as a whole, not cut short.
            if (cMaxAllowableCharactersToProcess < aCount)
                return;

            for (i = 0; i < aCount; i++)
            {
                // Masking with 0x7F clears the parity bit, so 0xD2 is read as 0x52, 'R'.
                byte chr = (byte)(aNewCharacters[i] & 0x7F);// Must mask off top bit in case machine sets odd parity
                
                // In stat mode every command except 'R' is ignored.
                if (!IsStatMode() || ((byte)'R') == chr)
                    switch (chr)
                    {
                        case (byte)'F':
                        case (byte)'Q': break; // No function

                        // 'G' and 'R' change mode and restart the timer only from idle, so a
                        // repeated request keeps the time of the first one, while the main form is
                        // called every time.
                        case (byte)'G':
                            if ((byte)'r' == FCurrentMode) // Ignore if BP already in progress. Threshold is currently 100 mmHg which is only in the OSC phase. Need to ignore ctrl messages until done.
                            {
                                ResetTimer();
                                FCurrentMode = (byte)'R';
                            }
                            Program.FMainForm.StressSystemStartBp();
                            break;

                        case (byte)'R':
                            if ((byte)'r' == FCurrentMode)
                            {
                                // record current timestamp (ms)
                                ResetTimer();
                                FCurrentMode = (byte)'R';
                            }
                            Program.FMainForm.StressSystemAbortBp();
                            break;

                        case (byte)'E': 
                            FCurrentMode = (byte)'E';
                            ResetTimer();
                            break; // Exercise
                        case (byte)'P': 
                            FCurrentMode = (byte)'P';
                            ResetTimer();
                            break; // Patient press start
                        // Only 'S' returns the mode to idle, so later 'G' or 'R' commands restart
                        // the elapsed time.
                        case (byte)'S':
                            FCurrentMode = (byte)'r';
                            Program.FMainForm.StressSystemResetBpParameter(false, false, true);
                            ResetTimer();
                            break; // Patient press stop and wait for a new command
                        default:
                            break;
                    }
            }
        }
        private int GetBelrilixBpQuality(smiBpReading aBp)
        {
            int errorCode = aBp.ErrorCode;

            if ((int)smiBpControl.Status.cBP_STATUS_PNEUMATIC_LEAK == errorCode)
                return 7; // Pneumatic leak

            return 0; // Normal
        }

        private int StoreBpReading(smiBpReading aBp)
        {
            // Rounds to the nearest whole unit: adding 50 before dividing by 100 turns 12345 into
            // 123 and 12355 into 124.
            int meanPressure = ((int)aBp.SystolicReading.RawValue * (int)aBp.HeartRateReading.RawValue + 50) / 100;

            TimeSpan period = DateTime.Now - FDateTimeStart;

            // CompareTo is positive when the elapsed time is longer than the cap.
            if (0 < period.CompareTo(FMaxPeriod))
                period = FMaxPeriod;

            GetBelrilixBpQuality(aBp);

            char        quality;
            if ((byte)'r' == FCurrentMode)
                quality = 'R'; // Normal
            else
                quality = Convert.ToChar(FCurrentMode);

            string bpValuesString;
            // A bad reading still sends the quality and time lines, but with zeros in all four
            // value fields.
            if (IsGoodBp(aBp))
                bpValuesString = string.Format(
                    "0000{0}\n\r" +         // 0=quality=(Normal,or  invalid command)
                    "0{1:d4}\n\r" +     // 1=systolic
                    "0{2:d4}\n\r" +     // 2=diastolic
                    "0{3:d4}\n\r" +     // 3=pulse
                    "0{4:d4}\n\r" +     // 4=meanPressure
                    "0{5:d4}\n\r" +     // 5=minutes 
                     "\x04\n\r",         //EOT character
                      quality,                 //4digits:Normal (4 digits:invalid data)  (7:Pneumatic leak) 
                      aBp.SystolicReading.RawValue,
                      aBp.DiastolicReading.RawValue, 
                      aBp.HeartRateReading.RawValue,
                      (uint)meanPressure,
                      ((int)period.TotalMinutes*100+period.Seconds)
                    );
            else
                bpValuesString = string.Format(
                    "0000{0}\n\r" +         // 0=quality=(Normal,or  invalid command)
                    "0{1:d4}\n\r" +     // 1=systolic
                    "0{2:d4}\n\r" +     // 2=diastolic
                    "0{3:d4}\n\r" +     // 3=pulse
                    "0{4:d4}\n\r" +     // 4=meanPressure
                    "0{5:d4}\n\r" +     // 5=minutes 
                    "\x04\n\r",         //EOT character
                    quality,                 //4digits:Normal (4 digits:invalid data)  (7:Pneumatic leak) 
                    0,
                    0,
                    0,
                    0,
                    ((int)period.TotalMinutes * 100 + period.Seconds)
                    );
            // FCurrentBp is replaced on each call, and SetNewBp sends this buffer right after
            // storing it.
            FCurrentBp = Encoding.ASCII.GetBytes(bpValuesString);
            return FCurrentBp.Length;
        }

        public override int ClearCurrentBpReading()
        {
            // A default reading is not a good BP, so this stores a zero-valued frame and returns
            // its length without sending it.
            return StoreBpReading(new smiBpReading());
        }

        public override void SetNewBp(smiBpReading aBp, Boolean aIsFromAbort)
        {
            StoreBpReading(aBp);
            SendToWorld(0, (UInt32)FCurrentBp.Length, FCurrentBp);
        }
    }
}
