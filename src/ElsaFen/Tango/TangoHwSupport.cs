using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.WindowsCE.Forms;

namespace ElsaFen.Tango
{
	/// <summary>
	/// Static facade that picks the PXA or Vybrid driver layer on each call, based on the processor
	/// family detected at run time. Callers never touch TangoHwSupportPxa or TangoHwSupportVf50
	/// directly.
	/// </summary>
	internal class TangoHwSupport
	{
		/// <summary>
		/// Starts as SocFamily_None. GetIsCpuPxa(true) fills it in on first use. Only
		/// SetProcessorFamily writes it.
		/// </summary>
		static public CpuDetect.eSocFamily FCpuFamily = CpuDetect.eSocFamily.SocFamily_None;

		// Error return codes
		static public readonly int TRUE			= 1;
		/// <summary>
		/// TRUE and FALSE are ints because the native layers take and return 1/0 flags, not bools.
		/// </summary>
		static public readonly int FALSE		= 0;

		// gpio assignments on the PXA
		private const uint cGpioPxaBpReset							= 82;
		private const uint cGpioPxaLcdBacklightControl				= 39;
		private const uint cGpioPxaSerialEcgTriggerNotification	= 35;
		private const uint cGpioPxaInternalEcgPowerControl			= 37;
		private const uint cGpioPxaStressSystemUsbConnected		= 98;
		private const uint cGpioPxaStressSystemSerialPortConnected	= 0;
		private const uint cGpioPxaBpFlagEcg						= 33;
		private const uint cGpioPxaBpFlagKSound					= 34;

		// gpio assignments on the vybrid
		private const uint cGpioVf50BpReset						= 91;
		private const uint cGpioVf50LcdBacklightControl			= 45;
		private const uint cGpioVf50SerialEcgTriggerNotification	= 39;
		private const uint cGpioVf50InternalEcgPowerControl		= 65;
		private const uint cGpioVf50StressSystemUsbConnected		= 102;
		private const uint cGpioVf50StressSystemSerialPortConnected = 2;
		private const uint cGpioVf50BpFlagEcg						= 64;
		private const uint cGpioVf50BpFlagKSound					= 38;

		// LCD gpio on the vybrid
		private const uint cGpioLcdPower				= 111;
		private const uint cGpioLcdEnable				= 21;
		private const uint cGpioLcdClock				= 107;
		private const uint cGpioLcdHSynch				= 105;
		private const uint cGpioLcdVSynch				= 106;
		private const uint cGpioLcdDataEnable			= 109;
		private const uint cGpioLcdBacklightEnable	= 45;
		private const uint cGpioLcdBacklightPwm		= 30;
		private const uint cGpioAltFnLcdVSynch		= 4;
		
		// gpio numbers depend on processor type.  These numbers will change when we
		// look as which processor we have connected
		private static uint FGpioBpReset 				= cGpioVf50BpReset;
		private static uint FGpioLcdBacklightControl		= cGpioVf50LcdBacklightControl; 
		private static uint FGpioSerialEcgTriggerNotification = cGpioVf50SerialEcgTriggerNotification;
		private static uint FGpioInternalEcgPowerControl	= cGpioVf50InternalEcgPowerControl;
		private static uint FGpioStressSystemUsbConnected	= cGpioVf50StressSystemUsbConnected;
		private static uint FGpioStressSystemSerialPortConnected = cGpioVf50StressSystemSerialPortConnected; 
		private static uint FGpioBpFlagEcg				= cGpioVf50BpFlagEcg;
		private static uint FGpioBpFlagKSound				= cGpioVf50BpFlagKSound;
		
		#region Tango Hardware
		// If you change the dll name here, don't forget to change 
		// the makefile which links in correct C files!!
		public const string DllFilename = "Unknown.Dll";
		
		// ------------------------------------
		// Qtouch keypad support - Start
		// ------------------------------------
		// Set up a callback function when key states chane
		public delegate void KeyChangeCallbackDelegate(uint aCurrentKeys);
		[DllImport(DllFilename, EntryPoint="QtouchInit")]	public static extern int QtouchInit();
		[DllImport(DllFilename, EntryPoint="QtouchDeInit")] public static extern void QtouchDeInit();
		[DllImport(DllFilename, EntryPoint="QtouchReadBytes")] public static extern int QtouchReadBytes(IntPtr aBytes, int aOffset, int aCount);
		[DllImport(DllFilename, EntryPoint="QtouchWriteBytes")] public static extern int QtouchWriteBytes(IntPtr aBytes, int aOffset, int aCount);
		[DllImport(DllFilename, EntryPoint="QtouchStopInterrupt")] public static extern int QtouchStopInterrupt();
		[DllImport(DllFilename, EntryPoint="QtouchStartInterrupt")] public static extern int QtouchStartInterrupt(uint aThreadPriority, KeyChangeCallbackDelegate aCallback);
		[DllImport(DllFilename, EntryPoint="QtouchGetKeyInfo")] public static extern int QtouchGetKeyInfo(IntPtr aDataPtr, int aOffset, int aCount);
		[DllImport(DllFilename, EntryPoint="QtouchGetKeyThresholds")] public static extern int QtouchGetKeyThresholds(out byte aKeyThreshold0, out byte aKeyThreshold1, out byte aKeyThreshold2, out byte aKeyThreshold3, out byte aKeyThreshold4, out byte aKeyThreshold5);
		[DllImport(DllFilename, EntryPoint="QtouchSetForNormalTangoOperation")] public static extern int QtouchSetForNormalTangoOperation();
		[DllImport(DllFilename, EntryPoint="QtouchSetForWakeOperation")] public static extern int QtouchSetForWakeOperation();
		[DllImport(DllFilename, EntryPoint="QtouchGetRawKeyDetection")] public static extern int QtouchGetRawKeyDetection(out uint aKeyDetect);
		[DllImport(DllFilename, EntryPoint="QtouchSetKeyNotifications")]	public static extern int QtouchSetKeyNotifications(uint aKeyMask); 
		// ------------------------------------
		// Qtouch keypad support - End
		// ------------------------------------
		// Get more button states
		[DllImport(DllFilename, EntryPoint="ButtonInit")] public static extern void ButtonInit();
		[DllImport(DllFilename, EntryPoint="ButtonDeinit")] public static extern void ButtonDeinit();
		[DllImport(DllFilename, EntryPoint="ButtonStartInterrupt")] public static extern int ButtonStartInterrupt(uint aThreadPriority, KeyChangeCallbackDelegate aCallback);
		[DllImport(DllFilename, EntryPoint="ButtonStopInterrupt")] public static extern int ButtonStopInterrupt();

		#endregion
		


		// High level routines to make it compatible with both uP

		static private void SetProcessorFamily(CpuDetect.eSocFamily aCpuFamily)
		{
			// Detected family is PXA: switch every pin field to the PXA numbers and record the
			// family.
			if (CpuDetect.eSocFamily.SocFamily_PXA == aCpuFamily)
			{
				FCpuFamily = CpuDetect.eSocFamily.SocFamily_PXA;
				FGpioBpReset 							= cGpioPxaBpReset;						
				FGpioLcdBacklightControl 				= cGpioPxaLcdBacklightControl;
				FGpioSerialEcgTriggerNotification		= cGpioPxaSerialEcgTriggerNotification;
				FGpioInternalEcgPowerControl 			= cGpioPxaInternalEcgPowerControl;
				FGpioStressSystemUsbConnected			= cGpioPxaStressSystemUsbConnected;
				FGpioStressSystemSerialPortConnected 	= cGpioPxaStressSystemSerialPortConnected; 
				FGpioBpFlagEcg							= cGpioPxaBpFlagEcg;
				FGpioBpFlagKSound						= cGpioPxaBpFlagKSound;
				return;
			}
			
			// Detected family is Vybrid: reload the Vybrid numbers, so calling this again after a
			// PXA result still gives a consistent set.
			if (CpuDetect.eSocFamily.SocFamily_Vybrid == aCpuFamily)
			{
				FCpuFamily = CpuDetect.eSocFamily.SocFamily_Vybrid;
				FGpioBpReset 							= cGpioVf50BpReset;						
				FGpioLcdBacklightControl 				= cGpioVf50LcdBacklightControl;
				FGpioSerialEcgTriggerNotification		= cGpioVf50SerialEcgTriggerNotification;
				FGpioInternalEcgPowerControl 			= cGpioVf50InternalEcgPowerControl;
				FGpioStressSystemUsbConnected			= cGpioVf50StressSystemUsbConnected;
				FGpioStressSystemSerialPortConnected 	= cGpioVf50StressSystemSerialPortConnected; 
				FGpioBpFlagEcg							= cGpioVf50BpFlagEcg;
				FGpioBpFlagKSound						= cGpioVf50BpFlagKSound;
				return;
			} // if 
			
			// if we get here, then we could not identify the processor.  If we don't set
			// the processor then it can cause fatal errors 
			FCpuFamily = CpuDetect.eSocFamily.SocFamily_None;
			return;
						 
		} // SetProcessorFamily 
		

		/// <summary>
		/// Returns true for PXA and false for Vybrid. With aWantGetInfo true, an unknown family
		/// triggers one detection attempt and then one recheck with false. If detection still gives
		/// no PXA or Vybrid answer, the method throws instead of falling through to either driver.
		/// Every dispatcher below passes true, so detection happens lazily on the first hardware
		/// call.
		/// </summary>
		static public bool GetIsCpuPxa(bool aWantGetInfo)
		{
	    	switch (FCpuFamily)
	    	{
		    	case CpuDetect.eSocFamily.SocFamily_PXA:
		    		return true;
		    		
		    	case CpuDetect.eSocFamily.SocFamily_Vybrid:
		    		return false;
		    		
		    	case CpuDetect.eSocFamily.SocFamily_Tegra:
		    	default:
		    		if (aWantGetInfo)
		    		{
		    			SetProcessorFamily(CpuDetect.Cop_GetSocFamily());
		    			// Recursing with false caps detection at one attempt per call, so there is
		    			// no unbounded recursion.
		    			return GetIsCpuPxa(false);
		    		}
		    		else
		    		{
		    			// If we got this far in the system, we should have
		    			// identified the processor but we don't know.  This is fatal
		    			// to allow processing to continue.
		            	throw new Exception("Could not determine processor type");
		    		};
		    		
	    	};

		} // GetIsCpuPxa 
		
				
		// Tango initialize and deinit
		static public int TangoInit()
		{
			// On PXA the native TangoInit result is returned directly. On Vybrid this value is the
			// VF50 init result, and the pin setup that follows does not change it.
			int aResult = FALSE;
			
			if (GetIsCpuPxa(true))
			{
				// I2C is brought up before the PXA TangoInit.
				TangoHwSupportPxa.I2CInit();  
				return TangoHwSupportPxa.TangoInit();
			}

			// configure some gpio
			aResult = TangoHwSupportVf50.VF50_TangoInit();
			SetGpioAlternateFunction(FGpioStressSystemUsbConnected, 0, FALSE);
			SetGpioAlternateFunction(FGpioStressSystemSerialPortConnected, 0, FALSE);
			SetGpioAlternateFunction(FGpioBpFlagEcg, 0, FALSE);
			TangoHwSupportVf50.VF50_SetGpioInputEnable(FGpioStressSystemUsbConnected, TRUE);
			TangoHwSupportVf50.VF50_SetGpioInputEnable(FGpioStressSystemSerialPortConnected, TRUE);
			TangoHwSupportVf50.VF50_SetGpioInputEnable(FGpioBpFlagEcg, TRUE);
			TangoHwSupportVf50.VF50_SetGpioInputEnable(FGpioInternalEcgPowerControl, TRUE);
			TangoHwSupportVf50.VF50_SetGpioInputEnable(cGpioLcdPower, TRUE);
			
			return aResult;

		} // TangoInit 
		
		
		
		/// <summary>
		/// Undoes TangoInit. On PXA the order is the reverse of init: the driver first, then I2C.
		/// </summary>
		static public void TangoDeInit() 
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.TangoDeInit();
				TangoHwSupportPxa.I2CDeInit();  
				return;
			};
			
			// make sure we turn the screen backlight back on
			SetLcdBacklightAsGpioOn(); 

			// The backlight pin is forced on as a GPIO before the VF50 deinit, so the screen is
			// left lit after this layer shuts down.
			TangoHwSupportVf50.VF50_TangoDeinit();

		} // TangoDeInit 		
		
		
		
		/// <summary>
		/// aEvenNumbers and aWantEnable are passed unchanged to the family driver. Their meaning is
		/// defined there.
		/// </summary>
		static public void PwmSetClockEnable(int aEvenNumbers, int aWantEnable)
		{
			// Do some clock config for the PWMs we use on the vybrid.  The
			// processor defaults to gate the clocks off.
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.PwmSetClockEnable(aEvenNumbers, aWantEnable);
				return;
			}
			
			TangoHwSupportVf50.PwmSetClockEnable(aEvenNumbers, aWantEnable);
			return;

		} // PwmSetClockEnable() 		


		static public int PwmGetRegisters(uint aPwmNumber, out uint aControlRegister, out uint aDutyCycleRegister, out uint aPeriodRegister)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.PwmGetRegisters(aPwmNumber, out aControlRegister, out aDutyCycleRegister, out aPeriodRegister);
			}
			
			return TangoHwSupportVf50.PwmGetRegisters(aPwmNumber, out aControlRegister, out aDutyCycleRegister, out aPeriodRegister);
			
		} // PwmGetRegisters() 		


		static public int PwmSetRegisters(uint aPwmNumber, uint aControlRegister, uint aDutyCycleRegister, uint aPeriodRegister)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.PwmSetRegisters(aPwmNumber, aControlRegister, aDutyCycleRegister, aPeriodRegister);
			}
			
			return TangoHwSupportVf50.PwmSetRegisters(aPwmNumber, aControlRegister, aDutyCycleRegister, aPeriodRegister);
			
		} // PwmSetRegisters() 		
		

		
		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		/* PwmSetDutyCycleByPercent() 
    	/*-------------------------------------------------------------*/
		static public int PwmSetDutyCycleByPercent(int aPwmNumber, int aPercent)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.PwmSetDutyCycleByPercent(aPwmNumber, aPercent);
			}
			
			return TangoHwSupportVf50.PwmSetDutyCycleByPercent(aPwmNumber, aPercent);

		} // PwmSetDutyCycleByPercent() 		


		static public int BacklightInit() 
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.BacklightInit();
			}
			
			return TangoHwSupportVf50.VF50_BacklightInit();
			
		} // BacklightInit() 		


		static public void BacklightDeInit() 
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.BacklightDeInit();
				return;
			}
			
			TangoHwSupportVf50.VF50_BacklightDeInit();
			
		} // BacklightDeInit() 		


		/// <summary>
		/// aPercentValue is a duty cycle in percent. SetLcdBrightness relies on 0 meaning off.
		/// </summary>
		static public int SetBacklightDutyCycle(int aPercentValue) 
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetBacklightDutyCycle(aPercentValue);
			};
			
			return TangoHwSupportVf50.VF50_SetBacklightDutyCycle(aPercentValue);

		} // SetBacklightDutyCycle() 		


		static public int GetBacklightDutyCycle(out int aPercentValue) 
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetBacklightDutyCycle(out aPercentValue);
			}
			
			return TangoHwSupportVf50.VF50_GetBacklightDutyCycle(out aPercentValue);

		} // GetBacklightDutyCycle() 		


		static public int GetCodecRegister(uint aRegisterAddress, out uint aRegisterValue)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetCodecRegister(aRegisterAddress, out aRegisterValue);
			}
			
			return TangoHwSupportVf50.VF50_GetCodecRegister(aRegisterAddress, out aRegisterValue);

		} // GetCodecRegister() 		



		static public int SetCodecRegister(uint aRegisterAddress, uint aRegisterValue)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetCodecRegister(aRegisterAddress, aRegisterValue);
			}
			
			return TangoHwSupportVf50.VF50_SetCodecRegister(aRegisterAddress, aRegisterValue);

		} // SetCodecRegister() 		



		// Volume control applies to both headphones and speaker 
		static public int GetHeadphoneVolume(out int aIsMuted, out int aIsGainAdjustEnabled, out int aVolumeAttenuation)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetHeadphoneVolume(out aIsMuted, out aIsGainAdjustEnabled, out aVolumeAttenuation);
			}
			
			return TangoHwSupportVf50.VF50_GetHeadphoneVolume(out aIsMuted, out aIsGainAdjustEnabled, out aVolumeAttenuation);

		} // GetHeadphoneVolume() 		



		static public int SetHeadphoneVolume(int aWantMute, int aWantAdjustGainNow, int aVolumeAttenuation)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetHeadphoneVolume(aWantMute, aWantAdjustGainNow, aVolumeAttenuation);
			}
			
			return TangoHwSupportVf50.VF50_SetHeadphoneVolume(aWantMute, aWantAdjustGainNow, aVolumeAttenuation);

		} // SetHeadphoneVolume() 		



		static public int SetHeadphoneMute(int aWantMute)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetHeadphoneMute(aWantMute);
			}
			
			return TangoHwSupportVf50.VF50_SetHeadphoneMute(aWantMute);

		} // SetHeadphoneMute() 		



		// Volume control applies to both headphones and speaker 
		static public int GetSpeakerVolume(out int aIsMuted, out int aIsGainAdjustEnabled, out int aVolumeAttenuation)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetSpeakerVolume(out aIsMuted, out aIsGainAdjustEnabled, out aVolumeAttenuation);
			}
			
			return TangoHwSupportVf50.VF50_GetSpeakerVolume(out aIsMuted, out aIsGainAdjustEnabled, out aVolumeAttenuation);

		} // GetSpeakerVolume() 		



		static public int SetSpeakerVolume(int aWantMute, int aWantAdjustGainNow, int aVolumeAttenuation)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetSpeakerVolume(aWantMute, aWantAdjustGainNow, aVolumeAttenuation);
			}
					
			return TangoHwSupportVf50.VF50_SetSpeakerVolume(aWantMute, aWantAdjustGainNow, aVolumeAttenuation);

		} // SetSpeakerVolume() 		



		static public int SetSpeakerMute(int aWantMute)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetSpeakerMute(aWantMute);
			}
			
			return TangoHwSupportVf50.VF50_SetSpeakerMute(aWantMute);

		} // SetSpeakerMute() 		



		static public int GetSpeakerSource(out int aWantHeadphone)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetSpeakerSource(out aWantHeadphone);
			}
			
			return TangoHwSupportVf50.VF50_GetSpeakerSource(out aWantHeadphone);

		} // GetSpeakerSource() 		


		static public int SetSpeakerSource(int aWantHeadphone)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetSpeakerSource(aWantHeadphone);
			}
			
			return TangoHwSupportVf50.VF50_SetSpeakerSource(aWantHeadphone);

		} // SetSpeakerSource() 		

		static public int SetPcBeepVolume(int aToHeadphoneMixer, int aToSpeakerMixer, int aToPhoneMixer, int aVolume)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetPcBeepVolume(aToHeadphoneMixer, aToSpeakerMixer, aToPhoneMixer, aVolume);
			}
			
			return TangoHwSupportVf50.VF50_SetPcBeepVolume(aToHeadphoneMixer, aToSpeakerMixer, aToPhoneMixer, aVolume);

		} // SetPcBeepVolume() 		



		static public int GetPcBeepVolume(out int aToHeadphoneMixer, out int aToSpeakerMixer, out int aToPhoneMixer, out int aVolume)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetPcBeepVolume(out aToHeadphoneMixer, out aToSpeakerMixer, out aToPhoneMixer, out aVolume);
			}
			
			return TangoHwSupportVf50.VF50_GetPcBeepVolume(out aToHeadphoneMixer, out aToSpeakerMixer, out aToPhoneMixer, out aVolume);

		} // GetPcBeepVolume() 		



		static public int SetLineInGain(int aToHeadphoneMixer, int aToSpeakerMixer, int aToPhoneMixer, int aGain)
		{
			if (GetIsCpuPxa(true))
			{				
				return TangoHwSupportPxa.SetLineInGain(aToHeadphoneMixer, aToSpeakerMixer, aToPhoneMixer, aGain);
			}
			
			return TangoHwSupportVf50.VF50_SetLineInGain(aToHeadphoneMixer, aToSpeakerMixer, aToPhoneMixer, aGain);

		} // SetLineInGain() 		



		static public int GetLineInGain(out int aToHeadphoneMixer, out int aToSpeakerMixer, out int aToPhoneMixer, out int aVolume)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetLineInGain(out aToHeadphoneMixer, out aToSpeakerMixer, out aToPhoneMixer, out aVolume);
			}
			
			return TangoHwSupportVf50.VF50_GetLineInGain(out aToHeadphoneMixer, out aToSpeakerMixer, out aToPhoneMixer, out aVolume);

		} // GetLineInGain() 		


		
		
		static public int BeeperInit()
		{

			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.BeeperInit();
			}
			
			return TangoHwSupportVf50.VF50_BeeperInit();

		} // BeeperInit() 		


		static public void BeeperDeInit()
		{
			
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.BeeperDeInit();
				return;
			}
			
			TangoHwSupportVf50.VF50_BeeperDeInit();

		} // BeeperDeInit() 		


		static public int BeeperStart()
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.BeeperStart();
			}
			
			return TangoHwSupportVf50.VF50_BeeperStart();

		} // BeeperStart() 		


		static public int BeeperStop()
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.BeeperStop();
			}
			
			return TangoHwSupportVf50.VF50_BeeperStop();

		} // BeeperStop() 		



		static public int IsBeeperActive(out int aIsActive)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.IsBeeperActive(out aIsActive);
			}
			
			return TangoHwSupportVf50.VF50_IsBeeperActive(out aIsActive);

		} // IsBeeperActive() 		



		static public int BeeperSetFrequencyDivisor(int aWantBeeperOn, int aFrequencyDivisor)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.BeeperSetFrequencyDivisor(aWantBeeperOn, aFrequencyDivisor);
			}
			
			return TangoHwSupportVf50.VF50_BeeperSetFrequencyDivisor(aWantBeeperOn, aFrequencyDivisor);

		} // BeeperSetFrequencyDivisor() 		


		/// <summary>
		/// Out values are raw register contents from the family driver. They are only meaningful to
		/// BeeperSetRegisters on the same family.
		/// </summary>
		static public void BeeperGetRegisters(out uint aControlRegister, out uint aDutyCycleRegister, out uint aPeriodRegister)
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.BeeperGetRegisters(out aControlRegister, out aDutyCycleRegister, out aPeriodRegister);
				return;
			}
			
			TangoHwSupportVf50.BeeperGetRegisters(out aControlRegister, out aDutyCycleRegister, out aPeriodRegister);

		} // BeeperGetRegisters() 		


		static public int BeeperSetRegisters(uint aControlRegister, uint aDutyCycleRegister, uint aPeriodRegister)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.BeeperSetRegisters(aControlRegister, aDutyCycleRegister, aPeriodRegister);
			}
			
			return TangoHwSupportVf50.BeeperSetRegisters(aControlRegister, aDutyCycleRegister, aPeriodRegister);

		} // BeeperSetRegisters()



		static public void I2CInit()
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.I2CInit();
				return;
			}
			
			TangoHwSupportVf50.VF50_I2CInit();

		} // I2CInit() 		



		/// <summary>
		/// On both families the byte array goes straight to the native driver. aMaxCount must not
		/// exceed aBuffer.Length.
		/// </summary>
		static public int I2CBurstRead(byte uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] byte[] aBuffer, byte aOffset, uint aMaxCount)
		{
			if (GetIsCpuPxa(true))
			{				
				return TangoHwSupportPxa.I2CBurstRead(uSlaveAddress, aBuffer, aOffset, aMaxCount);
			}
			
			return TangoHwSupportVf50.VF50_I2CBurstRead(uSlaveAddress, aBuffer, aOffset, aMaxCount);

		} // I2CBurstRead() 		



		static public int I2CBurstWrite(byte uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] byte[] aBuffer, byte aOffset, uint aCount)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.I2CBurstWrite(uSlaveAddress, aBuffer, aOffset, aCount);
			}
			
			return TangoHwSupportVf50.VF50_I2CBurstWrite(uSlaveAddress, aBuffer, aOffset, aCount);

		} // I2CBurstWrite() 		



		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Exit and release 
    	/*-------------------------------------------------------------*/
		static public void I2CDeInit()
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.I2CDeInit();
				return;
			}
			
			TangoHwSupportVf50.VF50_I2CDeInit();

		} // I2CDeInit() 		



		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Ensure the mutex is valid and get it.  
    	/*-------------------------------------------------------------*/
		static public int GetI2CLock(uint timeout)
		{
			// The timeout is passed through as is. The return follows the driver convention of
			// TRUE on success and FALSE on failure.
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetI2CLock(timeout);
			}
			
			return TangoHwSupportVf50.GetI2CLock(timeout);

		} // GetI2CLock() 		


		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Release the mutex so that other processes may access the driver
    	/*-------------------------------------------------------------*/
		static public int ReleaseI2CLock()
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.ReleaseI2CLock();
			}
			
			return TangoHwSupportVf50.ReleaseI2CLock();

		} // ReleaseI2CLock() 		




		static public int CreateI2CMutex()
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.CreateI2CMutex();
			}
			
			return TangoHwSupportVf50.CreateI2CMutex();

		} // CreateI2CMutex() 		
		

		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Read the local slave address
    	/*-------------------------------------------------------------*/
		static public int I2CGetLocalSlaveAddress(ref byte[] aAddress)
		{

			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.I2CGetLocalSlaveAddress(ref aAddress);
			}
			
			return TangoHwSupportVf50.I2CGetLocalSlaveAddress(ref aAddress);

		} // I2CGetLocalSlaveAddress() 		



		// This is the call to read from another device on the bus.  The device supports auto inc addresses
		// and can read up to 2 bytes of data
		static public int I2CReadBuffer(ushort uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] ushort[] aBuffer, ushort aOffset, uint aMaxCount)
		{
			int aResult;
			int aSourcePtr = 0;
			int aTargetPtr = 0;

			if (GetIsCpuPxa(true))
			{				
				ushort aReturnValue;
				// On PXA the transfer is byte-wide, so a temporary byte buffer is filled and then
				// packed. Slave address, offset and count are truncated to bytes, so counts above
				// 255 wrap.
				byte[] aInternalBuffer = new byte[aMaxCount];

				aResult = TangoHwSupportPxa.I2CBurstRead((byte) uSlaveAddress, aInternalBuffer, (byte) (aOffset), (byte) (aMaxCount));

				// pack the bytes read into 16 bit words, low byte first
				if (TangoHwSupportPxa.FALSE != aResult)
				{
					// The loop index also advances inside the body, so each pass consumes two
					// bytes and writes one word.
					for (aSourcePtr = 0; aSourcePtr < aMaxCount; aSourcePtr++ )
					{
						aReturnValue = aInternalBuffer[aSourcePtr];
	
						// next byte available?
						aSourcePtr++;						
						// An odd count leaves the last word with a zero high byte.
						if (aSourcePtr < aMaxCount) 
							aReturnValue += (ushort) ((aInternalBuffer[aSourcePtr] << 8) & 0xff00);
						
						// store to return buffer
						aBuffer[aTargetPtr] = aReturnValue;
						aTargetPtr++;
					}; // for 
				}; // if transfer worked
				// On failure aBuffer is left untouched and the driver's FALSE is returned.
				return aResult;
			}; // if pxa
			
			return TangoHwSupportVf50.VF50_I2CReadBuffer(uSlaveAddress, aBuffer, aOffset, aMaxCount);

		} // I2CReadBuffer() 		



		/// <summary>
		/// Mirror of I2CReadBuffer: aCount is a byte count, and each word is split low byte first.
		/// Example: aCount = 3 with words {0x1234, 0x0056} sends 0x34, 0x12, 0x56. aBuffer must
		/// hold (aCount + 1) / 2 words.
		/// </summary>
		static public int I2CWriteBuffer(ushort uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] ushort[] aBuffer, ushort aOffset, uint aCount)
		{
			int aSourcePtr = 0;
			int aTargetPtr = 0;

			if (GetIsCpuPxa(true))
			{
				byte[] aInternalBuffer = new byte[aCount];
				aSourcePtr = 0;
				for (; aSourcePtr < aCount; aSourcePtr ++)
				{
					aInternalBuffer[aSourcePtr] = (byte) aBuffer[aTargetPtr];
	
					// next byte available?
					aSourcePtr++;						
					// With an odd aCount, the high byte of the last word is dropped.
					if (aSourcePtr < aCount) 
						aInternalBuffer[aSourcePtr] = (byte) (aBuffer[aTargetPtr] >> 8);
					
					aTargetPtr++;
				}; // for 
				// As in the read path, address, offset and count are cast to byte for the PXA
				// driver.
				return TangoHwSupportPxa.I2CBurstWrite((byte) uSlaveAddress, aInternalBuffer, (byte) aOffset, (byte) aCount);
			}; // if pxa
			
			return TangoHwSupportVf50.VF50_I2CWriteBuffer(uSlaveAddress, aBuffer, aOffset, aCount);

		} // I2CWriteBuffer() 		
		



		/// <summary>
		/// aRegisterCount and aCurrentRegisterValues are passed by reference because the driver
		/// fills them. A return of 0 means the read failed; SetLcdControlPxa checks for that.
		/// </summary>
		static public int GetCurrentRegisterValues(uint aRegisterBaseAddress, ref uint aRegisterCount, ref uint aCurrentRegisterValues)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetCurrentRegisterValues(aRegisterBaseAddress, ref aRegisterCount, ref aCurrentRegisterValues);
			}
			
			return TangoHwSupportVf50.VF50_GetCurrentRegisterValues(aRegisterBaseAddress, ref aRegisterCount, ref aCurrentRegisterValues);

		} // GetCurrentRegisterValues() 		




		static public int SetCurrentRegisterValue(uint aRegisterAddress, uint aRegisterValue)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.SetCurrentRegisterValue(aRegisterAddress, aRegisterValue);
			}
			
			return TangoHwSupportVf50.VF50_SetCurrentRegisterValue(aRegisterAddress, aRegisterValue);

		} // SetCurrentRegisterValue() 		


		static public uint GetGpioInterruptRequestNumber(uint aGpioNumber)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetGpioInterruptRequestNumber(aGpioNumber);
			}
			
			return TangoHwSupportVf50.VF50_GetGpioInterruptRequestNumber(aGpioNumber);

		} // GetGpioInterruptRequestNumber() 		



		static public uint RequestSystemInterrupt(uint aInterruptNumber)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.RequestSystemInterrupt(aInterruptNumber);
			}
			
			return TangoHwSupportVf50.VF50_RequestSystemInterrupt(aInterruptNumber);

		} // RequestSystemInterrupt() 		



		static public void ReleaseSystemInterrupt(uint aInterruptNumber)
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.ReleaseSystemInterrupt(aInterruptNumber);
				return;
			}
			
			TangoHwSupportVf50.VF50_ReleaseSystemInterrupt(aInterruptNumber);

		} // ReleaseSystemInterrupt() 		


		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Initialize the hardware for key capture
    	/* IN 	: none
		 * OUT	: -
		 * RET  : - 
		 * NOTE : This must be called before trying to use keypad I/O
		 * 		 
    	/*-------------------------------------------------------------*/
		static public void KeypadInit()
		{

			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.KeypadInit();
				return;
			}
			
			TangoHwSupportVf50.VF50_KeypadInit();

		} // KeypadInit()



		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// De-initialize in prep of shutdown
    	/* IN 	: none
		 * OUT	: -
		 * RET  : - 
    	/*-------------------------------------------------------------*/
		static public void KeypadDeinit()
		{

			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.KeypadDeinit();
				return;
			}
			
			TangoHwSupportVf50.VF50_KeypadDeinit();

		} // KeypadDeinit()



	

		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Set up a callback function when key states chane
    	/* IN 	: 
		 * OUT	: -
		 * RET  :  FALSE=> error
    	/*-------------------------------------------------------------*/
		static public int KeypadStartInterrupt(	uint aThreadPriority, KeyChangeCallbackDelegate aCallback)
		{
			
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.KeypadStartInterrupt(aThreadPriority, aCallback);
			}
			
			return TangoHwSupportVf50.VF50_KeypadStartInterrupt(aThreadPriority, aCallback);
			
		} // KeypadStartInterrupt()




		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Set up a callback function when key states chane
    	/* IN 	: 
		 * OUT	: -
		 * RET  :  FALSE=> error
    	/*-------------------------------------------------------------*/
		static public int ChangeKeypadCallbackRoutine( KeyChangeCallbackDelegate aCallback)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.ChangeKeypadCallbackRoutine(aCallback);
			}
			
			return TangoHwSupportVf50.ChangeKeypadCallbackRoutine(aCallback);

		} // ChangeKeypadCallbackRoutine()




		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Stop callbacks with a change 
    	/*-------------------------------------------------------------*/
		static public int KeypadStopInterrupt()
		{

			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.KeypadStopInterrupt();
			}
			
			return TangoHwSupportVf50.VF50_KeypadStopInterrupt();
			
		} // KeypadStopInterrupt()
			
		

		static public int ButtonGetCurrentState(out uint aCurrentButtonState)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.ButtonGetCurrentState(out aCurrentButtonState);
			}
			
			return TangoHwSupportVf50.ButtonGetCurrentState(out aCurrentButtonState);

		} // ButtonGetCurrentState() 				



		static public uint GetIsGpioSetAsOutput(uint aGpioNumber)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetIsGpioSetAsOutput(aGpioNumber);
			}
			
			return TangoHwSupportVf50.VF50_GetIsGpioSetAsOutput(aGpioNumber);

		} // GetIsGpioSetAsOutput() 		




		static public void SetGpioDirection(uint aGpioNumber, int aSetAsOutput)
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.SetGpioDirection(aGpioNumber, aSetAsOutput);
				return;
			}
			
			TangoHwSupportVf50.VF50_SetGpioDirection(aGpioNumber, aSetAsOutput);

		} // SetGpioDirection() 		


		static public uint GetGpioAlternateFunction(uint aGpioNumber)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetGpioAlternateFunction(aGpioNumber);
			}
			
			return TangoHwSupportVf50.VF50_GetGpioAlternateFunction(aGpioNumber);

		} // GetGpioAlternateFunction() 		


		static public int GetGpioLevel(uint aGpioNumber)
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.GetGpioLevel(aGpioNumber);
			}
			
			return TangoHwSupportVf50.VF50_GetGpioLevel(aGpioNumber);

		} // GetGpioLevel() 		


		static public void SetGpioLevel(uint aGpioNumber, uint aValue)
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.SetGpioLevel(aGpioNumber, aValue);
				return;
			}
			
			TangoHwSupportVf50.VF50_SetGpioLevel(aGpioNumber, aValue);

		} // SetGpioLevel() 		


		static public void SetGpioAlternateFunction(uint aGpioNumber, uint aAlternateFunction, int aSetAsOutput)
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.SetGpioAlternateFunction(aGpioNumber, aAlternateFunction, aSetAsOutput);
				return;
			}
			
			TangoHwSupportVf50.VF50_SetGpioAlternateFunction(aGpioNumber, aAlternateFunction, aSetAsOutput);

		} // SetGpioAlternateFunction() 		


		static public void GoToSleep()
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.GoToSleep();
				return;
			}
			
			TangoHwSupportVf50.GoToSleep();

		} // GoToSleep() 		



		static public void DoTransparentMode()
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.DoTransparentMode();
				return;
			}
			
			TangoHwSupportVf50.VF50_DoTransparentMode();

		} // DoTransparentMode() 		


		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Reboot the unit
    	/*-------------------------------------------------------------*/
		static public void RebootUnit(int aWantColdBoot)
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.RebootUnit(aWantColdBoot);
				return;
			}
			
			TangoHwSupportVf50.VF50_RebootUnit(aWantColdBoot);

		} // RebootUnit() 		



		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Enable LCD
    	/*-------------------------------------------------------------*/
		static public void EnableLcd()
		{
			if (GetIsCpuPxa(true))
			{
				TangoHwSupportPxa.EnableLcd();
				return;
			}
			
			TangoHwSupportVf50.VF50_EnableLcd();

		} // EnableLcd() 		




		static public IntPtr UsbGetUfnController()
		{
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.UsbGetUfnController();
			}
			
			return TangoHwSupportVf50.VF50_UsbGetUfnController();

		} // UsbGetUfnController() 		




		/// <summary>
		/// aNewClient is a raw pointer that the caller must keep pinned and valid for the length of
		/// the call.
		/// </summary>
		static public unsafe int UsbChangeClient (IntPtr aUsbFunctionControllerHandle, char *aNewClient)
		{
			
			if (GetIsCpuPxa(true))
			{
				return TangoHwSupportPxa.UsbChangeClient (aUsbFunctionControllerHandle, aNewClient);
			}
			
			return TangoHwSupportVf50.VF50_UsbChangeClient (aUsbFunctionControllerHandle, aNewClient);

		} // UsbChangeClient() 		





		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// Temporary routine useful in initial bringup of Tango
    	/*-------------------------------------------------------------*/
		static public int GetBoardSerial(out uint aSerialNumber)
		{
			// PXA boards have no serial number source here. The caller gets FALSE and all bits set
			// in aSerialNumber.
			if (GetIsCpuPxa(true))
			{
				aSerialNumber =0xffffffff;
				return FALSE;
			};
			
			return TangoHwSupportVf50.VF50_GetBoardSerial(out aSerialNumber);

		} // GetBoardSerial 		




		/// <summary>
		/// Drives the BP reset line high as an output GPIO, which holds the module in reset.
		/// </summary>
		static public void PutBpModuleInReset()
		{
			// The result is ignored. The call is made only to force detection, so FGpioBpReset
			// holds the right family's pin before it is read below.
			GetIsCpuPxa(true);
			// Alternate function 0 with output set makes the pin a plain driven GPIO before its
			// level is written.
			SetGpioAlternateFunction(FGpioBpReset, 0, TRUE);
			SetGpioLevel(FGpioBpReset, 1);      
		} // PutBpModuleInReset 		



		static public void ReleaseBpModuleFromReset()
		{
			GetIsCpuPxa(true);
			// Only the level is changed. This assumes PutBpModuleInReset already configured the
			// pin as an output.
			SetGpioLevel(FGpioBpReset, 0);      
		} // ReleaseBpModuleFromReset 		



		/// <summary>
		/// A non-zero pin level counts as connected.
		/// </summary>
		static public bool IsStressSystemConnectedRs232()
		{
			int aValue = GetGpioLevel(FGpioStressSystemSerialPortConnected);
			return (aValue != FALSE);
		} // IsStressSystemConnectedRs232 		



		static public bool IsStressSystemConnectedUsb()
		{
			int aValue = GetGpioLevel(FGpioStressSystemUsbConnected);
			return (aValue != FALSE);
		} // IsStressSystemConnectedUsb 		



		/// <summary>
		/// The PWM duty cycle is set first. The on/off control pin then follows it: 0 percent
		/// switches the pin off, and any other value switches it on.
		/// </summary>
		static public void SetLcdBrightness(int aNewBrightness)
		{
			SetBacklightDutyCycle(aNewBrightness);          
			
			if (aNewBrightness == 0)
			{
				// turn off 
				SetGpioLevel(FGpioLcdBacklightControl, 0);      
			}
			else
			{
				// turn on
				SetGpioLevel(FGpioLcdBacklightControl, 1);      
			};
			
		} // SetLcdBrightness 		



		/// <summary>
		/// Bypasses the PWM by making the backlight control pin a plain output held high.
		/// TangoDeInit uses this to leave the screen visible.
		/// </summary>
		static public void SetLcdBacklightAsGpioOn()
		{
			// Configure the backlight control pin as an output gpio and turn it on
			SetGpioAlternateFunction(FGpioLcdBacklightControl, 0, TRUE);

			SetGpioLevel(FGpioLcdBacklightControl, 1);

		} // SetLcdBacklightAsGpioOn 		



		/// <summary>
		/// The level is written low before the direction changes, so when the pin becomes an output
		/// it starts unsignalled rather than at a stale level.
		/// </summary>
		static public void SetSerialEcgTriggerDirection(bool aWantOutput)
		{
			int aIsOutput;
			
			if (aWantOutput) 
				{aIsOutput = TRUE;}
			else
				{aIsOutput = FALSE;};
				
			SetGpioLevel(FGpioSerialEcgTriggerNotification, 0);      
			SetGpioAlternateFunction(FGpioSerialEcgTriggerNotification, 0, aIsOutput);			

		} // SetSerialEcgTriggerDirection 		



		static public void SetSerialEcgTriggerLevel(bool aIsSignalled)
		{
			if (aIsSignalled)
			{
				SetGpioLevel(FGpioSerialEcgTriggerNotification, 1);
				return;
			}
			else
			{
				SetGpioLevel(FGpioSerialEcgTriggerNotification, 0);
			};

		} // SetSerialEcgTriggerLevel 		



		/// <summary>
		/// The ECG power control is active low: driving 0 powers the internal ECG and driving 1
		/// removes power. The pin is made an output on every call.
		/// </summary>
		static public void SetInternalEcgPower(bool aWantPower)
		{
			SetGpioDirection(FGpioInternalEcgPowerControl, TRUE);

			if (aWantPower)
				{SetGpioLevel(FGpioInternalEcgPowerControl, 0);}
			else
				{SetGpioLevel(FGpioInternalEcgPowerControl, 1);};

			return;
		} // SetInternalEcgPower 	



		/// <summary>
		/// Reads the same active-low pin, so level 0 is reported as powered.
		/// </summary>
		static public bool GetInternalEcgPower()
		{
			int aLevel;
			
			aLevel = TangoHwSupport.GetGpioLevel(FGpioInternalEcgPowerControl);
			if (aLevel == FALSE)
				{return true;}
			else
				{return false;};
		} // GetInternalEcgPower 		



		/// <summary>
		/// Any non-zero level on the BP ECG flag pin returns true.
		/// </summary>
		static public bool GetCurrentEcgGpioLevel()
		{
			int aLevel;
			aLevel  = GetGpioLevel(FGpioBpFlagEcg);
			return (aLevel != FALSE);
		} // GetCurrentEcgGpioLevel 		



		/// <summary>
		/// Enable puts the PXA audio and modem serial pins on alternate function 1. Clocks, frame
		/// sync and TX are outputs; the RX and modem input lines are inputs. Disable returns all
		/// six pins to plain GPIO inputs.
		/// </summary>
		private static void SetSoundControlPxa(bool aWantEnable)
		{
			if (aWantEnable)
			{
				// Audio clock is GPIO24    
				SetGpioAlternateFunction(24, 1, TRUE);
				SetGpioDirection(23, TRUE);

				// Audio frame sync is GPIO23     
				SetGpioAlternateFunction(23, 1, TRUE);
				SetGpioDirection(24, TRUE);

				// Audio output is SSPTX GPIO28     
				SetGpioAlternateFunction(28, 1, TRUE);
				SetGpioDirection(28, TRUE);

				// Audio input is SSPRX GPIO29
				SetGpioAlternateFunction(29, 1, FALSE);

				// Modem clock is GPIO27     
				SetGpioAlternateFunction(27, 1, TRUE);
				SetGpioDirection(27, TRUE);

				// Modem input is GPIO25     
				SetGpioAlternateFunction(25, 1, FALSE);
				
				return;

			}; // enable
			
			SetGpioAlternateFunction(24, 0, FALSE);     
			SetGpioAlternateFunction(23, 0, FALSE);     
			SetGpioAlternateFunction(28, 0, FALSE);     
			SetGpioAlternateFunction(29, 0, FALSE);     
			SetGpioAlternateFunction(27, 0, FALSE);     
			SetGpioAlternateFunction(25, 0, FALSE);     
			return;

		} // SetSoundControlPxa 		



		/// <summary>
		/// Vybrid counterpart of SetSoundControlPxa with its own pin numbers. Disable returns the
		/// same six pins to GPIO inputs.
		/// </summary>
		private static void SetSoundControlVf50(bool aWantEnable)
		{
			if (aWantEnable)
			{
				// Audio clock is SAI1_RXD    
				SetGpioAlternateFunction(16, 1, TRUE);
				SetGpioDirection(104, TRUE);

				// Audio frame sync is SAI1_TXFS     
				SetGpioAlternateFunction(104, 1, TRUE);
				SetGpioDirection(16, TRUE);

				// Audio output is SAI1_TDX     
				SetGpioAlternateFunction(9, 1, TRUE);
				SetGpioDirection(9, TRUE);

				// Audio input is SAI0_RXD
				SetGpioAlternateFunction(6, 1, FALSE);

				// Modem clock is SAI_TXCLK     
				SetGpioAlternateFunction(8, 1, TRUE);
				SetGpioDirection(8, TRUE);

				// Modem input is SAI0_TXDATA     
				SetGpioAlternateFunction(23, 1, FALSE);
				
				return;

			}; // enable
			
			SetGpioAlternateFunction(16, 0, FALSE);     
			SetGpioAlternateFunction(104, 0, FALSE);     
			SetGpioAlternateFunction(9, 0, FALSE);     
			SetGpioAlternateFunction(6, 0, FALSE);     
			SetGpioAlternateFunction(8, 0, FALSE);     
			SetGpioAlternateFunction(23, 0, FALSE);     
			return;


		} // SetSoundControlVf50 		



		/// <summary>
		/// aWantEnable selects between the mux-on and mux-off branches of the family routine.
		/// </summary>
		static public void SetSoundControl(bool aWantEnable)
		{
			if (GetIsCpuPxa(true))
			{
				SetSoundControlPxa(aWantEnable);
				return;
			}
			
			SetSoundControlVf50(aWantEnable); 

		} // SetSoundControl 		



		/// <summary>
		/// Sequences PXA LCD power, the controller enable bit and the data pin mux. The order is:
		/// power on, then controller disable, then pin mux, then controller enable, then power off
		/// or power pulse. Power is applied before anything else and removed only after the
		/// controller has stopped and the pins are parked.
		/// </summary>
		static private void SetLcdControlPxa(bool aWantEnableGpio, bool aWantPower, bool aWantEnableLcd)
		{
			// PXA27x data sheet specifies the LCD controller register and only
			// specifies the top 9 bits of the 32 bit register.  We use the contents of 
			// this register to determine if the LCD controller is active.
			uint aGramRamAddressRegister = 0x04400000;
			// One register is read per call, at the address held in aGramRamAddressRegister.
			uint aRegisterCount  = 1;
			uint aLcdControlRegisterValue  = 0;
			DateTime aBeginTime;
			DateTime aEndTime;
			
			// Becomes true only when pin 75 was in plain GPIO mode before this enable, meaning the
			// panel was fully off. Only then is the power line pulsed at the end.
			bool aWantFullLCD = false;

			/* ---------------------------------------------------------
			 * First, enable power
			 * Toggle LCD_PWR (GPIO_92) low, based on the Radisys BSP
			 * 
			 * ---------------------------------------------------------*/ 
			if (aWantPower) 
			{
				// turn  it on
				SetGpioAlternateFunction (92, 0, TRUE);
				// LCD power on this board is active low.
				SetGpioLevel(92, 0);

				// delay 30 mSecs, per Radisys BSP
				aBeginTime = DateTime.Now;
				// This loop spins without yielding for the 30 ms delay.
				aEndTime = aBeginTime.AddMilliseconds(30);
				while (0 >= (DateTime.Now.CompareTo(aEndTime))){;};
			}; // if wantPower 


			/* ----------------------------------
			 * If we are enabling the LCD then set the 
			 * control register bits here first.  If not,
			 * just enable the GPIO for later clear/reset
			 * ---------------------------------- */
			if (aWantEnableLcd) 
			{
				// Alternate function 0 on pin 75 means the pixel clock was not running, which
				// marks a cold start.
				if (0 == GetGpioAlternateFunction(75))
					aWantFullLCD = true;
					
				SetGpioAlternateFunction(75, 1, FALSE);
			}
			else
			{
				// The LCD on a tango doesn't turn on/off both things.
				// apparently the clock is kep on.  We only turn off the gpios to more
				// heavily gate off some leakage.  I profiled to part and many things but
				// can't find an leakage issue.  Still probaby leakage from the lcd
				//
				// Read the Lcd control register(s).  We may need multiple times to get
				// on stable READ
				if ((0 == GetCurrentRegisterValues (aGramRamAddressRegister, ref aRegisterCount, ref aLcdControlRegisterValue)) &&
					(0 == GetCurrentRegisterValues (aGramRamAddressRegister, ref aRegisterCount, ref aLcdControlRegisterValue)))
				{
					// If both reads fail, this fixed value is used as the base so the bits set
					// below still go into a full register word.
					aLcdControlRegisterValue = 0x07B00AF9;
				};
				
				// update the value of the read reg.. 
				aLcdControlRegisterValue |= 0x00000400;
				// Bit 0x400 is set here to ask the controller to stop. Completion is detected
				// through the start bit (bit 0) below.
				if (0 == SetCurrentRegisterValue(aGramRamAddressRegister, aLcdControlRegisterValue))
				{
					// try it again  - there are issues with the processor system here 
					SetCurrentRegisterValue(aGramRamAddressRegister, aLcdControlRegisterValue);
				};

				// Now, wait for the LCD access to stop.  We read and loop until the 
				// "Start" bit goes low.  The lcd gets disabled at the end of the frame,
				// so so 50 ms for safety and then just abandon the mission
				aLcdControlRegisterValue = 0x00000001;
				// Bit 0 is preset so the wait loop runs at least once.
				aBeginTime = DateTime.Now;
				aEndTime = aBeginTime.AddMilliseconds(50);
				
				while ((aLcdControlRegisterValue & 0x00000001) != 0x00000000)
				{
					int aResult;
					
					// The controller gets up to 50 ms to clear bit 0. After that, pin 75 is forced
					// to a low GPIO output and the wait ends anyway.
					aResult = DateTime.Now.CompareTo(aEndTime);

					// if the normal mode timed out, shut it down anyway
					if (0 < aResult)  
					{
						SetGpioAlternateFunction(75, 0, TRUE);
						SetGpioLevel(75, 0);
						break;
					};

					// read it again, if this read failed the assume we are still running
					if (0 == GetCurrentRegisterValues (aGramRamAddressRegister, ref aRegisterCount, ref aLcdControlRegisterValue))
					{
						// A failed read is treated as still running, so only a real read of bit 0
						// clear, or the timeout, ends the loop.
						aLcdControlRegisterValue = 0x00000001;
					};
				}; // while 
			}; // if disable lcd

			// Reconfigure the gpio. We do not want to disable them on Set only, since that causes
			// glitches in the data lines.  Disable in MFP always
			if (aWantEnableGpio)
			{
				// let pxa control
				SetGpioAlternateFunction(74, 1, FALSE);

				//Addr19
				SetGpioAlternateFunction(66, 1, FALSE);
				
				//Addr[18:12]
				SetGpioAlternateFunction(67, 1, FALSE);
				SetGpioAlternateFunction(68, 1, FALSE);
				SetGpioAlternateFunction(69, 1, FALSE);
				SetGpioAlternateFunction(70, 1, FALSE);
				SetGpioAlternateFunction(71, 1, FALSE);
				SetGpioAlternateFunction(73, 1, FALSE);

				SetGpioAlternateFunction(60, 1, FALSE);
				SetGpioAlternateFunction(61, 1, FALSE);
				SetGpioAlternateFunction(62, 1, FALSE);
				SetGpioAlternateFunction(63, 1, FALSE);				

				// Using external hardware for power control on tango
				SetGpioAlternateFunction(cGpioVf50BpFlagEcg, 1, FALSE);
				SetGpioAlternateFunction(cGpioVf50InternalEcgPowerControl, 1, FALSE);

				SetGpioAlternateFunction(54, 1, FALSE);
				SetGpioAlternateFunction(55, 1, FALSE);
				SetGpioAlternateFunction(56, 1, FALSE);
				SetGpioAlternateFunction(57, 1, FALSE);
				SetGpioAlternateFunction(58, 1, FALSE);				
				SetGpioAlternateFunction(59, 1, FALSE);
			}
			else
			{
				SetGpioAlternateFunction(74, 0, TRUE);     
				SetGpioLevel(74,0);

				SetGpioAlternateFunction(66, 0, TRUE);     
				SetGpioLevel(66,0);

				SetGpioAlternateFunction(67, 0, TRUE);     
				SetGpioLevel(67,0);
				SetGpioAlternateFunction(68, 0, TRUE);     
				SetGpioLevel(68,0);
				SetGpioAlternateFunction(69, 0, TRUE);     
				SetGpioLevel(69,0);
				SetGpioAlternateFunction(70, 0, TRUE);     
				SetGpioLevel(70,0);
				SetGpioAlternateFunction(71, 0, TRUE);     
				SetGpioLevel(71,0);
				SetGpioAlternateFunction(73, 0, TRUE);     
				SetGpioLevel(73,0);

				SetGpioAlternateFunction(60, 0, TRUE);     
				SetGpioLevel(60,0);

				SetGpioAlternateFunction(61, 0, TRUE);     
				SetGpioLevel(61,0);

				SetGpioAlternateFunction(62, 0, TRUE);     
				SetGpioLevel(62,0);

				SetGpioAlternateFunction(63, 0, TRUE);    
				SetGpioLevel(63,0); 

				// Using external hardware for power control on tango
				SetGpioAlternateFunction(cGpioVf50BpFlagEcg, 0, TRUE);     
				SetGpioLevel(cGpioVf50BpFlagEcg,0);

				SetGpioAlternateFunction(cGpioVf50InternalEcgPowerControl, 0, TRUE);     
				SetGpioLevel(cGpioVf50InternalEcgPowerControl,0);


				
				SetGpioAlternateFunction(54, 0, TRUE);   
				SetGpioLevel(54,0);  

				SetGpioAlternateFunction(55, 0, TRUE);   
				SetGpioLevel(55,0);  

				SetGpioAlternateFunction(56, 0, TRUE);   
				SetGpioLevel(56,0);  

				SetGpioAlternateFunction(57, 0, TRUE);     
				SetGpioLevel(57,0);

				SetGpioAlternateFunction(58, 0, TRUE);   
				SetGpioLevel(58,0);  

				SetGpioAlternateFunction(59, 0, TRUE);  
				SetGpioLevel(59,0);   
			
			}; // if disable gpio


			/*----------------------------------
			 * If we are enabling the LCD then set the 
			 * control register bits here last.  
			 * ----------------------------------*/
			if (aWantEnableLcd == true)
			{
				// get the output pixel clock enabled
				SetGpioAlternateFunction(75, 1, FALSE);
		
				// Read the Lcd control register(s).  We may need multiple times to get
				// on stable READ
				if ((0 == GetCurrentRegisterValues (aGramRamAddressRegister, ref aRegisterCount, ref aLcdControlRegisterValue)) &&
					(0 == GetCurrentRegisterValues (aGramRamAddressRegister, ref aRegisterCount, ref aLcdControlRegisterValue)))
				{
					aLcdControlRegisterValue = 0x07B00AF9;
				};

				// Set the Start bit
				aLcdControlRegisterValue |= 0x00000001;

				// Write the register back...
				if (0 == SetCurrentRegisterValue(aGramRamAddressRegister, aLcdControlRegisterValue))
					if (0 == SetCurrentRegisterValue(aGramRamAddressRegister, aLcdControlRegisterValue))
					{
						SetCurrentRegisterValue(aGramRamAddressRegister, aLcdControlRegisterValue);
					};

			}; // if 

			
			
			// --------------------------------
			// lastly, the power  
			/* ---------------------------------------------------------
			 * Now disable LCD power
			 * Toggle LCD_PWR (GPIO_92) high, based on the Radisys BSP
			 * 
			 * ---------------------------------------------------------*/ 
			if (aWantPower == false) 
			{
				// turn it off
				SetGpioAlternateFunction (92, 0, TRUE);
				SetGpioLevel(92, 1);
				return;
			}; // if disable power

			/* ---------------------------------------------------------
			 * Now enable LCD power - toggle GPIO 92
			 * ---------------------------------------------------------*/ 
			if (aWantFullLCD)
			{
				SetGpioLevel(92, 1);
			};
			
			// delay 30 mSecs
			DateTime aPoweronBeginTime = DateTime.Now;
			DateTime aPoweronEndTime = aPoweronBeginTime.AddMilliseconds(30);
			while (0 >= (DateTime.Now.CompareTo(aPoweronEndTime))) {;};
			
			if (aWantFullLCD)
			{
				SetGpioLevel(92,0);
			};
			return;

		} // SetLcdControlPxa		



		/// <summary>
		/// Vybrid LCD sequencing. The panel power pin is active low: FALSE turns it on and TRUE
		/// turns it off. Power on, 20 ms wait, enable, 20 ms wait, then pin mux. Shutdown runs the
		/// other way: mux off, enable off, power off. A 20 ms settle time always follows, so
		/// back-to-back calls cannot toggle the panel faster than that.
		/// </summary>
		static private void SetLcdControlVf50(bool aWantEnableGpio, bool aWantPower, bool aWantEnableLcd)
		{
			if (aWantPower)
			{
				// make sure we have been off long enough
				bool aLcdIsOn = TangoHwSupport.GetGpioLevel(cGpioLcdPower) == TangoHwSupport.FALSE;

				if (!aLcdIsOn)
				{
					// turn the panel power on
					TangoHwSupport.SetGpioLevel(cGpioLcdPower, (uint) TangoHwSupport.FALSE);

					// changes on boards shortly after AL2, there is a delay table for the power
					// off time, and the on time is negative the table values, which are ~ 15-20 ms.
					// Add in 20ms in case we are in "trending" mode and it isn't an exact value
					DateTime aWaitTime = DateTime.Now;
					// Unlike the PXA routine, these waits sleep 1 ms per pass instead of spinning.
					aWaitTime = aWaitTime.AddMilliseconds(20);
					while (0 >= DateTime.Now.CompareTo(aWaitTime))
						{Thread.Sleep(1);}; 

					// now enable and turn the HW chip on....
					if (aWantEnableLcd)
					{
						TangoHwSupport.SetGpioLevel(cGpioLcdEnable, (uint) TangoHwSupport.TRUE);
					};
					DateTime aWaitTime2 = DateTime.Now;
					aWaitTime2 = aWaitTime2.AddMilliseconds(20);
					while (0 >= DateTime.Now.CompareTo(aWaitTime2))
						{Thread.Sleep(1);}; 
				}; // if power was off
			}; // if power on

			// in case we left the LCD on but the app enables gpios, do it
			if (aWantEnableLcd == true) {TangoHwSupport.SetGpioLevel(cGpioLcdEnable, (uint) TangoHwSupport.TRUE);};
			
			
			// unmux the gpio if requested
			if (aWantEnableGpio)
			{
				TangoHwSupport.SetGpioAlternateFunction(cGpioLcdClock, 1, FALSE); 
				TangoHwSupport.SetGpioAlternateFunction(112, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(113, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(114, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(115, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(116, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(117, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(cGpioLcdHSynch, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(120, 1, FALSE);
				TangoHwSupport.SetGpioAlternateFunction(121, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(122, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(123, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(124, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(125, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(cGpioLcdVSynch, 1, FALSE); 
				TangoHwSupport.SetGpioAlternateFunction(128, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(129, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(130, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(131, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(132, 1, FALSE);     
				TangoHwSupport.SetGpioAlternateFunction(133, 1, FALSE);     
			}
			else
			{
				// put it in GPIO mode first
				TangoHwSupport.SetGpioAlternateFunction(cGpioLcdClock, 0, TRUE); 
				TangoHwSupport.SetGpioLevel(cGpioLcdClock, 0);
				TangoHwSupport.SetGpioAlternateFunction(112, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(112, 0);
				TangoHwSupport.SetGpioAlternateFunction(113, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(113, 0);
				TangoHwSupport.SetGpioAlternateFunction(114, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(114, 0);
				TangoHwSupport.SetGpioAlternateFunction(115, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(115, 0);
				TangoHwSupport.SetGpioAlternateFunction(116, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(116, 0);
				TangoHwSupport.SetGpioAlternateFunction(117, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(117, 0);
				TangoHwSupport.SetGpioAlternateFunction(cGpioLcdHSynch, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(cGpioLcdHSynch, 0);
				TangoHwSupport.SetGpioAlternateFunction(120, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(120, 0);
				TangoHwSupport.SetGpioAlternateFunction(121, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(121, 0);
				TangoHwSupport.SetGpioAlternateFunction(122, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(122, 0);
				TangoHwSupport.SetGpioAlternateFunction(123, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(123, 0);
				TangoHwSupport.SetGpioAlternateFunction(124, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(124, 0);
				TangoHwSupport.SetGpioAlternateFunction(125, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(125, 0);
				TangoHwSupport.SetGpioAlternateFunction(cGpioLcdVSynch, 0, TRUE); 
				TangoHwSupport.SetGpioLevel(cGpioLcdVSynch, 0);
				TangoHwSupport.SetGpioAlternateFunction(128, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(128, 0);
				TangoHwSupport.SetGpioAlternateFunction(129, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(129, 0);
				TangoHwSupport.SetGpioAlternateFunction(130, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(130, 0);
				TangoHwSupport.SetGpioAlternateFunction(131, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(131, 0);
				TangoHwSupport.SetGpioAlternateFunction(132, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(132, 0);
				TangoHwSupport.SetGpioAlternateFunction(133, 0, TRUE);     
				TangoHwSupport.SetGpioLevel(133, 0);
			};
			
			// put the LCD chip to disabled last, when all other data and signals are set to off
			if (aWantEnableLcd == false) {TangoHwSupport.SetGpioLevel(cGpioLcdEnable, (uint) TangoHwSupport.FALSE);};
			
			if (aWantPower == false) 
			{
				TangoHwSupport.SetGpioLevel(cGpioLcdPower, (uint) TangoHwSupport.TRUE);
			}

			// With the 15.4" panel there are issues with turning the
			// power off/on rapidly.  In normal application thread, not the diagnostics,
			// you can turn the power off/on continually to the panel and it won't show
			// correctly some transistions.  You must wait more.  This wait
			// time assures the LCD chip has migrated to inactive before you
			// attempt to turn it back on.
			DateTime aSettleTime = DateTime.Now;
			// This 20 ms settle runs on every path, including enable-only and mux-only calls.
			aSettleTime = aSettleTime.AddMilliseconds(20);
			while (0 >= DateTime.Now.CompareTo(aSettleTime))
				{Thread.Sleep(1);}; 
			
			return;

		} // SetLcdControlVf50		





		/// <summary>
		/// aWantEnableGpio muxes the data pins, aWantPower switches panel power, and aWantEnableLcd
		/// controls the panel or controller enable. Each flag is acted on independently, in the
		/// order set by the family routine.
		/// </summary>
		static public void SetLcdControl(bool aWantEnableGpio, bool aWantPower, bool aWantEnableLcd)
		{
			if (GetIsCpuPxa(true))
			{
				SetLcdControlPxa(aWantEnableGpio, aWantPower, aWantEnableLcd);
				return;
			}
			
			SetLcdControlVf50(aWantEnableGpio, aWantPower, aWantEnableLcd);

		} // SetLcdControl()


		/*+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||+||*/
		// 
    	/* IN 	: none
		 * OUT	: -
		 * RET  : - 
		 * NOTE : During pre-production, we had to turn on serial port
		 * 		power in app because we couldn't otherwise turn it on.
		 * 		 
    	/*-------------------------------------------------------------*/
		static public void EnableSerialDriverChip()
		{
			// Pin numbers for the serial driver power and level shifter differ by family. Both are
			// driven high as plain outputs, power first and then the level shifter.
			uint aPowerControlGpio;
			uint aLevelShifterGpio;
			
			if (GetIsCpuPxa(true))
			{
				// GPIO 93, 94
				aPowerControlGpio = 93;
				aLevelShifterGpio = 94;
			}
			else
			{
				// GPIO_5 GPIO_15
				aPowerControlGpio = 5;
				aLevelShifterGpio = 15;
			};

			// Power control
			TangoHwSupport.SetGpioAlternateFunction(aPowerControlGpio, 0, TRUE);
			TangoHwSupport.SetGpioLevel(aPowerControlGpio, 1);

			// level shifter
			TangoHwSupport.SetGpioAlternateFunction(aLevelShifterGpio, 0, TRUE);
			TangoHwSupport.SetGpioLevel(aLevelShifterGpio, 1);		
		} // EnableSerialDriverChip	
		
 	} // TangoHwSupport
} // namespace ElsaFen.Tango 
