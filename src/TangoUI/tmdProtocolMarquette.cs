/*
 * Handles a text command link on which single received bytes drive the blood-pressure measurement
 * and query its results. ProcessCharacters passes every batch to the base class, then acts only on
 * short batches while the blood-pressure screen is shown: K starts a measurement, L aborts one, T
 * sends back the last stored reading and V sends back a version string. The last reading is kept
 * as ASCII bytes in FCurrentBp; StoreBpReading writes it and the T command reads it. SetNewBp
 * stores each finished reading and then sends FTextBpDone to signal that it is ready.
 */
using System.Text;
using ElsaFen;
using ElsaFen.BpControl;

namespace TangoUI
{
    class tmdProtocolMarquette : tmdProtocolBase
    {
        /// <summary>
        /// Fixed reply sent by SetNewBp after each new reading is stored.
        /// </summary>
        readonly byte[] FTextBpDone = { 0x4D, 0x4F, 0x73 };
        /// <summary>
        /// The 15-byte array is replaced in the constructor, and after that on each StoreBpReading,
        /// so its length changes with the text it holds.
        /// </summary>
        byte[] FCurrentBp = new byte[15];
        /// <summary>
        /// A batch longer than this is not searched for commands at all.
        /// </summary>
        readonly int cMaxAllowableCharactersToProcess = 5;

        /// <summary>
        /// Arguments are systolic, diastolic and quality; the first two are padded to at least
        /// three digits.
        /// </summary>
        readonly string FMarquetteFormatGoodBp = "p{0:d3} {1:d3}/R{2}/";

        string FVersionPrefix = "ElsaFen TangoM2 V";

        public tmdProtocolMarquette()
        {
            // Until a reading is stored, the T command answers with this fixed placeholder text.
            FCurrentBp = System.Text.Encoding.ASCII.GetBytes("p000 000/R9/");
        }

        /// <summary>
        /// Builds the prefix, the application version, a slash, and the firmware version reported
        /// by the main form's BpControl, as ASCII bytes.
        /// </summary>
        private byte[] GetMarquetteVersionBytes()
        {
            string AppVersionString = Program.GetApplicationVersionString();
            string MarquetteVersion = this.FVersionPrefix + AppVersionString; 

            string marquetteVersionAndFirmware = MarquetteVersion + "/" + Program.FMainForm.BpControl.FirmwareVersion;
            return System.Text.Encoding.ASCII.GetBytes(marquetteVersionAndFirmware);
        }


        public override void ProcessCharacters(uint aCount, byte[] aNewCharacters)
        {

            // The base sees every batch, including ones too long for the command handling below.
            base.ProcessCharacters(aCount, aNewCharacters);

            // For example, a 6-byte batch reaches the base class but none of its bytes is acted
            // on.
            if (aCount > cMaxAllowableCharactersToProcess)
                return;

            // The loop trusts aCount, so aNewCharacters must hold at least aCount bytes or
            // indexing throws.
            for (int xx = 0; xx < aCount; xx++)
            {
                // The screen is checked again for each byte, so a command that changes the screen
                // affects how later bytes in the same batch are handled.
                if (IsBpScreen())
                {
                    // In stat mode only L gets through, so a measurement can still be aborted
                    // while other commands are ignored.
                    if (!IsStatMode()
                        || aNewCharacters[xx] == 'L')
                    {

                        switch (aNewCharacters[xx])
                        {
                            // U and any byte not listed here cause no action.
                            case (byte)'U':
                                {
                                    break;
                                }
                            case (byte)'K':   // 0x4B:
                                {
                                    Program.FMainForm.StressSystemStartBp();
                                    break;
                                }
                            case (byte)'L':   // 0x4C:
                                {
                                    Program.FMainForm.StressSystemAbortBp();
                                    break;
                                }
                            case (byte)'T':   // 0x54:
                                {
                                    // Sends the stored reading text, for example "p120 080/R0/".
                                    SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
                                    break;
                                }
                            case (byte)'V':   // 0x56:
                                {
                                    byte[] marquetteVersion = GetMarquetteVersionBytes();
                                    SendToWorld(0, (uint)marquetteVersion.Length, marquetteVersion);
                                    break;
                                }
                        }
                    }
                }
            }
        }

        private int GetMarquetteBpQuality(smiBpReading aBp)
        {

            int marquetteQuality = 0;  // Unknown
            switch (aBp.ErrorCode)
            {
                default:
                    break;
            }

            return marquetteQuality;
        }

        private int StoreBpReading(smiBpReading aBp)
        {
            string totalString;
            // Quality goes into the R field of the text for good readings; readings that are not
            // good always get R0.
            int marquetteQuality = GetMarquetteBpQuality(aBp);

            // For example, systolic 120 and diastolic 80 give "p120 080/R0/". With d3 a value is
            // padded to three digits but never cut, so 1000 takes four.
            if (IsGoodBp(aBp))
                totalString = string.Format(this.FMarquetteFormatGoodBp, aBp.SystolicReading.RawValue, aBp.DiastolicReading.RawValue, marquetteQuality);
            else
                totalString = string.Format(this.FMarquetteFormatGoodBp, 0, 0, 0);


            // Replaces the text read by the T command, so a later T returns this reading.
            this.FCurrentBp = System.Text.Encoding.ASCII.GetBytes(totalString);
            return this.FCurrentBp.Length;
        }

        /// <summary>
        /// Stores a fresh smiBpReading and returns the byte length of the stored text; for a
        /// reading IsGoodBp rejects, this is "p000 000/R0/", 12 bytes.
        /// </summary>
        public override int ClearCurrentBpReading()
        {
            return StoreBpReading(new smiBpReading()); 
        }

        public override void SetNewBp(smiBpReading aBp, bool aIsFromAbort)
        {

            // Storing comes before the ready reply so that a T sent in answer to it returns the
            // new reading.
            StoreBpReading(aBp);

            SendToWorld(0, (uint)FTextBpDone.Length, FTextBpDone);

        }
    }
}
