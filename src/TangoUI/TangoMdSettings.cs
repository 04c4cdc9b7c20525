/*
 * Builds the application's settings as setting objects, each bound in the constructor to a setter
 * and getter delegate on a TangoMdSettingsStore or on tmdCurrentAppSettings, with display choices
 * added in a fixed order that the public index constants mirror. Language choices are filtered
 * during construction: English is always offered, and every other language is offered only when a
 * folder named for its culture exists under the program directory. The static Languages list is
 * rebuilt in step with those choices. After construction, callers can narrow the interval choices,
 * read the custom protocol index, convert the stored maximum inflate value, and map the system
 * culture name to a language choice index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace TangoUI
{
    /// <summary>
    /// Every setting object is created in the constructor, while the language tables and the
    /// Languages list are static, so they are shared by every instance.
    /// </summary>
    public class TangoMdSettings
    {
        /// <summary>
        /// These values are positions of choices as added in the constructor: FBpTechniqueAus and
        /// FStatBpTechniqueAus each add the full BP choice first and the systolic-only choice
        /// second, so reordering those AddChoice calls changes what these constants select.
        /// </summary>
        public const int cSettingIndexBpModeSysDia = 0;
        public const int cSettingIndexBpModeSysOnly = 1;

        /// <summary>
        /// Matches FMainBpDisplayView, which adds the measurement view first and then the graph
        /// view.
        /// </summary>
        public const int cSettingIndexMainBpDisplayIsMeasurement = 0;
        public const int cSettingIndexMainBpDisplayIsGraph = 1;

        /// <summary>
        /// Matches the three FDateFormat choices in the order MM/DD/YYYY, DD.MM.YYYY, DD MMM YYYY.
        /// </summary>
        public const int cSettingIndexDateFormatMMDDYYYY = 0;
        public const int cSettingIndexDateFormatDDMMYYYY = 1;
        public const int cSettingIndexDateFormatDDMMMYYYY = 2;

        /// <summary>
        /// Matches FTimeFormat, which adds the 24-hour choice before the AM/PM choice.
        /// </summary>
        public const int cSettingIndexTimeFormat24Hour = 0;
        public const int cSettingIndexTimeFormatAmPm = 1;

        #region Fields (TangoMdSettings)

        internal tmdSettingIntPressureValue FAlarmDiastolicHigh;
        internal tmdSettingIntPressureValue FAlarmDiastolicLow;
        internal tmdSettingIntValue FAlarmHeartRateHigh;
        internal tmdSettingIntValue FAlarmHeartRateLow;
        internal tmdSettingIntPressureValue FAlarmSystolicDrop;
        internal tmdSettingIntPressureValue FAlarmSystolicHigh;
        internal tmdSettingIntPressureValue FAlarmSystolicLow;
        internal tmdSettingList FBeeper;
        internal tmdSettingIntList FBpResetAfterPeriod;
        internal tmdSettingIntList FBpShrinkAfterPeriod;
        internal tmdSettingList FBpTechniqueAus;
        internal tmdSettingList FBpTechniqueOsc;
        internal tmdSettingList FBpPressureUnits;
        internal tmdSettingIntValue FBrightness;
        internal tmdSettingList FCustomProtocol;
        internal tmdSettingList FDeflateRateAuto;
        internal tmdSettingList FEcgTrigger;
        internal tmdSettingList FGraphDisplayHrOrDp;
        internal tmdSettingIntList FInterval;
        internal tmdSettingList FSafetyDelay;
        /// <summary>
        /// Holds the ChoiceCount that FInterval reports after the 180 minute entry and before the
        /// 240 minute entry; LimitIntervalToSysOnlyChoices passes it to LimitChoiceCount.
        /// </summary>
        private int FIntervalSysOnlyChoiceLimit;
        internal tmdSettingList FLanguage;
        internal tmdSettingList FMainBpDisplayView;

        // Pressure Settings
        internal tmdSettingIntValue FBinSkip;
        internal tmdSettingIntValue FKSoundGain;
        internal tmdSettingIntValue FEcgGain;
        internal tmdSettingIntValue FEcgDelay;
        internal tmdSettingIntPressureValue FMaxInflate;
        internal tmdSettingIntPressureValue FInitialInflateAus;
        internal tmdSettingIntPressureValue FInitialInflateOsc;
        internal tmdSettingIntPressureValue FDeflateRate;
        internal tmdSettingIntPressureValue FDumpPressure;
        internal tmdSettingIntPressureValue FMaxInflateOsc;

        internal tmdSettingList FNewPatientPrompt;
        internal tmdSettingIntList FPowerOffInactivityPeriod;
        internal tmdSettingList FStatBpTechniqueAus;
        internal tmdSettingList FStressSystem;
        internal tmdSettingList FWaveformDisplay;
        internal tmdSettingList FDateFormat;
        internal tmdSettingList FTimeFormat;

        internal tmdSettingBoolValue FIsDisplayAuscultToOscPrompt;
        internal tmdSettingList FDiagnosticPlaceholder;  // just a placeholder for LP2019 DIAG_NIBP_OPTIONS
        internal tmdSettingList FWaveformDisplayOsc;  // just a placeholder for LP2019 DIAG_NIBP_OPTIONS

        /// <summary>
        /// Starts at -1 so it has a defined value before it is passed by ref to
        /// SetStressSystemSelections in the constructor; it is exposed through CustomProtocolIndex.
        /// </summary>
        private int FCustomProtocolIndex = -1;

        /// <summary>
        /// SoftwareVersion and MaxInflate read the store's public fields directly through this
        /// reference rather than going through a setting object.
        /// </summary>
        private TangoMdSettingsStore FSettingsStore;

        /// <summary>
        /// SoftwareVersion returns FSettingsStore.FSoftwareVersion, not this same-named field on
        /// the settings class.
        /// </summary>
        public byte FSoftwareVersion;
        public byte FDiagnosticPump;
        public byte FDiagnosticValve;
        public byte FDiagnosticBleedValve;
        public byte FDiagnosticBeeper;
        public byte FMapDisplay;
        public byte FOemVersion;
        public byte FTailThreshold;
        public byte FTypematicRate;
        public byte FTypematicDelay;
        public byte FView;
        public byte FAutoDelay;
        public byte FPowerOffDelay;
        public byte FExerciseMode;
        #endregion

        /// <summary>
        /// LanguageFonts, LanguageNames, LanguageIds and LanguageCultureNames are parallel arrays
        /// that AddLanguage reads at one shared index, so they must keep the same order and length.
        /// The loop in AddLanguageSelections runs to LanguageNames.Length, so a shorter array can
        /// throw IndexOutOfRangeException.
        /// </summary>
        public static tmdLanguageType[] LanguageFonts =
            new tmdLanguageType[] {                                 
                tmdLanguageType.useWesternFont,   // English
                tmdLanguageType.useWesternFont,   // Dansk
                tmdLanguageType.useWesternFont,   // Deutsch
                tmdLanguageType.useWesternFont,   // Español
                tmdLanguageType.useWesternFont,   // Français
                tmdLanguageType.useWesternFont,   // Italiano
                tmdLanguageType.useWesternFont,   // Nederlands
                tmdLanguageType.useWesternFont,   // Norsk
                tmdLanguageType.useWesternFont,   // Português
                tmdLanguageType.useCyrillicFont, // Pусский
                tmdLanguageType.useWesternFont,   // Suomalainen
                tmdLanguageType.useWesternFont,   // Svenska
                tmdLanguageType.useEasternFont,   // 中文（简体）
                tmdLanguageType.useEasternFont,   // 日本語
            };
        /// <summary>
        /// Each name here becomes the display text of an FLanguage choice, and the length of this
        /// array sets how many indexes AddLanguageSelections checks.
        /// </summary>
        public static string[] LanguageNames =
            new string[] {
                "English",             // CGI_EN_LOC          "en"
                "Dansk",               // CGI_DA_LOC          "da-DK"
                "Deutsch",             // CGI_DE_LOC          "de"
                "Español",             // CGI_ES_LOC          "es"
                "Français",            // CGI_FR_LOC          "fr"
                "Italiano",            // CGI_IT_LOC          "it"
                "Nederlands",          // CGI_NL_LOC          "nl-NL"
                "Norsk",               // CGI_NO_LOC          "nb-NO"
                "Português",           // CGI_PT_LOC          "pt-BR"
                "Pусский",             // CGI_RU_LOC          "en-ZW"
                "Suomalainen",         // CGI_FI_LOC          "fi-FI"
                "Svenska",             // CGI_SV_LOC          "sv-SE"
                "中文（简体）",          //CGI_ZH_LOC          "en-CA"
                "日本語" };           //CGI_JA_LOC          "en-JM"

        //http://msdn.microsoft.com/en-us/library/ms776294.aspx
        public static ulong[] LanguageIds =  
            new ulong[] {
                0x0009,    //"en",   //CGI_EN_LOC
                0x406,     //"da-DK" //CGI_DA_LOC
                0x007,     //"de",   //CGI_DE_LOC
                0x0a,      //"es",   //CGI_ES_LOC
                0x0c,      //"fr",   //CGI_FR_LOC
                0x10,      //"it",   //CGI_IT_LOC
                0x413,     //"nl-NL",//CGI_NL_LOC
                0x414,     //"nb-NO",//CGI_NO_LOC
                0x416,     //"pt-BR",//CGI_PT_LOC
                0x3009,    //"en-ZW",//CGI_RU_LOC
                0x040b,    //"fi-FI",//CGI_FI_LOC
                0x041d,    //"sv-SE",//CGI_SV_LOC
                0x1009,    //"zh-CN",
                0x2009     //"ja-JP",
            };

        // now using these culture names vs above .NET2.0 API (not supported in .NET3.5) 
        public static string[] LanguageCultureNames =
            new string[] {
                "en",       // CGI_EN_LOC 
                "da-DK",    // CGI_DA_LOC 
                "de",       // CGI_DE_LOC 
                "es",       // CGI_ES_LOC 
                "fr",       // CGI_FR_LOC 
                "it",       // CGI_IT_LOC 
                "nl-NL",    // CGI_NL_LOC 
                "nb-NO",    // CGI_NO_LOC 
                "pt-BR",    // CGI_PT_LOC 
                "en-ZW",    // CGI_RU_LOC 
                "fi-FI",    // CGI_FI_LOC 
                "sv-SE",    // CGI_SV_LOC 
                "en-CA",
                "en-JM"
            };

        // these are supported languages
        public struct LanguageInfo 
        { 
            /// <summary>
            /// AddLanguage fills this from LanguageIds, LanguageCultureNames and LanguageFonts at
            /// the same index as the name it adds.
            /// </summary>
            public ulong LanguageId;             // language ID
            public string CultureName;           // name of directory in Flash where language strings are located
            public tmdLanguageType LanguageFonts; // English use Latin_SmallFont, Russian Cyrillic_SmallFont
        }

        /// <summary>
        /// Each constructor call clears and refills this list, so its entries line up one to one
        /// with the FLanguage choices of the most recently built instance.
        /// GetCurrentLanguageIndexFromSystem relies on that alignment.
        /// </summary>
        public static List<LanguageInfo> Languages = new List<LanguageInfo>(); // initialization in AddLanguageSelections

        #region Constructors (1)


        /// <summary>
        /// Most setter and getter pairs come from aSettingsStore, but the K-sound gain, ECG gain,
        /// waveform display and diagnostic placeholder take theirs from aCurrentSettings. Each
        /// setting object is created before its choices or DefaultText are applied to it.
        /// </summary>
        public TangoMdSettings(TangoMdSettingsStore aSettingsStore, tmdCurrentAppSettings aCurrentSettings)
        {
            FSettingsStore = aSettingsStore;
            // FStressSystem is assigned before SetStressSystemSelections receives it, because that
            // call fills this list and sets FCustomProtocolIndex.
            FStressSystem = new tmdSettingList(
                aSettingsStore.SetStressSystem,
                aSettingsStore.GetStressSystem);
            // Sets FCustomProtocolIndex to the Custom choice's index, or -1 where there is none.
            tmdStressSystems.SetStressSystemSelections(FStressSystem, ref FCustomProtocolIndex);

            FCustomProtocol = new tmdSettingList(
                aSettingsStore.SetCustomProtocol,
                aSettingsStore.GetCustomProtocol);
            tmdStressProtocols.AddStressProtocolSelections(FCustomProtocol);

            FEcgTrigger = new tmdSettingList(
                aSettingsStore.SetEcgTrigger,
                aSettingsStore.GetEcgTrigger);
            tmdStressProtocols.AddEcgTriggerSelections(FEcgTrigger);

            // Building the language choices also rebuilds the static Languages list, so
            // constructing another instance resets language data that earlier instances share.
            FLanguage = new tmdSettingList(
                aSettingsStore.SetLanguage,
                aSettingsStore.GetLanguage);
            AddLanguageSelections(FLanguage);

            FBinSkip = new tmdSettingIntValue(
                16,
                true,
                1,
                0,
                aSettingsStore.SetBinSkip,
                aSettingsStore.GetBinSkip);
            FBinSkip.DefaultText = tmdCommonText.Auto;

            FKSoundGain = new tmdSettingIntValue(
                32,
                true,
                8,
                0,
                aCurrentSettings.SetKSoundGain,
                aCurrentSettings.GetKSoundGain);

            FEcgGain = new tmdSettingIntValue(
                32,
                true,
                8,
                0,
                aCurrentSettings.SetEcgGain,
                aCurrentSettings.GetEcgGain);

            FEcgDelay = new tmdSettingIntValue(
                121,
                true,
                5,
                0,
                aSettingsStore.SetEcgDelay,
                aSettingsStore.GetEcgDelay);

            // The 10 and 120 passed here are the same factor and offset that the MaxInflate
            // property applies to the stored value.
            FMaxInflate = new tmdSettingIntPressureValue(
                17,
                false,
                10,
                120,
                aSettingsStore.SetMaxInflate,
                aSettingsStore.GetMaxInflate);

            // FMaxInflateOsc, FDeflateRateAuto, FWaveformDisplayOsc and FBpTechniqueOsc all share
            // the store's SetSingleChoiceSetting and GetSingleChoiceSetting pair. The three list
            // settings among them receive one choice each.
            FMaxInflateOsc = new tmdSettingIntPressureValue(
                1,
                false,
                10,
                280,
                aSettingsStore.SetSingleChoiceSetting,
                aSettingsStore.GetSingleChoiceSetting);

            FDeflateRateAuto = new tmdSettingList(
                aSettingsStore.SetSingleChoiceSetting,
                aSettingsStore.GetSingleChoiceSetting);
            FDeflateRateAuto.AddChoice(tmdCommonText.Auto);

            // LP2019 project added this new setting
            FWaveformDisplayOsc = new tmdSettingList(
                aSettingsStore.SetSingleChoiceSetting,
                aSettingsStore.GetSingleChoiceSetting);
            FWaveformDisplayOsc.AddChoice(tmdCommonText.SettingOscMode);

            FInitialInflateAus = new tmdSettingIntPressureValue(
                17,
                false,
                10,
                120,
                aSettingsStore.SetInitInflateAus,
                aSettingsStore.GetInitInflateAus);

            FInitialInflateOsc = new tmdSettingIntPressureValue(
                17,
                false,
                10,
                120,
                aSettingsStore.SetInitInflateOsc,
                aSettingsStore.GetInitInflateOsc);

            FDeflateRate = new tmdSettingIntPressureValue(
                7,
                true,
                1,
                2,
                aSettingsStore.SetDeflateRate,
                aSettingsStore.GetDeflateRate);
            FDeflateRate.DefaultText = tmdCommonText.Auto;

            FDumpPressure = new tmdSettingIntPressureValue(
                17,
                true,
                10,
                10,
                aSettingsStore.SetDumpPressure,
                aSettingsStore.GetDumpPressure);
            FDumpPressure.DefaultText = tmdCommonText.Auto;

            // The field is declared as tmdSettingIntList but is given a tmdSettingIntMinuteList.
            // Its choices are added in ascending order from 60 to 1200.
            FInterval = new tmdSettingIntMinuteList(
                aSettingsStore.SetInterval,
                aSettingsStore.GetInterval,
                true);
            FInterval.DefaultText = tmdCommonText.SettingExtMan;
            FInterval.AddChoice(60);
            FInterval.AddChoice(90);
            FInterval.AddChoice(120);
            FInterval.AddChoice(150);
            FInterval.AddChoice(180);
            // This line must stay after the 180 entry and before the 240 entry. Moving it changes
            // which count LimitIntervalToSysOnlyChoices passes on, and so changes which intervals
            // remain when that limit is applied.
            FIntervalSysOnlyChoiceLimit = FInterval.ChoiceCount;
            FInterval.AddChoice(240);
            FInterval.AddChoice(300);
            FInterval.AddChoice(600);
            FInterval.AddChoice(1200);

            FSafetyDelay = new tmdSettingList(
                aSettingsStore.SetSafetyDelay,
                aSettingsStore.GetSafetyDelay);
            FSafetyDelay.AddChoice(tmdCommonText.SafetyDelayOn);
            FSafetyDelay.AddChoice(tmdCommonText.SafetyDelayOff);

            // Two numeric choices, 10 and 30, are offered besides the Never default text.
            FPowerOffInactivityPeriod = new tmdSettingIntList(
                aSettingsStore.SetPowerOffInactivityPeriod,
                aSettingsStore.GetPowerOffInactivityPeriod,
                true);
            FPowerOffInactivityPeriod.DefaultText = tmdCommonText.SettingNever;
            FPowerOffInactivityPeriod.AddChoice(10);
            FPowerOffInactivityPeriod.AddChoice(30);

            FBpTechniqueAus = new tmdSettingList(
                aSettingsStore.SetBpTechniqueAus,
                aSettingsStore.GetBpTechniqueAus);
            FBpTechniqueAus.AddChoice(tmdCommonText.NormalBpFullBp);
            FBpTechniqueAus.AddChoice(tmdCommonText.NormalBpSysOnly);

            // This list has only the full BP choice, unlike FBpTechniqueAus, which also offers
            // systolic-only.
            FBpTechniqueOsc = new tmdSettingList(
                aSettingsStore.SetSingleChoiceSetting,
                aSettingsStore.GetSingleChoiceSetting);
            FBpTechniqueOsc.AddChoice(tmdCommonText.NormalBpFullBp);

            // Added new name configs and new InfusC design btwn 14.1 and 15.1 -------------
            FBrightness = new tmdSettingIntValue(
                19,
                false,
                5,
                10,
                aSettingsStore.SetContrast,
                aSettingsStore.GetContrast);

            FBeeper = new tmdSettingList(
                aSettingsStore.SetBeeper,
                aSettingsStore.GetBeeper);
            FBeeper.AddChoice(tmdCommonText.BeeperOnStart);
            FBeeper.AddChoice(tmdCommonText.BeeperOnStop);
            FBeeper.AddChoice(tmdCommonText.BeeperOnBoth);
            FBeeper.AddChoice(tmdCommonText.BeeperOnNeither);

            FStatBpTechniqueAus = new tmdSettingList(
                aSettingsStore.SetStatKeyMode,
                aSettingsStore.GetStatKeyMode);
            FStatBpTechniqueAus.AddChoice(tmdCommonText.StatKeyFullBp);
            FStatBpTechniqueAus.AddChoice(tmdCommonText.StatKeySysOnly);


            // Each alarm setting below sets its DefaultText to AlarmOff right after it is
            // constructed.
            FAlarmSystolicHigh = new tmdSettingIntPressureValue(
                16,
                true,
                10,
                120,
                aSettingsStore.SetAlarmSystolicHigh,
                aSettingsStore.GetAlarmSystolicHigh);
            FAlarmSystolicHigh.DefaultText = tmdCommonText.AlarmOff;

            FAlarmSystolicLow = new tmdSettingIntPressureValue(
                9,
                true,
                10,
                30,
                aSettingsStore.SetAlarmSystolicLow,
                aSettingsStore.GetAlarmSystolicLow);
            FAlarmSystolicLow.DefaultText = tmdCommonText.AlarmOff;

            FAlarmSystolicDrop = new tmdSettingIntPressureValue(
                13,
                true,
                5,
                40,
                aSettingsStore.SetAlarmSystolicDrop,
                aSettingsStore.GetAlarmSystolicDrop);
            FAlarmSystolicDrop.DefaultText = tmdCommonText.AlarmOff;

            FAlarmDiastolicHigh = new tmdSettingIntPressureValue(
                15,
                true,
                10,
                20,
                aSettingsStore.SetAlarmDiastolicHigh,
                aSettingsStore.GetAlarmDiastolicHigh);
            FAlarmDiastolicHigh.DefaultText = tmdCommonText.AlarmOff;

            FAlarmDiastolicLow = new tmdSettingIntPressureValue(
                9,
                true,
                10,
                10,
                aSettingsStore.SetAlarmDiastolicLow,
                aSettingsStore.GetAlarmDiastolicLow);
            FAlarmDiastolicLow.DefaultText = tmdCommonText.AlarmOff;

            FAlarmHeartRateHigh = new tmdSettingIntValue(
                14,
                true,
                10,
                70,
                aSettingsStore.SetAlarmHeartRateHigh,
                aSettingsStore.GetAlarmHeartRateHigh);
            FAlarmHeartRateHigh.DefaultText = tmdCommonText.AlarmOff;

            FAlarmHeartRateLow = new tmdSettingIntValue(
                7,
                true,
                10,
                10,
                aSettingsStore.SetAlarmHeartRateLow,
                aSettingsStore.GetAlarmHeartRateLow);
            FAlarmHeartRateLow.DefaultText = tmdCommonText.AlarmOff;

            // The order mmHg then kPa fixes which index the store receives for each unit.
            FBpPressureUnits = new tmdSettingList(
                aSettingsStore.SetBpUnits,
                aSettingsStore.GetBpUnits);
            FBpPressureUnits.AddChoice(tmdCommonText.PressureUnitsMmHg);
            FBpPressureUnits.AddChoice(tmdCommonText.PressureUnitsKPa);

            // settings for main BP display
            FMainBpDisplayView = new tmdSettingList(
                aSettingsStore.SetMainBpDisplayView,
                aSettingsStore.GetMainBpDisplayView);
            FMainBpDisplayView.AddChoice(tmdCommonText.SettingMeasurementView);
            FMainBpDisplayView.AddChoice(tmdCommonText.SettingGraphView);

            // settings for KS/ECG waveform view
            FWaveformDisplay = new tmdSettingList(
                aCurrentSettings.SetWaveformDisplay,
                aCurrentSettings.GetWaveformDisplay);
            FWaveformDisplay.AddChoice(tmdCommonText.WaveDisplayKSound);
            FWaveformDisplay.AddChoice(tmdCommonText.WaveDisplayEcg);

            // Format user's choice of date format
            FDateFormat = new tmdSettingList(
                aSettingsStore.SetDateFormat,
                aSettingsStore.GetDateFormat);
            // The date format choices are literal pattern strings rather than tmdCommonText
            // entries, and their order is the one the cSettingIndexDateFormat constants refer to.
            FDateFormat.AddChoice("MM/DD/YYYY");
            FDateFormat.AddChoice("DD.MM.YYYY");
            FDateFormat.AddChoice("DD MMM YYYY");

            // Format user's choice of time format
            FTimeFormat = new tmdSettingList(
                aSettingsStore.SetTimeFormat,
                aSettingsStore.GetTimeFormat);
            FTimeFormat.AddChoice(tmdCommonText.SettingTimeFmt24Hour);
            FTimeFormat.AddChoice(tmdCommonText.SettingTimeFmtAmPm);

            // Capture user's preferred Graph info on Main NIBP screen
            FGraphDisplayHrOrDp = new tmdSettingList(
                aSettingsStore.SetGraphDisplayHrOrDp,
                aSettingsStore.GetGraphDisplayHrOrDp);
            FGraphDisplayHrOrDp.AddChoice(tmdCommonText.GraphDisplayHeartRate);
            FGraphDisplayHrOrDp.AddChoice(tmdCommonText.GraphDisplayDoubleProduct);

            // FBpResetAfterPeriod and FBpShrinkAfterPeriod get the same five choices, 1, 2, 3, 5
            // and 10, with Never as the default text.
            FBpResetAfterPeriod = new tmdSettingIntList(
                aSettingsStore.SetBpResetAfterPeriod,
                aSettingsStore.GetBpResetAfterPeriod,
                true);
            FBpResetAfterPeriod.DefaultText = tmdCommonText.SettingNever;
            FBpResetAfterPeriod.AddChoice(1);
            FBpResetAfterPeriod.AddChoice(2);
            FBpResetAfterPeriod.AddChoice(3);
            FBpResetAfterPeriod.AddChoice(5);
            FBpResetAfterPeriod.AddChoice(10);


            FBpShrinkAfterPeriod = new tmdSettingIntList(
                aSettingsStore.SetBpShrinkAfterPeriod,
                aSettingsStore.GetBpShrinkAfterPeriod,
                true);
            FBpShrinkAfterPeriod.DefaultText = tmdCommonText.SettingNever;
            FBpShrinkAfterPeriod.AddChoice(1);
            FBpShrinkAfterPeriod.AddChoice(2);
            FBpShrinkAfterPeriod.AddChoice(3);
            FBpShrinkAfterPeriod.AddChoice(5);
            FBpShrinkAfterPeriod.AddChoice(10);

            FNewPatientPrompt = new tmdSettingList(
                aSettingsStore.SetNewPatientPrompt,
                aSettingsStore.GetNewPatientPrompt);
            FNewPatientPrompt.AddChoice(tmdCommonText.NewPatientActionAuto);
            FNewPatientPrompt.AddChoice(tmdCommonText.NewPatientActionPrompt);

            // This is the one boolean setting, so it is built without any choices.
            FIsDisplayAuscultToOscPrompt = new tmdSettingBoolValue(
                aSettingsStore.SetIsDisplayAuscultToOscPrompt,
                aSettingsStore.GetIsDisplayAuscultToOscPrompt);

            // Only the delegates are supplied here; no choices are added to this list.
            FDiagnosticPlaceholder = new tmdSettingList(
               aCurrentSettings.SetDiagnosticPlaceholder,
               aCurrentSettings.GetDiagnosticPlaceholder);

        }
        #endregion Constructors

        #region Methods (2)

        // Public Methods (1) 


        public void LimitIntervalToSysOnlyChoices(bool aWantLimit)
        {
            // When the limit is wanted, the count captured after the 180 minute entry is passed
            // on.
            if (aWantLimit)
            {
                FInterval.LimitChoiceCount(FIntervalSysOnlyChoiceLimit);
            }
            else
            {
                // When no limit is wanted, 0 is passed in place of the captured count.
                FInterval.LimitChoiceCount(0);
            }
        }

        // Private Methods (1) 

        static void AddLanguage(int aIndex, tmdSettingList aThisSetting)
        {
            // The name is appended in the same call that adds the Languages entry, so the
            // FLanguage choice and its info entry land at the same position.
            aThisSetting.AddChoice(TangoMdSettings.LanguageNames[aIndex]);

            // add this selected language to the Languages list
            //  use by tmdLineCrudBase::WriteDateTime to locate the culture that 
            //  matches the patient language
            LanguageInfo languageInfo;
            languageInfo.LanguageId = LanguageIds[aIndex];
            languageInfo.CultureName = LanguageCultureNames[aIndex];
            languageInfo.LanguageFonts = LanguageFonts[aIndex];
            Languages.Add(languageInfo);
        }

        static void AddLanguageSelections(tmdSettingList aThisSetting)
        {
            // Clearing first keeps Languages in step with the setting list; otherwise a second
            // construction would append duplicates, and lookups by choice position would read the
            // wrong entry.
            Languages.Clear();
            // English at index 0 is added without a folder check, so the language choice list and
            // Languages always have at least one entry.
            AddLanguage(0, aThisSetting);
            for (int i = 1; i < TangoMdSettings.LanguageNames.Length; i++)
            {
                // The folder name is the culture name under Program.ProgramDirectory, for example
                // "de" for Deutsch. A missing folder drops that language and shifts the later ones
                // down: with only the de and fr folders present, Deutsch becomes choice 1 and
                // Français choice 2.
                string path = System.IO.Path.Combine(Program.ProgramDirectory, LanguageCultureNames[i]);
                if (System.IO.Directory.Exists(path))
                {
                    AddLanguage(i, aThisSetting);
                    // add a language info entry 
                }
            }

        }
        #endregion Methods

        #region Properties (3)

        /// <summary>
        /// Returns the index set during construction, or -1 when no Custom choice was found.
        /// </summary>
        public int CustomProtocolIndex
        {
            get { return FCustomProtocolIndex; }
        }

        /// <summary>
        /// The value is read from the store on every access rather than kept on this instance.
        /// </summary>
        public byte SoftwareVersion
        {
            get { return FSettingsStore.FSoftwareVersion; }
        }

        public int MaxInflate
        {
            get
            {
                // A stored 0 returns 0 rather than being mapped to 120.
                if (FSettingsStore.FMaxInflate == 0)
                {
                    return 0;
                }
                else
                {
                    // The stored value times 10 plus 120: a stored 3 gives 150, and a stored 17
                    // gives 290.
                    return (FSettingsStore.FMaxInflate * 10) + 120;
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Given a culture name from system, find the index of the related language from the configured 
        ///   language list and return this index, .e.g., given "en-ZW" return 9
        /// </summary>
        public byte GetCurrentLanguageIndexFromSystem(int aDefaultIndex)
        {
            // The culture name comes from Program, not from this instance's settings.
            string thisCultureName = Program.CultureName;
            // A null or empty culture name skips the search and returns the default.
            if (String.IsNullOrEmpty(thisCultureName))
            {
                // The byte cast keeps only the low eight bits in the default unchecked context, so
                // a default of 256 would come back as 0.
                return (byte)aDefaultIndex;
            }

            // The loop bound is the FLanguage choice count of Program.FAppSettings, not of this
            // instance, and Languages is indexed with it, so both must hold the same number of
            // entries or the lookup throws.
            for (int i = 0; i < Program.FAppSettings.FLanguage.ChoiceCount; i++)
            {
                // The string == comparison is exact and case-sensitive, so "en-zw" does not match
                // "en-ZW". The position found is in the filtered list, so "en-ZW" yields 9 only
                // when every language before it has its folder.
                if (thisCultureName == TangoMdSettings.Languages[i].CultureName)
                {
                    // The first match wins and is returned as the FLanguage choice position.
                    return (byte)i;
                }
            }

            // unsupported culture name, return default
            return (byte)aDefaultIndex;
        }
    }
}
