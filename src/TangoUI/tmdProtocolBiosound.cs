/*
 * Answers single-character commands from a serial peer and keeps the last Bp reading as an ASCII
 * reply buffer. While the Bp screen is showing, ProcessCharacters maps K and L to the main form's
 * StressSystemStartBp and StressSystemAbortBp, sends the stored buffer on T and a fixed reply on
 * U. SetNewBp stores the reading, or a default one if rejected, then sends a good or bad status
 * reply. Each stored byte gets bit 7 set when the stress port is not the USB port.
 */
using System;

namespace TangoUI
	{
	internal class tmdProtocolBiosound : tmdProtocolBase
		{
		private readonly int cMaxAllowableCharactersToProcess = 5;
		
		private byte[] FCurrentBp = new byte[15];
		private byte[] FResponseToU = new byte[] { 0x71 };
		private byte[] FBadReadingResponse = { 0x2D, 0x73, 0x4D };
		private byte[] FGoodReadingResponse = { 0x4F, 0x73, 0x4D };
		private byte[] FBiosoundFormat = { 0x70, 0x25, 0x30, 0x34, 0x78, 0x20, 0x25, 0x30, 0x34, 0x78, 0x20, 0x2F, 0x00 };

		public tmdProtocolBiosound()
			{
			FCurrentBp[0x00] = 0x70;
			FCurrentBp[0x01] = 0x30;
			FCurrentBp[0x02] = 0x30;
			FCurrentBp[0x03] = 0x30;
			FCurrentBp[0x04] = 0x30;
			FCurrentBp[0x05] = 0x20;
			FCurrentBp[0x06] = 0x30;
			FCurrentBp[0x07] = 0x30;
			FCurrentBp[0x08] = 0x30;
			FCurrentBp[0x09] = 0x30;
			FCurrentBp[0x0A] = 0x20;
			FCurrentBp[0x0B] = 0x2F;
			FCurrentBp[0x0C] = 0x00;
			}

		/*
		---------------------------------------------------------------------------------------------------- S
		ProcessCharacters
		*/
		public override void ProcessCharacters(uint aCount, byte[] aNewCharacters)
			{
			base.ProcessCharacters(aCount, aNewCharacters);

			// A batch of 6 bytes is dropped whole; a batch of 5 or fewer is handled byte by byte.
			if (aCount <= cMaxAllowableCharactersToProcess)
				{
				for (int x = 0; x < aCount; x++)
					{
					if (IsBpScreen())
						{
						// In stat mode only L gets through; other characters are skipped.
						// Characters not listed below do nothing.
						if (!IsStatMode() || aNewCharacters[x] == 'L')
							{
							switch ((char)aNewCharacters[x])
								{
								case 'K':
									Program.FMainForm.StressSystemStartBp();
									break;

								case 'L':
									Program.FMainForm.StressSystemAbortBp();
									break;

								case 'T':
									// Sends whatever StoreBpReading last produced, whose length
									// depends on the raw values.
									SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
									break;

								case 'U':
									SendToWorld(0, (uint)FResponseToU.Length, FResponseToU);
									break;
								}
							}
						}
					}
				}
			}

		/*
		---------------------------------------------------------------------------------------------------- S
		StoreBpReading
		*/
		private int StoreBpReading(ElsaFen.BpControl.smiBpReading aBp)
			{
			// X4 pads to at least four uppercase hex digits but does not truncate, so raw values
			// 120 and 80 give "p0078 0050 /" (12 bytes), and values above 0xFFFF make it longer.
			string biosound = string.Format("p{0:X4} {1:X4} /", aBp.SystolicReading.RawValue, aBp.DiastolicReading.RawValue);

			// Replaces the array, so the contents set in the constructor are only sent until the
			// first store.
			FCurrentBp = System.Text.ASCIIEncoding.ASCII.GetBytes(biosound);

			// For example 'p' (0x70) becomes 0xF0 when the two ports are different objects.
			if (!Object.ReferenceEquals(Program.FStressSerialPort, Program.FUsbSerialPort))
				{
				for (int x = 0; x < FCurrentBp.Length; x++)
					FCurrentBp[x] |= 0x80;
				}

			return FCurrentBp.Length; 
			}

		/*
		---------------------------------------------------------------------------------------------------- S
		ClearCurrentBpReading
		*/
		public override int ClearCurrentBpReading()
			{
			return StoreBpReading(new ElsaFen.BpControl.smiBpReading());
			}

		/*
		---------------------------------------------------------------------------------------------------- S
		SetNewBp
		*/
		public override void SetNewBp(ElsaFen.BpControl.smiBpReading aBp, bool aIsFromAbort)
			{
			// A default reading replaces the old one on rejection, so a later T never repeats the
			// previous value.
			if (IsGoodBp(aBp) && aBp.SystolicReading.RawValue > 0)
				{
				StoreBpReading(aBp);

				SendToWorld(0, (uint)FGoodReadingResponse.Length, FGoodReadingResponse);
				}
			else
				{ 
				StoreBpReading(new ElsaFen.BpControl.smiBpReading());

				SendToWorld(0, (uint)FBadReadingResponse.Length, FBadReadingResponse);
				}
			}
		}
	}
