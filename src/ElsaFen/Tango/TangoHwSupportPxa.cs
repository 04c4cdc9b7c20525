/*
 * Declares the managed entry points into one native hardware library for PXA-based Tango units,
 * grouped as PWM, backlight, audio codec mixers, beeper, Qtouch keys, I2C, raw registers, GPIO,
 * keypad and buttons, power, and USB client switching. The loader binds each extern on its first
 * call, so a missing library or export fails at that call (DllNotFoundException or
 * EntryPointNotFoundException), not at startup. Flags travel as Int32 values, using the TRUE and
 * FALSE fields. Several key and button calls hand a managed delegate to native code, so its
 * lifetime matters.
 */
using System;
using System.Runtime.InteropServices;

namespace ElsaFen.Tango
{
    // DLLs are only supported on Tango PXA CE 5.0 and newer. Older versions of
    // CE (and older versions of Tango) must map hardware directly.
    /// <summary>
    /// Non-Nuvo interface for hardware-specific operations
    /// </summary>
    internal class TangoHwSupportPxa
    {
        /// <summary>
        /// Every DllImport in this class names this constant, so changing it redirects all of the
        /// imports at once.
        /// </summary>
        public const string DllFilenamePxa = "TangoMDWin32.Dll";

        /// <summary>
        /// Int32 truth values for the imports' flag parameters and out values, such as aWantEnable,
        /// aWantMute and aIsActive. These are declared as Int32 rather than bool, so no bool
        /// marshalling is involved.
        /// </summary>
        public static readonly int TRUE = 1;
        public static readonly int FALSE = 0;

        #region DLL imports

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 TangoInit();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void TangoDeInit();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void PwmSetClockEnable(Int32 aEvenNumbers, Int32 aWantEnable);

        /// <summary>
        /// The marshaller copies the three out values into the caller's variables after the call.
        /// PwmSetRegisters takes the same triple in the same order, so a read, modify and write
        /// sequence can pass them straight back.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 PwmGetRegisters(UInt32 aPwmNumber, out UInt32 aControlRegister, out UInt32 aDutyCycleRegister, out UInt32 aPeriodRegister);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 PwmSetRegisters(UInt32 aPwmNumber, UInt32 aControlRegister, UInt32 aDutyCycleRegister, UInt32 aPeriodRegister);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 PwmSetDutyCycleByPercent(Int32 aPwmNumber, Int32 aPercent);

        //----

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 BacklightInit();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void BacklightDeInit();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetBacklightDutyCycle(Int32 aPercentValue);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetBacklightDutyCycle(out Int32 aPercentValue);

        //----

        // Codec is part of LCD board

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetCodecRegister(UInt32 aRegisterAddress, out UInt32 aRegisterValue);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetCodecRegister(UInt32 aRegisterAddress, UInt32 aRegisterValue);

        // Headphone

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetHeadphoneVolume(out Int32 aIsMuted, out Int32 aIsGainAdjustEnabled, out Int32 aVolumeAttenuation);

        /// <summary>
        /// Mute and gain adjust are Int32 flags, and the attenuation is a separate Int32.
        /// GetHeadphoneVolume reports the same three values through out parameters, so they can be
        /// read, changed and written back.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetHeadphoneVolume(Int32 aWantMute, Int32 aWantAdjustGainNow, Int32 aVolumeAttenuation);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetHeadphoneMute(Int32 aWantMute);

        // Speaker

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetSpeakerVolume(out Int32 aIsMuted, out Int32 aIsGainAdjustEnabled, out Int32 aVolumeAttenuation);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetSpeakerVolume(Int32 aWantMute, Int32 aWantAdjustGainNow, Int32 aVolumeAttenuation);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetSpeakerMute(Int32 aWantMute);

        // This does nothing on Tango Care

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetSpeakerSource(out Int32 aWantHeadphone);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetSpeakerSource(Int32 aWantHeadphone);

        /// <summary>
        /// The first three Int32 arguments select mixers by name and the fourth carries the level.
        /// GetPcBeepVolume reports the same four values in the same order.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetPcBeepVolume(Int32 aToHeadphoneMixer, Int32 aToSpeakerMixer, Int32 aToPhoneMixer, Int32 aVolume);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetPcBeepVolume(out Int32 aToHeadphoneMixer, out Int32 aToSpeakerMixer, out Int32 aToPhoneMixer, out Int32 aVolume);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetLineInGain(Int32 aToHeadphoneMixer, Int32 aToSpeakerMixer, Int32 aToPhoneMixer, Int32 aGain);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetLineInGain(out Int32 aToHeadphoneMixer, out Int32 aToSpeakerMixer, out Int32 aToPhoneMixer, out Int32 aVolume);

        //----

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 BeeperInit();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void BeeperDeInit();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 BeeperStart();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 BeeperStop();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 IsBeeperActive(out Int32 aIsActive);

        /// <summary>
        /// The divisor is passed through unchanged, so its unit and valid range are whatever the
        /// native side accepts.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 BeeperSetFrequencyDivisor(Int32 aWantBeeperOn, Int32 aFrequencyDivisor);

        /// <summary>
        /// Uses the same control, duty cycle and period triple as the PWM register calls, but with
        /// no PWM number and no status result.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void BeeperGetRegisters(out UInt32 aControlRegister, out UInt32 aDutyCycleRegister, out UInt32 aPeriodRegister);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 BeeperSetRegisters(UInt32 aControlRegister, UInt32 aDutyCycleRegister, UInt32 aPeriodRegister);

        //----

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchInit();
        
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void QtouchDeInit();
        
        /// <summary>
        /// With a raw IntPtr, the marshaller neither copies nor pins anything. The caller must
        /// supply memory that stays fixed and large enough for the call, for example from
        /// Marshal.AllocHGlobal or a pinned GCHandle. The same applies to QtouchWriteBytes and
        /// QtouchGetKeyInfo.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchReadBytes(IntPtr aBytes, Int32 aOffset, Int32 aCount);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchWriteBytes(IntPtr aBytes, Int32 aOffset, Int32 aCount);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchStopInterrupt();
        
        /// <summary>
        /// The delegate is marshalled as a native function pointer, which the garbage collector
        /// does not track. The caller must keep the delegate referenced until QtouchStopInterrupt,
        /// or a later callback may reach a collected delegate.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchStartInterrupt(UInt32 aThreadPriority, TangoHwSupport.KeyChangeCallbackDelegate aCallback);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchGetKeyInfo(IntPtr aDataPtr, Int32 aOffset, Int32 aCount);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchGetKeyThresholds(
            out byte aKeyThreshold0,
            out byte aKeyThreshold1,
            out byte aKeyThreshold2,
            out byte aKeyThreshold3,
            out byte aKeyThreshold4,
            out byte aKeyThreshold5
            );
        
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchSetForNormalTangoOperation();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchSetForWakeOperation();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchGetRawKeyDetection(out UInt32 aKeyDetect);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 QtouchSetKeyNotifications(UInt32 aKeyMask);

        //----

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void I2CInit();

        /// <summary>
        /// The array is passed as a pointer to its first element. Because byte is blittable, the
        /// array is pinned for the call and the native side writes into it directly. Only the
        /// pointer is passed, not the array length, so aMaxCount must not exceed aBuffer.Length.
        /// I2CBurstWrite follows the same rule with aCount, and aOffset as a byte is limited to 0
        /// to 255.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 I2CBurstRead(byte uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] byte[] aBuffer, byte aOffset, UInt32 aMaxCount);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 I2CBurstWrite(byte uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] byte[] aBuffer, byte aOffset, UInt32 aCount);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void I2CDeInit();


        //----

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetI2CLock(UInt32 timeout);

        /// <summary>
        /// Releases the lock taken by GetI2CLock above. Release it on every path, including
        /// exceptions, for example in a finally block.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 ReleaseI2CLock();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 CreateI2CMutex();
        
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 I2CGetLocalSlaveAddress(ref byte[] aAddress);

        //---

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetCurrentRegisterValues(UInt32 aRegisterBaseAddress,ref UInt32 aRegisterCount, ref UInt32 aCurrentRegisterValues);

        /// <summary>
        /// GetCurrentRegisterValues above passes each ref argument as the address of a single
        /// managed UInt32, so the native side can update the count in place.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 SetCurrentRegisterValue(UInt32 aRegisterAddress, UInt32 aRegisterValue);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern UInt32 GetGpioInterruptRequestNumber(UInt32 aGpioNumber);

        /// <summary>
        /// Takes an interrupt number, such as one returned by GetGpioInterruptRequestNumber, and is
        /// paired with ReleaseSystemInterrupt.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern UInt32 RequestSystemInterrupt(UInt32 aInterruptNumber);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void ReleaseSystemInterrupt(UInt32 aInterruptNumber);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void KeypadInit();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void KeypadDeinit();

        /// <summary>
        /// The same delegate lifetime rule as QtouchStartInterrupt applies, lasting until
        /// KeypadStopInterrupt.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 KeypadStartInterrupt(UInt32 aThreadPriority, TangoHwSupport.KeyChangeCallbackDelegate aCallback);

        /// <summary>
        /// Native code now holds the new delegate, so the caller must keep this one referenced as
        /// well.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 ChangeKeypadCallbackRoutine(TangoHwSupport.KeyChangeCallbackDelegate aCallback);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 KeypadStopInterrupt();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void ButtonInit();
        
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void ButtonDeinit();
        
        /// <summary>
        /// The same delegate lifetime rule applies, lasting until ButtonStopInterrupt.
        /// ButtonGetCurrentState reads the state without the callback.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 ButtonStartInterrupt(UInt32 aThreadPriority, TangoHwSupport.KeyChangeCallbackDelegate aCallback);
        
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 ButtonStopInterrupt();
        
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 ButtonGetCurrentState(out UInt32 aCurrentButtonState);
        
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern UInt32 GetIsGpioSetAsOutput(UInt32 aGpioNumber);

        /// <summary>
        /// aSetAsOutput is an Int32 flag, while GetIsGpioSetAsOutput above reports the direction as
        /// a UInt32.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void SetGpioDirection(UInt32 aGpioNumber, Int32 aSetAsOutput);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern UInt32 GetGpioAlternateFunction(UInt32 aGpioNumber);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern Int32 GetGpioLevel(UInt32 aGpioNumber);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void SetGpioLevel(UInt32 aGpioNumber, UInt32 aValue);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void SetGpioAlternateFunction(UInt32 aGpioNumber, UInt32 aAlternateFunction, Int32 aSetAsOutput);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void GoToSleep();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void DoTransparentMode();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void RebootUnit(Int32 aWantColdBoot);

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static extern void EnableLcd();

        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static unsafe extern IntPtr UsbGetUfnController();

        /// <summary>
        /// Declared unsafe because aNewClient is a char*, which points to 16-bit characters, so
        /// callers need an unsafe context and a fixed string or buffer. The handle comes from
        /// UsbGetUfnController.
        /// </summary>
        [DllImport(TangoHwSupportPxa.DllFilenamePxa)]
        public static unsafe extern int UsbChangeClient(IntPtr aUsbFunctionControllerHandle, char* aNewClient);

        #endregion DLL imports
    }
}
