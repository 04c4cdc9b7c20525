/*
 * Turns bytes received from an external device into blood pressure actions and replies while the
 * BP screen is showing. tmdProtocolElsaFen collects 7-bit characters into a 50-byte buffer that
 * persists across calls. A carriage return dispatches the buffer, either as a five-byte command
 * ending in LF or as a longer command whose arguments are parsed in place. Recognized commands
 * call Program.FMainForm and answer through SendToWorld from cached ASCII arrays. SetNewBp
 * refreshes and sends the stored BP reply. tmdProtocolOnlyStartWithS only starts a BP on S
 * followed by CR, and it formats replies through FBpFormat, which its subclasses set.
 */
using Microsoft.WindowsCE.Forms;
using NativeCode;
using ElsaFen;
using ElsaFen.BpControl;
using System;
using System.Windows.Forms;
using System.Text;

namespace TangoUI
{
    #region ElsaFen tmdProtocolElsaFen class

    /// <summary>
    /// FNextCommandCharacterIndex is the write position in FCommandBuffer. When a CR arrives, that
    /// index equals the command length, and the length decides whether the common path or the
    /// argument path handles the command.
    /// </summary>
    internal class tmdProtocolElsaFen : tmdProtocolBase
    {
        #region Constructor

        /// <summary>
        /// Reply arrays start from zero values, so SPO2 answers "S:0000%\n\r" and CUFF answers
        /// "C:0000\n\r" until a request finds a different value. ClearCurrentBpReading also fills
        /// FCurrentBp, so DATA has bytes to send before any reading exists.
        /// </summary>
        public tmdProtocolElsaFen() :
            base()
        {
            // Populate the memory backed buffers
            FInitString = System.Text.Encoding.ASCII.GetBytes("INITR\n\r00000\n\r00000\n\r00000\n\r");
            string lSpO2 = string.Format("S:{0:d4}%\n\r", FSpO2Value);
            FSpO2String = System.Text.Encoding.ASCII.GetBytes(lSpO2);
            string lCuffPressure = string.Format("C:{0:d4}\n\r", FCuffPressure);
            FCuffPressureString = System.Text.Encoding.ASCII.GetBytes(lCuffPressure);

            // Clear BP reading
            ClearCurrentBpReading();
        } // tmdProtocolElsaFen

        #endregion

        /// <summary>
        /// Discards a partly received command, so the next byte is written at index 0.
        /// </summary>
        public override void ResetInputBuffer()
        {
            // Call base class
            base.ResetInputBuffer();

            // Reset buffer index
            FNextCommandCharacterIndex = 0;
        } // ResetInputBuffer

        #region Command matching functions

        // Determines if a received command buffer matches a Elsafen common command
        private bool IsElsaFenCommonCommandMatch(byte[] aCommand, byte[] aCommandBuffer)
        {
            // Compares exactly cCommonCommandLength bytes, the four letters plus LF. Both arrays
            // must hold at least five bytes, and the 50-byte command buffer always does.
            for (int lCharacterIndex = 0; lCharacterIndex < cCommonCommandLength; lCharacterIndex++)
            {
                if (aCommand[lCharacterIndex] != aCommandBuffer[lCharacterIndex])
                    return false;
            }
            return true;
        } // IsElsaFenCommonCommandMatch

        /// <summary>
        /// Compares only the first aCompareCount bytes, which callers set to the pattern's length,
        /// so anything after the pattern is left for the argument parsers. The comparison is
        /// byte-exact and therefore case-sensitive.
        /// </summary>
        private bool IsElsaFenOtherCommandMatch(byte[] aOtherCommand, byte[] aCommandBuffer, int aCompareCount)
        {
            for (int lCharacterIndex = 0; lCharacterIndex < aCompareCount; lCharacterIndex++)
            {
                if (aOtherCommand[lCharacterIndex] != aCommandBuffer[lCharacterIndex])
                    return false;
            }
            return true;
        } // IsElsaFenOtherCommandMatch

        #endregion

        #region Number processing functions

        /// <summary>
        /// Reads a decimal number from aBufferIndex up to, but not including, aParseCount. It
        /// leaves aBufferIndex on the first byte it did not consume, so callers can continue from
        /// there. Leading spaces are skipped, and the run ends at a space or any other non-digit.
        /// It returns false when no digit was read, and aValue is then 0. Long digit runs overflow
        /// int without notice because the arithmetic is unchecked.
        /// </summary>
        private bool ParseNumber(byte[] aParseBuffer, int aParseCount, ref int aBufferIndex, out int aValue)
        {
            bool lParsedDigits = false;

            aValue = 0;

            // Skip initial spaces
            while ((aBufferIndex < aParseCount) &&
                    (cSpace == aParseBuffer[aBufferIndex]))
            {
                aBufferIndex++;
            }

            while (aBufferIndex < aParseCount)
            {
                // Stop at spaces
                if (cSpace == aParseBuffer[aBufferIndex])
                    break;

                if (aParseBuffer[aBufferIndex] < (byte)'0')
                    break;
                if (aParseBuffer[aBufferIndex] > (byte)'9')
                    break;

                lParsedDigits = true;
                // Each digit shifts the total one decimal place, e.g. "120" builds 1, then 12,
                // then 120.
                aValue *= 10;
                aValue += aParseBuffer[aBufferIndex] - (byte)'0';
                aBufferIndex++;
            } // while (aBufferIndex < aParseCount)

            return lParsedDigits;
        } // ParseNumber

        /// <summary>
        /// Has the same contract as ParseNumber but reads base 16.
        /// </summary>
        private bool ParseHexNumber(byte[] aParseBuffer, int aParseCount, ref int aBufferIndex, out int aValue)
        {
            bool lParsedDigits = false;

            aValue = 0;

            // Skip initial spaces
            while ((aBufferIndex < aParseCount) &&
                    (cSpace == aParseBuffer[aBufferIndex]))
            {
                aBufferIndex++;
            }

            while (aBufferIndex < aParseCount)
            {
                // Stop at spaces
                if (cSpace == aParseBuffer[aBufferIndex])
                    break;

                // Each byte is uppercased inside the caller's buffer before it is tested. This
                // makes parsing case-insensitive, and any letters it reads stay uppercased in that
                // buffer.
                aParseBuffer[aBufferIndex] = (byte)Char.ToUpper((char)aParseBuffer[aBufferIndex]);
                if ((aParseBuffer[aBufferIndex] >= (byte)'0') &&
                    (aParseBuffer[aBufferIndex] <= (byte)'9'))
                {
                    lParsedDigits = true;
                    aValue *= 0x10;
                    aValue += aParseBuffer[aBufferIndex] - (byte)'0';
                }
                else if ((aParseBuffer[aBufferIndex] >= (byte)'A') &&
                         (aParseBuffer[aBufferIndex] <= (byte)'F'))
                {
                    lParsedDigits = true;
                    aValue *= 0x10;
                    // Letters map to 10 through 15, e.g. "1f" becomes "1F" and gives 1 * 16 + 15 =
                    // 31.
                    aValue += 0xA + (aParseBuffer[aBufferIndex] - (byte)'A');
                }
                else
                {
                    break;
                }
                aBufferIndex++;
            } // while (aBufferIndex < aParseCount)

            return lParsedDigits;
        } // ParseHexNumber

        #endregion

        // Parses a supplied set of characters
        public override void ProcessCharacters(uint aCount, byte[] aNewCharacters)
        {
            // Let base class do its thing
            base.ProcessCharacters(aCount, aNewCharacters);

            // With no main form, the method returns before buffering anything, and the partial
            // command and its index stay as they were.
            if (null == Program.FMainForm)
                return;

            // Too many characters - discard
            if (aCount > cMaxAllowableCharactersToProcess)
            {
                // A chunk longer than the buffer size is dropped whole, and any partial command is
                // discarded with it.
                FNextCommandCharacterIndex = 0;
                return;
            }

            // Only process commands on the BP screen
            if (!IsBpScreen())
            {
                // Leaving the BP screen also forgets a partial command, so nothing half-received
                // is completed later.
                FNextCommandCharacterIndex = 0;
                return;
            }

            // Examine each character
            for (int lIndex = 0; lIndex < aCount; lIndex++)
            {
                // Clears bit 7 so a byte with the high bit set compares as its 7-bit ASCII value,
                // e.g. 0x8D is treated as a carriage return.
                byte lChar = (byte)(aNewCharacters[lIndex] & 0x7F);
                if (cCarriageReturnAscii == lChar)
                {
                    bool lCommandRecognized = false;

                    // Detected carriage return character - must dispatch command
                    if (FCommandBuffer.Length == FNextCommandCharacterIndex)
                    {
                        // A CR that arrives with the buffer full is stored at index 0. The length
                        // is then 0, which goes to the default branch, where a CR in byte 0
                        // matches no command.
                        FNextCommandCharacterIndex = 0;
                    }
                    // The CR is stored at the index but not counted. FNextCommandCharacterIndex
                    // therefore stays the command length without the CR, and the parsers use it as
                    // their end bound.
                    FCommandBuffer[FNextCommandCharacterIndex] = lChar;
                    // The length selects the path: exactly five bytes before the CR means a common
                    // command, and any other length goes to the argument-bearing and debug
                    // commands.
                    switch (FNextCommandCharacterIndex)
                    {
                        case cCommonCommandLength:
                            // Common commands arrive as four letters, LF, CR. The test reads the
                            // byte just before the CR.
                            if (cLineFeedAscii != FCommandBuffer[FNextCommandCharacterIndex - 1])
                            {
                                // LF must proceed CR
                            }
                            else if (IsStatMode() && !IsElsaFenCommonCommandMatch(FTxtElsafenStopBP, FCommandBuffer))
                            {
                                // Ignore in stat mode (except stop)
                            }
                            else
                            {
                                // In stat mode only STOP gets past the check above. Otherwise the
                                // first letter picks which patterns are tried.
                                switch (FCommandBuffer[0])
                                {
                                    case (byte)'C':
                                        // For CUFF, the reply bytes are rebuilt only when the
                                        // pressure differs from the cached value, e.g. 16 becomes
                                        // "C:0016\n\r". An unchanged pressure resends the cached
                                        // array.
                                        if (IsElsaFenCommonCommandMatch(FTxtElsafenGetCuff, FCommandBuffer))
                                        {
                                            lCommandRecognized = true;

                                            // Check if value has changed
                                            int lCuffPressure = Program.FMainForm.StressSystemGetCuffPressure();
                                            if (lCuffPressure != FCuffPressure)
                                            {
                                                FCuffPressure = lCuffPressure;
                                                string lCuffPressureString = string.Format("C:{0:d4}\n\r", FCuffPressure);
                                                FCuffPressureString = System.Text.Encoding.ASCII.GetBytes(lCuffPressureString);
                                            }
                                            SendToWorld(0, (uint)FCuffPressureString.Length, FCuffPressureString);
                                        }
                                        else if (IsElsaFenCommonCommandMatch(FTxtElsafenClearHistory, FCommandBuffer))
                                        {
                                            lCommandRecognized = true;
                                            // CLRR clears the main form's readings and also resets
                                            // the stored DATA reply to zeros.
                                            Program.FMainForm.StressSystemClearReadings(true, true, true);
                                            ClearCurrentBpReading();
                                        }
                                        break;

                                    case (byte)'D':
                                        if (IsElsaFenCommonCommandMatch(FTxtElsafenGetData, FCommandBuffer))
                                        {
                                            lCommandRecognized = true;
                                            // DATA resends the last stored BP reply, which comes
                                            // from SetNewBp, or is all zeros after a clear.
                                            SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
                                        }
                                        break;

                                    case (byte)'E':
                                        if (IsElsaFenCommonCommandMatch(FTxtElsafenEndStudy, FCommandBuffer))
                                        {
                                            lCommandRecognized = true;
                                            // ENDD ends the study through
                                            // StressSystemElsafenNewPatient and zeros the stored
                                            // reply. INIT below calls the same method with other
                                            // flags and keeps the stored reply.
                                            Program.FMainForm.StressSystemElsafenNewPatient(true, false, true);
                                            ClearCurrentBpReading();
                                        }
                                        break;

                                    case (byte)'I':
                                        if (IsElsaFenCommonCommandMatch(FTxtElsafenInit, FCommandBuffer))
                                        {
                                            lCommandRecognized = true;
                                            Program.FMainForm.StressSystemElsafenNewPatient(false, true, false);
                                        }
                                        break;

                                    case (byte)'M':
                                        if (IsElsaFenCommonCommandMatch(FTxtElsafenSetMode, FCommandBuffer))
                                        {
                                            // MODE is counted as recognized but has no action, so
                                            // CommandRecognized still runs for it.
                                            lCommandRecognized = true; // Ignore this command
                                        }
                                        break;

                                    case (byte)'Q':
                                        if (IsElsaFenCommonCommandMatch(FTxtElsafenSetQuickSysMode, FCommandBuffer))
                                        {
                                            // QSYS is handled the same way: recognized, with no
                                            // action.
                                            lCommandRecognized = true; // Ignore this command
                                        }
                                        break;

                                    case (byte)'S':
                                        // STOP is tested first, and it is the only command that
                                        // reaches this switch in stat mode.
                                        if (IsElsaFenCommonCommandMatch(FTxtElsafenStopBP, FCommandBuffer))
                                        {
                                            lCommandRecognized = true;
                                            Program.FMainForm.StressSystemAbortBp();
                                        }
                                        else if (IsElsaFenCommonCommandMatch(FTxtElsafenStartBP, FCommandBuffer))
                                        {
                                            lCommandRecognized = true;
                                            Program.FMainForm.StressSystemStartBp();
                                        }
                                        else if (IsElsaFenCommonCommandMatch(FTxtElsafenGetSpO2, FCommandBuffer))
                                        {
                                            lCommandRecognized = true;

                                            // Check if value has changed
                                            int lSpO2Value = Program.FMainForm.GetSpO2Value();
                                            // Like CUFF, SPO2 rebuilds its reply only when the
                                            // value changes, e.g. 97 gives "S:0097%\n\r".
                                            if (FSpO2Value != lSpO2Value)
                                            {
                                                FSpO2Value = lSpO2Value;
                                                string lSpO2String = string.Format("S:{0:d4}%\n\r", FSpO2Value);
                                                FSpO2String = System.Text.Encoding.ASCII.GetBytes(lSpO2String);
                                            }
                                            SendToWorld(0, (uint)FSpO2String.Length, FSpO2String);
                                        }
                                        break;

                                    default:
                                        lCommandRecognized = false;
                                        break;
                                }
                                if (lCommandRecognized)
                                {
                                    // Only recognized commands are reported, with the CR position
                                    // and cCommonCommandLength. Unrecognized ones get no reply.
                                    CommandRecognized((uint)FNextCommandCharacterIndex, cCommonCommandLength, FCommandBuffer);
                                }
                            }
                            break;

                        default:
                            // In stat mode, every command that is not exactly five bytes long is
                            // ignored.
                            if (!IsStatMode())
                            {
                                switch (FCommandBuffer[0])
                                {
                                    case (byte)'D':
                                        // DEFL takes one decimal rate, which must be 0 or 2 to 12.
                                        // E.g. "DEFL 8" parses 8 starting at index 5 and echoes
                                        // all 7 bytes, CR included. A rate of 1 or 13 is neither
                                        // applied nor echoed.
                                        if (IsElsaFenOtherCommandMatch(FTxtElsafenSetDeflateRate, FCommandBuffer, 5))
                                        {
                                            int lIndex1 = 5;
                                            int lRate;
                                            if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lRate) &&
                                                ((0 == lRate) ||
                                                 ((2 <= lRate) && (lRate <= 12))))
                                            {
                                                lCommandRecognized = true;

                                                Program.FMainForm.StressSystemSetDeflateRate(lRate);
                                                // The echo length is the index plus one, so the
                                                // stored CR is sent back as well.
                                                SendToWorld(0, (uint)(FNextCommandCharacterIndex + 1), FCommandBuffer);
                                            }
                                        }
                                        else if (IsElsaFenOtherCommandMatch(FTxtElsafenSetDKAMode, FCommandBuffer, 4))
                                        {
                                            // The DKA pattern is four bytes, "DKA" plus LF. With
                                            // the CR, that command has length 4 and arrives here
                                            // rather than in the common branch.
                                            lCommandRecognized = true;

                                            Program.FMainForm.StressSystemSetBpMode(true);
                                            SendToWorld(0, (uint)(FNextCommandCharacterIndex + 1), FCommandBuffer);
                                        }
                                        break;

                                    case (byte)'I':
                                        if (IsElsaFenOtherCommandMatch(FTxtElsafenSetInterval, FCommandBuffer, 5))
                                        {
                                            // INTV takes a lower and an upper value. After the
                                            // lower value, the single byte that stopped the parse
                                            // is skipped, so "INTV 2,5" and "INTV 2 5" both give 2
                                            // and 5.
                                            int lIndex1 = 5;

                                            int lLowerValue;
                                            bool lValid1 = ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lLowerValue);

                                            if (lValid1)
                                            {
                                                lIndex1++;
                                                int lUpperValue;
                                                bool lGotUpper = ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lUpperValue);

                                                if (lGotUpper)
                                                {
                                                    // The command counts as recognized once both numbers
                                                    // parse. The echo is sent only if the main form
                                                    // accepts the interval.
                                                    lCommandRecognized = true;

                                                    if ( Program.FMainForm.StressSystemSetInterval(lLowerValue, lUpperValue) )
                                                    {
                                                        SendToWorld(0, (uint)(FNextCommandCharacterIndex + 1), FCommandBuffer);
                                                    }
                                                }
                                            }
                                        }
                                        break;

                                    case (byte)'P':
                                        if (IsElsaFenOtherCommandMatch(FTxtDebugOperatePneumatics, FCommandBuffer, 5))
                                        {
                                            // PNEU takes four decimal values, each from 0 to 255,
                                            // with one byte skipped between them. All four must be
                                            // valid before StressSystemOperatePneumatics is
                                            // called.
                                            int lIndex1 = 5;

                                            int lCuffStateAndPower;
                                            // CUFF_P_STATE_PWM_0, V1_STATE_PWM_1, V2_STATE_PWM_2, V3_STATE_PWM_3
                                            if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lCuffStateAndPower) &&
                                                (0 <= lCuffStateAndPower) &&
                                                (255 >= lCuffStateAndPower))
                                            {
                                                lIndex1++; // Skip over parameter separator

                                                int lV1Power;
                                                if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lV1Power) &&
                                                    (0 <= lV1Power) &&
                                                    (255 >= lV1Power))
                                                {
                                                    lIndex1++; // Skip over parameter separator

                                                    int lV2Power;
                                                    if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lV2Power) &&
                                                        (0 <= lV2Power) &&
                                                        (255 >= lV2Power))
                                                    {
                                                        lIndex1++; // Skip over parameter separator

                                                        int lV3Power;
                                                        if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lV3Power) &&
                                                            (0 <= lV3Power) &&
                                                            (255 >= lV3Power))
                                                        {
                                                            lCommandRecognized = true;
                                                            Program.FMainForm.StressSystemOperatePneumatics(lCuffStateAndPower, lV1Power, lV2Power, lV3Power);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;

                                    case (byte)'B':
                                        if (IsElsaFenOtherCommandMatch(FTxtDebugSetBacklight, FCommandBuffer, 5))
                                        {
                                            // BACK takes a brightness from 0 to 100 and an LCD
                                            // control byte from 0 to 255, separated by one skipped
                                            // byte.
                                            int lIndex1 = 5;

                                            int lBrightness;
                                            if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lBrightness) &&
                                                (0 <= lBrightness) &&
                                                (100 >= lBrightness))
                                            {
                                                lIndex1++; // Skip over parameter separator

                                                int lLcdControl;
                                                if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lLcdControl) &&
                                                    (0 <= lLcdControl) &&
                                                    (255 >= lLcdControl))
                                                {
                                                    lCommandRecognized = true;
                                                    Program.FMainForm.SetBrightness(lBrightness);
                                                    // The control byte is split into flags: bit 0x04
                                                    // gives the first argument, 0x01 the second and 0x02
                                                    // the third. E.g. 5 gives true, true, false.
                                                    Program.FMainForm.SetLcdControl((0 != (lLcdControl & 0x04)),
                                                                                    (0 != (lLcdControl & 0x01)),
                                                                                    (0 != (lLcdControl & 0x02)));
                                                }
                                            }
                                        }
                                        else if (IsElsaFenOtherCommandMatch(FTxtDebugSound, FCommandBuffer, 5))
                                        {
                                            // BEEP takes a volume from 0 to 100, but only whether
                                            // it is zero is passed on: 0 turns sound off, and 1 to
                                            // 100 turn it on.
                                            int lIndex1 = 5;

                                            int lVolume;
                                            if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lVolume) &&
                                                (0 <= lVolume) &&
                                                (100 >= lVolume))
                                            {
                                                lCommandRecognized = true;
                                                Program.FMainForm.SetSoundControl(0 != lVolume);
                                            }
                                        }
                                        break;

                                    case (byte)'F':
                                        if (IsElsaFenOtherCommandMatch(FTxtDebugFakeBp, FCommandBuffer, 7))
                                        {
                                            // FAKEBP skips one byte only after the systolic value.
                                            // Mean and heart rate follow without a skip, so they
                                            // parse only when separated by spaces, which
                                            // ParseNumber skips itself. E.g. "FAKEBP 120,80 93 72"
                                            // gives 120, 80, 93 and 72. Each value must be from 0
                                            // to 999.
                                            int lIndex1 = 7;

                                            int lSystolic;
                                            if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lSystolic) &&
                                                (0 <= lSystolic) &&
                                                (999 >= lSystolic))
                                            {
                                                lIndex1++; // Skip over parameter separator

                                                int lDiastolic;
                                                if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lDiastolic) &&
                                                    (0 <= lDiastolic) &&
                                                    (999 >= lDiastolic))
                                                {
                                                    int lMean;
                                                    if ( ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lMean) &&
                                                        (0 <= lMean) &&
                                                        (999 >= lMean))
                                                    {
                                                        int lHeartRate;
                                                        if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lHeartRate) &&
                                                            (0 <= lHeartRate) &&
                                                            (999 >= lHeartRate))
                                                        {
                                                            lCommandRecognized = true;
                                                            Program.FMainForm.SetFakeBp(lSystolic, lDiastolic, lMean, lHeartRate);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;

                                    case (byte)'H':
                                        if (IsElsaFenOtherCommandMatch(FTxtDebugHeadphone, FCommandBuffer, 5))
                                        {
                                            // HEAD overloads its first number. A value from 0 to
                                            // 100 is taken as a codec register index followed by a
                                            // register value. A value of 1010, which falls outside
                                            // that range, asks for a register dump. Any other
                                            // value does nothing.
                                            int lIndex1 = 5;

                                            int lVolume;
                                            if (!ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lVolume) ||
                                                (0 > lVolume) ||
                                                (100 < lVolume))
                                            {
                                                if (lVolume == 1010)
                                                {
                                                    // Dumps registers 0 through 0x26, which is 39 lines.
                                                    // Each line holds the call status in decimal, the
                                                    // register as two hex digits and its value as four.
                                                    // The dump path leaves lCommandRecognized false.
                                                    for (uint reg = 0; reg <= 0x26; reg++ )
                                                    {
                                                        uint reg_val = 0;
                                                        int sts = (int)ElsaFen.Tango.TangoHwSupport.GetCodecRegister(reg, out reg_val);

                                                        string output = String.Format("{0}, {1:X2}h, {2:X4}h\r\n", sts , reg , reg_val);

                                                        SendToWorld(0, (uint)output.Length, System.Text.Encoding.ASCII.GetBytes(output));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                int lRegVal;
                                                // No separator is skipped before the register value,
                                                // so it must be space-separated from the index, and
                                                // it must be from 0 to 0xFFFF. E.g. "HEAD 3 255"
                                                // writes 0x00FF to register 0x03 and replies "Set
                                                // 03h, 00FFh\r\n".
                                                if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lRegVal) &&
                                                    (0 <= lRegVal) &&
                                                    (0xffff >= lRegVal))
                                                {
                                                    string output = "";

                                                    if (ElsaFen.Tango.TangoHwSupport.TRUE == ElsaFen.Tango.TangoHwSupport.SetCodecRegister((uint)lVolume, (uint)lRegVal))
                                                        output = String.Format("Set {0:X2}h, {1:X4}h\r\n", lVolume, lRegVal);
                                                    else
                                                        output = String.Format("Not set {0:X2}h, {1:X4}h\r\n", lVolume, lRegVal);
                                                    
                                                    SendToWorld(0, (uint)output.Length, System.Text.Encoding.ASCII.GetBytes(output));
                                                  
                                                    lCommandRecognized = true;
                                                    // Sound control is then switched by whether the
                                                    // register index is non-zero.
                                                    Program.FMainForm.SetSoundControl(0 != lVolume);
                                                }
                                            }
                                        }
                                        break;

                                    case (byte)'S':
                                        if (IsElsaFenOtherCommandMatch(FTxtDebugSetUsb, FCommandBuffer, 7))
                                        {
                                            // SETUSB reads the three bytes right after the pattern
                                            // as the class name. It compares them case-sensitively
                                            // with ACT, COM or STO, and recognition follows the
                                            // main form's result. Any other name is left
                                            // unrecognized.
                                            string lUsbClass = FAsciiEncoding.GetString(FCommandBuffer, 7, 3);

                                            if (string.Compare("ACT", lUsbClass) == 0)
                                            {
                                                lCommandRecognized = Program.FMainForm.StressSystemSetUsbForActiveSynch();
                                            }
                                            else if (string.Compare("COM", lUsbClass) == 0)
                                            {
                                                lCommandRecognized = Program.FMainForm.StressSystemSetUsbForVirtualSerialPort();
                                            }
                                            else if (string.Compare("STO", lUsbClass) == 0)
                                            {
                                                lCommandRecognized = Program.FMainForm.StressSystemSetUsbForMassStorage();
                                            }
                                        }
                                        else if (IsElsaFenOtherCommandMatch(FTxtDebugSleep, FCommandBuffer, 7))
                                        {
                                            // The Sleep! pattern is matched with its exact mixed
                                            // case and trailing space, so the command must be
                                            // "Sleep! " followed by CR.
                                            if (null != Program.FMainForm) Program.FMainForm.StressSystemGoToSleep();
                                            lCommandRecognized = true;
                                        }
                                        else if (IsElsaFenOtherCommandMatch(FTxtDebugStatus, FCommandBuffer, 7))
                                        {
                                            // Return the startup status info
                                            if (null != Program.FMainForm)
                                            {
                                                string output;

                                                // Replies with Program.FStartupStatus as eight hex
                                                // digits, e.g. 0x1F gives "Status: 0x0000001Fh\r\n".
                                                output = String.Format("Status: 0x{0:X8}h\r\n",
                                                    Program.FStartupStatus);

                                                SendToWorld(0, (uint)output.Length, System.Text.Encoding.ASCII.GetBytes(output));
                                            }
                                            lCommandRecognized = true;
                                        }
                                        break;

                                    case (byte)'T':
                                        if (IsElsaFenOtherCommandMatch(FTxtDebugTestBp, FCommandBuffer, 7))
                                        {
                                            // TESTBP takes the same four decimal values as FAKEBP,
                                            // with the same spacing rules. After them come eight
                                            // hex codes and an optional decimal value.
                                            int lIndex1 = 7;

                                            int lSystolic;
                                            if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lSystolic) &&
                                                (0 <= lSystolic) &&
                                                (999 >= lSystolic))
                                            {
                                                lIndex1++; // Skip over parameter separator

                                                int lDiastolic;
                                                if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lDiastolic) &&
                                                    (0 <= lDiastolic) &&
                                                    (999 >= lDiastolic))
                                                {
                                                    int lMean;
                                                    if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lMean) &&
                                                        (0 <= lMean) &&
                                                        (999 >= lMean))
                                                    {
                                                        int lHeartRate;
                                                        if (ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lHeartRate) &&
                                                            (0 <= lHeartRate) &&
                                                            (999 >= lHeartRate))
                                                        {
                                                            int[] lTestCodes = new int[8];
                                                            bool lIsTestCodeInvalid = false;
                                                            // The eight codes are read with ParseHexNumber and
                                                            // no separator skip, so they must be
                                                            // space-separated. A code that is missing or above
                                                            // FF rejects the whole command.
                                                            for (int lTestCodeIndex = 0; lTestCodeIndex < 8; lTestCodeIndex++)
                                                            {
                                                                if (ParseHexNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lTestCodes[lTestCodeIndex]) &&
                                                                    (0 <= lTestCodes[lTestCodeIndex]) &&
                                                                    (0xFF >= lTestCodes[lTestCodeIndex]))
                                                                {
                                                                }
                                                                else
                                                                {
                                                                    lIsTestCodeInvalid = true;
                                                                    break;
                                                                }
                                                            } // for (int lTestCodeIndex = 0; lTestCodeIndex < 8; lTestCodeIndex++)
                                                            if (!lIsTestCodeInvalid)
                                                            {
                                                                lCommandRecognized = true;

                                                                // Parse an optional stop value
                                                                int lVsnr;
                                                                // If the trailing value is absent or outside 0 to
                                                                // 16384, 0 is passed instead and the command is
                                                                // still accepted.
                                                                if (!ParseNumber(FCommandBuffer, FNextCommandCharacterIndex, ref lIndex1, out lVsnr) ||
                                                                    (0 > lVsnr) ||
                                                                    (16384 < lVsnr))
                                                                {
                                                                    lVsnr = 0;
                                                                }
                                                                Program.FMainForm.SetTestBp(lSystolic, lDiastolic, lMean, lHeartRate, lTestCodes, lVsnr);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;

                                    default:
                                        lCommandRecognized = false;
                                        break;
                                }
                                if (lCommandRecognized)
                                {
                                    CommandRecognized((uint)FNextCommandCharacterIndex, cCommonCommandLength, FCommandBuffer);
                                }
                            }
                            break;
                    }
                    // After any CR, recognized or not, the buffer starts over, so an unknown
                    // command never spills into the next one.
                    FNextCommandCharacterIndex = 0;
                } // if (cCarriageReturnAscii == lChar)
                else
                {
                    if (FCommandBuffer.Length == FNextCommandCharacterIndex)
                    {
                        // When 50 bytes arrive without a CR, writing wraps to index 0 and
                        // overwrites the start of the buffer. An overlong command therefore loses
                        // its beginning rather than overrunning the array.
                        FNextCommandCharacterIndex = 0;
                    }
                    FCommandBuffer[FNextCommandCharacterIndex] = lChar;
                    FNextCommandCharacterIndex++;
                }
            } // for (int lIndex = 0; lIndex < aCount; lIndex++)
        } // ProcessCharacters

        #region BP functions

        //Sends back a byte indicating the BP quality (0=good, 1=fair, 2=poor).
        private int GetElsaFenBpQuality(ElsaFen.BpControl.smiBpReading aBp)
        {
            // Reports 0 for any reading passed in.
            return 0; // good
        }

        public override int ClearCurrentBpReading()
        { 
            // A zeroed reply is 28 ASCII bytes: "0000T\n\r" followed by three "00000\n\r" fields.
            string lBpString = string.Format("0000T\n\r0{0:d4}\n\r0{1:d4}\n\r0{2:d4}\n\r", 0, 0, 0);
            FCurrentBp = System.Text.Encoding.ASCII.GetBytes(lBpString);
            return FCurrentBp.Length;
        } // ClearCurrentBpReading

        /// <summary>
        /// Each of systolic, diastolic and heart rate is written as a 0 followed by at least four
        /// digits. E.g. 120, 80 and 72 give "0000T\n\r00120\n\r00080\n\r00072\n\r". Readings that
        /// IsGoodBp rejects are stored as zeros. Values above 9999 print wider and lengthen the
        /// reply.
        /// </summary>
        private int StoreBpReading(smiBpReading aBp)
        {
            string lBpString;
            if (IsGoodBp(aBp))
            {
                lBpString = string.Format("0000T\n\r0{0:d4}\n\r0{1:d4}\n\r0{2:d4}\n\r", aBp.SystolicReading.RawValue, aBp.DiastolicReading.RawValue, aBp.HeartRateReading.RawValue);
            }
            else
            {
                lBpString = string.Format("0000T\n\r0{0:d4}\n\r0{1:d4}\n\r0{2:d4}\n\r", 0, 0, 0);
            }
            FCurrentBp = System.Text.Encoding.ASCII.GetBytes(lBpString);
            return FCurrentBp.Length;
        } // StoreBpReading

        /// <summary>
        /// Stores and sends in one step, so every new reading produces an unsolicited reply, and a
        /// later DATA request repeats it. aIsFromAbort does not change the output.
        /// </summary>
        public override void SetNewBp(smiBpReading aBp, bool aIsFromAbort)
        {
            StoreBpReading(aBp);
            SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
        } // SetNewBp

        #endregion

        #region External API function

        /// <summary>
        /// The init bytes are sent after whatever the base class sends.
        /// </summary>
        public override void SendInitString()
        {
            // Let base class do its thing
            base.SendInitString();

            SendToWorld(0, (uint)FInitString.Length, FInitString);
        }

        #endregion

        #region Private declarations

        /// <summary>
        /// One limit serves both as the largest chunk accepted and as the command buffer size.
        /// </summary>
        private const int cMaxAllowableCharactersToProcess = 50;
        /// <summary>
        /// Four letters plus LF; a CR stored at this index selects the common branch.
        /// </summary>
        private const int cCommonCommandLength = 5;
        private const byte cSpace = (byte)' ';
        private const byte cCarriageReturnAscii = (byte)'\r';
        private const byte cLineFeedAscii = (byte)'\n';
        private const int cDebugOperatePneumaticsCommandLength = 17;

        /// <summary>
        /// Kept between calls so a command can arrive spread over several chunks.
        /// </summary>
        private int FNextCommandCharacterIndex = 0;
        private byte[] FCommandBuffer = new byte[cMaxAllowableCharactersToProcess];
        private byte[] FCurrentBp = null;

        #endregion

        #region Protocol commands

        #region Common Commands

        // Clear BP history
        private readonly byte[] FTxtElsafenClearHistory = { (byte)'C', (byte)'L', (byte)'R', (byte)'R', cLineFeedAscii };

        // Cuff is uninflated - PRESSURE_0 -> C:0000
        // Cuff is inflated - PRESSURE_16 -> C:0016
        private readonly byte[] FTxtElsafenGetCuff = { (byte)'C', (byte)'U', (byte)'F', (byte)'F', cLineFeedAscii };

        // Get the last BP reading
        private readonly byte[] FTxtElsafenGetData = { (byte)'D', (byte)'A', (byte)'T', (byte)'A', cLineFeedAscii };

        // String to set deflate rate
        // 0 cuff immediate deflate,2 >= rate <=12 cuff deflate at specified rate,greater than 12, error
        private readonly byte[] FTxtElsafenSetDeflateRate = { (byte)'D', (byte)'E', (byte)'F', (byte)'L', cSpace };

        // Ends the current study
        private readonly byte[] FTxtElsafenEndStudy = { (byte)'E', (byte)'N', (byte)'D', (byte)'D', cLineFeedAscii, };

        // Send after "new patient" is selected
        private readonly byte[] FTxtElsafenInit = { (byte)'I', (byte)'N', (byte)'I', (byte)'T', cLineFeedAscii };

        // Sets BP mode to manual or automatic
        private readonly byte[] FTxtElsafenSetMode = { (byte)'M', (byte)'O', (byte)'D', (byte)'E', cLineFeedAscii };

        // Sets from quick BP mode to only selected BP mode
        private readonly byte[] FTxtElsafenSetQuickSysMode = { (byte)'Q', (byte)'S', (byte)'Y', (byte)'S', cLineFeedAscii };

        // Get SpO2 value
        private readonly byte[] FTxtElsafenGetSpO2 = { (byte)'S', (byte)'P', (byte)'O', (byte)'2', cLineFeedAscii };

        // Cancels in progress BP cycle
        private readonly byte[] FTxtElsafenStopBP = { (byte)'S', (byte)'T', (byte)'O', (byte)'P', cLineFeedAscii };

        // Starts current BP cycle
        private readonly byte[] FTxtElsafenStartBP = { (byte)'S', (byte)'T', (byte)'R', (byte)'T', cLineFeedAscii };

        // Dark Adapted Mode ON
        private readonly byte[] FTxtElsafenSetDKAMode = { (byte)'D', (byte)'K', (byte)'A', cLineFeedAscii };

        // Sets BP interval
        private readonly byte[] FTxtElsafenSetInterval = { (byte)'I', (byte)'N', (byte)'T', (byte)'V', cSpace };

        #endregion

        #region Debug Commands

        /// <summary>
        /// Debug patterns include the space that must come before their arguments. They are
        /// compared over their full length of 5 or 7 bytes, so case and spacing must match exactly.
        /// </summary>
        private readonly byte[] FTxtDebugOperatePneumatics = { (byte)'P', (byte)'N', (byte)'E', (byte)'U', cSpace };
        private readonly byte[] FTxtDebugSetBacklight = { (byte)'B', (byte)'A', (byte)'C', (byte)'K', cSpace };
        private readonly byte[] FTxtDebugSound = { (byte)'B', (byte)'E', (byte)'E', (byte)'P', cSpace };
        private readonly byte[] FTxtDebugHeadphone = { (byte)'H', (byte)'E', (byte)'A', (byte)'D', cSpace };
        private readonly byte[] FTxtDebugFakeBp = { (byte)'F', (byte)'A', (byte)'K', (byte)'E', (byte)'B', (byte)'P', cSpace };
        private readonly byte[] FTxtDebugTestBp = { (byte)'T', (byte)'E', (byte)'S', (byte)'T', (byte)'B', (byte)'P', cSpace };
        private readonly byte[] FTxtDebugSetUsb = { (byte)'S', (byte)'E', (byte)'T', (byte)'U', (byte)'S', (byte)'B', cSpace };
        /// <summary>
        /// This pattern is mixed case, so "SLEEP! " does not match.
        /// </summary>
        private readonly byte[] FTxtDebugSleep = { (byte)'S', (byte)'l', (byte)'e', (byte)'e', (byte)'p', (byte)'!', cSpace };
        private readonly byte[] FTxtDebugStatus = { (byte)'S', (byte)'T', (byte)'T', (byte)'U', (byte)'U', (byte)'?', cSpace };

        #endregion

        #endregion

        #region Initializing strings

        /// <summary>
        /// Built once in the constructor and sent by SendInitString.
        /// </summary>
        private readonly byte[] FInitString;

        /// <summary>
        /// The cached SPO2 reply and the value it was built from; a request rebuilds the reply only
        /// when the value changes.
        /// </summary>
        private byte[] FSpO2String;
        private int FSpO2Value;

        /// <summary>
        /// The cached CUFF reply and its pressure, kept in sync the same way.
        /// </summary>
        private byte[] FCuffPressureString;
        private int FCuffPressure;
        private Encoding FAsciiEncoding = new System.Text.ASCIIEncoding();

        #endregion
    } // category tmdProtocolElsaFen

    #endregion

    #region tmdProtocolOnlyStartWithS class

    /// <summary>
    /// Accepts only one command, S followed by CR. It answers BP readings through a format string
    /// that subclasses store in FBpFormat.
    /// </summary>
    internal class tmdProtocolOnlyStartWithS : tmdProtocolBase
    {
        /// <summary>
        /// Chunks longer than 5 bytes are ignored whole, and FCurrentState is left as it was.
        /// </summary>
        private readonly int cMaxAllowableCharactersToProcess = 5;

        /// <summary>
        /// 0 means idle and 1 means the last byte seen was an S. The state is kept between calls,
        /// so S and CR can arrive in separate chunks.
        /// </summary>
        private int FCurrentState = 0;

        /// <summary>
        /// A composite format string that receives the reading number mod 100 and then systolic,
        /// diastolic and heart rate as arguments 0 to 3. It is empty at this level, which makes
        /// every reply empty.
        /// </summary>
        internal string FBpFormat = string.Empty;

        private byte[] FCurrentBp = null;

        public tmdProtocolOnlyStartWithS()
        {
        }

        /// <summary>
        /// Only the base buffer is reset, so a pending S in FCurrentState survives.
        /// </summary>
        public override void ResetInputBuffer()
        {
            // Call base class
            base.ResetInputBuffer();
        }

        public override void ProcessCharacters(uint aCount, byte[] aNewCharacters)
        {
            // Let base class do its thing
            base.ProcessCharacters(aCount, aNewCharacters);

            // Off the BP screen, in stat mode or for oversized chunks, the bytes are dropped
            // without touching FCurrentState.
            if (!IsBpScreen())
            {
                return;
            }

            if (IsStatMode())
            {
                // Ignore in stat mode
                return;
            }

            // Too many characters - ignore
            if (aCount > cMaxAllowableCharactersToProcess)
            {
                return;
            }

            // Examine each character
            for (int lIndex = 0; lIndex < aCount; lIndex++)
            {
                // Bytes are compared without masking bit 7, so only plain ASCII S and CR count.
                byte lChar = (byte)(aNewCharacters[lIndex]);

                switch (lChar)
                {
                    case (byte)'S':
                        // A second S in a row cancels instead of arming, so "SS\r" does not start
                        // a BP, while "S\r" does.
                        if ( 0 == FCurrentState )
                        {
                            FCurrentState = 1;
                        }
                        else
                        {
                            FCurrentState = 0;
                        }
                        break;

                    case (byte)'\r':
                        if (1 == FCurrentState)
                        {
                            // The CR clears the state whether or not it started a BP.
                            Program.FMainForm.StressSystemStartBp();
                        }
                        FCurrentState = 0;
                        break;

                    default:
                        // Any other byte, LF included, cancels a pending S, so "S\n\r" does not
                        // start a BP.
                        FCurrentState = 0;
                        break;
                }
            } // for (int lIndex = 0; lIndex < aCount; lIndex++)
        } // ProcessCharacters

        private int StoreBpReading(ElsaFen.BpControl.smiBpReading aBp)
        {
            string lBpString;
            // Reading numbers are cut to two digits, e.g. 123 becomes 23.
            uint lReadingIndex = aBp.ReadingNumber % 100;
            if (IsGoodBp(aBp))
            {
                // With the comma-separated format set below, reading 23 with values 120, 80 and 72
                // gives "23,120,080,072\r".
                lBpString = string.Format(FBpFormat, lReadingIndex, aBp.SystolicReading.RawValue, aBp.DiastolicReading.RawValue, aBp.HeartRateReading.RawValue);
            }
            else
            {
                lBpString = string.Format(FBpFormat, lReadingIndex, 0, 0, 0);
            }
            FCurrentBp = System.Text.Encoding.ASCII.GetBytes(lBpString);
            return FCurrentBp.Length;
        } // StoreBpReading

        public override int ClearCurrentBpReading()
        {
            // Clearing formats a freshly constructed reading through the same path, so the cleared
            // reply uses the current format.
            return StoreBpReading(new ElsaFen.BpControl.smiBpReading());
        } // ClearCurrentBpReading

        public override void SetNewBp(ElsaFen.BpControl.smiBpReading aBp, bool aIsFromAbort)
        {
            StoreBpReading(aBp);
            // Every new reading is sent straight away, and FCurrentBp keeps it.
            SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
        } // SetNewBp
    } // category tmdProtocolOnlyStartWithS

    #endregion

    #region Bosch tmdProtocolBosch class

    internal class tmdProtocolBosch : tmdProtocolOnlyStartWithS
    {
        #region Constructor

        public tmdProtocolBosch() :
            base()
        {
            // The fields are the reading number in two digits, then systolic, diastolic and heart
            // rate in three digits each, separated by commas and ended by CR.
            FBpFormat = "{0:d2},{1:d3},{2:d3},{3:d3}\r";
        } // tmdProtocolBosch

        #endregion

    } // category tmdProtocolBosch

    #endregion

    #region Ergoline tmdProtocolErgoline class

    internal class tmdProtocolErgoline : tmdProtocolOnlyStartWithS
    {
        #region Constructor

        public tmdProtocolErgoline() :
            base()
        {
            // Argument 0, the reading number, is not used, and neither is heart rate, so 120 over
            // 80 gives "SYST: 120 DIAST: 080\r".
            FBpFormat = "SYST: {1:d3} DIAST: {2:d3}\r";
        } // tmdProtocolErgoline

        #endregion

    } // category tmdProtocolErgoline

    #endregion

} // namespace TangoUI
