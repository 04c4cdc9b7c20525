/*
 * Answers single-character commands from a stress test system while the BP screen is shown: K
 * starts a measurement, L aborts one, T returns the stored reading and any other character gets a
 * NAK. Finished readings are formatted by StoreBpReading into FCurrentBp, and SetNewBp then sends
 * "MOs" so the other side can ask for the record with T. ClearCurrentBpReading stores a default
 * reading the same way.
 */
using System;
using System.Text;

namespace TangoUI
{
    class tmdProtocolStresslink: tmdProtocolBase
    {
        /// <summary>
        /// Batches longer than this are ignored entirely, e.g. 6 characters get no reply at all,
        /// though base.ProcessCharacters has already seen them.
        /// </summary>
        private readonly int cMaxAllowableCharactersToProcess = 5;
        private byte[] FCurrentBp = new byte[15];
        private byte[] FTextBpDone = { (byte) 'M', (byte) 'O', (byte)'s'};
        /// <summary>
        /// Fills systolic, diastolic and the quality digit passed in StoreBpReading, e.g. 120, 80
        /// and 0 give "\x06p120 080/R0/".
        /// </summary>
        private readonly string FMarquetteFormatGoodBp = "\x06p{0:d3} {1:d3}/R{2}/";
        private readonly byte[] FAsciiAck = { (byte)0x06 };
        private readonly byte[] FAsciiNak = { (byte)0x15 };

        public tmdProtocolStresslink()
           : base()
        {
            // 001234567
            string lBp = "\x06p000 000/R9/";
            // Until a reading is stored, T replies with this record of zero values and quality
            // digit 9; it replaces the 15-byte array from the field initializer.
            FCurrentBp = System.Text.Encoding.ASCII.GetBytes(lBp);
        }

        public override void ProcessCharacters(uint aCount, byte[] aNewCharacters)
        {
            base.ProcessCharacters(aCount, aNewCharacters);

            int lIndex = 0; // index in to aNewCharacters

            if (aCount > cMaxAllowableCharactersToProcess)
            {
                return;
            }

            // Each character in the batch gets its own reply, e.g. "KT" starts a measurement,
            // sends an ACK and then the stored record.
            while (lIndex < aCount)
            {
                if (IsBpScreen())
                {
                    // In stat mode only L is acted on and every other character is dropped with no
                    // NAK; outside the BP screen nothing is answered.
                    if (!IsStatMode() || aNewCharacters[lIndex] == 'L')
                    {
                        switch (aNewCharacters[lIndex])
                        {
                            case (byte)'K':
                                // start
                                Program.FMainForm.StressSystemStartBp();
                                SendToWorld(0, (uint)FAsciiAck.Length, FAsciiAck);
                                break;
                            case (byte)'L':
                                Program.FMainForm.StressSystemAbortBp();
                                SendToWorld(0, (uint)FAsciiAck.Length, FAsciiAck);
                                break;
                            case (byte)'T':
                                SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
                                break;
                            default:
                                SendToWorld(0, (uint)FAsciiNak.Length, FAsciiNak);
                                break;
                        }
                    }
                }

                lIndex = lIndex + 1;
            }
        }

        /// <summary>
        /// Error code 5 maps to quality digit 7 and every other code to 0.
        /// </summary>
        private int GetMarquetteBpQuality(ElsaFen.BpControl.smiBpReading aBp)
        {
            int lQuality;
            switch (aBp.ErrorCode)
            {
                case 5:
                    lQuality = 7; // irregular heart rate
                    break;
                default:
                    lQuality = 0;
                    break;
            }
            return lQuality;
        }

        /// <summary>
        /// Returns the byte length of the new record; when IsGoodBp rejects the reading, zeros are
        /// sent with quality 0 whatever GetMarquetteBpQuality returned, giving "\x06p000 000/R0/".
        /// </summary>
        private int StoreBpReading(ElsaFen.BpControl.smiBpReading aBp)
        {
            string lString;
            int lBpQuality = GetMarquetteBpQuality(aBp);
            if (IsGoodBp(aBp))
            {
                lString = String.Format(FMarquetteFormatGoodBp, aBp.SystolicReading.RawValue,
                    aBp.DiastolicReading.RawValue, lBpQuality);
            }
            else
            {
                lString = String.Format(FMarquetteFormatGoodBp, 0, 0, 0);
            }
            FCurrentBp = System.Text.Encoding.ASCII.GetBytes(lString);
            return FCurrentBp.Length;
        }

        public override int ClearCurrentBpReading()
        {
            return StoreBpReading(new ElsaFen.BpControl.smiBpReading());
        }

        /// <summary>
        /// The reading is stored before "MOs" goes out, so a T that follows the notice gets the new
        /// record.
        /// </summary>
        public override void SetNewBp(ElsaFen.BpControl.smiBpReading aBp, bool aIsFromAbort)
        {
            StoreBpReading(aBp);
            SendToWorld(0, (uint)FTextBpDone.Length, FTextBpDone);
        }
    }
}
