using System;

namespace ElsaFen.BpControl
{
	/// <summary>
	/// The raw commands used to control and receive data from the BP control board.
	/// </summary>
	internal class smiCommandConstants
	{
		/// <summary>
		/// Index of the first data byte. The layout is length, then 0x3a, then the command code,
		/// then data.
		/// </summary>
		private const int cCommandIndexData0 = 3;

		// Pump state constants
		public const byte cPumpOn = 2;
		public const byte cPumpOff = 0;

		// Valve state constants
		public const byte cValveOpen = 0;
		public const byte cValveClosed = 1;

		/// <summary>
		/// Byte index of the LSB of the set max Pressure value.
		/// </summary>
		private const int cCommandIndexMaxPressureLSB = 3;

		/// <summary>
		/// Byte index of the MSB of the the set max pressure value.
		/// </summary>
		private const int cCommandIndexMaxPressureMSB = 4;

		/// <summary>
		/// The maximum max pressure that this firmware can handle.
		/// </summary>
		private const int cMaximumMaximumPressure = 280;

		/// <summary>
		/// Byte index of the LSB of the set initial Pressure value.
		/// </summary>
		private const int cCommandIndexInitialPressureLSB = 3;

		/// <summary>
		/// Byte index of the MSB of the the set initial pressure value.
		/// </summary>
		private const int cCommandIndexInitialPressureMSB = 4;

		/// <summary>
		/// The maximum initial pressure that this firmware can handle.
		/// </summary>
		private const int cMaximumInitialPressure = 280;

		/// <summary>
		/// Byte index of the LSB of the set deflate rate value.
		/// </summary>
		private const int cCommandIndexDeflateRateLSB = 4;

		/// <summary>
		/// Byte index of the MSB of the the set deflate rate value.
		/// </summary>
		private const int cCommandIndexDeflateRateMSB = 5;

		/// <summary>
		/// An array of bytes that holds the password.
		/// </summary>
		public static readonly byte[] cCommandPassword = { 0x13, 0x3a, 0x00, 0x00, 0x00, 0x00, 0x00, 
															 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
															 0x00, 0x00, 0x00, 0x00, 0x00, 0xff };

		public static byte[] cCommandPrepVersionData = new byte[] { 0x03, 0x3a, 0x00, 0xc6 };
		/// <summary>
		/// An array of bytes that holds the version data command. Needs to be recalcuated each time it is requested.
		/// </summary>
		public static readonly byte[] cCommandGetVersionData = new byte[] { 0x05, 0x3a, 0x79, 0x02, 0x3d, 0x0e };

		public static byte[] cAbortCommand = new byte[] { 0x05, 0x3a, 0x79, 0x01,0x00,0x4c };		// Void
		public static readonly byte[] cCommandGetBpData = new byte[] { 0x05, 0x3a, 0x79, 0x03, 0x00, 0x4a };
		public static readonly byte[] cCommandGetGraphDataKSound = new byte[] { 0x05, 0x3a, 0x79, 0x11, 0x00, 0x3c };
		public static readonly byte[] cCommandGetGraphDataEcg = new byte[] { 0x05, 0x3a, 0x79, 0x11, 0x01, 0x3b };
		public static readonly byte[] cCommandGetGraphDataOx = new byte[] { 0x05, 0x3a, 0x79, 0x11, 0x00, 0x3c };
		public static byte[] cCommandSetBaud38400 = new byte[] { 0x04,0x3a,0x77,0x05, 0x4a };		// Void
		public static byte[] cCommandSetBaud9600 = new byte[] { 0x04,0x3a,0x77,0x02, 0x4d };		// Void
		public static byte[] cCommandStartAutoDkaBp = new byte[] { 0x03,0x3a,0x20,0xa6 };		// Void
		public static byte[] cCommandSleepImmediate = new byte[] { 0x07, 0x3a, 0x81, 0x53, 0x54, 0x4f, 0x50, 0xff };
		public static byte[] cCommandSetNewPatient = new byte[] { 0x04,0x3a,0x51,0x01, 0x74 };		// Void
		public static byte[] cCommandSetMaximumPressure = new byte[] { 0x05,0x3a,0x16,0x00,0x00, 0xff };		// Void
		public static byte[] cCommandSetInitialPressure = new byte[] { 0x05,0x3a,0x17,0x00,0x00, 0xff };		// Void
		public static byte[] cCommandSetDumpPressure = new byte[] { 0x05,0x3a,0x2b,0x00,0x00, 0xff };		// Void
        public static byte[] cCommandSetBinSkip = new byte[] { 0x04,0x3a,0x08,0x00, 0xff };		// Void
		public static byte[] cCommandSetDeflateRate = new byte[] { 0x06,0x3A,0x19,0x00,0x00,0x00, 0xff };		// Void
		
		public static byte[] cCommandSetEcgWaveformMode = new byte[] { 0x04,0x3A,0x0B,0x00, 0xff };		// Void
		public static byte[] cCommandSetEcgTriggerSource = new byte[] { 0x04,0x3A,0x13,0x00, 0xff };		// Void
		public static byte[] cCommandStartAutoSysOnlyStressBp = new byte[] { 0x05,0x3a,0x30,0x09, 0x00, 0x8d };		// Void
		public static byte[] cCommandStartAutoStressBp = new byte[] { 0x03,0x3a,0x20,0xa6 };		// Void
		public static byte[] cCommandStartFixedStressBp = new byte[] { 0x03,0x3a,0x22,0xa4 };		// Void
		public static byte[] cCommandStartAutoOscBp = new byte[] { 0x03,0x3a,0x52,0x74 };	// Void

		public static byte[] cCommandTestModePneumatics = new byte[] { 0x03,0x3A, 0x93, 0x33 };		// Void
		public static byte[] cCommandOperatePneumatics = new byte[] { 0x07,0x3a,0x0c,0x00,0x00,0x00,0x00, 0xff };		//Void
		public static byte[] cCommandSetEcgDelay = new byte[] { 0x04,0x3a,0x2e,0x00, 0xff };		// Void

		public static byte[] cCommandSetEKGain = new byte[] { 0x05,0x3a,0x14,0x00,0x00, 0xff };		// Void
		public static byte[] cCommandEnterBootloadMode = new byte[] { 0x0A,0x3a,0x8c,0x50,0x52,0x4f,0x47,0x52,0x41,0x4d,0x22 };		// Void

		public static byte[] cCommandReadRtc = new byte[] { 0x0B,0x3a,0x88,0x01,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x3D};		// rtc valid
		public static byte[] cCommandWriteRtc = new byte[] { 0x0B,0x3a,0x88,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0xff};		// Void

		public static byte[] cCommandReadCalibratedPressure = new byte[] { 0x03,0x3a,0x05,0xc1 };		// cal pressure valid
		public static byte[] cCommandSetCalibrationPressure = new byte[] { 0x04,0x3a,0x04,0x00, 0xff };		// Void
		public static readonly byte[] cCommandGetCalibrateResponse = new byte[] { 0x05, 0x3a, 0x79, 0x02, 0x03, 0x48 };

		public static byte[] cCommandFdrGoToLast = new byte[] { 0x06,0x3a,0x43,0x01,0x00,0x00,0x82};	// Void
		public static byte[] cCommandFdrMoveToRam = new byte[] { 0x06,0x3a,0x43,0x00,0x00,0x00,0x83};		// Void
		public static byte[] cCommandFdrGetStatus = new byte[] { 0x05,0x3a,0x79,0x02,0x06,0x45 };		// fdr status examples data1 bit 0 == sd card "present" bit 1 == block count bit 2 == header fields bit 3 == header other bit 4 == strip buffer 
		public static byte[] cCommandFdrSelectBytes = new byte[] { 0x06,0x3a,0x43,0x04,0x0B,0x00,0x74};		// Void
		public static byte[] cCommandFdrGetHeaderData = new byte[] { 0x05,0x3a,0x79,0x02,0x0F,0x3c};		// Valid w fdr header
		public static byte[] cCommandFdrReplyAllStrips = new byte[] { 0x06,0x3a,0x43,0x05,0x00,0x00,0x7e};		// Void
        
		public static byte[] cCommandGetInterfaceVoltageSetting0 = new byte[] { 0x03,0x3a,0x40,0x86};
		public static byte[] cCommandGetInterfaceVoltageSetting1 = new byte[] { 0x05,0x3a,0x79,0x02,0x08,0x43};
		public static byte[] cCommandSetInterfaceVoltageSetting = new byte[] { 0x0A,0x3a,0x3F,0x01,0xff,0xff,0xff,0xff,0xff,0xff,0x8b};	

		public static readonly int cCountMaxRetryAbortBp = 3;
		public static readonly int cCountMaxRetryBackground = 1;
		public static readonly int cCountMaxRetryCommandNormal = 3;

		public static readonly int cMaxCountCommandBuffer = 30;
		public static readonly int cPeriodTimeoutStartBpCommandAck = 400;
		/// <summary>
		/// This value is in milliseconds: 5 min × 60 s × 1000 ms = 300,000.
		/// </summary>
		public static readonly int cPeriodTimeoutBPComplete = 300000;		// 5 minutes and 1000 ms per second = 300,000
		public static readonly int cPeriodTimeoutBackgroundCommand = 250;
		public static readonly int cPeriodTimeoutNormalCommandAck = 250;
		public static readonly int cPeriodTimeoutNormalCommandComplete = 300;

		/// <summary>
		/// Checksum calculated is the two's complement of the sum of all bytes after the length byte.
		/// Overflow is ignored.
		/// </summary>
		/// <param name="aCommand"></param>
		internal static void RecalculateChecksum(ref byte[] aCommand)
		{
			byte sum = 0;
			// The loop skips index 0 (the length byte) and the last byte (the checksum slot), so
			// only the bytes in between are summed.
			for (int index = 1; index < aCommand.Length - 1; index++)
			{
				sum += aCommand[index];
			}
			// A byte sum wraps mod 256, so the command bytes plus the checksum total zero mod 256.
			// For example, 0x3a + 0x20 = 0x5a gives checksum 0xa6. When the sum is 0, 256 - 0 =
			// 256 casts to 0.
			aCommand[aCommand.Length - 1] = (byte)(256 - sum);
		}

		/// <summary>
		/// Get the stress Bp command that will start a stress Bp in the proper timing slots.
		/// </summary>
		public static byte[] GetTimedStartAutoSysOnlyStressBp(uint aRequiredSecondsBetweenBps)
		{
			// The template is copied so the shared static array keeps its original bytes between
			// calls.
			byte[] retVal = new byte[cCommandStartAutoSysOnlyStressBp.Length];
			Array.Copy(cCommandStartAutoSysOnlyStressBp, retVal, cCommandStartAutoSysOnlyStressBp.Length);

			// Only the low byte of the interval is kept, so values above 255 wrap. For example,
			// 300 becomes 44.
			retVal[4] = (byte)aRequiredSecondsBetweenBps;

			RecalculateChecksum(ref retVal);

			return retVal;
		}

        /// <summary>
        /// Convert an int to a bcd that is returned as a byte.
        /// </summary>
        /// <param name="aValue">The int to convert (0 - 99).</param>
        /// <returns>The byte version of the bcd number.</returns>
        private static byte IntToBcd(int aValue)
        {
            // Input outside 0..99 is clamped rather than rejected: negatives become 0 and anything
            // over 99 becomes 0x99.
            if (aValue < 0)
            {
                return 0;
            }
            else if (aValue > 99)
            {
                return 0x99;
            }

            byte lo_nibble = (byte) (aValue % 10);

            byte hi_nibble = ( byte) (aValue / 10 );

            // Each decimal digit takes one nibble. For example, 47 gives 4 << 4 + 7 = 0x47.
            return (byte)((hi_nibble << 4) + lo_nibble);
        }

		/// <summary>
		/// Get the Set calibration point command.
		/// </summary>
		/// <param name="aIsReferencePressure">true if the value is the reference pressure, false if the value is the transducer pressure.</param>
		public static byte[] GetSetCalibrationPointCommand(bool aIsReferencePressure)
		{
			byte[] retVal = new byte[cCommandSetCalibrationPressure.Length];
			Array.Copy(cCommandSetCalibrationPressure, retVal, cCommandSetCalibrationPressure.Length);

			// Set the reference pressure byte.
			if (aIsReferencePressure)
			{
				retVal[cCommandIndexData0] = 1;
			}
			else
			{
				retVal[cCommandIndexData0] = 0;
			}

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Get the Set Rtc command with the given time.
		/// </summary>
		/// <returns></returns>
		public static byte[] GetSetRtcCommand(int aSeconds, int aMinutes, int aHours, int aDayOfWeek, int aDate, int aMonth, int aYear )
		{
			byte[] retVal = new byte[cCommandWriteRtc.Length];
			Array.Copy(cCommandWriteRtc, retVal, cCommandWriteRtc.Length);

		    retVal[4] = IntToBcd(aSeconds);      //  seconds
            retVal[5] = IntToBcd(aMinutes);      //  minutes
            // Bit 7 is set on top of the BCD hours. Hours must stay at 79 or below, or the clamp
            // and the bit overlap.
            retVal[6] = (byte)(0x80 | IntToBcd(aHours));      //  hours
            // Day of week is stored as a plain byte, not BCD.
            retVal[7] = ( byte ) aDayOfWeek;      // day of week
            retVal[8] = IntToBcd(aDate);      // month day
            retVal[9] = IntToBcd(aMonth);       // month
            // Only the last two digits of the year are sent. For example, 2023 becomes 0x23.
            retVal[10] = IntToBcd(aYear % 100); // year

			RecalculateChecksum(ref retVal);

			return retVal;
		}
						
		/// <summary>
		/// Get the Set Ecg delay command with the given parameters.
		/// </summary>
		/// <param name="aDelayMSeconds">The delay in milliseconds.</param>
		public static byte[] GetSetEcgDelayCommand(int aDelayMSeconds)
		{
			byte[] retVal = new byte[cCommandSetEcgDelay.Length];
			// The delay is sent in units of 5 ms and truncated. For example, 123 ms becomes 24.
			// Anything above 1275 ms wraps in the byte cast.
			byte delay = (byte)(aDelayMSeconds / 5);
			Array.Copy(cCommandSetEcgDelay, retVal, cCommandSetEcgDelay.Length);
			
			// Insert the correct value.
			retVal[cCommandIndexData0] = delay;

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Get the Set EKG gain command with the given gain value.
		/// </summary>
		/// <param name="aEGain">The gain for the total cuff pressure signal.</param>
		/// <param name="aKGain">The gain for the ac cuff pressure signal.</param>
		public static byte[] GetSetEKGainCommand(byte aEGain, byte aKGain)
		{
			byte[] retVal = new byte[cCommandSetEKGain.Length];
			Array.Copy(cCommandSetEKGain, retVal, cCommandSetEKGain.Length);
			
			// Insert correct command values.
			retVal[cCommandIndexData0] = aEGain;
			retVal[4] = aKGain;

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Return a properly formatted password byte array.
		/// </summary>
		public static byte[] GetPasswordCommand()
		{
			byte[] retVal = new byte[cCommandPassword.Length];
			Array.Copy(cCommandPassword, retVal, cCommandPassword.Length);

			// The password template ends in 0xff as a placeholder, which is replaced by the real
			// checksum here.
			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Set bins to skip if bp data is found to be wide or shallow.
		/// </summary>
		public static byte[] GetSetBinSkipCommand( int aValue )
		{
			byte[] retVal = new byte[cCommandSetBinSkip.Length];
			Array.Copy(cCommandSetBinSkip, retVal, cCommandSetBinSkip.Length);

			retVal[cCommandIndexData0] = (byte)aValue;

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Set the waveform mode with the given parameters.
		/// </summary>
		public static byte[] GetSetWaveformModeSerialCommand()
		{
			byte[] retVal = new byte[cCommandSetEcgWaveformMode.Length];
			Array.Copy(cCommandSetEcgWaveformMode, retVal, cCommandSetEcgWaveformMode.Length);

			// Serial waveform mode is fixed at 0x07, unlike the 0x00, 0x01 and 0x03 choices below.
			byte ecgWaveformMode = 0x07;

			retVal[cCommandIndexData0] = ecgWaveformMode;

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Set the waveform mode with the given parameters.
		/// </summary>
		public static byte[] GetSetWaveformModeCommand(bool aIsDigital, bool aIsRising)
		{
			byte[] retVal = new byte[cCommandSetEcgWaveformMode.Length];
			Array.Copy(cCommandSetEcgWaveformMode, retVal, cCommandSetEcgWaveformMode.Length);

			// Non-digital mode is 0x03. Digital mode is 0x00 for a rising edge and 0x01 for a
			// falling edge.
			byte ecgWaveformMode = 0x03;
			if (aIsDigital)
			{
				if (aIsRising)
				{
					ecgWaveformMode = 0x00;
				}
				else
				{
					ecgWaveformMode = 0x01;
				}
			}

			retVal[cCommandIndexData0] = ecgWaveformMode;

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Set the Ecg trigger source with the given parameters.
		/// </summary>
		/// <param name="aIsExternal">true if the source is the external connection, false if the source is the back of the screen.</param>
		public static byte[] GetSetEcgTriggerSourceCommand(bool aIsExternal)
		{
			byte[] retVal = new byte[cCommandSetEcgTriggerSource.Length];
			Array.Copy(cCommandSetEcgTriggerSource, retVal, cCommandSetEcgTriggerSource.Length);

			// Decide on trigger source
			if (aIsExternal)
			{
				retVal[cCommandIndexData0] = 1;
			}
			else
			{
				retVal[cCommandIndexData0] = 0;
			}

			RecalculateChecksum(ref retVal);

			return retVal;
		}
				
		/// <summary>
		/// Get the get dump pressure command with the given parameters.
		/// </summary>
		/// <param name="aPressure">The pressure to enforce upon the subject.</param>
		public static byte[] GetSetDumpPressureCommand(int aPressure)
		{
			byte[] retVal = new byte[cCommandSetDumpPressure.Length];
			Array.Copy(cCommandSetDumpPressure, retVal, cCommandSetDumpPressure.Length);

			// Little endian
			if (aPressure == 0)
			{
				aPressure = 30;
			}
			// Little endian: the low byte goes at index 3 and the high byte at index 4.
			retVal[3] = (byte)aPressure;
			retVal[4] = (byte)(aPressure>>8);

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Get the operate pneumatics command with the given parameters.
		/// </summary>
		public static byte[] GetOperatePneumaticsCommand(byte aPump, byte aAdult, byte aDump, byte aStep)
		{
			byte[] retVal = new byte[cCommandOperatePneumatics.Length];
			Array.Copy(cCommandOperatePneumatics, retVal, cCommandOperatePneumatics.Length);

			// The slots are indexed back from the checksum, so the four bytes occupy indices 3..6
			// of the 8-byte template.
			retVal[cCommandOperatePneumatics.Length - 5] = aPump;
			retVal[cCommandOperatePneumatics.Length - 4] = aAdult;
			retVal[cCommandOperatePneumatics.Length - 3] = aDump;
			retVal[cCommandOperatePneumatics.Length - 2] = aStep;

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Get the set maximum pressure command with the given parameters.
		/// </summary>
		public static byte[] GetSetMaxPressureCommand(int aPressure)
		{
			// Values outside 0..280 throw before any bytes are built.
			if (aPressure < 0 || aPressure > cMaximumMaximumPressure)
			{
				throw new SystemException(string.Format(TangoUI.tmdExceptionMessagesGeneral.MaxPressureOutOfRangeFormat, aPressure));
			}

			byte[] retVal = new byte[cCommandSetMaximumPressure.Length];
			Array.Copy(cCommandSetMaximumPressure, retVal, cCommandSetMaximumPressure.Length);

			byte pressureLSB = (byte)(aPressure & 0x00ff);
			// For example, 280 = 0x0118 gives LSB 0x18 and MSB 0x01.
			byte pressureMSB = (byte)(( aPressure & 0xff00) >> 8);

			retVal[cCommandIndexMaxPressureLSB] = pressureLSB; 
			retVal[cCommandIndexMaxPressureMSB] = pressureMSB; 

			RecalculateChecksum(ref retVal);

			return retVal;
		}
				
		/// <summary>
		/// Get the set initial pressure command with the given parameters.
		/// </summary>
		public static byte[] GetSetInitialPressureCommand(int aPressure)
		{
			if (aPressure < 0 || aPressure > cMaximumInitialPressure)
			{
				throw new SystemException(string.Format(TangoUI.tmdExceptionMessagesGeneral.InitialPressureOutOfRangeFormat, aPressure));
			}

			byte[] retVal = new byte[cCommandSetInitialPressure.Length];
			Array.Copy(cCommandSetInitialPressure, retVal, cCommandSetInitialPressure.Length);

			byte pressureLSB = (byte)(aPressure & 0x00ff);
			byte pressureMSB = (byte)((aPressure & 0xff00) >> 8);
			retVal[cCommandIndexInitialPressureLSB] = pressureLSB;
			retVal[cCommandIndexInitialPressureMSB] = pressureMSB;

			RecalculateChecksum(ref retVal);

			return retVal;
		}

		/// <summary>
		/// Get the set deflate rate command with the given parameters.
		/// </summary>
		public static byte[] GetSetDeflateRateCommand(int aDeflateRate)
		{
			// The deflate rate is bounded by the initial-pressure limit of 280.
			if (aDeflateRate < 0 || aDeflateRate > cMaximumInitialPressure)
			{
				throw new SystemException(string.Format(TangoUI.tmdExceptionMessagesGeneral.DeflateRateOorFormat, aDeflateRate));
			}

			byte[] retVal = new byte[cCommandSetDeflateRate.Length];
			Array.Copy(cCommandSetDeflateRate, retVal, cCommandSetDeflateRate.Length);

			byte rateLSB = (byte)(aDeflateRate & 0x00ff);
			byte rateMSB = (byte)((aDeflateRate & 0xff00) >> 8);
			// The deflate rate starts at index 4, one byte later than the pressure commands, and
			// index 3 keeps its template value.
			retVal[cCommandIndexDeflateRateLSB] = rateLSB;
			retVal[cCommandIndexDeflateRateMSB] = rateMSB;

			RecalculateChecksum(ref retVal);

			return retVal;
		}
	}
}
