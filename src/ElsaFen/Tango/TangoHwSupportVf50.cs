/*
 * Declares the native entry points used to drive VF50 hardware: start-up and shutdown, PWM and
 * backlight, audio codec registers and volumes, the beeper, touch keys, I2C, GPIO and interrupts,
 * keypad and buttons, and power, LCD and USB client control. Every member is a static extern bound
 * by DllImport to the single library named by DllFilenameVf50. The runtime loads that library on
 * the first call and throws DllNotFoundException or EntryPointNotFoundException at that point if
 * the file or the named export is missing. The class holds no state, so the order of Init, use and
 * DeInit calls is left to callers and the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace ElsaFen.Tango
{
    /// <summary>
    /// This class supports communication with the low-level hardware interface on VF50 units
    /// </summary>
    class TangoHwSupportVf50
    {
        /// <summary>
        /// This must stay a const because attribute arguments must be compile-time constants.
        /// Changing it retargets every import in the class at once.
        /// </summary>
        public const string DllFilenameVf50 = "TangoHwVf50.Dll";
        /// <summary>
        /// TRUE and FALSE are static readonly rather than const, so they cannot appear in attribute
        /// arguments or case labels. They are the values passed where an Int32 parameter such as
        /// aWantEnable or aWantMute carries a yes/no meaning.
        /// </summary>
        public static readonly int TRUE = 1;
        public static readonly int FALSE = 0;

        #region support functions

        /// <summary>
        /// Imports the library's first entry point. Its Int32 result is returned to the caller
        /// unchanged; its meaning is defined by the native side.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_TangoInit();

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_TangoDeinit();

        [DllImport(DllFilenameVf50)]
        public static extern void PwmSetClockEnable(Int32 aEvenNumbers, Int32 aWantEnable);

        /// <summary>
        /// Each out UInt32 is passed as the address of the caller's variable, so the native code
        /// writes the three register values straight into it.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 PwmGetRegisters(UInt32 aPwmNumber, out UInt32 aControlRegister, out UInt32 aDutyCycleRegister, out UInt32 aPeriodRegister);

        /// <summary>
        /// This is the write counterpart of PwmGetRegisters: the same three registers are passed by
        /// value for the PWM selected by aPwmNumber.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 PwmSetRegisters(UInt32 aPwmNumber, UInt32 aControlRegister, UInt32 aDutyCycleRegister, UInt32 aPeriodRegister);

        /// <summary>
        /// aPwmNumber is Int32 here, but UInt32 in PwmGetRegisters and PwmSetRegisters, so callers
        /// may need a cast when they share one variable across these calls.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 PwmSetDutyCycleByPercent(Int32 aPwmNumber, Int32 aPercent);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_BacklightInit();

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_BacklightDeInit();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetBacklightDutyCycle(Int32 aPercentValue);

        /// <summary>
        /// The percentage comes back through the out parameter, and the Int32 return is kept
        /// separate from it.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetBacklightDutyCycle(out Int32 aPercentValue);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetCodecRegister(UInt32 aRegisterAddress, out UInt32 aRegisterValue);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetCodecRegister(UInt32 aRegisterAddress, UInt32 aRegisterValue);

        /// <summary>
        /// The mute and gain-adjust states return as Int32 flags beside the attenuation, in the
        /// same order that VF50_SetHeadphoneVolume takes them.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetHeadphoneVolume(out Int32 aIsMuted, out Int32 aIsGainAdjustEnabled, out Int32 aVolumeAttenuation);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetHeadphoneVolume(Int32 aWantMute, Int32 aWantAdjustGainNow, Int32 aVolumeAttenuation);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetHeadphoneMute(Int32 aWantMute);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetSpeakerVolume(out Int32 aIsMuted, out Int32 aIsGainAdjustEnabled, out Int32 aVolumeAttenuation);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetSpeakerVolume(Int32 aWantMute, Int32 aWantAdjustGainNow, Int32 aVolumeAttenuation);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetSpeakerMute(Int32 aWantMute);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetSpeakerSource(out Int32 aWantHeadphone);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetSpeakerSource(Int32 aWantHeadphone);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetPcBeepVolume(Int32 aToHeadphoneMixer, Int32 aToSpeakerMixer, Int32 aToPhoneMixer, Int32 aVolume);

        /// <summary>
        /// This takes the same four values as VF50_SetPcBeepVolume, returned through out parameters
        /// in the same order.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetPcBeepVolume(out Int32 aToHeadphoneMixer, out Int32 aToSpeakerMixer, out Int32 aToPhoneMixer, out Int32 aVolume);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetLineInGain(Int32 aToHeadphoneMixer, Int32 aToSpeakerMixer, Int32 aToPhoneMixer, Int32 aGain);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetLineInGain(out Int32 aToHeadphoneMixer, out Int32 aToSpeakerMixer, out Int32 aToPhoneMixer, out Int32 aVolume);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_BeeperInit();

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_BeeperDeInit();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_BeeperStart();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_BeeperStop();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_IsBeeperActive(out Int32 aIsActive);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_BeeperSetFrequencyDivisor(Int32 aWantBeeperOn, Int32 aFrequencyDivisor);

        /// <summary>
        /// Unlike BeeperSetRegisters, this import is declared void, so a failure cannot be reported
        /// through a return value.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern void BeeperGetRegisters(out UInt32 aControlRegister, out UInt32 aDutyCycleRegister, out UInt32 aPeriodRegister);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 BeeperSetRegisters(UInt32 aControlRegister, UInt32 aDutyCycleRegister, UInt32 aPeriodRegister);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchInit();

        [DllImport(DllFilenameVf50)]
        public static extern void QtouchDeInit();

        /// <summary>
        /// The caller owns the memory behind aBytes, for example from Marshal.AllocHGlobal or a
        /// pinned GCHandle. That memory must stay valid for the whole call, because the marshaller
        /// passes the raw pointer on unchanged.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchReadBytes(IntPtr aBytes, int aOffset, int aCount);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchWriteBytes(IntPtr aBytes, int aOffset, int aCount);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchStopInterrupt();

        /// <summary>
        /// The delegate is marshalled as a native function pointer. The caller must keep a
        /// reference to the delegate instance for as long as native code may invoke it; otherwise
        /// the garbage collector can reclaim it.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchStartInterrupt(UInt32 aThreadPriority, TangoHwSupport.KeyChangeCallbackDelegate aCallback);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchGetKeyInfo(IntPtr aDataPtr, int aOffset, int aCount);

        /// <summary>
        /// Each of the six thresholds is a separate out Byte rather than an array, so a caller must
        /// supply six variables.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchGetKeyThresholds(out Byte aKeyThreshold0, out Byte aKeyThreshold1, out Byte aKeyThreshold2, out Byte aKeyThreshold3, out Byte aKeyThreshold4, out Byte aKeyThreshold5);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchSetForNormalTangoOperation();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchSetForWakeOperation();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchGetRawKeyDetection(out UInt32 aKeyDetect);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 QtouchSetKeyNotifications(UInt32 aKeyMask);

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_I2CInit();

        /// <summary>
        /// LPArray passes a pointer to the array's first element. Because Byte is blittable, the
        /// array is pinned for the call, so bytes the native side writes land directly in aBuffer.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_I2CBurstRead(Byte uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] Byte[] aBuffer, Byte aOffset, UInt32 aMaxCount);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_I2CBurstWrite(Byte uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] Byte[] aBuffer, Byte aOffset, UInt32 aCount);

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_I2CDeInit();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 GetI2CLock(UInt32 timeout);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 ReleaseI2CLock();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 CreateI2CMutex();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 I2CGetLocalSlaveAddress(ref Byte[] aAddress);

        /// <summary>
        /// These buffer variants use UInt16 elements, two bytes each, and take a UInt16 slave
        /// address, unlike the Byte-based burst read and write.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_I2CReadBuffer(UInt16 uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] UInt16[] aBuffer, UInt16 aOffset, UInt32 aMaxCount);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_I2CWriteBuffer(UInt16 uSlaveAddress, [MarshalAs(UnmanagedType.LPArray)] UInt16[] aBuffer, UInt16 aOffset, UInt32 aCount);




        /// <summary>
        /// Both ref parameters pass the address of the caller's UInt32, so the native code can both
        /// read and update them.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetCurrentRegisterValues(UInt32 aRegisterBaseAddress, ref UInt32 aRegisterCount, ref UInt32 aCurrentRegisterValues);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_SetCurrentRegisterValue(UInt32 aRegisterAddress, UInt32 aRegisterValue);

        /// <summary>
        /// This returns its UInt32 result directly, with no separate status code.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern UInt32 VF50_GetGpioInterruptRequestNumber(UInt32 aGpioNumber);

        [DllImport(DllFilenameVf50)]
        public static extern UInt32 VF50_RequestSystemInterrupt(UInt32 aInterruptNumber);

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_ReleaseSystemInterrupt(UInt32 aInterruptNumber);

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_KeypadInit();

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_KeypadDeinit();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_KeypadStartInterrupt(UInt32 aThreadPriority, TangoHwSupport.KeyChangeCallbackDelegate aCallback);

        /// <summary>
        /// The same lifetime rule as QtouchStartInterrupt applies to the delegate passed here. It
        /// must stay referenced by managed code for as long as native code may call it.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 ChangeKeypadCallbackRoutine(TangoHwSupport.KeyChangeCallbackDelegate aCallback);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_KeypadStopInterrupt();

        [DllImport(DllFilenameVf50)]
        public static extern void ButtonInit();

        [DllImport(DllFilenameVf50)]
        public static extern void ButtonDeinit();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 ButtonStartInterrupt(UInt32 aThreadPriority, TangoHwSupport.KeyChangeCallbackDelegate aCallback);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 ButtonStopInterrupt();

        [DllImport(DllFilenameVf50)]
        public static extern Int32 ButtonGetCurrentState(out UInt32 aCurrentButtonState);

        /// <summary>
        /// The output state is returned as a UInt32 rather than as the Int32 flag type that
        /// VF50_SetGpioDirection accepts.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern UInt32 VF50_GetIsGpioSetAsOutput(UInt32 aGpioNumber);

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_SetGpioDirection(UInt32 aGpioNumber, Int32 aSetAsOutput);

        [DllImport(DllFilenameVf50)]
        public static extern UInt32 VF50_GetGpioAlternateFunction(UInt32 aGpioNumber);

        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetGpioLevel(UInt32 aGpioNumber);

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_SetGpioLevel(UInt32 aGpioNumber, UInt32 aValue);

        /// <summary>
        /// Direction is set in the same call as the alternate function, using an Int32 flag as in
        /// VF50_SetGpioDirection.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern void VF50_SetGpioAlternateFunction(UInt32 aGpioNumber, UInt32 aAlternateFunction, Int32 aSetAsOutput);

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_SetGpioInputEnable(UInt32 aGpioNumber, Int32 aWantEnable);

        [DllImport(DllFilenameVf50)]
        public static extern void GoToSleep();

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_DoTransparentMode();

        /// <summary>
        /// This is declared void, so a failed request cannot be reported back to managed code.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern void VF50_RebootUnit(Int32 aWantColdBoot);

        [DllImport(DllFilenameVf50)]
        public static extern void VF50_EnableLcd();

        /// <summary>
        /// The returned handle is the value that VF50_UsbChangeClient expects as its first
        /// argument.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern IntPtr VF50_UsbGetUfnController();

        /// <summary>
        /// The unsafe char pointer requires the project to allow unsafe code and the caller to pin
        /// its data, for example with a fixed statement over a string. That yields UTF-16
        /// characters followed by a terminating null.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static unsafe extern Int32 VF50_UsbChangeClient(IntPtr aUsbFunctionControllerHandle, char *aNewClient);

        /// <summary>
        /// The serial number is written through the out parameter, and the Int32 return is kept
        /// apart from it.
        /// </summary>
        [DllImport(DllFilenameVf50)]
        public static extern Int32 VF50_GetBoardSerial(out UInt32 aSerialNumber);

        #endregion

        /// <summary>
        /// Callback used to report a change of the current keys
        /// </summary>
        /// <param name="aCurrentKeys">The keys currently pressed</param>
        public delegate void KeyChangeCallbackDelegate(UInt32 aCurrentKeys);
    }
}
