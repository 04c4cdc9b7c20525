/*
 * Supplies the wording shown on screens for blood-pressure readings, alarms, diagnostics, software
 * updates and settings, as static read-only string properties. Nearly all of them are backed by
 * their own static field. On its first read, such a property copies the matching member of
 * CommonText into its field. If that value is null or empty, it stores a built-in English literal
 * instead, so the first read of a field-backed property yields a non-empty string. Later reads
 * return the stored field without consulting CommonText again, and no call order is required
 * because each property loads independently. Some values are composite-format or .NET date/time
 * patterns for callers to fill in, not finished captions.
 */
namespace TangoUI {
  /// <summary>
  /// Declared static with no access modifier, so the class is internal to its assembly and can
  /// never be instantiated. All of its state lives in the static fields below, which start as null
  /// when the type is first touched. Nothing in this class sets a field back to null after loading,
  /// so a loaded text stays for the life of the process.
  /// </summary>
  static class tmdCommonText {

    #region Common "Base Pack" text (part 1)

    /// <summary>
    /// The private backing fields pair one-to-one with the getters named the same without the
    /// leading F. Null here means "not loaded yet" rather than a usable text, which is why the
    /// getters test by reference against null instead of testing for an empty string.
    /// </summary>
    static string FQuit;
    static string FOK;
    static string FYes;
    static string FNo;

    /// <summary>
    /// FRetry and FCancel are separate from FUpdateRetry and FUpdateCancel further down. The
    /// general buttons and the update-screen buttons can therefore carry different translations
    /// even though their English fallbacks are the same words.
    /// </summary>
    static string FAllAlarmsOff;
    static string FAlarmSettings;
    static string FRetry;
    static string FCancel;
    static string FTrue;
    static string FFalse;
    static string FAuto;

    /// <summary>
    /// Sys, Dia and Map have lookalike entries among the history headers and alarm messages, each
    /// with its own field. Replacing one of these texts leaves the others unchanged.
    /// </summary>
    static string FBpm;
    static string FSys;
    static string FDia;
    static string FHeartRate;
    static string FSpO2;
    static string FMap;

    /// <summary>
    /// The last two fields in this group hold path-like texts. Their English fallbacks begin with a
    /// single backslash once the C# string escape is processed.
    /// </summary>
    static string FExit;
    static string FEndTest;
    static string FReadingHistoryDirectory;
    static string FUSB_HD;

    /// <summary>
    /// Menu titles, option names, patterns and progress messages. To add a text, declare a field
    /// here and write a getter with the same load-then-fallback shape below; without the field, a
    /// getter would have nowhere to cache its value.
    /// </summary>
    static string FMainMenuTitle;
    static string FEcgSignalAnalog;
    static string FEcgSignalDigitalRising;
    static string FEcgSignalDigitalFalling;
    static string FEcgSignalInternal;
    static string FWaveDisplayKSound;
    static string FWaveDisplayEcg;
    static string FWaveDisplayMic;
    static string FBeeperOnStart;
    static string FBeeperOnStop;
    static string FBeeperOnBoth;
    static string FBeeperOnNeither;
    static string FNormalBpFullBp;
    static string FNormalBpSysOnly;
    static string FStatKeyFullBp;
    static string FStatKeySysOnly;
    static string FUpdateStart;
    static string FUpdateCancel;
    static string FUpdateRetry;
    static string FAlarmOff;
    static string FPressureUnitsMmHg;
    static string FPressureUnitsKPa;
    static string FDoubleProductKPa;
    static string FDoubleProductMmHg;
    static string FMonitorMenuStressSystem;
    static string FMonitorMenuCustomStressProtocol;
    static string FMonitorMenuCustomEcgTriggerSource;
    static string FPumpOff;
    static string FPumpOn;
    static string FBeeperOff;
    static string FBeeperOn;
    static string FValveOpen;
    static string FValveClosed;
    /// <summary>
    /// These seven hold .NET custom date and time patterns that are meant to be passed to
    /// formatting calls, not shown to the user. A translation supplied through CommonText must
    /// therefore itself be a valid pattern.
    /// </summary>
    static string FDateFormatMMDDYYYY;
    static string FDateFormatDDMMYYYY;
    static string FDateFormatDDMMMYYYY;
    static string FTimeFormatHHMMAmPm;
    static string FTimeFormatHHMM24Hr;
    static string FTimeFormatHHMMSSAmPm;
    static string FTimeFormatHHMMSS24Hr;
    static string FGraphDisplayHeartRate;
    static string FGraphDisplayDoubleProduct;
    static string FNewPatientActionAuto;
    static string FNewPatientActionPrompt;

    /// <summary>
    /// Column headings for the reading-history table, kept apart from the general Sys, Dia and
    /// HeartRate texts so that table headings can be worded differently from screen labels.
    /// </summary>
    static string FBpHistoryHeaderReadingNumber;
    static string FBpHistoryHeaderDate;
    static string FBpHistoryHeaderTime;
    static string FBpHistoryHeaderSystolic;
    static string FBpHistoryHeaderDiastolic;
    static string FBpHistoryHeaderHeartRate;
    static string FBpHistoryHeaderMap;
    static string FBpHistoryHeaderErrorCode;
    static string FBpHistoryHeaderBpType;
    static string FBpHistoryHeaderErrorCodeText;
    /// <summary>
    /// The format field pairs with the label field: the label's English fallback is sized to fill
    /// the first placeholder of that format.
    /// </summary>
    static string FCalibrationCheckCuffPressureFormat;
    static string FCalibrationCheckCuffPressureLabel;
    static string FStressPortUsb;
    static string FStressPortSerial;
    static string FStressMassStorage;
    static string FPleaseWait;
    static string FAlarmMessageSystolic;
    static string FAlarmMessageDiastolic;
    static string FAlarmMessageHeartRate;
    static string FAlarmMessageLow;
    static string FAlarmMessageHigh;
    static string FAlarmMessageSysDrop;
    /// <summary>
    /// Out-of-range message patterns. The BP variants take three arguments, while the Sys and Dia
    /// variants take two.
    /// </summary>
    static string FOorMessageFormatBpHigh;
    static string FOorMessageFormatBpLow;
    static string FOorMessageFormatSysHigh;
    static string FOorMessageFormatSysLow;
    static string FOorMessageFormatDiaHigh;
    static string FOorMessageFormatDiaLow;
    static string FNonExerciseModeTitle;
    static string FPatientMustRemainStill;
    static string FDemoText;
    static string FLoadBpFirmware;
    static string FUserPageHeaderPageOfPageFormat;
    static string FUserPageHeaderNoPagesFormat;
    /// <summary>
    /// Holds a composite pattern with one placeholder and an embedded line break, used as message
    /// text.
    /// </summary>
    static string FExceptionTextFormatNoSettingAvailable;
    static string FSystemInfoTitle;
    static string FSystemInfoUiVersionFormat;
    static string FSystemInfoBpModuleVersionsFormat;
    static string FSystemInfoBpSnFormat;
    static string FUpdateSoftwareListTitle;
    static string FUpdateSoftwareListItemUi;
    static string FUpdateSoftwareListItemBp;
    static string FUpdateSoftwareListItemNotes;
    static string FUpdateSoftwareListItemTutorials;
    static string FUpdateSoftwareListItemStatusMessages;
    static string FUpdateSoftwareNotFoundOnUsbDrive;
    static string FUpdateSoftareNoUsbDriveDetected;
    static string FUpdateInProgress;
    static string FProgramRestartedLanguageChange;
    static string FChangeLanguage;
    static string FDoNotShowAgainText;
    static string FMenuDateAndTime;
    static string FMenuSetDateFormat;
    static string FMenuSetTimeFormat;
    static string FMenuSetCurrentDateAndTime;
    static string FMenuCurrentYear;
    static string FMenuCurrentMonth;
    static string FMenuCurrentDay;
    static string FMenuCurrentHour;
    static string FMenuCurrentMinute;
    static string FMenuBrightness;
    static string FMenuVerifyCalibration;
    static string FTitleVerifyCalibration;
    static string FMenuSleepModeAfter;
    static string FTitleDisplayDKAOscPrompt;
    static string FMenuResetWarningPrompt;
    static string FMenuELibrary;
    static string FMenuInterfaceNotes;
    static string FMenuUpdateSoftware;
    static string FMenuSystemInfo;
    static string FMenuStatusMessages;
    static string FMenuTutorials;
    static string FTitleUnitMustBeRestartStressSystem;
    static string FTitleLoadingReadings;
    static string FMenuDiagnostics;
    static string FMenuDiaCalibrate;
    static string FMenuDiaTestInputChannels;
    static string FMenuDiaECGTrigger;
    static string FMenuDiaWaveformDisplay;
    static string FMenuDiaKSoundGain;
    static string FMenuDiaECGGain;
    static string FMenuDiaTestHardware;
    static string FMenuDiaTestPump;
    static string FMenuDiaTestValve;
    static string FMenuDiaTestBleedValve;
    static string FMenuDiaTestControlValve;
    static string FMenuDiaTestBeeper;
    static string FMenuDiaConfiguration;
    static string FMenuDiaBinSkip;
    static string FMenuDiaECGDelay;
    static string FMenuDiaMAPDisplay;
    static string FMenuDiaSpO2Display;
    static string FMenuDiaDiaTailThresh;
    static string FMenuDiaAutoDelay;
    static string FMenuDiaRS232Setting;
    static string FMenuDiaEnterTransparentMode;
    static string FMenuDiaTransparentMode;
    static string FMenuDiaSetup;
    static string FMenuDiaSerialOverUsb;
    static string FMenuDiaActiveSync;
    static string FMenuDiaReleaseFlashDrive;
    static string FTitleDiaEnableActiveSync;
    static string FTitleDiaReleaseFlashDrive;
    static string FTitleDiaEndProgramAndStartWindows;
    static string FMenuDiaStartWindows;
    static string FTitleDiaStressSystemNconnectionVia;
    static string FMenuDiaStressSystemPort;
    static string FMenuMonitorSetup;
    static string FMenuMeasurementSetup;
    static string FMenuNormalMeasurementMode;
    static string FMenuInterval;
    static string FMenuSafetyDelay;
    static string FSafetyDelayOff;
    static string FSafetyDelayOn;
    static string FMenuInitialInflate;
    static string FMenuMaxInflate;
    static string FMenuDeflateRate;
    static string FMenuBeeper;
    static string FMenuStatModeMeasurementMode;
    static string FMenuView;
    static string FMenuMainDisplay;
    static string FMenuWaveformDisplay;
    static string FMenuGraphDisplay;
    static string FMenuBpClearAfter;
    static string FMenuBpShrinkAfter;
    static string FMenuNewPatient;
    static string FMenuBpPressureUnits;
    static string FMenuAlarms;
    static string FMenuSysLow;
    static string FMenuSysHigh;
    static string FMenuSysDrop;
    static string FMenuDiaLow;
    static string FMenuDiaHigh;
    static string FMenuHeartRateLow;
    static string FMenuHeartRateHigh;
    static string FMenuMeasurementTable;
    static string FTitleClearMeasurementTable;
    static string FMenuViewAllReadings;
    static string FMenuDownloadData;
    static string FTitleDownloadData;
    static string FTitleEndTest;
    static string FMenuEndTest;
    static string FTitleDownloadComplete;
    static string FTitleProblemWithDownload;
    static string FTitleDownloadNoUsbDriveFound;
    static string FTitleDownloadInProgress;
    static string FTitleTransparentModeResetToExit;
    static string FHistoryNewPatientNumber;
    static string FTableEndOfData;
    static string FMenuLanguage;
    static string FTitleUpdateSoftware;
    static string FTitleLoadingBpFile;
    static string FTitleProcessingBpFile;
    static string FProgressPrepareUserInterface;
    static string FUpdateResultNoValidUiUpdate;
    static string FProgressStartUiUpdate;
    static string FProgressUiUpdateFinished;
    static string FUpdateResultCompleteFormat;
    static string FUpdateResultFailedBasicFormat;
    static string FUpdateResultFailedExtendedFormat;
    static string FUpdateItemBp;
    static string FUpdateBpFailHexFileAvailable;
    static string FUpdateBpFailBootloaderStart;
    static string FUpdateBpFailLoadingHexFile;
    static string FProgressWaitForBPRestart;
    static string FTitleUpdateCompleteStatusN;
    static string FProgressGeneralXOfXFormat;
    static string FSettingDefault;
    static string FSettingOscMode;
    static string FSettingExtMan;
    static string FSettingNever;
    static string FSettingMeasurementView;
    static string FSettingGraphView;
    static string FSettingTimeFmt24Hour;
    static string FSettingTimeFmtAmPm;

    /// <summary>
    /// Unlike the fields above, these are public, so code outside the class can read or write them
    /// directly. Storing a non-null value makes the next get return it without touching CommonText
    /// or the fallback. Storing null makes the next get load again. Storing an empty string is
    /// returned unchanged, because the getter applies its fallback only inside the null branch.
    /// </summary>
    public static string FStressSystemCustom;
    /// <summary>
    /// The twelve month fields are in calendar order, January to December. Their getters fall back
    /// to three-letter English abbreviations.
    /// </summary>
    public static string FMonthJan;
    public static string FMonthFeb;
    public static string FMonthMar;
    public static string FMonthApr;
    public static string FMonthMay;
    public static string FMonthJun;
    public static string FMonthJul;
    public static string FMonthAug;
    public static string FMonthSep;
    public static string FMonthOct;
    public static string FMonthNov;
    public static string FMonthDec;

    /// <summary>
    /// This is the template for every field-backed getter in the class: test the field, load it
    /// from CommonText on first use, substitute the English literal for null or empty, then return
    /// the field. A missing translation therefore still produces visible text rather than a blank
    /// button.
    /// </summary>
    public static string Quit {
      get {
        // A reference comparison with null is the "not loaded" test. An empty string stored in the
        // field would count as loaded and skip this block, but this getter never stores one, since
        // its fallback literal is non-empty.
        if(object.ReferenceEquals(null, FQuit)) {
          // The looked-up text goes into the field first, so the emptiness check below can inspect
          // and replace it in place without a temporary variable.
          FQuit = CommonText.Quit;
          // IsNullOrEmpty catches both a missing entry (null) and a blank one (""). For example,
          // if CommonText.Quit returns "", the field ends up holding Quit rather than caching the
          // blank.
          if(string.IsNullOrEmpty(FQuit))
            FQuit = "Quit";
        }
        // Calls after the one that filled the field come straight here. A language source that
        // changes later is therefore not picked up by this property.
        return FQuit;
      }
    }
    /// <summary>
    /// OK, Yes and No follow the Quit pattern exactly. Each owns its field, so a translation for
    /// one has no effect on the others.
    /// </summary>
    public static string OK {
      get {
        if(object.ReferenceEquals(null, FOK)) {
          FOK = CommonText.OK;
          if(string.IsNullOrEmpty(FOK))
            FOK = "OK";
        }
        return FOK;
      }
    }
    public static string Yes {
      get {
        if(object.ReferenceEquals(null, FYes)) {
          FYes = CommonText.Yes;
          if(string.IsNullOrEmpty(FYes))
            FYes = "Yes";
        }
        return FYes;
      }
    }
    /// <summary>
    /// Yes and No are separate entries loaded from separate CommonText members. A two-button prompt
    /// built from them can show one translated word and one English fallback if only one
    /// translation exists.
    /// </summary>
    public static string No {
      get {
        if(object.ReferenceEquals(null, FNo)) {
          FNo = CommonText.No;
          if(string.IsNullOrEmpty(FNo))
            FNo = "No";
        }
        return FNo;
      }
    }

    /// <summary>
    /// Unlike its neighbours, this getter has no backing field, never reads CommonText and builds a
    /// new string on each call. string.Format with no arguments only collapses the doubled braces,
    /// producing the pattern {1,3}&lt; {0} &lt;{2,-3}. Formatting that with 120, 90 and 140 gives "
    /// 90&lt; 120 &lt;140". With 55, 50 and 60 it gives " 50&lt; 55 &lt;60 ", because {1,3}
    /// right-aligns in three columns and {2,-3} left-aligns.
    /// </summary>
    public static string FormatAlarmDisplayInfoValue { get { return string.Format("{{1,3}}< {{0}} <{{2,-3}}"); } }

    /// <summary>
    /// This single-limit form is also fixed English and rebuilt on each call; it yields the pattern
    /// {0} &lt;{1,-3}. Formatting it with 145 and 160 gives "145 &lt;160". With 85 and 90 it gives
    /// "85 &lt;90 ", the second value padded on the right to three characters.
    /// </summary>
    public static string FormatAlarmDisplayInfoHighOnly {
      get { return string.Format("{{0}} <{{1,-3}}"); }
    }

    /// <summary>
    /// This is a complete sentence rather than a pattern, so it needs no arguments and can be shown
    /// as returned. It is the one alarm text whose fallback is a full phrase with a colon and state
    /// word.
    /// </summary>
    public static string AllAlarmsOff {
      get {
        if(object.ReferenceEquals(null, FAllAlarmsOff)) {
          FAllAlarmsOff = CommonText.AllAlarmsOff;
          if(string.IsNullOrEmpty(FAllAlarmsOff))
            FAllAlarmsOff = "All Clinical Alarms: OFF";
        }
        return FAllAlarmsOff;
      }
    }

    /// <summary>
    /// The English fallback reads "Alarms settings", spelled as it stands. Editing that literal
    /// only changes what appears when CommonText supplies nothing for this entry.
    /// </summary>
    public static string AlarmSettings {
      get {
        if(object.ReferenceEquals(null, FAlarmSettings)) {
          FAlarmSettings = CommonText.AlarmSettings;
          if(string.IsNullOrEmpty(FAlarmSettings))
            FAlarmSettings = "Alarms settings";
        }
        return FAlarmSettings;
      }
    }

    // common text item...
    public static string Retry {
      // Retry and Cancel are the general dialog buttons. UpdateRetry and UpdateCancel further down
      // have their own fields and CommonText members, so a screen reading one pair is not affected
      // by translations of the other.
      get {
        if(object.ReferenceEquals(null, FRetry)) {
          FRetry = CommonText.Retry;
          if(string.IsNullOrEmpty(FRetry))
            FRetry = "Retry";
        }
        return FRetry;
      }
    }
    public static string Cancel {
      get {
        if(object.ReferenceEquals(null, FCancel)) {
          FCancel = CommonText.Cancel;
          if(string.IsNullOrEmpty(FCancel))
            FCancel = "Cancel";
        }
        return FCancel;
      }
    }
    /// <summary>
    /// True and False are display words, not parsed values. Once CommonText supplies translations,
    /// they can differ from bool.TrueString and bool.FalseString, so comparing them against those
    /// constants or parsing them back is not reliable.
    /// </summary>
    public static string True {
      get {
        if(object.ReferenceEquals(null, FTrue)) {
          FTrue = CommonText.True;
          if(string.IsNullOrEmpty(FTrue))
            FTrue = "True";
        }
        return FTrue;
      }
    }
    public static string False {
      get {
        if(object.ReferenceEquals(null, FFalse)) {
          FFalse = CommonText.False;
          if(string.IsNullOrEmpty(FFalse))
            FFalse = "False";
        }
        return FFalse;
      }
    }
    /// <summary>
    /// This shares its English fallback Auto with NewPatientActionAuto but reads a different
    /// CommonText member, so the two can be translated independently.
    /// </summary>
    public static string Auto {
      get {
        if(object.ReferenceEquals(null, FAuto)) {
          FAuto = CommonText.Auto;
          if(string.IsNullOrEmpty(FAuto))
            FAuto = "Auto";
        }
        return FAuto;
      }
    }

    /// <summary>
    /// This reads CommonText.BPM, whose casing differs from the property name Bpm. The English
    /// fallback is likewise upper-case BPM.
    /// </summary>
    public static string Bpm {
      get {
        if(object.ReferenceEquals(null, FBpm)) {
          FBpm = CommonText.BPM;
          if(string.IsNullOrEmpty(FBpm))
            FBpm = "BPM";
        }
        return FBpm;
      }
    }

    /// <summary>
    /// Three properties fall back to exactly "SYS": this one, BpHistoryHeaderSystolic and
    /// AlarmMessageSystolic. Each reads its own CommonText member, so choose the one that matches
    /// the screen to keep per-context translations intact.
    /// </summary>
    public static string Sys {
      get {
        if(object.ReferenceEquals(null, FSys)) {
          FSys = CommonText.Sys;
          if(string.IsNullOrEmpty(FSys))
            FSys = "SYS";
        }
        return FSys;
      }
    }
    /// <summary>
    /// Exactly "DIA" is the fallback of this property, BpHistoryHeaderDiastolic and
    /// AlarmMessageDiastolic. These three are cached separately, just like their systolic
    /// counterparts.
    /// </summary>
    public static string Dia {
      get {
        if(object.ReferenceEquals(null, FDia)) {
          FDia = CommonText.Dia;
          if(string.IsNullOrEmpty(FDia))
            FDia = "DIA";
        }
        return FDia;
      }
    }
    /// <summary>
    /// This is the spelled-out form "Heart rate". The short HR form comes separately from
    /// GraphDisplayHeartRate, BpHistoryHeaderHeartRate and AlarmMessageHeartRate, each with its own
    /// field.
    /// </summary>
    public static string HeartRate {
      get {
        if(object.ReferenceEquals(null, FHeartRate)) {
          FHeartRate = CommonText.HeartRate;
          if(string.IsNullOrEmpty(FHeartRate))
            FHeartRate = "Heart rate";
        }
        return FHeartRate;
      }
    }
    /// <summary>
    /// A plain label with no placeholders. The digit in the name and fallback is part of the text,
    /// not a format index.
    /// </summary>
    public static string SpO2 {
      get {
        if(object.ReferenceEquals(null, FSpO2)) {
          FSpO2 = CommonText.SpO2;
          if(string.IsNullOrEmpty(FSpO2))
            FSpO2 = "SpO2";
        }
        return FSpO2;
      }
    }
    /// <summary>
    /// MAP is also the fallback of BpHistoryHeaderMap. The two are loaded and cached independently,
    /// so a header translation does not change this label.
    /// </summary>
    public static string Map {
      get {
        if(object.ReferenceEquals(null, FMap)) {
          FMap = CommonText.Map;
          if(string.IsNullOrEmpty(FMap))
            FMap = "MAP";
        }
        return FMap;
      }
    }

    /// <summary>
    /// Exit, EndTest and MenuEndTest are three separate texts. EndTest and MenuEndTest share the
    /// fallback End Test, while TitleEndTest further down adds a question mark.
    /// </summary>
    public static string Exit {
      get {
        if(object.ReferenceEquals(null, FExit)) {
          FExit = CommonText.Exit;
          if(string.IsNullOrEmpty(FExit))
            FExit = "Exit";
        }
        return FExit;
      }
    }
    public static string EndTest {
      get {
        if(object.ReferenceEquals(null, FEndTest)) {
          FEndTest = CommonText.EndTest;
          if(string.IsNullOrEmpty(FEndTest))
            FEndTest = "End Test";
        }
        return FEndTest;
      }
    }
    /// <summary>
    /// Although handled like any caption, the fallback is a path fragment: the escaped literal
    /// yields one backslash followed by BpReadings. Because the value comes from CommonText when
    /// present, a translation there would change this directory name along with the language.
    /// </summary>
    public static string ReadingHistoryDirectory {
      get {
        if(object.ReferenceEquals(null, FReadingHistoryDirectory)) {
          FReadingHistoryDirectory = CommonText.ReadingHistoryDirectory;
          if(string.IsNullOrEmpty(FReadingHistoryDirectory))
            FReadingHistoryDirectory = "\\BpReadings";
        }
        return FReadingHistoryDirectory;
      }
    }

    /// <summary>
    /// This is another path-like fallback: a single backslash, then USB HD with a space inside.
    /// With both defaults, joining USB_HD and then ReadingHistoryDirectory produces \USB
    /// HD\BpReadings, since each piece carries its own leading separator.
    /// </summary>
    public static string USB_HD {
      get {
        if(object.ReferenceEquals(null, FUSB_HD)) {
          FUSB_HD = CommonText.USB_HD;
          if(string.IsNullOrEmpty(FUSB_HD))
            FUSB_HD = "\\USB HD";
        }
        return FUSB_HD;
      }
    }

    /// <summary>
    /// The fallback is fully upper-case, unlike most menu captions here, which use title case. A
    /// CommonText value sets its own casing.
    /// </summary>
    public static string MainMenuTitle {
      get {
        if(object.ReferenceEquals(null, FMainMenuTitle)) {
          FMainMenuTitle = CommonText.MainMenuTitle;
          if(string.IsNullOrEmpty(FMainMenuTitle))
            FMainMenuTitle = "MAIN MENU";
        }
        return FMainMenuTitle;
      }
    }

    /// <summary>
    /// This is the first of four ECG signal-source names: Analog, Digital Rising, Digital Falling
    /// and Internal. Each has its own field, so any list shown to the user follows whatever order
    /// the caller assembles.
    /// </summary>
    public static string EcgSignalAnalog {
      get {
        if(object.ReferenceEquals(null, FEcgSignalAnalog)) {
          FEcgSignalAnalog = CommonText.EcgSignalAnalog;
          if(string.IsNullOrEmpty(FEcgSignalAnalog))
            FEcgSignalAnalog = "Analog";
        }
        return FEcgSignalAnalog;
      }
    }

    /// <summary>
    /// The rising and falling variants differ by one word, so each needs its own translation entry.
    /// A missing one falls back to English independently of the other.
    /// </summary>
    public static string EcgSignalDigitalRising {
      get {
        if(object.ReferenceEquals(null, FEcgSignalDigitalRising)) {
          FEcgSignalDigitalRising = CommonText.EcgSignalDigitalRising;
          if(string.IsNullOrEmpty(FEcgSignalDigitalRising))
            FEcgSignalDigitalRising = "Digital Rising";
        }
        return FEcgSignalDigitalRising;
      }
    }

    public static string EcgSignalDigitalFalling {
      get {
        if(object.ReferenceEquals(null, FEcgSignalDigitalFalling)) {
          FEcgSignalDigitalFalling = CommonText.EcgSignalDigitalFalling;
          if(string.IsNullOrEmpty(FEcgSignalDigitalFalling))
            FEcgSignalDigitalFalling = "Digital Falling";
        }
        return FEcgSignalDigitalFalling;
      }
    }

    /// <summary>
    /// Internal is the last of the signal-source texts. Like the rest, it is read once and then
    /// served from its field.
    /// </summary>
    public static string EcgSignalInternal {
      get {
        if(object.ReferenceEquals(null, FEcgSignalInternal)) {
          FEcgSignalInternal = CommonText.EcgSignalInternal;
          if(string.IsNullOrEmpty(FEcgSignalInternal))
            FEcgSignalInternal = "Internal";
        }
        return FEcgSignalInternal;
      }
    }

    /// <summary>
    /// These are the waveform-choice names K-sound, ECG and MIC. The ECG word here is loaded
    /// separately from other captions containing ECG, such as MenuDiaECGTrigger.
    /// </summary>
    public static string WaveDisplayKSound {
      get {
        if(object.ReferenceEquals(null, FWaveDisplayKSound)) {
          FWaveDisplayKSound = CommonText.WaveDisplayKSound;
          if(string.IsNullOrEmpty(FWaveDisplayKSound))
            FWaveDisplayKSound = "K-sound";
        }
        return FWaveDisplayKSound;
      }
    }

    public static string WaveDisplayEcg {
      get {
        if(object.ReferenceEquals(null, FWaveDisplayEcg)) {
          FWaveDisplayEcg = CommonText.WaveDisplayEcg;
          if(string.IsNullOrEmpty(FWaveDisplayEcg))
            FWaveDisplayEcg = "ECG";
        }
        return FWaveDisplayEcg;
      }
    }

    /// <summary>
    /// The fallback is upper-case MIC, matching the ECG choice beside it rather than the mixed-case
    /// K-sound.
    /// </summary>
    public static string WaveDisplayMic {
      get {
        if(object.ReferenceEquals(null, FWaveDisplayMic)) {
          FWaveDisplayMic = CommonText.WaveDisplayMic;
          if(string.IsNullOrEmpty(FWaveDisplayMic))
            FWaveDisplayMic = "MIC";
        }
        return FWaveDisplayMic;
      }
    }

    /// <summary>
    /// These are four beeper timing options whose fallbacks do not always match their names:
    /// BeeperOnStop falls back to Finish and BeeperOnNeither to Never. Search by property name
    /// rather than by the word on screen.
    /// </summary>
    public static string BeeperOnStart {
      get {
        if(object.ReferenceEquals(null, FBeeperOnStart)) {
          FBeeperOnStart = CommonText.BeeperOnStart;
          if(string.IsNullOrEmpty(FBeeperOnStart))
            FBeeperOnStart = "Start";
        }
        return FBeeperOnStart;
      }
    }

    public static string BeeperOnStop {
      get {
        if(object.ReferenceEquals(null, FBeeperOnStop)) {
          FBeeperOnStop = CommonText.BeeperOnStop;
          if(string.IsNullOrEmpty(FBeeperOnStop))
            FBeeperOnStop = "Finish";
        }
        return FBeeperOnStop;
      }
    }

    /// <summary>
    /// Both is the only one of the four beeper timing options whose fallback repeats its
    /// property-name suffix unchanged.
    /// </summary>
    public static string BeeperOnBoth {
      get {
        if(object.ReferenceEquals(null, FBeeperOnBoth)) {
          FBeeperOnBoth = CommonText.BeeperOnBoth;
          if(string.IsNullOrEmpty(FBeeperOnBoth))
            FBeeperOnBoth = "Both";
        }
        return FBeeperOnBoth;
      }
    }

    /// <summary>
    /// Never is also the fallback of SettingNever. The two come from different CommonText members,
    /// so they can be translated differently.
    /// </summary>
    public static string BeeperOnNeither {
      get {
        if(object.ReferenceEquals(null, FBeeperOnNeither)) {
          FBeeperOnNeither = CommonText.BeeperOnNeither;
          if(string.IsNullOrEmpty(FBeeperOnNeither))
            FBeeperOnNeither = "Never";
        }
        return FBeeperOnNeither;
      }
    }

    /// <summary>
    /// This is the normal-mode choice between full BP and systolic-only. StatKeyFullBp and
    /// StatKeySysOnly below carry identical fallbacks (BP and Sys) but are separate entries with
    /// separate fields.
    /// </summary>
    public static string NormalBpFullBp {
      get {
        if(object.ReferenceEquals(null, FNormalBpFullBp)) {
          FNormalBpFullBp = CommonText.NormalBpFullBp;
          if(string.IsNullOrEmpty(FNormalBpFullBp))
            FNormalBpFullBp = "BP";
        }
        return FNormalBpFullBp;
      }
    }

    /// <summary>
    /// The fallback Sys is mixed-case, unlike the upper-case SYS of the Sys property. The two are
    /// distinct texts.
    /// </summary>
    public static string NormalBpSysOnly {
      get {
        if(object.ReferenceEquals(null, FNormalBpSysOnly)) {
          FNormalBpSysOnly = CommonText.NormalBpSysOnly;
          if(string.IsNullOrEmpty(FNormalBpSysOnly))
            FNormalBpSysOnly = "Sys";
        }
        return FNormalBpSysOnly;
      }
    }

    /// <summary>
    /// This is the stat-key counterpart of NormalBpFullBp, with the same English fallback but its
    /// own CommonText member.
    /// </summary>
    public static string StatKeyFullBp {
      get {
        if(object.ReferenceEquals(null, FStatKeyFullBp)) {
          FStatKeyFullBp = CommonText.StatKeyFullBp;
          if(string.IsNullOrEmpty(FStatKeyFullBp))
            FStatKeyFullBp = "BP";
        }
        return FStatKeyFullBp;
      }
    }

    public static string StatKeySysOnly {
      get {
        if(object.ReferenceEquals(null, FStatKeySysOnly)) {
          FStatKeySysOnly = CommonText.StatKeySysOnly;
          if(string.IsNullOrEmpty(FStatKeySysOnly))
            FStatKeySysOnly = "Sys";
        }
        return FStatKeySysOnly;
      }
    }

    /// <summary>
    /// These are the update-screen buttons: Update, Cancel and Retry. Their cancel and retry
    /// fallbacks equal those of the general Cancel and Retry, but they are loaded from different
    /// members.
    /// </summary>
    public static string UpdateStart {
      get {
        if(object.ReferenceEquals(null, FUpdateStart)) {
          FUpdateStart = CommonText.UpdateStart;
          if(string.IsNullOrEmpty(FUpdateStart))
            FUpdateStart = "Update";
        }
        return FUpdateStart;
      }
    }

    public static string UpdateCancel {
      get {
        if(object.ReferenceEquals(null, FUpdateCancel)) {
          FUpdateCancel = CommonText.UpdateCancel;
          if(string.IsNullOrEmpty(FUpdateCancel))
            FUpdateCancel = "Cancel";
        }
        return FUpdateCancel;
      }
    }

    /// <summary>
    /// UpdateRetry is cached independently of Retry, so even identical English words can diverge
    /// once translated.
    /// </summary>
    public static string UpdateRetry {
      get {
        if(object.ReferenceEquals(null, FUpdateRetry)) {
          FUpdateRetry = CommonText.UpdateRetry;
          if(string.IsNullOrEmpty(FUpdateRetry))
            FUpdateRetry = "Retry";
        }
        return FUpdateRetry;
      }
    }

    /// <summary>
    /// Off is the fallback of four properties: AlarmOff, PumpOff, BeeperOff and SafetyDelayOff.
    /// Each reads its own CommonText member and caches in its own field.
    /// </summary>
    public static string AlarmOff {
      get {
        if(object.ReferenceEquals(null, FAlarmOff)) {
          FAlarmOff = CommonText.AlarmOff;
          if(string.IsNullOrEmpty(FAlarmOff))
            FAlarmOff = "Off";
        }
        return FAlarmOff;
      }
    }

    /// <summary>
    /// This is a unit text; its fallback fits the trailing unit placeholder of the OorMessageFormat
    /// patterns further down, {2} in the BP forms and {1} in the others.
    /// </summary>
    public static string PressureUnitsMmHg {
      get {
        if(object.ReferenceEquals(null, FPressureUnitsMmHg)) {
          FPressureUnitsMmHg = CommonText.PressureUnitsMmHg;
          if(string.IsNullOrEmpty(FPressureUnitsMmHg))
            FPressureUnitsMmHg = "mmHg";
        }
        return FPressureUnitsMmHg;
      }
    }

    /// <summary>
    /// The fallback kPa keeps SI casing, with a lower-case k and a capital P. A translation can
    /// replace it like any other text.
    /// </summary>
    public static string PressureUnitsKPa {
      get {
        if(object.ReferenceEquals(null, FPressureUnitsKPa)) {
          FPressureUnitsKPa = CommonText.PressureUnitsKPa;
          if(string.IsNullOrEmpty(FPressureUnitsKPa))
            FPressureUnitsKPa = "kPa";
        }
        return FPressureUnitsKPa;
      }
    }

    /// <summary>
    /// This is label text only; no product is computed here. The wording divides by 100 for kPa,
    /// while the mmHg wording below divides by 1000, so choose the label that matches the active
    /// pressure unit.
    /// </summary>
    public static string DoubleProductKPa {
      get {
        if(object.ReferenceEquals(null, FDoubleProductKPa)) {
          FDoubleProductKPa = CommonText.DoubleProductKPa;
          if(string.IsNullOrEmpty(FDoubleProductKPa))
            FDoubleProductKPa = "SYS x HR/100";
        }
        return FDoubleProductKPa;
      }
    }

    /// <summary>
    /// Read literally, the text means that a systolic 150 with a heart rate of 120 gives 150 × 120
    /// / 1000 = 18 on this scale. Nothing in this class performs that arithmetic.
    /// </summary>
    public static string DoubleProductMmHg {
      get {
        if(object.ReferenceEquals(null, FDoubleProductMmHg)) {
          FDoubleProductMmHg = CommonText.DoubleProductMmHg;
          if(string.IsNullOrEmpty(FDoubleProductMmHg))
            FDoubleProductMmHg = "SYS x HR/1000";
        }
        return FDoubleProductMmHg;
      }
    }

    /// <summary>
    /// These are the stress-system menu captions. The ECG Trigger fallback of
    /// MonitorMenuCustomEcgTriggerSource is shared with MenuDiaECGTrigger, but the two are separate
    /// entries.
    /// </summary>
    public static string MonitorMenuStressSystem {
      get {
        if(object.ReferenceEquals(null, FMonitorMenuStressSystem)) {
          FMonitorMenuStressSystem = CommonText.MonitorMenuStressSystem;
          if(string.IsNullOrEmpty(FMonitorMenuStressSystem))
            FMonitorMenuStressSystem = "Stress System";
        }
        return FMonitorMenuStressSystem;
      }
    }

    public static string MonitorMenuCustomStressProtocol {
      get {
        if(object.ReferenceEquals(null, FMonitorMenuCustomStressProtocol)) {
          FMonitorMenuCustomStressProtocol = CommonText.MonitorMenuCustomStressProtocol;
          if(string.IsNullOrEmpty(FMonitorMenuCustomStressProtocol))
            FMonitorMenuCustomStressProtocol = "Protocol";
        }
        return FMonitorMenuCustomStressProtocol;
      }
    }

    /// <summary>
    /// This shares its English fallback with the diagnostics ECG-trigger caption yet has its own
    /// field. Changing one translation leaves the other as it was.
    /// </summary>
    public static string MonitorMenuCustomEcgTriggerSource {
      get {
        if(object.ReferenceEquals(null, FMonitorMenuCustomEcgTriggerSource)) {
          FMonitorMenuCustomEcgTriggerSource = CommonText.MonitorMenuCustomEcgTriggerSource;
          if(string.IsNullOrEmpty(FMonitorMenuCustomEcgTriggerSource))
            FMonitorMenuCustomEcgTriggerSource = "ECG Trigger";
        }
        return FMonitorMenuCustomEcgTriggerSource;
      }
    }

    /// <summary>
    /// Pump state words: PumpOff and PumpOn sit alongside BeeperOff/On and ValveOpen/Closed, which
    /// supply the on/off wording for the other hardware-test rows.
    /// </summary>
    public static string PumpOff {
      get {
        if(object.ReferenceEquals(null, FPumpOff)) {
          FPumpOff = CommonText.PumpOff;
          if(string.IsNullOrEmpty(FPumpOff))
            FPumpOff = "Off";
        }
        return FPumpOff;
      }
    }

    public static string PumpOn {
      get {
        if(object.ReferenceEquals(null, FPumpOn)) {
          FPumpOn = CommonText.PumpOn;
          if(string.IsNullOrEmpty(FPumpOn))
            FPumpOn = "On";
        }
        return FPumpOn;
      }
    }

    public static string BeeperOff {
      get {
        if(object.ReferenceEquals(null, FBeeperOff)) {
          FBeeperOff = CommonText.BeeperOff;
          if(string.IsNullOrEmpty(FBeeperOff))
            FBeeperOff = "Off";
        }
        return FBeeperOff;
      }
    }

    /// <summary>
    /// BeeperOn falls back to On, the same word as PumpOn and SafetyDelayOn. Each is loaded from
    /// its own member.
    /// </summary>
    public static string BeeperOn {
      get {
        if(object.ReferenceEquals(null, FBeeperOn)) {
          FBeeperOn = CommonText.BeeperOn;
          if(string.IsNullOrEmpty(FBeeperOn))
            FBeeperOn = "On";
        }
        return FBeeperOn;
      }
    }

    /// <summary>
    /// The valve uses Open and Closed rather than On and Off, so a valve-test row should read these
    /// two properties.
    /// </summary>
    public static string ValveOpen {
      get {
        if(object.ReferenceEquals(null, FValveOpen)) {
          FValveOpen = CommonText.ValveOpen;
          if(string.IsNullOrEmpty(FValveOpen))
            FValveOpen = "Open";
        }
        return FValveOpen;
      }
    }

    public static string ValveClosed {
      get {
        if(object.ReferenceEquals(null, FValveClosed)) {
          FValveClosed = CommonText.ValveClosed;
          if(string.IsNullOrEmpty(FValveClosed))
            FValveClosed = "Closed";
        }
        return FValveClosed;
      }
    }

    /// <summary>
    /// This is a .NET custom date pattern, not a caption. MM is the two-digit month, dd the
    /// two-digit day and yyyy the four-digit year; the slash is replaced by the culture's date
    /// separator. Month 3, day 7 renders as 03/07/ followed by the year where that separator is a
    /// slash.
    /// </summary>
    public static string DateFormatMMDDYYYY {
      get {
        if(object.ReferenceEquals(null, FDateFormatMMDDYYYY)) {
          FDateFormatMMDDYYYY = CommonText.DateFormatMMDDYYYY;
          if(string.IsNullOrEmpty(FDateFormatMMDDYYYY))
            FDateFormatMMDDYYYY = "MM/dd/yyyy";
        }
        return FDateFormatMMDDYYYY;
      }
    }

    /// <summary>
    /// The dots are not format specifiers, so they are copied literally. Day 7 of month 3 therefore
    /// shows as 07.03. followed by the year, whatever the culture's date separator is.
    /// </summary>
    public static string DateFormatDDMMYYYY {
      get {
        if(object.ReferenceEquals(null, FDateFormatDDMMYYYY)) {
          FDateFormatDDMMYYYY = CommonText.DateFormatDDMMYYYY;
          if(string.IsNullOrEmpty(FDateFormatDDMMYYYY))
            FDateFormatDDMMYYYY = "dd.MM.yyyy";
        }
        return FDateFormatDDMMYYYY;
      }
    }

    /// <summary>
    /// MMM becomes the culture's abbreviated month name from its DateTimeFormatInfo, not the
    /// MonthJan…MonthDec texts of this class. In an English culture, day 7 of March shows as "07
    /// Mar" followed by the year.
    /// </summary>
    public static string DateFormatDDMMMYYYY {
      get {
        if(object.ReferenceEquals(null, FDateFormatDDMMMYYYY)) {
          FDateFormatDDMMMYYYY = CommonText.DateFormatDDMMMYYYY;
          if(string.IsNullOrEmpty(FDateFormatDDMMMYYYY))
            FDateFormatDDMMMYYYY = "dd MMM yyyy";
        }
        return FDateFormatDDMMMYYYY;
      }
    }

    /// <summary>
    /// hh is the 12-hour clock with a leading zero, and tt is the AM/PM designator. So 14:05
    /// renders as "02:05 PM" in an English culture, and tt adds nothing in cultures whose
    /// designators are empty.
    /// </summary>
    public static string TimeFormatHHMMAmPm {
      get {
        if(object.ReferenceEquals(null, FTimeFormatHHMMAmPm)) {
          FTimeFormatHHMMAmPm = CommonText.TimeFormatHHMMAmPm;
          if(string.IsNullOrEmpty(FTimeFormatHHMMAmPm))
            FTimeFormatHHMMAmPm = "hh:mm tt";
        }
        return FTimeFormatHHMMAmPm;
      }
    }

    /// <summary>
    /// HH is the 24-hour clock with a leading zero, so 14:05 stays "14:05" and 9:05 becomes
    /// "09:05". The colon is replaced by the culture's time separator.
    /// </summary>
    public static string TimeFormatHHMM24Hr {
      get {
        if(object.ReferenceEquals(null, FTimeFormatHHMM24Hr)) {
          FTimeFormatHHMM24Hr = CommonText.TimeFormatHHMM24Hr;
          if(string.IsNullOrEmpty(FTimeFormatHHMM24Hr))
            FTimeFormatHHMM24Hr = "HH:mm";
        }
        return FTimeFormatHHMM24Hr;
      }
    }

    /// <summary>
    /// This is the 12-hour pattern with seconds added. 14:05:09 renders as "02:05:09 PM" in an
    /// English culture.
    /// </summary>
    public static string TimeFormatHHMMSSAmPm {
      get {
        if(object.ReferenceEquals(null, FTimeFormatHHMMSSAmPm)) {
          FTimeFormatHHMMSSAmPm = CommonText.TimeFormatHHMMSSAmPm;
          if(string.IsNullOrEmpty(FTimeFormatHHMMSSAmPm))
            FTimeFormatHHMMSSAmPm = "hh:mm:ss tt";
        }
        return FTimeFormatHHMMSSAmPm;
      }
    }

    /// <summary>
    /// This is the 24-hour pattern with seconds. 14:05:09 renders unchanged as "14:05:09", and
    /// 9:05:09 gains a leading zero.
    /// </summary>
    public static string TimeFormatHHMMSS24Hr {
      get {
        if(object.ReferenceEquals(null, FTimeFormatHHMMSS24Hr)) {
          FTimeFormatHHMMSS24Hr = CommonText.TimeFormatHHMMSS24Hr;
          if(string.IsNullOrEmpty(FTimeFormatHHMMSS24Hr))
            FTimeFormatHHMMSS24Hr = "HH:mm:ss";
        }
        return FTimeFormatHHMMSS24Hr;
      }
    }

    /// <summary>
    /// These are the short graph choices HR and DP. DP corresponds to the longer double-product
    /// labels above, which spell out the formula.
    /// </summary>
    public static string GraphDisplayHeartRate {
      get {
        if(object.ReferenceEquals(null, FGraphDisplayHeartRate)) {
          FGraphDisplayHeartRate = CommonText.GraphDisplayHeartRate;
          if(string.IsNullOrEmpty(FGraphDisplayHeartRate))
            FGraphDisplayHeartRate = "HR";
        }
        return FGraphDisplayHeartRate;
      }
    }

    public static string GraphDisplayDoubleProduct {
      get {
        if(object.ReferenceEquals(null, FGraphDisplayDoubleProduct)) {
          FGraphDisplayDoubleProduct = CommonText.GraphDisplayDoubleProduct;
          if(string.IsNullOrEmpty(FGraphDisplayDoubleProduct))
            FGraphDisplayDoubleProduct = "DP";
        }
        return FGraphDisplayDoubleProduct;
      }
    }

    /// <summary>
    /// These are the two choices for the new-patient setting, Auto and Prompt. Auto here is loaded
    /// separately from the general Auto property.
    /// </summary>
    public static string NewPatientActionAuto {
      get {
        if(object.ReferenceEquals(null, FNewPatientActionAuto)) {
          FNewPatientActionAuto = CommonText.NewPatientActionAuto;
          if(string.IsNullOrEmpty(FNewPatientActionAuto))
            FNewPatientActionAuto = "Auto";
        }
        return FNewPatientActionAuto;
      }
    }

    public static string NewPatientActionPrompt {
      get {
        if(object.ReferenceEquals(null, FNewPatientActionPrompt)) {
          FNewPatientActionPrompt = CommonText.NewPatientActionPrompt;
          if(string.IsNullOrEmpty(FNewPatientActionPrompt))
            FNewPatientActionPrompt = "Prompt";
        }
        return FNewPatientActionPrompt;
      }
    }

    /// <summary>
    /// The history headings fall back to short forms (#, SYS, DIA, HR, MAP). The error and type
    /// columns use single words without spaces.
    /// </summary>
    public static string BpHistoryHeaderReadingNumber {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderReadingNumber)) {
          FBpHistoryHeaderReadingNumber = CommonText.BpHistoryHeaderReadingNumber;
          if(string.IsNullOrEmpty(FBpHistoryHeaderReadingNumber))
            FBpHistoryHeaderReadingNumber = "#";
        }
        return FBpHistoryHeaderReadingNumber;
      }
    }

    public static string BpHistoryHeaderDate {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderDate)) {
          FBpHistoryHeaderDate = CommonText.BpHistoryHeaderDate;
          if(string.IsNullOrEmpty(FBpHistoryHeaderDate))
            FBpHistoryHeaderDate = "Date";
        }
        return FBpHistoryHeaderDate;
      }
    }

    public static string BpHistoryHeaderTime {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderTime)) {
          FBpHistoryHeaderTime = CommonText.BpHistoryHeaderTime;
          if(string.IsNullOrEmpty(FBpHistoryHeaderTime))
            FBpHistoryHeaderTime = "Time";
        }
        return FBpHistoryHeaderTime;
      }
    }

    public static string BpHistoryHeaderSystolic {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderSystolic)) {
          FBpHistoryHeaderSystolic = CommonText.BpHistoryHeaderSystolic;
          if(string.IsNullOrEmpty(FBpHistoryHeaderSystolic))
            FBpHistoryHeaderSystolic = "SYS";
        }
        return FBpHistoryHeaderSystolic;
      }
    }

    public static string BpHistoryHeaderDiastolic {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderDiastolic)) {
          FBpHistoryHeaderDiastolic = CommonText.BpHistoryHeaderDiastolic;
          if(string.IsNullOrEmpty(FBpHistoryHeaderDiastolic))
            FBpHistoryHeaderDiastolic = "DIA";
        }
        return FBpHistoryHeaderDiastolic;
      }
    }

    public static string BpHistoryHeaderHeartRate {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderHeartRate)) {
          FBpHistoryHeaderHeartRate = CommonText.BpHistoryHeaderHeartRate;
          if(string.IsNullOrEmpty(FBpHistoryHeaderHeartRate))
            FBpHistoryHeaderHeartRate = "HR";
        }
        return FBpHistoryHeaderHeartRate;
      }
    }

    public static string BpHistoryHeaderMap {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderMap)) {
          FBpHistoryHeaderMap = CommonText.BpHistoryHeaderMap;
          if(string.IsNullOrEmpty(FBpHistoryHeaderMap))
            FBpHistoryHeaderMap = "MAP";
        }
        return FBpHistoryHeaderMap;
      }
    }

    /// <summary>
    /// The fallback has no space (ErrorCode), unlike "Error text" for BpHistoryHeaderErrorCodeText.
    /// They name two different columns and must not be swapped.
    /// </summary>
    public static string BpHistoryHeaderErrorCode {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderErrorCode)) {
          FBpHistoryHeaderErrorCode = CommonText.BpHistoryHeaderErrorCode;
          if(string.IsNullOrEmpty(FBpHistoryHeaderErrorCode))
            FBpHistoryHeaderErrorCode = "ErrorCode";
        }
        return FBpHistoryHeaderErrorCode;
      }
    }

    /// <summary>
    /// BpType is also an unspaced single word. A translation may add spaces, since the value is
    /// display text only.
    /// </summary>
    public static string BpHistoryHeaderBpType {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderBpType)) {
          FBpHistoryHeaderBpType = CommonText.BpHistoryHeaderBpType;
          if(string.IsNullOrEmpty(FBpHistoryHeaderBpType))
            FBpHistoryHeaderBpType = "BpType";
        }
        return FBpHistoryHeaderBpType;
      }
    }

    public static string BpHistoryHeaderErrorCodeText {
      get {
        if(object.ReferenceEquals(null, FBpHistoryHeaderErrorCodeText)) {
          FBpHistoryHeaderErrorCodeText = CommonText.BpHistoryHeaderErrorCodeText;
          if(string.IsNullOrEmpty(FBpHistoryHeaderErrorCodeText))
            FBpHistoryHeaderErrorCodeText = "Error text";
        }
        return FBpHistoryHeaderErrorCodeText;
      }
    }

    /// <summary>
    /// This is a two-slot pattern ending in a space: formatting it with "Cuff prs" and 152 yields
    /// "Cuff prs (152) ". A translation that omits a slot silently drops that argument. One that
    /// refers to {2} throws FormatException when only two arguments are passed.
    /// </summary>
    public static string CalibrationCheckCuffPressureFormat {
      get {
        if(object.ReferenceEquals(null, FCalibrationCheckCuffPressureFormat)) {
          FCalibrationCheckCuffPressureFormat = CommonText.CalibrationCheckCuffPressureFormat;
          if(string.IsNullOrEmpty(FCalibrationCheckCuffPressureFormat))
            FCalibrationCheckCuffPressureFormat = "{0} ({1}) ";
        }
        return FCalibrationCheckCuffPressureFormat;
      }
    }

    /// <summary>
    /// This is an abbreviated label whose fallback is meant for the first slot of
    /// CalibrationCheckCuffPressureFormat.
    /// </summary>
    public static string CalibrationCheckCuffPressureLabel {
      get {
        if(object.ReferenceEquals(null, FCalibrationCheckCuffPressureLabel)) {
          FCalibrationCheckCuffPressureLabel = CommonText.CalibrationCheckCuffPressureLabel;
          if(string.IsNullOrEmpty(FCalibrationCheckCuffPressureLabel))
            FCalibrationCheckCuffPressureLabel = "Cuff prs";
        }
        return FCalibrationCheckCuffPressureLabel;
      }
    }

    /// <summary>
    /// These are the connection-type names USB, Serial and Mass storage. Only the last is more than
    /// one word.
    /// </summary>
    public static string StressPortUsb {
      get {
        if(object.ReferenceEquals(null, FStressPortUsb)) {
          FStressPortUsb = CommonText.StressPortUsb;
          if(string.IsNullOrEmpty(FStressPortUsb))
            FStressPortUsb = "USB";
        }
        return FStressPortUsb;
      }
    }

    public static string StressPortSerial {
      get {
        if(object.ReferenceEquals(null, FStressPortSerial)) {
          FStressPortSerial = CommonText.StressPortSerial;
          if(string.IsNullOrEmpty(FStressPortSerial))
            FStressPortSerial = "Serial";
        }
        return FStressPortSerial;
      }
    }

    public static string StressMassStorage {
      get {
        if(object.ReferenceEquals(null, FStressMassStorage)) {
          FStressMassStorage = CommonText.StressMassStorage;
          if(string.IsNullOrEmpty(FStressMassStorage))
            FStressMassStorage = "Mass storage";
        }
        return FStressMassStorage;
      }
    }

    /// <summary>
    /// The fallback is "Please wait" followed by a space and four dots. Any translation replaces
    /// the whole string, dots included.
    /// </summary>
    public static string PleaseWait {
      get {
        if(object.ReferenceEquals(null, FPleaseWait)) {
          FPleaseWait = CommonText.PleaseWait;
          if(string.IsNullOrEmpty(FPleaseWait))
            FPleaseWait = "Please wait ....";
        }
        return FPleaseWait;
      }
    }

    /// <summary>
    /// The alarm message parts are single words or abbreviations, so a caller can join, for
    /// example, AlarmMessageSystolic and AlarmMessageHigh into "SYS HIGH". Word order in other
    /// languages then depends on that caller, not on this class.
    /// </summary>
    public static string AlarmMessageSystolic {
      get {
        if(object.ReferenceEquals(null, FAlarmMessageSystolic)) {
          FAlarmMessageSystolic = CommonText.AlarmMessageSystolic;
          if(string.IsNullOrEmpty(FAlarmMessageSystolic))
            FAlarmMessageSystolic = "SYS";
        }
        return FAlarmMessageSystolic;
      }
    }

    public static string AlarmMessageDiastolic {
      get {
        if(object.ReferenceEquals(null, FAlarmMessageDiastolic)) {
          FAlarmMessageDiastolic = CommonText.AlarmMessageDiastolic;
          if(string.IsNullOrEmpty(FAlarmMessageDiastolic))
            FAlarmMessageDiastolic = "DIA";
        }
        return FAlarmMessageDiastolic;
      }
    }

    public static string AlarmMessageHeartRate {
      get {
        if(object.ReferenceEquals(null, FAlarmMessageHeartRate)) {
          FAlarmMessageHeartRate = CommonText.AlarmMessageHeartRate;
          if(string.IsNullOrEmpty(FAlarmMessageHeartRate))
            FAlarmMessageHeartRate = "HR";
        }
        return FAlarmMessageHeartRate;
      }
    }

    /// <summary>
    /// LOW and HIGH are kept upper-case, matching the parameter abbreviations they are combined
    /// with.
    /// </summary>
    public static string AlarmMessageLow {
      get {
        if(object.ReferenceEquals(null, FAlarmMessageLow)) {
          FAlarmMessageLow = CommonText.AlarmMessageLow;
          if(string.IsNullOrEmpty(FAlarmMessageLow))
            FAlarmMessageLow = "LOW";
        }
        return FAlarmMessageLow;
      }
    }

    public static string AlarmMessageHigh {
      get {
        if(object.ReferenceEquals(null, FAlarmMessageHigh)) {
          FAlarmMessageHigh = CommonText.AlarmMessageHigh;
          if(string.IsNullOrEmpty(FAlarmMessageHigh))
            FAlarmMessageHigh = "HIGH";
        }
        return FAlarmMessageHigh;
      }
    }

    /// <summary>
    /// This is a whole two-word phrase with its own inner space, unlike the single-word parts
    /// above.
    /// </summary>
    public static string AlarmMessageSysDrop {
      get {
        if(object.ReferenceEquals(null, FAlarmMessageSysDrop)) {
          FAlarmMessageSysDrop = CommonText.AlarmMessageSysDrop;
          if(string.IsNullOrEmpty(FAlarmMessageSysDrop))
            FAlarmMessageSysDrop = "SYS DROP";
        }
        return FAlarmMessageSysDrop;
      }
    }

    /// <summary>
    /// This is a three-slot pattern: formatting it with 200, 120 and "mmHg" gives "BP &gt; 200/120
    /// mmHg". The comparison sign is inside the translatable text. A translation may move the slots
    /// around as long as it keeps {0}, {1} and {2}.
    /// </summary>
    public static string OorMessageFormatBpHigh {
      get {
        if(object.ReferenceEquals(null, FOorMessageFormatBpHigh)) {
          FOorMessageFormatBpHigh = CommonText.OorMessageFormatBpHigh;
          if(string.IsNullOrEmpty(FOorMessageFormatBpHigh))
            FOorMessageFormatBpHigh = "BP > {0}/{1} {2}";
        }
        return FOorMessageFormatBpHigh;
      }
    }

    /// <summary>
    /// This mirrors the high form with a less-than sign. Formatting it with 80, 50 and "mmHg" gives
    /// "BP &lt; 80/50 mmHg".
    /// </summary>
    public static string OorMessageFormatBpLow {
      get {
        if(object.ReferenceEquals(null, FOorMessageFormatBpLow)) {
          FOorMessageFormatBpLow = CommonText.OorMessageFormatBpLow;
          if(string.IsNullOrEmpty(FOorMessageFormatBpLow))
            FOorMessageFormatBpLow = "BP < {0}/{1} {2}";
        }
        return FOorMessageFormatBpLow;
      }
    }

    /// <summary>
    /// This is a two-slot form: 220 and "mmHg" give "SYS &gt; 220 mmHg". Passing a third argument
    /// is harmless, because string.Format ignores unused arguments.
    /// </summary>
    public static string OorMessageFormatSysHigh {
      get {
        if(object.ReferenceEquals(null, FOorMessageFormatSysHigh)) {
          FOorMessageFormatSysHigh = CommonText.OorMessageFormatSysHigh;
          if(string.IsNullOrEmpty(FOorMessageFormatSysHigh))
            FOorMessageFormatSysHigh = "SYS > {0} {1}";
        }
        return FOorMessageFormatSysHigh;
      }
    }

    /// <summary>
    /// 70 and "mmHg" give "SYS &lt; 70 mmHg". Here {1} is the unit, unlike the BP forms, where the
    /// unit sits in {2}.
    /// </summary>
    public static string OorMessageFormatSysLow {
      get {
        if(object.ReferenceEquals(null, FOorMessageFormatSysLow)) {
          FOorMessageFormatSysLow = CommonText.OorMessageFormatSysLow;
          if(string.IsNullOrEmpty(FOorMessageFormatSysLow))
            FOorMessageFormatSysLow = "SYS < {0} {1}";
        }
        return FOorMessageFormatSysLow;
      }
    }

    /// <summary>
    /// This is the diastolic version of the two-slot form. 110 and "kPa" give "DIA &gt; 110 kPa".
    /// </summary>
    public static string OorMessageFormatDiaHigh {
      get {
        if(object.ReferenceEquals(null, FOorMessageFormatDiaHigh)) {
          FOorMessageFormatDiaHigh = CommonText.OorMessageFormatDiaHigh;
          if(string.IsNullOrEmpty(FOorMessageFormatDiaHigh))
            FOorMessageFormatDiaHigh = "DIA > {0} {1}";
        }
        return FOorMessageFormatDiaHigh;
      }
    }

    /// <summary>
    /// 40 and "mmHg" give "DIA &lt; 40 mmHg". This is the last of the six out-of-range patterns.
    /// </summary>
    public static string OorMessageFormatDiaLow {
      get {
        if(object.ReferenceEquals(null, FOorMessageFormatDiaLow)) {
          FOorMessageFormatDiaLow = CommonText.OorMessageFormatDiaLow;
          if(string.IsNullOrEmpty(FOorMessageFormatDiaLow))
            FOorMessageFormatDiaLow = "DIA < {0} {1}";
        }
        return FOorMessageFormatDiaLow;
      }
    }

    /// <summary>
    /// This is an all-capitals title. As with MainMenuTitle, casing of a translation is up to
    /// CommonText.
    /// </summary>
    public static string NonExerciseModeTitle {
      get {
        if(object.ReferenceEquals(null, FNonExerciseModeTitle)) {
          FNonExerciseModeTitle = CommonText.NonExerciseModeTitle;
          if(string.IsNullOrEmpty(FNonExerciseModeTitle))
            FNonExerciseModeTitle = "NON-EXERCISE MODE";
        }
        return FNonExerciseModeTitle;
      }
    }

    /// <summary>
    /// This is a plain sentence without a closing full stop or placeholders.
    /// </summary>
    public static string PatientMustRemainStill {
      get {
        if(object.ReferenceEquals(null, FPatientMustRemainStill)) {
          FPatientMustRemainStill = CommonText.PatientMustRemainStill;
          if(string.IsNullOrEmpty(FPatientMustRemainStill))
            FPatientMustRemainStill = "Patient must remain still";
        }
        return FPatientMustRemainStill;
      }
    }

    public static string DemoText {
      get {
        if(object.ReferenceEquals(null, FDemoText)) {
          FDemoText = CommonText.DemoText;
          if(string.IsNullOrEmpty(FDemoText))
            FDemoText = "Demo";
        }
        return FDemoText;
      }
    }

    /// <summary>
    /// This is a caption without placeholders. The USB wording is fixed in the fallback and is not
    /// taken from StressPortUsb.
    /// </summary>
    public static string LoadBpFirmware {
      get {
        if(object.ReferenceEquals(null, FLoadBpFirmware)) {
          FLoadBpFirmware = CommonText.LoadBpFirmware;
          if(string.IsNullOrEmpty(FLoadBpFirmware))
            FLoadBpFirmware = "Load BP firmware from USB";
        }
        return FLoadBpFirmware;
      }
    }

    /// <summary>
    /// This is a three-slot header. Formatting it with "Tutorials", 2 and 5 gives "Tutorials (p.2
    /// of 5)". The numbers are inserted as given, so a zero-based page index would show as p.0.
    /// </summary>
    public static string UserPageHeaderPageOfPageFormat {
      get {
        if(object.ReferenceEquals(null, FUserPageHeaderPageOfPageFormat)) {
          FUserPageHeaderPageOfPageFormat = CommonText.UserPageHeaderPageOfPageFormat;
          if(string.IsNullOrEmpty(FUserPageHeaderPageOfPageFormat))
            FUserPageHeaderPageOfPageFormat = "{0} (p.{1} of {2})";
        }
        return FUserPageHeaderPageOfPageFormat;
      }
    }

    /// <summary>
    /// This is a one-slot header for an empty set: "Tutorials" gives "Tutorials (No pages
    /// available)".
    /// </summary>
    public static string UserPageHeaderNoPagesFormat {
      get {
        if(object.ReferenceEquals(null, FUserPageHeaderNoPagesFormat)) {
          FUserPageHeaderNoPagesFormat = CommonText.UserPageHeaderNoPagesFormat;
          if(string.IsNullOrEmpty(FUserPageHeaderNoPagesFormat))
            FUserPageHeaderNoPagesFormat = "{0} (No pages available)";
        }
        return FUserPageHeaderNoPagesFormat;
      }
    }

    /// <summary>
    /// The embedded line break puts "for {0}" on a second line. Formatting it with "Interval" gives
    /// "No setting object available" above "for Interval".
    /// </summary>
    public static string ExceptionTextFormatNoSettingAvailable {
      get {
        if(object.ReferenceEquals(null, FExceptionTextFormatNoSettingAvailable)) {
          FExceptionTextFormatNoSettingAvailable = CommonText.ExceptionTextFormatNoSettingAvailable;
          if(string.IsNullOrEmpty(FExceptionTextFormatNoSettingAvailable))
            FExceptionTextFormatNoSettingAvailable = "No setting object available\nfor {0}";
        }
        return FExceptionTextFormatNoSettingAvailable;
      }
    }

    /// <summary>
    /// This has the same fallback as MenuSystemInfo, but it is a separate entry, so the screen
    /// title and the menu caption can be translated differently.
    /// </summary>
    public static string SystemInfoTitle {
      get {
        if(object.ReferenceEquals(null, FSystemInfoTitle)) {
          FSystemInfoTitle = CommonText.SystemInfoTitle;
          if(string.IsNullOrEmpty(FSystemInfoTitle))
            FSystemInfoTitle = "System Info";
        }
        return FSystemInfoTitle;
      }
    }

    /// <summary>
    /// The argument is placed immediately after the V with no space. A version text x.y would
    /// therefore print as "UI: Vx.y".
    /// </summary>
    public static string SystemInfoUiVersionFormat {
      get {
        if(object.ReferenceEquals(null, FSystemInfoUiVersionFormat)) {
          FSystemInfoUiVersionFormat = CommonText.SystemInfoUiVersionFormat;
          if(string.IsNullOrEmpty(FSystemInfoUiVersionFormat))
            FSystemInfoUiVersionFormat = "UI: V{0}";
        }
        return FSystemInfoUiVersionFormat;
      }
    }

    /// <summary>
    /// This is a two-slot line that lists two version texts separated by a comma.
    /// </summary>
    public static string SystemInfoBpModuleVersionsFormat {
      get {
        if(object.ReferenceEquals(null, FSystemInfoBpModuleVersionsFormat)) {
          FSystemInfoBpModuleVersionsFormat = CommonText.SystemInfoBpModuleVersionsFormat;
          if(string.IsNullOrEmpty(FSystemInfoBpModuleVersionsFormat))
            FSystemInfoBpModuleVersionsFormat = "BP: {0}, Safety: {1}";
        }
        return FSystemInfoBpModuleVersionsFormat;
      }
    }

    public static string SystemInfoBpSnFormat {
      get {
        if(object.ReferenceEquals(null, FSystemInfoBpSnFormat)) {
          FSystemInfoBpSnFormat = CommonText.SystemInfoBpSnFormat;
          if(string.IsNullOrEmpty(FSystemInfoBpSnFormat))
            FSystemInfoBpSnFormat = "Internal Board S/N: {0}";
        }
        return FSystemInfoBpSnFormat;
      }
    }

    /// <summary>
    /// The title ends in a newline, and the list items below carry their own spacing. With the
    /// defaults concatenated in declaration order, the result is "Update software:", then "UI BP
    /// Notes", then "Tutorials " and "Status Messages" on successive lines.
    /// </summary>
    public static string UpdateSoftwareListTitle {
      get {
        if(object.ReferenceEquals(null, FUpdateSoftwareListTitle)) {
          FUpdateSoftwareListTitle = CommonText.UpdateSoftwareListTitle;
          if(string.IsNullOrEmpty(FUpdateSoftwareListTitle))
            FUpdateSoftwareListTitle = "Update software:\n";
        }
        return FUpdateSoftwareListTitle;
      }
    }

    /// <summary>
    /// The trailing space lets the next item follow on the same line without the caller adding a
    /// separator.
    /// </summary>
    public static string UpdateSoftwareListItemUi {
      get {
        if(object.ReferenceEquals(null, FUpdateSoftwareListItemUi)) {
          FUpdateSoftwareListItemUi = CommonText.UpdateSoftwareListItemUi;
          if(string.IsNullOrEmpty(FUpdateSoftwareListItemUi))
            FUpdateSoftwareListItemUi = "UI ";
        }
        return FUpdateSoftwareListItemUi;
      }
    }

    public static string UpdateSoftwareListItemBp {
      get {
        if(object.ReferenceEquals(null, FUpdateSoftwareListItemBp)) {
          FUpdateSoftwareListItemBp = CommonText.UpdateSoftwareListItemBp;
          if(string.IsNullOrEmpty(FUpdateSoftwareListItemBp))
            FUpdateSoftwareListItemBp = "BP ";
        }
        return FUpdateSoftwareListItemBp;
      }
    }

    public static string UpdateSoftwareListItemNotes {
      get {
        if(object.ReferenceEquals(null, FUpdateSoftwareListItemNotes)) {
          FUpdateSoftwareListItemNotes = CommonText.UpdateSoftwareListItemNotes;
          if(string.IsNullOrEmpty(FUpdateSoftwareListItemNotes))
            FUpdateSoftwareListItemNotes = "Notes";
        }
        return FUpdateSoftwareListItemNotes;
      }
    }

    /// <summary>
    /// The leading newline starts a new line before Tutorials, and the trailing space separates it
    /// from anything appended after.
    /// </summary>
    public static string UpdateSoftwareListItemTutorials {
      get {
        if(object.ReferenceEquals(null, FUpdateSoftwareListItemTutorials)) {
          FUpdateSoftwareListItemTutorials = CommonText.UpdateSoftwareListItemTutorials;
          if(string.IsNullOrEmpty(FUpdateSoftwareListItemTutorials))
            FUpdateSoftwareListItemTutorials = "\nTutorials ";
        }
        return FUpdateSoftwareListItemTutorials;
      }
    }

    public static string UpdateSoftwareListItemStatusMessages {
      get {
        if(object.ReferenceEquals(null, FUpdateSoftwareListItemStatusMessages)) {
          FUpdateSoftwareListItemStatusMessages = CommonText.UpdateSoftwareListItemStatusMessages;
          if(string.IsNullOrEmpty(FUpdateSoftwareListItemStatusMessages))
            FUpdateSoftwareListItemStatusMessages = "\nStatus Messages";
        }
        return FUpdateSoftwareListItemStatusMessages;
      }
    }

    /// <summary>
    /// The embedded newline splits this message over two lines.
    /// </summary>
    public static string UpdateSoftwareNotFoundOnUsbDrive {
      get {
        if(object.ReferenceEquals(null, FUpdateSoftwareNotFoundOnUsbDrive)) {
          FUpdateSoftwareNotFoundOnUsbDrive = CommonText.UpdateSoftwareNotFoundOnUsbDrive;
          if(string.IsNullOrEmpty(FUpdateSoftwareNotFoundOnUsbDrive))
            FUpdateSoftwareNotFoundOnUsbDrive = "Update not found\non USB drive";
        }
        return FUpdateSoftwareNotFoundOnUsbDrive;
      }
    }

    /// <summary>
    /// This is used under the property name exactly as spelled. Like its neighbour, the message is
    /// split into two lines by an embedded newline.
    /// </summary>
    public static string UpdateSoftareNoUsbDriveDetected {
      get {
        if(object.ReferenceEquals(null, FUpdateSoftareNoUsbDriveDetected)) {
          FUpdateSoftareNoUsbDriveDetected = CommonText.UpdateSoftareNoUsbDriveDetected;
          if(string.IsNullOrEmpty(FUpdateSoftareNoUsbDriveDetected))
            FUpdateSoftareNoUsbDriveDetected = "No USB drive\ndetected";
        }
        return FUpdateSoftareNoUsbDriveDetected;
      }
    }

    public static string UpdateInProgress {
      get {
        if(object.ReferenceEquals(null, FUpdateInProgress)) {
          FUpdateInProgress = CommonText.UpdateInProgress;
          if(string.IsNullOrEmpty(FUpdateInProgress))
            FUpdateInProgress = "Update in progress";
        }
        return FUpdateInProgress;
      }
    }

    /// <summary>
    /// This is a multi-line prompt with a blank line before the question. Like every other text
    /// here, it is cached on first read, so if it was read before the language source changed, it
    /// keeps showing the earlier wording until the process restarts.
    /// </summary>
    public static string ProgramRestartedLanguageChange {
      get {
        if(object.ReferenceEquals(null, FProgramRestartedLanguageChange)) {
          FProgramRestartedLanguageChange = CommonText.ProgramRestartedLanguageChange;
          if(string.IsNullOrEmpty(FProgramRestartedLanguageChange))
            FProgramRestartedLanguageChange = "The program must be restarted\nfor the language change to\ntake effect.\n\nRestart now?";
        }
        return FProgramRestartedLanguageChange;
      }
    }

    public static string ChangeLanguage {
      get {
        if(object.ReferenceEquals(null, FChangeLanguage)) {
          FChangeLanguage = CommonText.ChangeLanguage;
          if(string.IsNullOrEmpty(FChangeLanguage))
            FChangeLanguage = "Change language";
        }
        return FChangeLanguage;
      }
    }

    /// <summary>
    /// This is a check-box style sentence with no placeholders.
    /// </summary>
    public static string DoNotShowAgainText {
      get {
        if(object.ReferenceEquals(null, FDoNotShowAgainText)) {
          FDoNotShowAgainText = CommonText.DoNotShowAgainText;
          if(string.IsNullOrEmpty(FDoNotShowAgainText))
            FDoNotShowAgainText = "Do not show this message again";
        }
        return FDoNotShowAgainText;
      }
    }

    /// <summary>
    /// These are the date and time menu captions. Unlike the DateFormat and TimeFormat properties,
    /// they are plain display text and are never used as format patterns.
    /// </summary>
    public static string MenuDateAndTime {
      get {
        if(object.ReferenceEquals(null, FMenuDateAndTime)) {
          FMenuDateAndTime = CommonText.MenuDateAndTime;
          if(string.IsNullOrEmpty(FMenuDateAndTime))
            FMenuDateAndTime = "Date and Time";
        }
        return FMenuDateAndTime;
      }
    }

    public static string MenuSetDateFormat {
      get {
        if(object.ReferenceEquals(null, FMenuSetDateFormat)) {
          FMenuSetDateFormat = CommonText.MenuSetDateFormat;
          if(string.IsNullOrEmpty(FMenuSetDateFormat))
            FMenuSetDateFormat = "Set Date Format";
        }
        return FMenuSetDateFormat;
      }
    }

    public static string MenuSetTimeFormat {
      get {
        if(object.ReferenceEquals(null, FMenuSetTimeFormat)) {
          FMenuSetTimeFormat = CommonText.MenuSetTimeFormat;
          if(string.IsNullOrEmpty(FMenuSetTimeFormat))
            FMenuSetTimeFormat = "Set Time Format";
        }
        return FMenuSetTimeFormat;
      }
    }

    public static string MenuSetCurrentDateAndTime {
      get {
        if(object.ReferenceEquals(null, FMenuSetCurrentDateAndTime)) {
          FMenuSetCurrentDateAndTime = CommonText.MenuSetCurrentDateAndTime;
          if(string.IsNullOrEmpty(FMenuSetCurrentDateAndTime))
            FMenuSetCurrentDateAndTime = "Set Current Date and Time";
        }
        return FMenuSetCurrentDateAndTime;
      }
    }

    /// <summary>
    /// These are the clock-setting captions, one each for year, month, day, hour and minute. None
    /// is provided for seconds.
    /// </summary>
    public static string MenuCurrentYear {
      get {
        if(object.ReferenceEquals(null, FMenuCurrentYear)) {
          FMenuCurrentYear = CommonText.MenuCurrentYear;
          if(string.IsNullOrEmpty(FMenuCurrentYear))
            FMenuCurrentYear = "Current Year";
        }
        return FMenuCurrentYear;
      }
    }

    public static string MenuCurrentMonth {
      get {
        if(object.ReferenceEquals(null, FMenuCurrentMonth)) {
          FMenuCurrentMonth = CommonText.MenuCurrentMonth;
          if(string.IsNullOrEmpty(FMenuCurrentMonth))
            FMenuCurrentMonth = "Current Month";
        }
        return FMenuCurrentMonth;
      }
    }

    public static string MenuCurrentDay {
      get {
        if(object.ReferenceEquals(null, FMenuCurrentDay)) {
          FMenuCurrentDay = CommonText.MenuCurrentDay;
          if(string.IsNullOrEmpty(FMenuCurrentDay))
            FMenuCurrentDay = "Current Day";
        }
        return FMenuCurrentDay;
      }
    }

    public static string MenuCurrentHour {
      get {
        if(object.ReferenceEquals(null, FMenuCurrentHour)) {
          FMenuCurrentHour = CommonText.MenuCurrentHour;
          if(string.IsNullOrEmpty(FMenuCurrentHour))
            FMenuCurrentHour = "Current Hour";
        }
        return FMenuCurrentHour;
      }
    }

    public static string MenuCurrentMinute {
      get {
        if(object.ReferenceEquals(null, FMenuCurrentMinute)) {
          FMenuCurrentMinute = CommonText.MenuCurrentMinute;
          if(string.IsNullOrEmpty(FMenuCurrentMinute))
            FMenuCurrentMinute = "Current Minute";
        }
        return FMenuCurrentMinute;
      }
    }

    /// <summary>
    /// The trailing colon is part of the translatable text, so the punctuation of a translation
    /// comes entirely from CommonText.
    /// </summary>
    public static string MenuBrightness {
      get {
        if(object.ReferenceEquals(null, FMenuBrightness)) {
          FMenuBrightness = CommonText.MenuBrightness;
          if(string.IsNullOrEmpty(FMenuBrightness))
            FMenuBrightness = "Brightness:";
        }
        return FMenuBrightness;
      }
    }

    /// <summary>
    /// MenuVerifyCalibration and TitleVerifyCalibration share the fallback "Verify Calibration" but
    /// have separate fields. This allows a menu entry and a screen title to be worded differently.
    /// </summary>
    public static string MenuVerifyCalibration {
      get {
        if(object.ReferenceEquals(null, FMenuVerifyCalibration)) {
          FMenuVerifyCalibration = CommonText.MenuVerifyCalibration;
          if(string.IsNullOrEmpty(FMenuVerifyCalibration))
            FMenuVerifyCalibration = "Verify Calibration";
        }
        return FMenuVerifyCalibration;
      }
    }

    public static string TitleVerifyCalibration {
      get {
        if(object.ReferenceEquals(null, FTitleVerifyCalibration)) {
          FTitleVerifyCalibration = CommonText.TitleVerifyCalibration;
          if(string.IsNullOrEmpty(FTitleVerifyCalibration))
            FTitleVerifyCalibration = "Verify Calibration";
        }
        return FTitleVerifyCalibration;
      }
    }

    public static string MenuSleepModeAfter {
      get {
        if(object.ReferenceEquals(null, FMenuSleepModeAfter)) {
          FMenuSleepModeAfter = CommonText.MenuSleepModeAfter;
          if(string.IsNullOrEmpty(FMenuSleepModeAfter))
            FMenuSleepModeAfter = "Sleep Mode After:";
        }
        return FMenuSleepModeAfter;
      }
    }

    /// <summary>
    /// This is a yes/no question; the arrow in the fallback is literal text.
    /// </summary>
    public static string TitleDisplayDKAOscPrompt {
      get {
        if(object.ReferenceEquals(null, FTitleDisplayDKAOscPrompt)) {
          FTitleDisplayDKAOscPrompt = CommonText.TitleDisplayDKAOscPrompt;
          if(string.IsNullOrEmpty(FTitleDisplayDKAOscPrompt))
            FTitleDisplayDKAOscPrompt = "Display DKA->Osc prompt?";
        }
        return FTitleDisplayDKAOscPrompt;
      }
    }

    public static string MenuResetWarningPrompt {
      get {
        if(object.ReferenceEquals(null, FMenuResetWarningPrompt)) {
          FMenuResetWarningPrompt = CommonText.MenuResetWarningPrompt;
          if(string.IsNullOrEmpty(FMenuResetWarningPrompt))
            FMenuResetWarningPrompt = "Reset Warning Prompt";
        }
        return FMenuResetWarningPrompt;
      }
    }

    /// <summary>
    /// These are menu captions for the documentation entries: E-Library, Interface Notes, Tutorials
    /// and Status Messages. The last two share their English words with the update-list items, but
    /// without the spacing characters those items carry.
    /// </summary>
    public static string MenuELibrary {
      get {
        if(object.ReferenceEquals(null, FMenuELibrary)) {
          FMenuELibrary = CommonText.MenuELibrary;
          if(string.IsNullOrEmpty(FMenuELibrary))
            FMenuELibrary = "E-Library";
        }
        return FMenuELibrary;
      }
    }

    public static string MenuInterfaceNotes {
      get {
        if(object.ReferenceEquals(null, FMenuInterfaceNotes)) {
          FMenuInterfaceNotes = CommonText.MenuInterfaceNotes;
          if(string.IsNullOrEmpty(FMenuInterfaceNotes))
            FMenuInterfaceNotes = "Interface Notes";
        }
        return FMenuInterfaceNotes;
      }
    }

    public static string MenuUpdateSoftware {
      get {
        if(object.ReferenceEquals(null, FMenuUpdateSoftware)) {
          FMenuUpdateSoftware = CommonText.MenuUpdateSoftware;
          if(string.IsNullOrEmpty(FMenuUpdateSoftware))
            FMenuUpdateSoftware = "Update Software";
        }
        return FMenuUpdateSoftware;
      }
    }

    public static string MenuSystemInfo {
      get {
        if(object.ReferenceEquals(null, FMenuSystemInfo)) {
          FMenuSystemInfo = CommonText.MenuSystemInfo;
          if(string.IsNullOrEmpty(FMenuSystemInfo))
            FMenuSystemInfo = "System Info";
        }
        return FMenuSystemInfo;
      }
    }

    public static string MenuStatusMessages {
      get {
        if(object.ReferenceEquals(null, FMenuStatusMessages)) {
          FMenuStatusMessages = CommonText.MenuStatusMessages;
          if(string.IsNullOrEmpty(FMenuStatusMessages))
            FMenuStatusMessages = "Status Messages";
        }
        return FMenuStatusMessages;
      }
    }

    public static string MenuTutorials {
      get {
        if(object.ReferenceEquals(null, FMenuTutorials)) {
          FMenuTutorials = CommonText.MenuTutorials;
          if(string.IsNullOrEmpty(FMenuTutorials))
            FMenuTutorials = "Tutorials";
        }
        return FMenuTutorials;
      }
    }

    /// <summary>
    /// This is a three-line message broken by embedded newlines.
    /// </summary>
    public static string TitleUnitMustBeRestartStressSystem {
      get {
        if(object.ReferenceEquals(null, FTitleUnitMustBeRestartStressSystem)) {
          FTitleUnitMustBeRestartStressSystem = CommonText.TitleUnitMustBeRestartStressSystem;
          if(string.IsNullOrEmpty(FTitleUnitMustBeRestartStressSystem))
            FTitleUnitMustBeRestartStressSystem = "Unit must be restarted\nfor setting to take\neffect";
        }
        return FTitleUnitMustBeRestartStressSystem;
      }
    }

    /// <summary>
    /// This is a two-line message with "Please wait..." on its second line.
    /// </summary>
    public static string TitleLoadingReadings {
      get {
        if(object.ReferenceEquals(null, FTitleLoadingReadings)) {
          FTitleLoadingReadings = CommonText.TitleLoadingReadings;
          if(string.IsNullOrEmpty(FTitleLoadingReadings))
            FTitleLoadingReadings = "Loading all readings.\nPlease wait...";
        }
        return FTitleLoadingReadings;
      }
    }

    /// <summary>
    /// The MenuDia entries that follow fall back to diagnostics captions such as Calibrate and Test
    /// Hardware. Dia, MenuDiaLow and MenuDiaHigh fall back to diastolic wording, so check the
    /// fallback text before choosing among them.
    /// </summary>
    public static string MenuDiagnostics {
      get {
        if(object.ReferenceEquals(null, FMenuDiagnostics)) {
          FMenuDiagnostics = CommonText.MenuDiagnostics;
          if(string.IsNullOrEmpty(FMenuDiagnostics))
            FMenuDiagnostics = "Diagnostics";
        }
        return FMenuDiagnostics;
      }
    }

    public static string MenuDiaCalibrate {
      get {
        if(object.ReferenceEquals(null, FMenuDiaCalibrate)) {
          FMenuDiaCalibrate = CommonText.MenuDiaCalibrate;
          if(string.IsNullOrEmpty(FMenuDiaCalibrate))
            FMenuDiaCalibrate = "Calibrate";
        }
        return FMenuDiaCalibrate;
      }
    }

    public static string MenuDiaTestInputChannels {
      get {
        if(object.ReferenceEquals(null, FMenuDiaTestInputChannels)) {
          FMenuDiaTestInputChannels = CommonText.MenuDiaTestInputChannels;
          if(string.IsNullOrEmpty(FMenuDiaTestInputChannels))
            FMenuDiaTestInputChannels = "Test Input Channels";
        }
        return FMenuDiaTestInputChannels;
      }
    }

    public static string MenuDiaECGTrigger {
      get {
        if(object.ReferenceEquals(null, FMenuDiaECGTrigger)) {
          FMenuDiaECGTrigger = CommonText.MenuDiaECGTrigger;
          if(string.IsNullOrEmpty(FMenuDiaECGTrigger))
            FMenuDiaECGTrigger = "ECG Trigger";
        }
        return FMenuDiaECGTrigger;
      }
    }

    /// <summary>
    /// This has the same fallback, "Waveform Display:", as MenuWaveformDisplay but its own field.
    /// The diagnostics and view menus can therefore diverge once translated.
    /// </summary>
    public static string MenuDiaWaveformDisplay {
      get {
        if(object.ReferenceEquals(null, FMenuDiaWaveformDisplay)) {
          FMenuDiaWaveformDisplay = CommonText.MenuDiaWaveformDisplay;
          if(string.IsNullOrEmpty(FMenuDiaWaveformDisplay))
            FMenuDiaWaveformDisplay = "Waveform Display:";
        }
        return FMenuDiaWaveformDisplay;
      }
    }

    public static string MenuDiaKSoundGain {
      get {
        if(object.ReferenceEquals(null, FMenuDiaKSoundGain)) {
          FMenuDiaKSoundGain = CommonText.MenuDiaKSoundGain;
          if(string.IsNullOrEmpty(FMenuDiaKSoundGain))
            FMenuDiaKSoundGain = "K Sound Gain:";
        }
        return FMenuDiaKSoundGain;
      }
    }

    public static string MenuDiaECGGain {
      get {
        if(object.ReferenceEquals(null, FMenuDiaECGGain)) {
          FMenuDiaECGGain = CommonText.MenuDiaECGGain;
          if(string.IsNullOrEmpty(FMenuDiaECGGain))
            FMenuDiaECGGain = "ECG Gain:";
        }
        return FMenuDiaECGGain;
      }
    }

    public static string MenuDiaTestHardware {
      get {
        if(object.ReferenceEquals(null, FMenuDiaTestHardware)) {
          FMenuDiaTestHardware = CommonText.MenuDiaTestHardware;
          if(string.IsNullOrEmpty(FMenuDiaTestHardware))
            FMenuDiaTestHardware = "Test Hardware";
        }
        return FMenuDiaTestHardware;
      }
    }

    /// <summary>
    /// These are the hardware-test row captions for the pump, valve, bleed valve, control valve and
    /// beeper. The state words shown beside them come from PumpOn/Off, ValveOpen/Closed and
    /// BeeperOn/Off.
    /// </summary>
    public static string MenuDiaTestPump {
      get {
        if(object.ReferenceEquals(null, FMenuDiaTestPump)) {
          FMenuDiaTestPump = CommonText.MenuDiaTestPump;
          if(string.IsNullOrEmpty(FMenuDiaTestPump))
            FMenuDiaTestPump = "Pump:";
        }
        return FMenuDiaTestPump;
      }
    }

    public static string MenuDiaTestValve {
      get {
        if(object.ReferenceEquals(null, FMenuDiaTestValve)) {
          FMenuDiaTestValve = CommonText.MenuDiaTestValve;
          if(string.IsNullOrEmpty(FMenuDiaTestValve))
            FMenuDiaTestValve = "Valve:";
        }
        return FMenuDiaTestValve;
      }
    }

    public static string MenuDiaTestBleedValve {
      get {
        if(object.ReferenceEquals(null, FMenuDiaTestBleedValve)) {
          FMenuDiaTestBleedValve = CommonText.MenuDiaTestBleedValve;
          if(string.IsNullOrEmpty(FMenuDiaTestBleedValve))
            FMenuDiaTestBleedValve = "Bleed valve:";
        }
        return FMenuDiaTestBleedValve;
      }
    }

    public static string MenuDiaTestControlValve {
      get {
        if(object.ReferenceEquals(null, FMenuDiaTestControlValve)) {
          FMenuDiaTestControlValve = CommonText.MenuDiaTestControlValve;
          if(string.IsNullOrEmpty(FMenuDiaTestControlValve))
            FMenuDiaTestControlValve = "Control valve:";
        }
        return FMenuDiaTestControlValve;
      }
    }

    /// <summary>
    /// The fallback "Beeper:" is identical to MenuBeeper's, yet the two captions are separate
    /// entries.
    /// </summary>
    public static string MenuDiaTestBeeper {
      get {
        if(object.ReferenceEquals(null, FMenuDiaTestBeeper)) {
          FMenuDiaTestBeeper = CommonText.MenuDiaTestBeeper;
          if(string.IsNullOrEmpty(FMenuDiaTestBeeper))
            FMenuDiaTestBeeper = "Beeper:";
        }
        return FMenuDiaTestBeeper;
      }
    }

    public static string MenuDiaConfiguration {
      get {
        if(object.ReferenceEquals(null, FMenuDiaConfiguration)) {
          FMenuDiaConfiguration = CommonText.MenuDiaConfiguration;
          if(string.IsNullOrEmpty(FMenuDiaConfiguration))
            FMenuDiaConfiguration = "Configuration";
        }
        return FMenuDiaConfiguration;
      }
    }

    /// <summary>
    /// These are the configuration captions, each ending in a colon. None of them is a format
    /// pattern.
    /// </summary>
    public static string MenuDiaBinSkip {
      get {
        if(object.ReferenceEquals(null, FMenuDiaBinSkip)) {
          FMenuDiaBinSkip = CommonText.MenuDiaBinSkip;
          if(string.IsNullOrEmpty(FMenuDiaBinSkip))
            FMenuDiaBinSkip = "Bin Skip:";
        }
        return FMenuDiaBinSkip;
      }
    }

    public static string MenuDiaECGDelay {
      get {
        if(object.ReferenceEquals(null, FMenuDiaECGDelay)) {
          FMenuDiaECGDelay = CommonText.MenuDiaECGDelay;
          if(string.IsNullOrEmpty(FMenuDiaECGDelay))
            FMenuDiaECGDelay = "ECG Delay:";
        }
        return FMenuDiaECGDelay;
      }
    }

    public static string MenuDiaMAPDisplay {
      get {
        if(object.ReferenceEquals(null, FMenuDiaMAPDisplay)) {
          FMenuDiaMAPDisplay = CommonText.MenuDiaMAPDisplay;
          if(string.IsNullOrEmpty(FMenuDiaMAPDisplay))
            FMenuDiaMAPDisplay = "MAP Display:";
        }
        return FMenuDiaMAPDisplay;
      }
    }

    public static string MenuDiaSpO2Display {
      get {
        if(object.ReferenceEquals(null, FMenuDiaSpO2Display)) {
          FMenuDiaSpO2Display = CommonText.MenuDiaSpO2Display;
          if(string.IsNullOrEmpty(FMenuDiaSpO2Display))
            FMenuDiaSpO2Display = "SpO2 Display:";
        }
        return FMenuDiaSpO2Display;
      }
    }

    public static string MenuDiaDiaTailThresh {
      get {
        if(object.ReferenceEquals(null, FMenuDiaDiaTailThresh)) {
          FMenuDiaDiaTailThresh = CommonText.MenuDiaDiaTailThresh;
          if(string.IsNullOrEmpty(FMenuDiaDiaTailThresh))
            FMenuDiaDiaTailThresh = "Dia Tail Thresh:";
        }
        return FMenuDiaDiaTailThresh;
      }
    }

    public static string MenuDiaAutoDelay {
      get {
        if(object.ReferenceEquals(null, FMenuDiaAutoDelay)) {
          FMenuDiaAutoDelay = CommonText.MenuDiaAutoDelay;
          if(string.IsNullOrEmpty(FMenuDiaAutoDelay))
            FMenuDiaAutoDelay = "Auto Delay:";
        }
        return FMenuDiaAutoDelay;
      }
    }

    public static string MenuDiaRS232Setting {
      get {
        if(object.ReferenceEquals(null, FMenuDiaRS232Setting)) {
          FMenuDiaRS232Setting = CommonText.MenuDiaRS232Setting;
          if(string.IsNullOrEmpty(FMenuDiaRS232Setting))
            FMenuDiaRS232Setting = "RS-232 Setting:";
        }
        return FMenuDiaRS232Setting;
      }
    }

    /// <summary>
    /// This caption is a question ending in a question mark. The separate MenuDiaTransparentMode
    /// caption below has no question mark.
    /// </summary>
    public static string MenuDiaEnterTransparentMode {
      get {
        if(object.ReferenceEquals(null, FMenuDiaEnterTransparentMode)) {
          FMenuDiaEnterTransparentMode = CommonText.MenuDiaEnterTransparentMode;
          if(string.IsNullOrEmpty(FMenuDiaEnterTransparentMode))
            FMenuDiaEnterTransparentMode = "Enter transparent mode?";
        }
        return FMenuDiaEnterTransparentMode;
      }
    }

    public static string MenuDiaTransparentMode {
      get {
        if(object.ReferenceEquals(null, FMenuDiaTransparentMode)) {
          FMenuDiaTransparentMode = CommonText.MenuDiaTransparentMode;
          if(string.IsNullOrEmpty(FMenuDiaTransparentMode))
            FMenuDiaTransparentMode = "Transparent mode";
        }
        return FMenuDiaTransparentMode;
      }
    }

    public static string MenuDiaSetup {
      get {
        if(object.ReferenceEquals(null, FMenuDiaSetup)) {
          FMenuDiaSetup = CommonText.MenuDiaSetup;
          if(string.IsNullOrEmpty(FMenuDiaSetup))
            FMenuDiaSetup = "Setup";
        }
        return FMenuDiaSetup;
      }
    }

    public static string MenuDiaSerialOverUsb {
      get {
        if(object.ReferenceEquals(null, FMenuDiaSerialOverUsb)) {
          FMenuDiaSerialOverUsb = CommonText.MenuDiaSerialOverUsb;
          if(string.IsNullOrEmpty(FMenuDiaSerialOverUsb))
            FMenuDiaSerialOverUsb = "Serial Over USB:";
        }
        return FMenuDiaSerialOverUsb;
      }
    }

    /// <summary>
    /// These are the connection and flash-drive captions. The Title variants use different casing
    /// or wording from the Menu variants, for example "Release flash drive" versus "Release Flash
    /// drive".
    /// </summary>
    public static string MenuDiaActiveSync {
      get {
        if(object.ReferenceEquals(null, FMenuDiaActiveSync)) {
          FMenuDiaActiveSync = CommonText.MenuDiaActiveSync;
          if(string.IsNullOrEmpty(FMenuDiaActiveSync))
            FMenuDiaActiveSync = "ActiveSync";
        }
        return FMenuDiaActiveSync;
      }
    }

    public static string MenuDiaReleaseFlashDrive {
      get {
        if(object.ReferenceEquals(null, FMenuDiaReleaseFlashDrive)) {
          FMenuDiaReleaseFlashDrive = CommonText.MenuDiaReleaseFlashDrive;
          if(string.IsNullOrEmpty(FMenuDiaReleaseFlashDrive))
            FMenuDiaReleaseFlashDrive = "Release flash drive";
        }
        return FMenuDiaReleaseFlashDrive;
      }
    }

    public static string TitleDiaEnableActiveSync {
      get {
        if(object.ReferenceEquals(null, FTitleDiaEnableActiveSync)) {
          FTitleDiaEnableActiveSync = CommonText.TitleDiaEnableActiveSync;
          if(string.IsNullOrEmpty(FTitleDiaEnableActiveSync))
            FTitleDiaEnableActiveSync = "Enable ActiveSync";
        }
        return FTitleDiaEnableActiveSync;
      }
    }

    public static string TitleDiaReleaseFlashDrive {
      get {
        if(object.ReferenceEquals(null, FTitleDiaReleaseFlashDrive)) {
          FTitleDiaReleaseFlashDrive = CommonText.TitleDiaReleaseFlashDrive;
          if(string.IsNullOrEmpty(FTitleDiaReleaseFlashDrive))
            FTitleDiaReleaseFlashDrive = "Release Flash drive";
        }
        return FTitleDiaReleaseFlashDrive;
      }
    }

    public static string TitleDiaEndProgramAndStartWindows {
      get {
        if(object.ReferenceEquals(null, FTitleDiaEndProgramAndStartWindows)) {
          FTitleDiaEndProgramAndStartWindows = CommonText.TitleDiaEndProgramAndStartWindows;
          if(string.IsNullOrEmpty(FTitleDiaEndProgramAndStartWindows))
            FTitleDiaEndProgramAndStartWindows = "End program and start windows";
        }
        return FTitleDiaEndProgramAndStartWindows;
      }
    }

    public static string MenuDiaStartWindows {
      get {
        if(object.ReferenceEquals(null, FMenuDiaStartWindows)) {
          FMenuDiaStartWindows = CommonText.MenuDiaStartWindows;
          if(string.IsNullOrEmpty(FMenuDiaStartWindows))
            FMenuDiaStartWindows = "Start Windows";
        }
        return FMenuDiaStartWindows;
      }
    }

    /// <summary>
    /// This is used under the property name as it stands; the fallback breaks after "Stress system"
    /// onto a second line.
    /// </summary>
    public static string TitleDiaStressSystemNconnectionVia {
      get {
        if(object.ReferenceEquals(null, FTitleDiaStressSystemNconnectionVia)) {
          FTitleDiaStressSystemNconnectionVia = CommonText.TitleDiaStressSystemNconnectionVia;
          if(string.IsNullOrEmpty(FTitleDiaStressSystemNconnectionVia))
            FTitleDiaStressSystemNconnectionVia = "Stress system\nconnection via:";
        }
        return FTitleDiaStressSystemNconnectionVia;
      }
    }

    public static string MenuDiaStressSystemPort {
      get {
        if(object.ReferenceEquals(null, FMenuDiaStressSystemPort)) {
          FMenuDiaStressSystemPort = CommonText.MenuDiaStressSystemPort;
          if(string.IsNullOrEmpty(FMenuDiaStressSystemPort))
            FMenuDiaStressSystemPort = "Stress system port";
        }
        return FMenuDiaStressSystemPort;
      }
    }

    /// <summary>
    /// These are the monitor and measurement setup captions for the top-level setup sections.
    /// </summary>
    public static string MenuMonitorSetup {
      get {
        if(object.ReferenceEquals(null, FMenuMonitorSetup)) {
          FMenuMonitorSetup = CommonText.MenuMonitorSetup;
          if(string.IsNullOrEmpty(FMenuMonitorSetup))
            FMenuMonitorSetup = "Monitor Setup";
        }
        return FMenuMonitorSetup;
      }
    }

    public static string MenuMeasurementSetup {
      get {
        if(object.ReferenceEquals(null, FMenuMeasurementSetup)) {
          FMenuMeasurementSetup = CommonText.MenuMeasurementSetup;
          if(string.IsNullOrEmpty(FMenuMeasurementSetup))
            FMenuMeasurementSetup = "Measurement Setup";
        }
        return FMenuMeasurementSetup;
      }
    }

    /// <summary>
    /// These are the measurement-setup captions, each ending in a colon.
    /// </summary>
    public static string MenuNormalMeasurementMode {
      get {
        if(object.ReferenceEquals(null, FMenuNormalMeasurementMode)) {
          FMenuNormalMeasurementMode = CommonText.MenuNormalMeasurementMode;
          if(string.IsNullOrEmpty(FMenuNormalMeasurementMode))
            FMenuNormalMeasurementMode = "Measurement Mode:";
        }
        return FMenuNormalMeasurementMode;
      }
    }

    public static string MenuInterval {
      get {
        if(object.ReferenceEquals(null, FMenuInterval)) {
          FMenuInterval = CommonText.MenuInterval;
          if(string.IsNullOrEmpty(FMenuInterval))
            FMenuInterval = "Interval:";
        }
        return FMenuInterval;
      }
    }

    public static string MenuSafetyDelay {
      get {
        if(object.ReferenceEquals(null, FMenuSafetyDelay)) {
          FMenuSafetyDelay = CommonText.MenuSafetyDelay;
          if(string.IsNullOrEmpty(FMenuSafetyDelay))
            FMenuSafetyDelay = "Safety Delay:";
        }
        return FMenuSafetyDelay;
      }
    }

    /// <summary>
    /// These are the safety-delay state words Off and On, loaded independently of the pump and
    /// beeper state words with the same English text.
    /// </summary>
    public static string SafetyDelayOff {
      get {
        if(object.ReferenceEquals(null, FSafetyDelayOff)) {
          FSafetyDelayOff = CommonText.SafetyDelayOff;
          if(string.IsNullOrEmpty(FSafetyDelayOff))
            FSafetyDelayOff = "Off";
        }
        return FSafetyDelayOff;
      }
    }

    public static string SafetyDelayOn {
      get {
        if(object.ReferenceEquals(null, FSafetyDelayOn)) {
          FSafetyDelayOn = CommonText.SafetyDelayOn;
          if(string.IsNullOrEmpty(FSafetyDelayOn))
            FSafetyDelayOn = "On";
        }
        return FSafetyDelayOn;
      }
    }

    public static string MenuInitialInflate {
      get {
        if(object.ReferenceEquals(null, FMenuInitialInflate)) {
          FMenuInitialInflate = CommonText.MenuInitialInflate;
          if(string.IsNullOrEmpty(FMenuInitialInflate))
            FMenuInitialInflate = "Initial Inflate:";
        }
        return FMenuInitialInflate;
      }
    }

    public static string MenuMaxInflate {
      get {
        if(object.ReferenceEquals(null, FMenuMaxInflate)) {
          FMenuMaxInflate = CommonText.MenuMaxInflate;
          if(string.IsNullOrEmpty(FMenuMaxInflate))
            FMenuMaxInflate = "Max Inflate:";
        }
        return FMenuMaxInflate;
      }
    }

    public static string MenuDeflateRate {
      get {
        if(object.ReferenceEquals(null, FMenuDeflateRate)) {
          FMenuDeflateRate = CommonText.MenuDeflateRate;
          if(string.IsNullOrEmpty(FMenuDeflateRate))
            FMenuDeflateRate = "Deflate Rate:";
        }
        return FMenuDeflateRate;
      }
    }

    public static string MenuBeeper {
      get {
        if(object.ReferenceEquals(null, FMenuBeeper)) {
          FMenuBeeper = CommonText.MenuBeeper;
          if(string.IsNullOrEmpty(FMenuBeeper))
            FMenuBeeper = "Beeper:";
        }
        return FMenuBeeper;
      }
    }

    /// <summary>
    /// The fallback reads "Stat Mode Key:" even though the property name speaks of a measurement
    /// mode. Go by the property name when wiring it up.
    /// </summary>
    public static string MenuStatModeMeasurementMode {
      get {
        if(object.ReferenceEquals(null, FMenuStatModeMeasurementMode)) {
          FMenuStatModeMeasurementMode = CommonText.MenuStatModeMeasurementMode;
          if(string.IsNullOrEmpty(FMenuStatModeMeasurementMode))
            FMenuStatModeMeasurementMode = "Stat Mode Key:";
        }
        return FMenuStatModeMeasurementMode;
      }
    }

    /// <summary>
    /// These are the view menu captions. MenuMainDisplay pairs with the SettingMeasurementView and
    /// SettingGraphView choice words further down.
    /// </summary>
    public static string MenuView {
      get {
        if(object.ReferenceEquals(null, FMenuView)) {
          FMenuView = CommonText.MenuView;
          if(string.IsNullOrEmpty(FMenuView))
            FMenuView = "View";
        }
        return FMenuView;
      }
    }

    public static string MenuMainDisplay {
      get {
        if(object.ReferenceEquals(null, FMenuMainDisplay)) {
          FMenuMainDisplay = CommonText.MenuMainDisplay;
          if(string.IsNullOrEmpty(FMenuMainDisplay))
            FMenuMainDisplay = "Main Display:";
        }
        return FMenuMainDisplay;
      }
    }

    public static string MenuWaveformDisplay {
      get {
        if(object.ReferenceEquals(null, FMenuWaveformDisplay)) {
          FMenuWaveformDisplay = CommonText.MenuWaveformDisplay;
          if(string.IsNullOrEmpty(FMenuWaveformDisplay))
            FMenuWaveformDisplay = "Waveform Display:";
        }
        return FMenuWaveformDisplay;
      }
    }

    public static string MenuGraphDisplay {
      get {
        if(object.ReferenceEquals(null, FMenuGraphDisplay)) {
          FMenuGraphDisplay = CommonText.MenuGraphDisplay;
          if(string.IsNullOrEmpty(FMenuGraphDisplay))
            FMenuGraphDisplay = "Graph Display:";
        }
        return FMenuGraphDisplay;
      }
    }

    /// <summary>
    /// These two captions take a setting value; SettingNever is among the choice texts near the end
    /// of the class.
    /// </summary>
    public static string MenuBpClearAfter {
      get {
        if(object.ReferenceEquals(null, FMenuBpClearAfter)) {
          FMenuBpClearAfter = CommonText.MenuBpClearAfter;
          if(string.IsNullOrEmpty(FMenuBpClearAfter))
            FMenuBpClearAfter = "BP Clear After:";
        }
        return FMenuBpClearAfter;
      }
    }

    public static string MenuBpShrinkAfter {
      get {
        if(object.ReferenceEquals(null, FMenuBpShrinkAfter)) {
          FMenuBpShrinkAfter = CommonText.MenuBpShrinkAfter;
          if(string.IsNullOrEmpty(FMenuBpShrinkAfter))
            FMenuBpShrinkAfter = "BP Shrink After:";
        }
        return FMenuBpShrinkAfter;
      }
    }

    public static string MenuNewPatient {
      get {
        if(object.ReferenceEquals(null, FMenuNewPatient)) {
          FMenuNewPatient = CommonText.MenuNewPatient;
          if(string.IsNullOrEmpty(FMenuNewPatient))
            FMenuNewPatient = "New Patient:";
        }
        return FMenuNewPatient;
      }
    }

    public static string MenuBpPressureUnits {
      get {
        if(object.ReferenceEquals(null, FMenuBpPressureUnits)) {
          FMenuBpPressureUnits = CommonText.MenuBpPressureUnits;
          if(string.IsNullOrEmpty(FMenuBpPressureUnits))
            FMenuBpPressureUnits = "BP Pressure Units:";
        }
        return FMenuBpPressureUnits;
      }
    }

    /// <summary>
    /// These are the alarm-limit captions. Sys has three (low, high and drop), while Dia and HR
    /// have two each.
    /// </summary>
    public static string MenuAlarms {
      get {
        if(object.ReferenceEquals(null, FMenuAlarms)) {
          FMenuAlarms = CommonText.MenuAlarms;
          if(string.IsNullOrEmpty(FMenuAlarms))
            FMenuAlarms = "Alarms";
        }
        return FMenuAlarms;
      }
    }

    public static string MenuSysLow {
      get {
        if(object.ReferenceEquals(null, FMenuSysLow)) {
          FMenuSysLow = CommonText.MenuSysLow;
          if(string.IsNullOrEmpty(FMenuSysLow))
            FMenuSysLow = "Sys Low:";
        }
        return FMenuSysLow;
      }
    }

    public static string MenuSysHigh {
      get {
        if(object.ReferenceEquals(null, FMenuSysHigh)) {
          FMenuSysHigh = CommonText.MenuSysHigh;
          if(string.IsNullOrEmpty(FMenuSysHigh))
            FMenuSysHigh = "Sys High:";
        }
        return FMenuSysHigh;
      }
    }

    public static string MenuSysDrop {
      get {
        if(object.ReferenceEquals(null, FMenuSysDrop)) {
          FMenuSysDrop = CommonText.MenuSysDrop;
          if(string.IsNullOrEmpty(FMenuSysDrop))
            FMenuSysDrop = "Sys Drop:";
        }
        return FMenuSysDrop;
      }
    }

    public static string MenuDiaLow {
      get {
        if(object.ReferenceEquals(null, FMenuDiaLow)) {
          FMenuDiaLow = CommonText.MenuDiaLow;
          if(string.IsNullOrEmpty(FMenuDiaLow))
            FMenuDiaLow = "Dia Low:";
        }
        return FMenuDiaLow;
      }
    }

    public static string MenuDiaHigh {
      get {
        if(object.ReferenceEquals(null, FMenuDiaHigh)) {
          FMenuDiaHigh = CommonText.MenuDiaHigh;
          if(string.IsNullOrEmpty(FMenuDiaHigh))
            FMenuDiaHigh = "Dia High:";
        }
        return FMenuDiaHigh;
      }
    }

    public static string MenuHeartRateLow {
      get {
        if(object.ReferenceEquals(null, FMenuHeartRateLow)) {
          FMenuHeartRateLow = CommonText.MenuHeartRateLow;
          if(string.IsNullOrEmpty(FMenuHeartRateLow))
            FMenuHeartRateLow = "HR Low:";
        }
        return FMenuHeartRateLow;
      }
    }

    public static string MenuHeartRateHigh {
      get {
        if(object.ReferenceEquals(null, FMenuHeartRateHigh)) {
          FMenuHeartRateHigh = CommonText.MenuHeartRateHigh;
          if(string.IsNullOrEmpty(FMenuHeartRateHigh))
            FMenuHeartRateHigh = "HR High:";
        }
        return FMenuHeartRateHigh;
      }
    }

    /// <summary>
    /// These are the measurement-table captions. TitleClearMeasurementTable is a question ending in
    /// a question mark.
    /// </summary>
    public static string MenuMeasurementTable {
      get {
        if(object.ReferenceEquals(null, FMenuMeasurementTable)) {
          FMenuMeasurementTable = CommonText.MenuMeasurementTable;
          if(string.IsNullOrEmpty(FMenuMeasurementTable))
            FMenuMeasurementTable = "Measurement Table";
        }
        return FMenuMeasurementTable;
      }
    }

    public static string TitleClearMeasurementTable {
      get {
        if(object.ReferenceEquals(null, FTitleClearMeasurementTable)) {
          FTitleClearMeasurementTable = CommonText.TitleClearMeasurementTable;
          if(string.IsNullOrEmpty(FTitleClearMeasurementTable))
            FTitleClearMeasurementTable = "Clear measurement table?";
        }
        return FTitleClearMeasurementTable;
      }
    }

    public static string MenuViewAllReadings {
      get {
        if(object.ReferenceEquals(null, FMenuViewAllReadings)) {
          FMenuViewAllReadings = CommonText.MenuViewAllReadings;
          if(string.IsNullOrEmpty(FMenuViewAllReadings))
            FMenuViewAllReadings = "View All Readings";
        }
        return FMenuViewAllReadings;
      }
    }

    /// <summary>
    /// MenuDownloadData and TitleDownloadData differ only in the capital D. They are two separate
    /// entries.
    /// </summary>
    public static string MenuDownloadData {
      get {
        if(object.ReferenceEquals(null, FMenuDownloadData)) {
          FMenuDownloadData = CommonText.MenuDownloadData;
          if(string.IsNullOrEmpty(FMenuDownloadData))
            FMenuDownloadData = "Download Data";
        }
        return FMenuDownloadData;
      }
    }

    public static string TitleDownloadData {
      get {
        if(object.ReferenceEquals(null, FTitleDownloadData)) {
          FTitleDownloadData = CommonText.TitleDownloadData;
          if(string.IsNullOrEmpty(FTitleDownloadData))
            FTitleDownloadData = "Download data";
        }
        return FTitleDownloadData;
      }
    }

    public static string TitleEndTest {
      get {
        if(object.ReferenceEquals(null, FTitleEndTest)) {
          FTitleEndTest = CommonText.TitleEndTest;
          if(string.IsNullOrEmpty(FTitleEndTest))
            FTitleEndTest = "End Test?";
        }
        return FTitleEndTest;
      }
    }

    public static string MenuEndTest {
      get {
        if(object.ReferenceEquals(null, FMenuEndTest)) {
          FMenuEndTest = CommonText.MenuEndTest;
          if(string.IsNullOrEmpty(FMenuEndTest))
            FMenuEndTest = "End Test";
        }
        return FMenuEndTest;
      }
    }

    /// <summary>
    /// These are the download outcome messages. Each has one fixed fallback and no placeholders.
    /// </summary>
    public static string TitleDownloadComplete {
      get {
        if(object.ReferenceEquals(null, FTitleDownloadComplete)) {
          FTitleDownloadComplete = CommonText.TitleDownloadComplete;
          if(string.IsNullOrEmpty(FTitleDownloadComplete))
            FTitleDownloadComplete = "Download complete.";
        }
        return FTitleDownloadComplete;
      }
    }

    public static string TitleProblemWithDownload {
      get {
        if(object.ReferenceEquals(null, FTitleProblemWithDownload)) {
          FTitleProblemWithDownload = CommonText.TitleProblemWithDownload;
          if(string.IsNullOrEmpty(FTitleProblemWithDownload))
            FTitleProblemWithDownload = "There was a problem\rwith the download.";
        }
        return FTitleProblemWithDownload;
      }
    }

    public static string TitleDownloadNoUsbDriveFound {
      get {
        if(object.ReferenceEquals(null, FTitleDownloadNoUsbDriveFound)) {
          FTitleDownloadNoUsbDriveFound = CommonText.TitleDownloadNoUsbDriveFound;
          if(string.IsNullOrEmpty(FTitleDownloadNoUsbDriveFound))
            FTitleDownloadNoUsbDriveFound = "No Flash Drive found.";
        }
        return FTitleDownloadNoUsbDriveFound;
      }
    }

    public static string TitleDownloadInProgress {
      get {
        if(object.ReferenceEquals(null, FTitleDownloadInProgress)) {
          FTitleDownloadInProgress = CommonText.TitleDownloadInProgress;
          if(string.IsNullOrEmpty(FTitleDownloadInProgress))
            FTitleDownloadInProgress = "Download in progress...";
        }
        return FTitleDownloadInProgress;
      }
    }

    /// <summary>
    /// This is a short instruction without a question mark, unlike the transparent-mode entry
    /// question above.
    /// </summary>
    public static string TitleTransparentModeResetToExit {
      get {
        if(object.ReferenceEquals(null, FTitleTransparentModeResetToExit)) {
          FTitleTransparentModeResetToExit = CommonText.TitleTransparentModeResetToExit;
          if(string.IsNullOrEmpty(FTitleTransparentModeResetToExit))
            FTitleTransparentModeResetToExit = "Reset to Exit";
        }
        return FTitleTransparentModeResetToExit;
      }
    }

    /// <summary>
    /// The fallback is the two-letter abbreviation NP.
    /// </summary>
    public static string HistoryNewPatientNumber {
      get {
        if(object.ReferenceEquals(null, FHistoryNewPatientNumber)) {
          FHistoryNewPatientNumber = CommonText.HistoryNewPatientNumber;
          if(string.IsNullOrEmpty(FHistoryNewPatientNumber))
            FHistoryNewPatientNumber = "NP";
        }
        return FHistoryNewPatientNumber;
      }
    }

    /// <summary>
    /// This is a plain marker text with no placeholders.
    /// </summary>
    public static string TableEndOfData {
      get {
        if(object.ReferenceEquals(null, FTableEndOfData)) {
          FTableEndOfData = CommonText.TableEndOfData;
          if(string.IsNullOrEmpty(FTableEndOfData))
            FTableEndOfData = "End of data";
        }
        return FTableEndOfData;
      }
    }

    public static string MenuLanguage {
      get {
        if(object.ReferenceEquals(null, FMenuLanguage)) {
          FMenuLanguage = CommonText.MenuLanguage;
          if(string.IsNullOrEmpty(FMenuLanguage))
            FMenuLanguage = "Language:";
        }
        return FMenuLanguage;
      }
    }

    /// <summary>
    /// This has the same fallback as MenuUpdateSoftware but its own field, so the screen title can
    /// be translated apart from the menu caption.
    /// </summary>
    public static string TitleUpdateSoftware {
      get {
        if(object.ReferenceEquals(null, FTitleUpdateSoftware)) {
          FTitleUpdateSoftware = CommonText.TitleUpdateSoftware;
          if(string.IsNullOrEmpty(FTitleUpdateSoftware))
            FTitleUpdateSoftware = "Update Software";
        }
        return FTitleUpdateSoftware;
      }
    }

    /// <summary>
    /// TitleLoadingBpFile and TitleProcessingBpFile are single-line messages ending in "Please
    /// wait...".
    /// </summary>
    public static string TitleLoadingBpFile {
      get {
        if(object.ReferenceEquals(null, FTitleLoadingBpFile)) {
          FTitleLoadingBpFile = CommonText.TitleLoadingBpFile;
          if(string.IsNullOrEmpty(FTitleLoadingBpFile))
            FTitleLoadingBpFile = "Loading BP file. Please wait...";
        }
        return FTitleLoadingBpFile;
      }
    }

    public static string TitleProcessingBpFile {
      get {
        if(object.ReferenceEquals(null, FTitleProcessingBpFile)) {
          FTitleProcessingBpFile = CommonText.TitleProcessingBpFile;
          if(string.IsNullOrEmpty(FTitleProcessingBpFile))
            FTitleProcessingBpFile = "Processing BP file. Please wait...";
        }
        return FTitleProcessingBpFile;
      }
    }

    /// <summary>
    /// These are progress texts without placeholders. Only ProgressGeneralXOfXFormat further down
    /// takes arguments.
    /// </summary>
    public static string ProgressPrepareUserInterface {
      get {
        if(object.ReferenceEquals(null, FProgressPrepareUserInterface)) {
          FProgressPrepareUserInterface = CommonText.ProgressPrepareUserInterface;
          if(string.IsNullOrEmpty(FProgressPrepareUserInterface))
            FProgressPrepareUserInterface = "Prepare user interface";
        }
        return FProgressPrepareUserInterface;
      }
    }

    /// <summary>
    /// The trailing newline lets update result lines be appended one after another without extra
    /// separators.
    /// </summary>
    public static string UpdateResultNoValidUiUpdate {
      get {
        if(object.ReferenceEquals(null, FUpdateResultNoValidUiUpdate)) {
          FUpdateResultNoValidUiUpdate = CommonText.UpdateResultNoValidUiUpdate;
          if(string.IsNullOrEmpty(FUpdateResultNoValidUiUpdate))
            FUpdateResultNoValidUiUpdate = "No valid UI update available\n";
        }
        return FUpdateResultNoValidUiUpdate;
      }
    }

    public static string ProgressStartUiUpdate {
      get {
        if(object.ReferenceEquals(null, FProgressStartUiUpdate)) {
          FProgressStartUiUpdate = CommonText.ProgressStartUiUpdate;
          if(string.IsNullOrEmpty(FProgressStartUiUpdate))
            FProgressStartUiUpdate = "Start user interface update";
        }
        return FProgressStartUiUpdate;
      }
    }

    public static string ProgressUiUpdateFinished {
      get {
        if(object.ReferenceEquals(null, FProgressUiUpdateFinished)) {
          FProgressUiUpdateFinished = CommonText.ProgressUiUpdateFinished;
          if(string.IsNullOrEmpty(FProgressUiUpdateFinished))
            FProgressUiUpdateFinished = "User interface finished";
        }
        return FProgressUiUpdateFinished;
      }
    }

    /// <summary>
    /// This is a one-slot result line ending in a newline. Formatting it with UpdateItemBp gives
    /// "BP updated" followed by a line break, ready to append to TitleUpdateCompleteStatusN.
    /// </summary>
    public static string UpdateResultCompleteFormat {
      get {
        if(object.ReferenceEquals(null, FUpdateResultCompleteFormat)) {
          FUpdateResultCompleteFormat = CommonText.UpdateResultCompleteFormat;
          if(string.IsNullOrEmpty(FUpdateResultCompleteFormat))
            FUpdateResultCompleteFormat = "{0} updated\n";
        }
        return FUpdateResultCompleteFormat;
      }
    }

    /// <summary>
    /// This is a one-slot failure line: "BP" gives "Failed update BP" and a line break.
    /// </summary>
    public static string UpdateResultFailedBasicFormat {
      get {
        if(object.ReferenceEquals(null, FUpdateResultFailedBasicFormat)) {
          FUpdateResultFailedBasicFormat = CommonText.UpdateResultFailedBasicFormat;
          if(string.IsNullOrEmpty(FUpdateResultFailedBasicFormat))
            FUpdateResultFailedBasicFormat = "Failed update {0}\n";
        }
        return FUpdateResultFailedBasicFormat;
      }
    }

    /// <summary>
    /// This is a two-slot failure line. Formatting it with "BP" and the UpdateBpFailBootloaderStart
    /// text gives "Failed update BP", then "[Bootloader startup failed]" on the next line, then a
    /// final line break.
    /// </summary>
    public static string UpdateResultFailedExtendedFormat {
      get {
        if(object.ReferenceEquals(null, FUpdateResultFailedExtendedFormat)) {
          FUpdateResultFailedExtendedFormat = CommonText.UpdateResultFailedExtendedFormat;
          if(string.IsNullOrEmpty(FUpdateResultFailedExtendedFormat))
            FUpdateResultFailedExtendedFormat = "Failed update {0}\n[{1}]\n";
        }
        return FUpdateResultFailedExtendedFormat;
      }
    }

    /// <summary>
    /// This is the item name meant for the first slot of the update result patterns above.
    /// </summary>
    public static string UpdateItemBp {
      get {
        if(object.ReferenceEquals(null, FUpdateItemBp)) {
          FUpdateItemBp = CommonText.UpdateItemBp;
          if(string.IsNullOrEmpty(FUpdateItemBp))
            FUpdateItemBp = "BP";
        }
        return FUpdateItemBp;
      }
    }

    /// <summary>
    /// These are three failure reasons that fit the bracketed second slot of
    /// UpdateResultFailedExtendedFormat. None contains a newline, so each stays on a single line
    /// inside the brackets.
    /// </summary>
    public static string UpdateBpFailHexFileAvailable {
      get {
        if(object.ReferenceEquals(null, FUpdateBpFailHexFileAvailable)) {
          FUpdateBpFailHexFileAvailable = CommonText.UpdateBpFailHexFileAvailable;
          if(string.IsNullOrEmpty(FUpdateBpFailHexFileAvailable))
            FUpdateBpFailHexFileAvailable = "Raw hex file not available";
        }
        return FUpdateBpFailHexFileAvailable;
      }
    }

    public static string UpdateBpFailBootloaderStart {
      get {
        if(object.ReferenceEquals(null, FUpdateBpFailBootloaderStart)) {
          FUpdateBpFailBootloaderStart = CommonText.UpdateBpFailBootloaderStart;
          if(string.IsNullOrEmpty(FUpdateBpFailBootloaderStart))
            FUpdateBpFailBootloaderStart = "Bootloader startup failed";
        }
        return FUpdateBpFailBootloaderStart;
      }
    }

    public static string UpdateBpFailLoadingHexFile {
      get {
        if(object.ReferenceEquals(null, FUpdateBpFailLoadingHexFile)) {
          FUpdateBpFailLoadingHexFile = CommonText.UpdateBpFailLoadingHexFile;
          if(string.IsNullOrEmpty(FUpdateBpFailLoadingHexFile))
            FUpdateBpFailLoadingHexFile = "Error loading hex file";
        }
        return FUpdateBpFailLoadingHexFile;
      }
    }

    /// <summary>
    /// This progress text ends in three dots and has no placeholders.
    /// </summary>
    public static string ProgressWaitForBPRestart {
      get {
        if(object.ReferenceEquals(null, FProgressWaitForBPRestart)) {
          FProgressWaitForBPRestart = CommonText.ProgressWaitForBPRestart;
          if(string.IsNullOrEmpty(FProgressWaitForBPRestart))
            FProgressWaitForBPRestart = "Wait for BP restart...";
        }
        return FProgressWaitForBPRestart;
      }
    }

    /// <summary>
    /// This heading ends in a newline. With the defaults, appending a completed-result line
    /// produces "Update complete. Status:" followed by "BP updated" on the next line.
    /// </summary>
    public static string TitleUpdateCompleteStatusN {
      get {
        if(object.ReferenceEquals(null, FTitleUpdateCompleteStatusN)) {
          FTitleUpdateCompleteStatusN = CommonText.TitleUpdateCompleteStatusN;
          if(string.IsNullOrEmpty(FTitleUpdateCompleteStatusN))
            FTitleUpdateCompleteStatusN = "Update complete. Status:\n";
        }
        return FTitleUpdateCompleteStatusN;
      }
    }

    /// <summary>
    /// This is a two-slot progress pattern: 3 and 10 give "3 of 10 items completed". It does no
    /// range check, so 0 and 0 would print "0 of 0 items completed".
    /// </summary>
    public static string ProgressGeneralXOfXFormat {
      get {
        if(object.ReferenceEquals(null, FProgressGeneralXOfXFormat)) {
          FProgressGeneralXOfXFormat = CommonText.ProgressGeneralXOfXFormat;
          if(string.IsNullOrEmpty(FProgressGeneralXOfXFormat))
            FProgressGeneralXOfXFormat = "{0} of {1} items completed";
        }
        return FProgressGeneralXOfXFormat;
      }
    }

    /// <summary>
    /// These are setting-value words shown as choices. SettingDefault, SettingOscMode and
    /// SettingExtMan are one group; SettingNever belongs with the clear and shrink captions.
    /// </summary>
    public static string SettingDefault {
      get {
        if(object.ReferenceEquals(null, FSettingDefault)) {
          FSettingDefault = CommonText.SettingDefault;
          if(string.IsNullOrEmpty(FSettingDefault))
            FSettingDefault = "Default";
        }
        return FSettingDefault;
      }
    }

    public static string SettingOscMode {
      get {
        if(object.ReferenceEquals(null, FSettingOscMode)) {
          FSettingOscMode = CommonText.SettingOscMode;
          if(string.IsNullOrEmpty(FSettingOscMode))
            FSettingOscMode = "OSC Mode";
        }
        return FSettingOscMode;
      }
    }

    public static string SettingExtMan {
      get {
        if(object.ReferenceEquals(null, FSettingExtMan)) {
          FSettingExtMan = CommonText.SettingExtMan;
          if(string.IsNullOrEmpty(FSettingExtMan))
            FSettingExtMan = "Ext/Man";
        }
        return FSettingExtMan;
      }
    }

    public static string SettingNever {
      get {
        if(object.ReferenceEquals(null, FSettingNever)) {
          FSettingNever = CommonText.SettingNever;
          if(string.IsNullOrEmpty(FSettingNever))
            FSettingNever = "Never";
        }
        return FSettingNever;
      }
    }

    /// <summary>
    /// Measurement and Graph are the two main-display choice words. They are separate from the
    /// GraphDisplay short forms HR and DP.
    /// </summary>
    public static string SettingMeasurementView {
      get {
        if(object.ReferenceEquals(null, FSettingMeasurementView)) {
          FSettingMeasurementView = CommonText.SettingMeasurementView;
          if(string.IsNullOrEmpty(FSettingMeasurementView))
            FSettingMeasurementView = "Measurement";
        }
        return FSettingMeasurementView;
      }
    }

    public static string SettingGraphView {
      get {
        if(object.ReferenceEquals(null, FSettingGraphView)) {
          FSettingGraphView = CommonText.SettingGraphView;
          if(string.IsNullOrEmpty(FSettingGraphView))
            FSettingGraphView = "Graph";
        }
        return FSettingGraphView;
      }
    }
    /// <summary>
    /// These are the user-facing names of the two time-format choices. They are plain words, unlike
    /// the TimeFormat properties, which hold .NET patterns.
    /// </summary>
    public static string SettingTimeFmt24Hour {
      get {
        if(object.ReferenceEquals(null, FSettingTimeFmt24Hour)) {
          FSettingTimeFmt24Hour = CommonText.SettingTimeFmt24Hour;
          if(string.IsNullOrEmpty(FSettingTimeFmt24Hour))
            FSettingTimeFmt24Hour = "24-hour";
        }
        return FSettingTimeFmt24Hour;
      }
    }
    public static string SettingTimeFmtAmPm {
      get {
        if(object.ReferenceEquals(null, FSettingTimeFmtAmPm)) {
          FSettingTimeFmtAmPm = CommonText.SettingTimeFmtAmPm;
          if(string.IsNullOrEmpty(FSettingTimeFmtAmPm))
            FSettingTimeFmtAmPm = "AM/PM";
        }
        return FSettingTimeFmtAmPm;
      }
    }

    /// <summary>
    /// This is backed by a public field, so any non-null value stored there from outside takes
    /// precedence over CommonText and the fallback.
    /// </summary>
    public static string StressSystemCustom {
      get {
        if(object.ReferenceEquals(null, FStressSystemCustom)) {
          FStressSystemCustom = CommonText.StressSystemCustom;
          if(string.IsNullOrEmpty(FStressSystemCustom))
            FStressSystemCustom = "Custom";
        }
        return FStressSystemCustom;
      }
    }

    /// <summary>
    /// The month getters read public fields. If outside code has stored an empty string, this
    /// getter returns it unchanged, because the fallback runs only when the field is null.
    /// </summary>
    public static string MonthJan {
      get {
        // A null at this check covers both "never loaded" and "cleared by outside code"; either
        // way the value is loaded again from CommonText.
        if(object.ReferenceEquals(null, FMonthJan)) {
          FMonthJan = CommonText.MonthJan;
          if(string.IsNullOrEmpty(FMonthJan))
            FMonthJan = "Jan";
        }
        return FMonthJan;
      }
    }

    public static string MonthFeb {
      get {
        if(object.ReferenceEquals(null, FMonthFeb)) {
          FMonthFeb = CommonText.MonthFeb;
          if(string.IsNullOrEmpty(FMonthFeb))
            FMonthFeb = "Feb";
        }
        return FMonthFeb;
      }
    }

    public static string MonthMar {
      get {
        if(object.ReferenceEquals(null, FMonthMar)) {
          FMonthMar = CommonText.MonthMar;
          if(string.IsNullOrEmpty(FMonthMar))
            FMonthMar = "Mar";
        }
        return FMonthMar;
      }
    }

    public static string MonthApr {
      get {
        if(object.ReferenceEquals(null, FMonthApr)) {
          FMonthApr = CommonText.MonthApr;
          if(string.IsNullOrEmpty(FMonthApr))
            FMonthApr = "Apr";
        }
        return FMonthApr;
      }
    }

    /// <summary>
    /// For May, the full English name and the three-letter abbreviation are the same, so the
    /// fallback is the whole word.
    /// </summary>
    public static string MonthMay {
      get {
        if(object.ReferenceEquals(null, FMonthMay)) {
          FMonthMay = CommonText.MonthMay;
          if(string.IsNullOrEmpty(FMonthMay))
            FMonthMay = "May";
        }
        return FMonthMay;
      }
    }

    public static string MonthJun {
      get {
        if(object.ReferenceEquals(null, FMonthJun)) {
          FMonthJun = CommonText.MonthJun;
          if(string.IsNullOrEmpty(FMonthJun))
            FMonthJun = "Jun";
        }
        return FMonthJun;
      }
    }

    public static string MonthJul {
      get {
        if(object.ReferenceEquals(null, FMonthJul)) {
          FMonthJul = CommonText.MonthJul;
          if(string.IsNullOrEmpty(FMonthJul))
            FMonthJul = "Jul";
        }
        return FMonthJul;
      }
    }

    public static string MonthAug {
      get {
        if(object.ReferenceEquals(null, FMonthAug)) {
          FMonthAug = CommonText.MonthAug;
          if(string.IsNullOrEmpty(FMonthAug))
            FMonthAug = "Aug";
        }
        return FMonthAug;
      }
    }

    public static string MonthSep {
      get {
        if(object.ReferenceEquals(null, FMonthSep)) {
          FMonthSep = CommonText.MonthSep;
          if(string.IsNullOrEmpty(FMonthSep))
            FMonthSep = "Sep";
        }
        return FMonthSep;
      }
    }

    public static string MonthOct {
      get {
        if(object.ReferenceEquals(null, FMonthOct)) {
          FMonthOct = CommonText.MonthOct;
          if(string.IsNullOrEmpty(FMonthOct))
            FMonthOct = "Oct";
        }
        return FMonthOct;
      }
    }

    public static string MonthNov {
      get {
        if(object.ReferenceEquals(null, FMonthNov)) {
          FMonthNov = CommonText.MonthNov;
          if(string.IsNullOrEmpty(FMonthNov))
            FMonthNov = "Nov";
        }
        return FMonthNov;
      }
    }

    /// <summary>
    /// December closes the twelve month abbreviations. Like the other eleven, it caches in its own
    /// public field and falls back to three letters.
    /// </summary>
    public static string MonthDec {
      get {
        if(object.ReferenceEquals(null, FMonthDec)) {
          FMonthDec = CommonText.MonthDec;
          if(string.IsNullOrEmpty(FMonthDec))
            FMonthDec = "Dec";
        }
        return FMonthDec;
      }
    }
    #endregion
  }
}
