/*
 * Collects shared UI constants and small types: six button bit masks, keypad aliases for two of
 * them, enumerations for beeps, fonts, ECG triggers, stress equipment and progress results, and
 * two delegates for handling byte buffers.
 */
namespace TangoUI
{
    /// <summary>
    /// Button masks
    /// </summary>
    internal static class tmdButtons
    {
        public const int cButtonMaskStartStop = 0x02;

        public const int cButtonMaskEnterMenu = 0x01;

        public const int cButtonMaskUp = 0x20;

        public const int cButtonMaskDown = 0x08;

        public const int cButtonMaskStat = 0x10;

        public const int cButtonMaskMode = 0x04;

        /// <summary>
        /// The six masks use distinct bits, so their union is 0x01+0x02+0x04+0x08+0x10+0x20 = 0x3F.
        /// </summary>
        public const int cAllButtons = cButtonMaskStartStop | cButtonMaskEnterMenu | cButtonMaskUp | cButtonMaskDown | cButtonMaskStat | cButtonMaskMode;
    }

    /// <summary>
    /// Keys held while a menu item is selected to reach its hidden parts: yellow (Stat) for the
    /// System Info extras, the log deletion and the service menu question, blue (Mode) to open the
    /// service menu. Holding the other one as well (scroll_on, num_lock) keeps them locked.
    /// </summary>
    internal static class KeypadKey
    {
        public const int yellow = tmdButtons.cButtonMaskStat;

        public const int blue = tmdButtons.cButtonMaskMode;

        /// <summary>
        /// scroll_on has the same value as blue (0x04) and num_lock the same as yellow (0x10). A
        /// mask test therefore cannot tell these names apart; only the context of use can.
        /// </summary>
        public const int scroll_on = tmdButtons.cButtonMaskMode;

        public const int num_lock = tmdButtons.cButtonMaskStat;
    }

    internal enum BeepType
    {
        None = 0,
        ProgramStart,
        ReadingStart,
        ReadingStop,
        ReadingError,
        ButtonPress,
        ReadingAlarm,
        ReadingOutOfRange,
        ReadingAbort,
    }

    /// <summary>
    /// No values are given explicitly, so Start is 0 and default(tmdBeeper) means Start, not None.
    /// </summary>
    public enum tmdBeeper
    {
        Start,

        Finish,

        Both,

        None,
    }

    public enum tmdLanguageType
    {
        useWesternFont = 0,

        useEasternFont = 1,

        useCyrillicFont = 2,
    }

    internal enum EcgTrigger
    {
        None = 0,
        DigitalRising,
        DigitalFalling,
        Analog,
        Internal,
        SerialSync,
    }

    internal enum StressProtocol
    {
        None = 0,
        Biosound,
        Bosch,
        Bosostron,
        Cambridge,
        CambridgeHeart,
        Ergoline,
        FukudaDenshi,
        Marquette,
        NihonKohden,
        Solberel,
        Reynolds,
        Stresslink,
        ElsaFen,
        Standard,
    }

    public enum StressSystem
    {
        None = 0,
        AmedtecEcgPro,
        AT10_60,
        CardioCard,
        CardioDirect,
        CardioPerfect,
        CardioSys,
        Case12_15_16,
        Case8000,
        Centra,
        CH2000,
        CS200,
        Custom,
        Ecg1550_1560,
        Fcp7541_7542,
        Formula,
        GECardioSoft,
        GECase,
        HearTwaveII,
        IQmarkEzStress,
        Mac5000,
        MacVuStress,
        Max1,
        MedilogStress,
        Medset,
        ML3600,
        ML9000,
        Norav,
        Q3000_4000,
        Q4500_5000,
        QrsCard,
        QStress,
        Quest,
        StressVue,
        Sts2100,
        XScribe,
    }

    /// <summary>
    /// Initialize is 0 here, so Loaded is 1, whereas Loaded is 0 in ProgrammingResults. The two
    /// enums therefore cannot be cast to each other value for value.
    /// </summary>
    public enum ProgressResults
    {
        Initialize = 0,
        Loaded,
        Skipped,
        Cancelled,
        Error,
        Done,
    }

    /// <summary>
    /// Both arguments are ref, so a handler may substitute a new array and change the count.
    /// ProcessBytesDelegate receives them by value and can only read or alter the existing array.
    /// </summary>
    internal delegate void TransformBytesDelegate(ref uint aCount, ref byte[] aBytes);

    internal delegate void ProcessBytesDelegate(uint aCount, byte[] aBytes);
}
