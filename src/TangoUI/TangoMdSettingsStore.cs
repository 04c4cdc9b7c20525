/*
 * Holds the device's settings as public byte fields, each with its own get/set pair. It also
 * computes a 16-bit check value over them and restores part of them to defaults. Starting values
 * come from the field initializers and from the constructor's variant test. SetDefaults rewrites a
 * subset and then stores a fresh value from CreateCheckValue. CreateCheckValue reads the fields
 * directly, in a fixed order that differs from the order in which they are declared.
 */
namespace TangoUI
{
    /// <summary>
    /// AppSettings describes the format of the Settings on the ce.net flash card.
    /// </summary>
    public class TangoMdSettingsStore
    {
        /// <summary>
        /// Bytes only, so every stored setting ranges 0..255; defaults set here are kept in step
        /// with TangoMdSettingsDefault.SetDefaults, which also resets the first four.
        /// </summary>
        public byte FSoftwareVersion = 1;
        public byte FMaxInflate = 16;
        public byte FInitInflateAus = 6;
        public byte FInitInflateOsc = 4;
        /// <summary>
        /// From FDeflateRate on, a field with no initializer starts at 0, the C# default for byte.
        /// SetDefaults writes 0 back only to those fields up to FAlarmHeartRateLow.
        /// </summary>
        public byte FDeflateRate;
        public byte FDumpPressure;
        public byte FInterval;
        /// <summary>
        /// SetDefaults still writes 0 here even though the check skips this field, so a reset can
        /// change FSafetyDelay with no effect on the check value.
        /// </summary>
        public byte FSafetyDelay;
        public byte FAlarmSystolicHigh;
        public byte FAlarmSystolicLow;
        public byte FAlarmSystolicDrop;
        public byte FAlarmDiastolicHigh;
        public byte FAlarmDiastolicLow;
        public byte FAlarmHeartRateHigh;
        public byte FAlarmHeartRateLow;
        /// <summary>
        /// First field SetDefaults does not touch. From here down, the initializer values (11, 2,
        /// 4, 1, 12 and so on) come back only with a new store, never through a reset.
        /// </summary>
        public byte FCustomProtocol = 11;
        public byte FBpTechniqueAus;
        public byte FEcgTrigger = 2;
        public byte FBpResetAfterPeriod = 4;                // 4 minutes
        public byte FBpShrinkAfterPeriod = 1;             // 1 minutes
        /// <summary>
        /// Enters the check right after FEcgTrigger and ahead of FContrast. The check order is that
        /// of the CreateCheckValue calls, not this declaration order, and FBpResetAfterPeriod and
        /// FBpShrinkAfterPeriod come much later there.
        /// </summary>
        public byte FGraphDisplayHrOrDp;
        /// <summary>
        /// FDateFormat and FTimeFormat, like FSafetyDelay, are never fed to CreateCheckValue, so
        /// changing either leaves the check value as it was.
        /// </summary>
        public byte FDateFormat;
        public byte FTimeFormat;
        public byte FContrast = 12;
        public byte FDiagnosticPump;
        public byte FDiagnosticValve;
        public byte FDiagnosticBleedValve;
        public byte FDiagnosticBeeper;
        public byte FKSoundGain;
        public byte FEcgGain;
        public byte FBinSkip;
        public byte FEcgDelay;

        public byte FMapDisplay;
        public byte FOemVersion;
        public byte FTailThreshold;
        public byte FBeeper = 1;

        public byte FLanguage;
        public byte FTypematicRate;
        public byte FTypematicDelay;

        public byte FStressSystem = 11;
        public byte FView;
        public byte FMainBpDisplayView;
        public byte FNewPatientPrompt;
        public byte FIsStatMode;
        public byte FPowerOffInactivityPeriod = 2;
        public byte FAutoDelay;
        public byte FPowerOffDelay;
        public byte FBpUnits;
        public byte FExerciseMode;
        public byte FIsDisplayAuscultToOscPrompt = 1;

        /// <summary>
        /// Stored check value compared against CreateCheckValue; this initializer is a fixed
        /// number, so it matches the defaults only if someone recomputes it after changing any
        /// default below.
        /// </summary>
        public uint FCheckValue = 17312;

        /// <summary>
        /// FStressSystem starts at 11 and is overridden only for variants 'G' (to 1) and 'Q' (to
        /// 30); any other variant keeps 11.
        /// </summary>
        public TangoMdSettingsStore()
        {
            // TangoVariant is read on every construction, after all field initializers have run,
            // so a match here replaces the initializer's 11. The else-if means at most one of the
            // two overrides applies.
            if(tmdProductionParameters.VariantGE == tmdProductionParameters.TangoVariant)
            {
                FStressSystem = 1;
            }
            else if(tmdProductionParameters.VariantSolberel == tmdProductionParameters.TangoVariant)
            {
                FStressSystem = 30;
            }

        }

        /// <summary>
        /// Does nothing and the getter always returns 0, so no value passes through this pair.
        /// </summary>
        public void SetSingleChoiceSetting(byte aValue)
        {
        }
        public byte GetSingleChoiceSetting()
        {
            return 0;
        }
        /// <summary>
        /// SetDefaults writes cSoftwareVersion (1) back over any value stored here.
        /// </summary>
        public void SetSoftwareVersion(byte aValue)
        {
            FSoftwareVersion = aValue;
        }
        public byte GetSoftwareVersion()
        {
            return FSoftwareVersion;
        }
        public void SetView(byte aValue) 
        {
            FView = aValue;
        }
        public byte GetView()
        {
            return FView;
        }
        /// <summary>
        /// Replaces the constructor's variant-based choice, and SetDefaults leaves FStressSystem
        /// alone, so a value set here outlives a reset.
        /// </summary>
        public void SetStressSystem(byte aValue)
        {
            FStressSystem = aValue;
        }
        public byte GetStressSystem()
        {
            return FStressSystem;
        }
        /// <summary>
        /// Setters never touch FCheckValue: after SetMaxInflate(20) the stored check still reflects
        /// 16 until CreateCheckValue runs again and its result is written back.
        /// </summary>
        public void SetMaxInflate(byte aValue)
        {
            FMaxInflate = aValue;
        }
        public byte GetMaxInflate()
        {
            return FMaxInflate;
        }
        public void SetInitInflateAus(byte aValue)
        {
            FInitInflateAus = aValue;
        }
        public byte GetInitInflateAus()
        {
            return FInitInflateAus;
        }
        public void SetInitInflateOsc(byte aValue)
        {
            FInitInflateOsc = aValue;
        }
        public byte GetInitInflateOsc()
        {
            return FInitInflateOsc;
        }
        public void SetDeflateRate(byte aValue)
        {
            FDeflateRate = aValue;
        }
        public byte GetDeflateRate()
        {
            return FDeflateRate;
        }
        public void SetDumpPressure(byte aValue)
        {
            FDumpPressure = aValue;
        }
        public byte GetDumpPressure()
        {
            return FDumpPressure;
        }
        /// <summary>
        /// SetDefaults resets FInterval to 0, so an interval set here is lost on a reset, unlike
        /// the settings declared from FCustomProtocol down.
        /// </summary>
        public void SetInterval(byte aValue)
        {
            FInterval = aValue;
        }
        public byte GetInterval()
        {
            return FInterval;
        }
        public void SetSafetyDelay(byte aValue)
        {
            FSafetyDelay = aValue;
        }
        public byte GetSafetyDelay()
        {
            return FSafetyDelay;
        }
        /// <summary>
        /// Each alarm limit is stored on its own, and no setter compares a High value with its Low
        /// partner, so any pair of bytes is accepted.
        /// </summary>
        public void SetAlarmSystolicHigh(byte aValue)
        {
            FAlarmSystolicHigh = aValue;
        }
        public byte GetAlarmSystolicHigh()
        {
            return FAlarmSystolicHigh;
        }
        public void SetAlarmSystolicLow(byte aValue)
        {
            FAlarmSystolicLow = aValue;
        }
        public byte GetAlarmSystolicLow()
        {
            return FAlarmSystolicLow;
        }
        public void SetAlarmSystolicDrop(byte aValue)
        {
            FAlarmSystolicDrop = aValue;
        }
        public byte GetAlarmSystolicDrop()
        {
            return FAlarmSystolicDrop;
        }
        public void SetAlarmDiastolicHigh(byte aValue)
        {
            FAlarmDiastolicHigh = aValue;
        }
        public byte GetAlarmDiastolicHigh()
        {
            return FAlarmDiastolicHigh;
        }
        public void SetAlarmDiastolicLow(byte aValue)
        {
            FAlarmDiastolicLow = aValue;
        }
        public byte GetAlarmDiastolicLow()
        {
            return FAlarmDiastolicLow;
        }
        public void SetAlarmHeartRateHigh(byte aValue)
        {
            FAlarmHeartRateHigh = aValue;
        }
        public byte GetAlarmHeartRateHigh()
        {
            return FAlarmHeartRateHigh;
        }
        public void SetAlarmHeartRateLow(byte aValue)
        {
            FAlarmHeartRateLow = aValue;
        }
        public byte GetAlarmHeartRateLow()
        {
            return FAlarmHeartRateLow;
        }
        public void SetCustomProtocol(byte aValue)
        {
            FCustomProtocol = aValue;
        }
        public byte GetCustomProtocol()
        {
            return FCustomProtocol;
        }
        public void SetBpTechniqueAus(byte aValue)
        {
            FBpTechniqueAus = aValue;
        }
        public byte GetBpTechniqueAus()
        {
            return FBpTechniqueAus;
        }
        public void SetEcgTrigger(byte aValue)
        {
            FEcgTrigger = aValue;
        }
        public byte GetEcgTrigger()
        {
            return FEcgTrigger;
        }
        /// <summary>
        /// Neither SetDefaults nor CreateCheckValue reads FDateFormat, so a value written here is
        /// kept unchanged through a reset.
        /// </summary>
        public void SetDateFormat(byte aValue)
        {
            FDateFormat = aValue;
        }
        public byte GetDateFormat()
        {
            return FDateFormat;
        }
        public void SetTimeFormat(byte aValue)
        {
            FTimeFormat = aValue;
        }
        public byte GetTimeFormat()
        {
            return FTimeFormat;
        }
        public void SetContrast(byte aValue)
        {
            FContrast = aValue;
        }
        public byte GetContrast()
        {
            return FContrast;
        }
        public void SetDiagnosticPump(byte aValue)
        {
            FDiagnosticPump = aValue;
        }
        public byte GetDiagnosticPump()
        {
            return FDiagnosticPump;
        }
        public void SetDiagnosticValve(byte aValue)
        {
            FDiagnosticValve = aValue;
        }
        public byte GetDiagnosticValve()
        {
            return FDiagnosticValve;
        }
        public void SetDiagnosticBleedValve(byte aValue)
        {
            FDiagnosticBleedValve = aValue;
        }
        public byte GetDiagnosticBleedValve()
        {
            return FDiagnosticBleedValve;
        }
        public void SetDiagnosticBeeper(byte aValue)
        {
            FDiagnosticBeeper = aValue;
        }
        public byte GetDiagnosticBeeper()
        {
            return FDiagnosticBeeper;
        }
        public void SetKSoundGain(byte aValue)
        {
            FKSoundGain = aValue;
        }
        public byte GetKSoundGain()
        {
            return FKSoundGain;
        }
        public void SetEcgGain(byte aValue)
        {
            FEcgGain = aValue;
        }
        public byte GetEcgGain()
        {
            return FEcgGain;
        }
        public void SetBinSkip(byte aValue)
        {
            FBinSkip = aValue;
        }
        public byte GetBinSkip()
        {
            return FBinSkip;
        }
        public void SetEcgDelay(byte aValue)
        {
            FEcgDelay = aValue;
        }
        public byte GetEcgDelay()
        {
            return FEcgDelay;
        }
        public void SetMapDisplay(byte aValue)
        {
            FMapDisplay = aValue;
        }
        public byte GetMapDisplay()
        {
            return FMapDisplay;
        }
        public void SetOemVersion(byte aValue)
        {
            FOemVersion = aValue;
        }
        public byte GetOemVersion()
        {
            return FOemVersion;
        }
        public void SetTailThreshold(byte aValue)
        {
            FTailThreshold = aValue;
        }
        public byte GetTailThreshold()
        {
            return FTailThreshold;
        }
        /// <summary>
        /// FBeeper (default 1) and FDiagnosticBeeper (default 0) are separate fields with separate
        /// setters, so writing one never changes the other.
        /// </summary>
        public void SetBeeper(byte aValue)
        {
            FBeeper = aValue;
        }
        public byte GetBeeper()
        {
            return FBeeper;
        }
        public void SetLanguage(byte aValue)
        {
            FLanguage = aValue;
        }
        public byte GetLanguage()
        {
            return FLanguage;
        }
        public void SetTypematicRate(byte aValue)
        {
            FTypematicRate = aValue;
        }
        public byte GetTypematicRate()
        {
            return FTypematicRate;
        }

        public void SetTypematicDelay(byte aValue)
        {
            FTypematicDelay = aValue;
        }
        public byte GetTypematicDelay()
        {
            return FTypematicDelay;
        }
        /// <summary>
        /// FMainBpDisplayView and FView are separate bytes, and both enter the check back to back
        /// right after FStressSystem.
        /// </summary>
        public void SetMainBpDisplayView(byte aValue) 
        {
            FMainBpDisplayView = aValue;
        }
        public byte GetMainBpDisplayView() 
        {
            return FMainBpDisplayView;
        }

        /// <summary>
        /// Stored as given, so the period tops out at 255 in whatever unit readers apply; the
        /// initializer's note reads the default 4 as minutes.
        /// </summary>
        public void SetBpResetAfterPeriod(byte aValue)
        {
            FBpResetAfterPeriod = aValue;
        }
        public byte GetBpResetAfterPeriod()
        {
            return FBpResetAfterPeriod;
        }
        public void SetBpShrinkAfterPeriod(byte aValue)
        {
            FBpShrinkAfterPeriod = aValue;
        }
        public byte GetBpShrinkAfterPeriod()
        {
            return FBpShrinkAfterPeriod;
        }
        public void SetNewPatientPrompt(byte aValue) 
        {
            FNewPatientPrompt = aValue;
        }
        public byte GetNewPatientPrompt() 
        {
            return FNewPatientPrompt;
        }
        /// <summary>
        /// Named StatKeyMode but reads and writes FIsStatMode.
        /// </summary>
        public void SetStatKeyMode(byte aValue) 
        {
            FIsStatMode = aValue;
        }
        public byte GetStatKeyMode() 
        {
            return FIsStatMode;
        }
        public void SetPowerOffInactivityPeriod(byte aValue)
        {
            FPowerOffInactivityPeriod = aValue;
        }
        public byte GetPowerOffInactivityPeriod()
        {
            return FPowerOffInactivityPeriod;
        }
        public void SetAutoDelay(byte aValue)
        {
            FAutoDelay = aValue;
        }
        public byte GetAutoDelay()
        {
            return FAutoDelay;
        }
        /// <summary>
        /// FPowerOffDelay (default 0) and FPowerOffInactivityPeriod (default 2) are independent
        /// bytes, each with its own setter.
        /// </summary>
        public void SetPowerOffDelay(byte aValue)
        {
            FPowerOffDelay = aValue;
        }
        public byte GetPowerOffDelay()
        {
            return FPowerOffDelay;
        }
        public void SetBpUnits(byte aValue)
        {
            FBpUnits = aValue;
        }
        public byte GetBpUnits()
        {
            return FBpUnits;
        }

        public void SetExerciseMode(byte aValue)
        {
            FExerciseMode = aValue;
        }
        public byte GetExerciseMode()
        {
            return FExerciseMode;
        }
        public void SetGraphDisplayHrOrDp(byte aValue)
        {
            FGraphDisplayHrOrDp = aValue;
        }
        public byte GetGraphDisplayHrOrDp()
        {
            return FGraphDisplayHrOrDp;        
        }
        public void SetIsDisplayAuscultToOscPrompt(byte aValue)
        {
            FIsDisplayAuscultToOscPrompt = aValue;
        }
        public byte GetIsDisplayAuscultToOscPrompt()
        {
            return FIsDisplayAuscultToOscPrompt;
        }
    }

    /// <summary>
    /// Builds a 32-bit check value from the settings so a corrupted or hand-edited settings block
    /// can be detected on load.
    /// </summary>
    public static class TangoMdSettingsCheck
    {
        /// <summary>
        /// Sum and shift-xor are both 16-bit and wrap silently; the shift pushes earlier bytes out
        /// of the xor after 16 steps, so the sum carries most of the coverage.
        /// </summary>
        private static void AddValueToCheck(byte aValue, ref ushort aChecksum, ref ushort aXorValue)
        {
            // The compound assignment narrows back to ushort, so the sum wraps past 0xFFFF; for
            // example, 0xFFFF + 2 leaves 0x0001.
            aChecksum += aValue;
            // The shift is computed in int, and the narrowing drops bit 15: 0x8001 becomes 0x0002
            // before the new byte is xored in.
            aXorValue <<= 1;
            // Since aValue is a byte, the xor changes only the low 8 bits; higher bits come solely
            // from earlier values shifted up.
            aXorValue ^= aValue;
        }

        /// <summary>
        /// Field order matters: the xor half depends on position, so reordering, adding or removing
        /// a call changes every stored check value and existing settings would fail the check.
        /// </summary>
        public static uint CreateCheckValue(TangoMdSettingsStore aSettings)
        {
            // Starting the sum at 0xFF keeps an all-zero settings block from producing a zero sum.
            ushort checksumValue = 0xFF;
            // The returned uint always has its upper 16 bits zero, because the combination is cast
            // to ushort before it widens.
            ushort xorValue = 0;

            // FSafetyDelay is not fed into the check, so changing only that setting leaves the
            // check value unchanged.
            AddValueToCheck(aSettings.FSoftwareVersion, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FMaxInflate, ref checksumValue, ref xorValue);
            // After the first two defaults, the sum is 0xFF + 1 + 16 = 0x110 and the xor is ((0 <<
            // 1 ^ 1) << 1) ^ 16 = 0x12.
            AddValueToCheck(aSettings.FInitInflateAus, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FInitInflateOsc, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FDeflateRate, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FDumpPressure, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FInterval, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FAlarmSystolicHigh, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FAlarmSystolicLow, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FAlarmSystolicDrop, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FAlarmDiastolicHigh, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FAlarmDiastolicLow, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FAlarmHeartRateHigh, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FAlarmHeartRateLow, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FCustomProtocol, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FBpTechniqueAus, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FEcgTrigger, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FGraphDisplayHrOrDp, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FContrast, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FDiagnosticPump, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FDiagnosticValve, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FDiagnosticBleedValve, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FDiagnosticBeeper, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FKSoundGain, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FEcgGain, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FBinSkip, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FEcgDelay, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FMapDisplay, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FOemVersion, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FTailThreshold, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FBeeper, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FLanguage, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FTypematicRate, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FTypematicDelay, ref checksumValue, ref xorValue);
            // FStressSystem enters here, so the constructor's variant branch alone gives a fresh
            // store one of three different sums: 11, 1 or 30 added in.
            AddValueToCheck(aSettings.FStressSystem, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FView, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FMainBpDisplayView, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FBpResetAfterPeriod, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FBpShrinkAfterPeriod, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FNewPatientPrompt, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FIsStatMode, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FPowerOffInactivityPeriod, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FAutoDelay, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FPowerOffDelay, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FBpUnits, ref checksumValue, ref xorValue);
            AddValueToCheck(aSettings.FExerciseMode, ref checksumValue, ref xorValue);
            // Forty-seven values enter in all, at most 255 each, so the sum peaks at 0xFF + 47 ×
            // 255 = 12240 (0x2FD0) and never wraps in this method.
            AddValueToCheck(aSettings.FIsDisplayAuscultToOscPrompt, ref checksumValue, ref xorValue);

            // The shift is done in int, so only the low byte of the sum survives the ushort cast,
            // overlapping the xor's high byte. Example: sum 0x0123, xor 0x0045 gives 0x2300 + 0x45
            // = 0x2345.
            return (ushort)((checksumValue << 8) + xorValue);
        }
    }

    /// <summary>
    /// Holds the reset routine, and cSoftwareVersion is the only default kept as a named constant.
    /// </summary>
    public static class TangoMdSettingsDefault
    {
        /// <summary>
        /// Equals the FSoftwareVersion initializer, so a reset and a new store agree on the
        /// version.
        /// </summary>
        private const byte cSoftwareVersion = 1;

        /// <summary>
        /// Resets only the first fifteen fields; the rest keep their current values but still enter
        /// the recomputed check value, so the result stays self-consistent.
        /// </summary>
        public static void SetDefaults(ref TangoMdSettingsStore aSettings)
        {
            // The store must not be null, since this first assignment dereferences it. The ref is
            // never reassigned, so every write lands on the object the caller passed in.
            aSettings.FSoftwareVersion = cSoftwareVersion;
            aSettings.FMaxInflate = 16;
            aSettings.FInitInflateAus = 6;
            aSettings.FInitInflateOsc = 4;
            aSettings.FDeflateRate = 0;
            aSettings.FDumpPressure = 0;
            aSettings.FInterval = 0;
            aSettings.FSafetyDelay = 0;
            aSettings.FAlarmSystolicHigh = 0;
            aSettings.FAlarmSystolicLow = 0;
            aSettings.FAlarmSystolicDrop = 0;
            aSettings.FAlarmDiastolicHigh = 0;
            aSettings.FAlarmDiastolicLow = 0;
            aSettings.FAlarmHeartRateHigh = 0;
            aSettings.FAlarmHeartRateLow = 0;

            // Runs last, after all fifteen writes, so FCheckValue reflects the new values; moved
            // earlier, it would store the check of the old ones.
            aSettings.FCheckValue = TangoMdSettingsCheck.CreateCheckValue(aSettings);
        }
    }
}
