/*
 * Supplies the title and message text for each BP error notification. Each property reads its text
 * from BpErrorCodes on first access and caches it in a static field; when that source gives null
 * or an empty string, a built-in default is stored instead. Because the cached field is then
 * non-null, each property consults the source at most once per process, so later changes in
 * BpErrorCodes are not seen. Titles and messages come in pairs, and two of the messages are format
 * strings with a {0} placeholder.
 */
namespace TangoUI
{
    /// <summary>
    /// All .NET strings used by Tango's screen notifications for BP errors.
    /// </summary>
    internal class tmdBpErrorNotificationText
    {
        #region Properties
        /// <summary>
        /// Cache for CheckMicCuffTitle. Null means not yet loaded; any other value, including an
        /// empty string, is final.
        /// </summary>
        static string FCheckMicCuffTitle;
        public static string CheckMicCuffTitle
        {
            get
            {
                // Loading is gated on null, not on emptiness, so once a value or fallback is
                // stored this block never runs again for this property.
                if (null == FCheckMicCuffTitle)
                {
                    FCheckMicCuffTitle = BpErrorCodes.CheckMicCuffTitle;
                    // Null and zero-length source values both count as missing. A whitespace-only
                    // value is kept and shown as is.
                    if ((null == FCheckMicCuffTitle) || (0 == FCheckMicCuffTitle.Length))
                        FCheckMicCuffTitle = "Check\nMicrophone";
                }
                return FCheckMicCuffTitle;
            }
        }

        static string FCheckMicCuffMessage;
        public static string CheckMicCuffMessage
        {
            get
            {
                // Same load-once pattern as the title. The default message is split over three
                // lines by newline characters.
                if (null == FCheckMicCuffMessage)
                {
                    FCheckMicCuffMessage = BpErrorCodes.CheckMicCuffMessage;
                    if ((null == FCheckMicCuffMessage) || (0 == FCheckMicCuffMessage.Length))
                        FCheckMicCuffMessage = "Check microphone\nposition and\ncable connection.";
                }
                return FCheckMicCuffMessage;
            }
        }

        /// <summary>
        /// Every later property repeats this pattern: a private static cache field, a getter that
        /// fills it once from the same-named BpErrorCodes member, and a literal fallback.
        /// </summary>
        static string FExcessiveArmMovementTitle;
        public static string ExcessiveArmMovementTitle
        {
            get
            {
                if (null == FExcessiveArmMovementTitle)
                {
                    FExcessiveArmMovementTitle = BpErrorCodes.ExcessiveArmMovementTitle;
                    // This fallback title is four lines long, longer than most other titles here,
                    // so the display area must fit it.
                    if ((null == FExcessiveArmMovementTitle) || (0 == FExcessiveArmMovementTitle.Length))
                        FExcessiveArmMovementTitle = "Excessive Arm\nMovement or\nExcessive Microphone\nNoise";
                }
                return FExcessiveArmMovementTitle;
            }
        }

        static string FExcessiveArmMovementMessage;
        public static string ExcessiveArmMovementMessage
        {
            get
            {
                if (null == FExcessiveArmMovementMessage)
                {
                    FExcessiveArmMovementMessage = BpErrorCodes.ExcessiveArmMovementMessage;
                    // The fallback is string.Empty, so a notification can show this title with no
                    // message text. The empty value is cached and BpErrorCodes is not asked again.
                    if ((null == FExcessiveArmMovementMessage) || (0 == FExcessiveArmMovementMessage.Length))
                        FExcessiveArmMovementMessage = string.Empty;
                }
                return FExcessiveArmMovementMessage;
            }
        }

        static string FMeasurementOutOfRangeTitle;
        public static string MeasurementOutOfRangeTitle
        {
            get
            {
                if (null == FMeasurementOutOfRangeTitle)
                {
                    FMeasurementOutOfRangeTitle = BpErrorCodes.MeasurementOutOfRangeTitle;
                    // The fallback title breaks its three words onto separate lines.
                    if ((null == FMeasurementOutOfRangeTitle) || (0 == FMeasurementOutOfRangeTitle.Length))
                        FMeasurementOutOfRangeTitle = "Measurement\nOut Of\nRange";
                }
                return FMeasurementOutOfRangeTitle;
            }
        }

        static string FMeasurementOutOfRangeMessage;
        public static string MeasurementOutOfRangeMessage
        {
            get
            {
                if (null == FMeasurementOutOfRangeMessage)
                {
                    FMeasurementOutOfRangeMessage = BpErrorCodes.MeasurementOutOfRangeMessage;
                    // Empty fallback, as with ExcessiveArmMovementMessage: if the source gives
                    // nothing, this notification carries only its title.
                    if ((null == FMeasurementOutOfRangeMessage) || (0 == FMeasurementOutOfRangeMessage.Length))
                        FMeasurementOutOfRangeMessage = string.Empty;
                }
                return FMeasurementOutOfRangeMessage;
            }
        }

        static string FExceededMeasurementTimeTitle;
        public static string ExceededMeasurementTimeTitle
        {
            get
            {
                if (null == FExceededMeasurementTimeTitle)
                {
                    FExceededMeasurementTimeTitle = BpErrorCodes.ExceededMeasurementTimeTitle;
                    if ((null == FExceededMeasurementTimeTitle) || (0 == FExceededMeasurementTimeTitle.Length))
                        FExceededMeasurementTimeTitle = "Exceeded\nMeasurement\nTime Limit";
                }
                return FExceededMeasurementTimeTitle;
            }
        }

        static string FExceededMeasurementTimeMessage;
        public static string ExceededMeasurementTimeMessage
        {
            get
            {
                if (null == FExceededMeasurementTimeMessage)
                {
                    FExceededMeasurementTimeMessage = BpErrorCodes.ExceededMeasurementTimeMessage;
                    // The fallback message spans three lines and tells the user about air hose
                    // connections and cuff tightness.
                    if ((null == FExceededMeasurementTimeMessage) || (0 == FExceededMeasurementTimeMessage.Length))
                        FExceededMeasurementTimeMessage = "Check air hose connections\nand make certain the cuff is\ntight.";
                }
                return FExceededMeasurementTimeMessage;
            }
        }

        static string FNoEcgDetectedTitle;
        public static string NoEcgDetectedTitle
        {
            get
            {
                if (null == FNoEcgDetectedTitle)
                {
                    // The source value is read once and kept even if it later changes in
                    // BpErrorCodes.
                    FNoEcgDetectedTitle= BpErrorCodes.NoEcgDetectedTitle;
                    // This fallback separates its two words with a carriage return character
                    // rather than the newline used by most other defaults here.
                    if ((null == FNoEcgDetectedTitle) || (0 == FNoEcgDetectedTitle.Length))
                        FNoEcgDetectedTitle = "No ECG\rDetected";
                }
                return FNoEcgDetectedTitle;
            }
        }

        static string FNoEcgDetectedMessage;
        public static string NoEcgDetectedMessage
        {
            get
            {
                if (null == FNoEcgDetectedMessage)
                {
                    FNoEcgDetectedMessage = BpErrorCodes.NoEcgDetectedMessage;
                    // The fallback mixes a carriage return after the first sentence with a newline
                    // before the last line.
                    if ((null == FNoEcgDetectedMessage) || (0 == FNoEcgDetectedMessage.Length))
                        FNoEcgDetectedMessage = "Not receiving ECG signal.\rCheck leads and cables for\ngood connections.";
                }
                return FNoEcgDetectedMessage;
            }
        }

        static string FCheckEcgTitle;
        public static string CheckEcgTitle
        {
            get
            {
                if (null == FCheckEcgTitle)
                {
                    FCheckEcgTitle = BpErrorCodes.CheckEcgTitle;
                    // The fallback title is a single line with no break characters.
                    if ((null == FCheckEcgTitle) || (0 == FCheckEcgTitle.Length))
                        FCheckEcgTitle = "Check ECG";
                }
                return FCheckEcgTitle;
            }
        }

        static string FCheckEcgMessage;
        public static string CheckEcgMessage
        {
            get
            {
                if (null == FCheckEcgMessage)
                {
                    FCheckEcgMessage = BpErrorCodes.CheckEcgMessage;
                    // Empty fallback, so the Check ECG notification may carry no message.
                    if ((null == FCheckEcgMessage) || (0 == FCheckEcgMessage.Length))
                        FCheckEcgMessage = string.Empty;
                }
                return FCheckEcgMessage;
            }
        }

        static string FInflationTooLowTitle;
        public static string InflationTooLowTitle
        {
            get
            {
                if (null == FInflationTooLowTitle)
                {
                    FInflationTooLowTitle = BpErrorCodes.InflationTooLowTitle;
                    if ((null == FInflationTooLowTitle) || (0 == FInflationTooLowTitle.Length))
                        FInflationTooLowTitle = "Inflation\nToo Low";
                }
                return FInflationTooLowTitle;
            }
        }

        static string FInflationTooLowMessage;
        public static string InflationTooLowMessage
        {
            get
            {
                if (null == FInflationTooLowMessage)
                {
                    FInflationTooLowMessage = BpErrorCodes.InflationTooLowMessage;
                    // The fallback message refers the user to the Max Inflate setting.
                    if ((null == FInflationTooLowMessage) || (0 == FInflationTooLowMessage.Length))
                        FInflationTooLowMessage = "Check Max Inflate\nsetting.";
                }
                return FInflationTooLowMessage;
            }
        }

        static string FCheckMicEcgTitle;
        public static string CheckMicEcgTitle
        {
            get
            {
                if (null == FCheckMicEcgTitle)
                {
                    FCheckMicEcgTitle = BpErrorCodes.CheckMicEcgTitle;
                    // The slash in the fallback is plain text and joins the two component names on
                    // one line.
                    if ((null == FCheckMicEcgTitle) || (0 == FCheckMicEcgTitle.Length))
                        FCheckMicEcgTitle = "Check\nECG/MIC";
                }
                return FCheckMicEcgTitle;
            }
        }

        static string FCheckMicEcgMessage;
        public static string CheckMicEcgMessage
        {
            get
            {
                if (null == FCheckMicEcgMessage)
                {
                    FCheckMicEcgMessage = BpErrorCodes.CheckMicEcgMessage;
                    if ((null == FCheckMicEcgMessage) || (0 == FCheckMicEcgMessage.Length))
                        FCheckMicEcgMessage = "Check that ECG and\nmicrophone connections\nare secure.";
                }
                return FCheckMicEcgMessage;
            }
        }

        static string FMeasurementDelayedTitle;
        public static string MeasurementDelayedTitle
        {
            get
            {
                if (null == FMeasurementDelayedTitle)
                {
                    FMeasurementDelayedTitle = BpErrorCodes.MeasurementDelayedTitle;
                    if ((null == FMeasurementDelayedTitle) || (0 == FMeasurementDelayedTitle.Length))
                        FMeasurementDelayedTitle = "Measurement\nDelayed";
                }
                return FMeasurementDelayedTitle;
            }
        }

        static string FMeasurementDelayedMessage;
        public static string MeasurementDelayedMessage
        {
            get
            {
                if (null == FMeasurementDelayedMessage)
                {
                    FMeasurementDelayedMessage = BpErrorCodes.MeasurementDelayedMessage;
                    // The fallback message spans three lines and keeps two spaces after the first
                    // full stop.
                    if ((null == FMeasurementDelayedMessage) || (0 == FMeasurementDelayedMessage.Length))
                        FMeasurementDelayedMessage = "This measurement has been\ndelayed.  Next reading will\noccur as scheduled.";
                }
                return FMeasurementDelayedMessage;
            }
        }

        static string FDurationVoilationTitle;
        /// <summary>
        /// The property, its cache field, the BpErrorCodes member it reads and the fallback text
        /// all use this same spelling. Renaming one means updating the matching references.
        /// </summary>
        public static string DurationVoilationTitle
        {
            get
            {
                if (null == FDurationVoilationTitle)
                {
                    FDurationVoilationTitle = BpErrorCodes.DurationVoilationTitle;
                    if ((null == FDurationVoilationTitle) || (0 == FDurationVoilationTitle.Length))
                        FDurationVoilationTitle = "Duration\rVoilation";
                }
                return FDurationVoilationTitle;
            }
        }

        static string FDurationVoilationMessage;
        public static string DurationVoilationMessage
        {
            get
            {
                if (null == FDurationVoilationMessage)
                {
                    FDurationVoilationMessage = BpErrorCodes.DurationVoilationMessage;
                    // Both lines of this fallback are split by a carriage return rather than a
                    // newline.
                    if ((null == FDurationVoilationMessage) || (0 == FDurationVoilationMessage.Length))
                        FDurationVoilationMessage = "Exceeded short term\rmode limit.";
                }
                return FDurationVoilationMessage;
            }
        }

        static string FBlockedHoseTitle;
        public static string BlockedHoseTitle
        {
            get
            {
                if (null == FBlockedHoseTitle)
                {
                    FBlockedHoseTitle= BpErrorCodes.BlockedHoseTitle;
                    // The fallback title is one line.
                    if ((null == FBlockedHoseTitle) || (0 == FBlockedHoseTitle.Length))
                        FBlockedHoseTitle = "Blocked Hose";
                }
                return FBlockedHoseTitle;
            }
        }

        static string FBlockedHoseMessage;
        public static string BlockedHoseMessage
        {
            get
            {
                if (null == FBlockedHoseMessage)
                {
                    FBlockedHoseMessage = BpErrorCodes.BlockedHoseMessage;
                    if ((null == FBlockedHoseMessage) || (0 == FBlockedHoseMessage.Length))
                        FBlockedHoseMessage = "Make sure there are no\nsharp bends or pinches\nin the patient hose.";
                }
                return FBlockedHoseMessage;
            }
        }

        static string FUserAbortTitle;
        public static string UserAbortTitle
        {
            get
            {
                if (null == FUserAbortTitle)
                {
                    FUserAbortTitle = BpErrorCodes.UserAbortTitle;
                    if ((null == FUserAbortTitle) || (0 == FUserAbortTitle.Length))
                        FUserAbortTitle = "Abort";
                }
                return FUserAbortTitle;
            }
        }

        static string FUserAbortMessage;
        public static string UserAbortMessage
        {
            get
            {
                if (null == FUserAbortMessage)
                {
                    FUserAbortMessage = BpErrorCodes.UserAbortMessage;
                    // Empty fallback: a user abort can show its title alone.
                    if ((null == FUserAbortMessage) || (0 == FUserAbortMessage.Length))
                        FUserAbortMessage = string.Empty;
                }
                return FUserAbortMessage;
            }
        }

        static string FAirLeakTitle;
        public static string AirLeakTitle
        {
            get
            {
                if (null == FAirLeakTitle)
                {
                    FAirLeakTitle = BpErrorCodes.AirLeakTitle;
                    if ((null == FAirLeakTitle) || (0 == FAirLeakTitle.Length))
                        FAirLeakTitle = "Air Leak";
                }
                return FAirLeakTitle;
            }
        }

        static string FAirLeakMessage;
        public static string AirLeakMessage
        {
            get
            {
                if (null == FAirLeakMessage)
                {
                    FAirLeakMessage = BpErrorCodes.AirLeakMessage;
                    // The fallback text names the device model literally. A source string from
                    // BpErrorCodes replaces it entirely when non-empty.
                    if ((null == FAirLeakMessage) || (0 == FAirLeakMessage.Length))
                        FAirLeakMessage = "Check cable connections at\ncuff and Tango M2.";
                }
                return FAirLeakMessage;
            }
        }

        static string FSafetyTimeoutTitle;
        public static string SafetyTimeoutTitle
        {
            get
            {
                if (null == FSafetyTimeoutTitle)
                {
                    FSafetyTimeoutTitle= BpErrorCodes.SafetyTimeoutTitle;
                    if ((null == FSafetyTimeoutTitle) || (0 == FSafetyTimeoutTitle.Length))
                        FSafetyTimeoutTitle = "Safety\nTimeout";
                }
                return FSafetyTimeoutTitle;
            }
        }

        static string FSafetyTimeoutMessage;
        public static string SafetyTimeoutMessage
        {
            get
            {
                if (null == FSafetyTimeoutMessage)
                {
                    FSafetyTimeoutMessage = BpErrorCodes.SafetyTimeoutMessage;
                    // The 180-second figure exists only in this text; nothing in this class
                    // measures or enforces it.
                    if ((null == FSafetyTimeoutMessage) || (0 == FSafetyTimeoutMessage.Length))
                        FSafetyTimeoutMessage = "More than 180 seconds\nabove pressure detect.";
                }
                return FSafetyTimeoutMessage;
            }
        }

        static string FCuffOverpressureTitle;
        public static string CuffOverpressureTitle
        {
            get
            {
                if (null == FCuffOverpressureTitle)
                {
                    FCuffOverpressureTitle = BpErrorCodes.CuffOverpressureTitle;
                    if ((null == FCuffOverpressureTitle) || (0 == FCuffOverpressureTitle.Length))
                        FCuffOverpressureTitle = "Cuff\nOverpressure";
                }
                return FCuffOverpressureTitle;
            }
        }

        static string FCuffOverpressureMessage;
        public static string CuffOverpressureMessage
        {
            get
            {
                if (null == FCuffOverpressureMessage)
                {
                    FCuffOverpressureMessage = BpErrorCodes.CuffOverpressureMessage;
                    // The fallback message combines a cable check with an instruction to the
                    // patient across three lines.
                    if ((null == FCuffOverpressureMessage) || (0 == FCuffOverpressureMessage.Length))
                        FCuffOverpressureMessage = "Check patient cables for\nkinks. Drop arm to\nside and relax.";
                }
                return FCuffOverpressureMessage;
            }
        }

        static string FRepeatBPTitle;
        public static string RepeatBPTitle
        {
            get
            {
                if (null == FRepeatBPTitle)
                {
                    FRepeatBPTitle = BpErrorCodes.RepeatBPTitle;
                    if ((null == FRepeatBPTitle) || (0 == FRepeatBPTitle.Length))
                        FRepeatBPTitle = "Repeat BP";
                }
                return FRepeatBPTitle;
            }
        }

        static string FRepeatBPMessage;
        public static string RepeatBPMessage
        {
            get
            {
                if (null == FRepeatBPMessage)
                {
                    FRepeatBPMessage = BpErrorCodes.RepeatBPMessage;
                    // The fallback message spans two lines.
                    if ((null == FRepeatBPMessage) || (0 == FRepeatBPMessage.Length))
                        FRepeatBPMessage = "Drop arm to side and\nrepeat BP.";
                }
                return FRepeatBPMessage;
            }
        }

        static string FServiceRequiredTitle;
        public static string ServiceRequiredTitle
        {
            get
            {
                if (null == FServiceRequiredTitle)
                {
                    FServiceRequiredTitle = BpErrorCodes.ServiceRequiredTitle;
                    // Paired with ServiceRequiredMessageFormat, which is a format string and not
                    // finished text.
                    if ((null == FServiceRequiredTitle) || (0 == FServiceRequiredTitle.Length))
                        FServiceRequiredTitle = "Service\nRequired";
                }
                return FServiceRequiredTitle;
            }
        }

        static string FServiceRequiredMessageFormat;
        /// <summary>
        /// The text carries a {0} placeholder for a reference value. A caller formatting it must
        /// pass at least one argument, and a replacement string from BpErrorCodes must keep {0} and
        /// escape any other braces, or string.Format throws a FormatException.
        /// </summary>
        public static string ServiceRequiredMessageFormat
        {
            get
            {
                if (null == FServiceRequiredMessageFormat)
                {
                    FServiceRequiredMessageFormat = BpErrorCodes.ServiceRequiredMessageFormat;
                    // The fallback ends with the {0} placeholder on its own line, after the
                    // contact lines.
                    if ((null == FServiceRequiredMessageFormat) || (0 == FServiceRequiredMessageFormat.Length))
                        FServiceRequiredMessageFormat = "Please call ElsaFen:\nU.S.: 1.800.555.0100\nAPAC: +852.5550.0100\nRef#: {0}";
                }
                return FServiceRequiredMessageFormat;
            }
        }

        static string FUnknownTitle;
        public static string UnknownTitle
        {
            get
            {
                if (null == FUnknownTitle)
                {
                    FUnknownTitle = BpErrorCodes.UnknownTitle;
                    // The fallback title spans two lines.
                    if ((null == FUnknownTitle) || (0 == FUnknownTitle.Length))
                        FUnknownTitle = "Error Taking\nBP";
                }
                return FUnknownTitle;
            }
        }

        static string FUnknownMessageFormat;
        /// <summary>
        /// A format string like ServiceRequiredMessageFormat. Formatting the fallback with 42 gives
        /// "Unknown BP error: 42".
        /// </summary>
        public static string UnknownMessageFormat
        {
            get
            {
                if (null == FUnknownMessageFormat)
                {
                    FUnknownMessageFormat = BpErrorCodes.UnknownMessageFormat;
                    if ((null == FUnknownMessageFormat) || (0 == FUnknownMessageFormat.Length))
                        FUnknownMessageFormat = "Unknown BP error: {0}";
                }
                return FUnknownMessageFormat;
            }
        }

        /// <summary>
        /// The Osc-prefixed properties read their own BpErrorCodes members and have fallbacks that
        /// differ from the non-prefixed ones, so each pair can be changed on its own.
        /// </summary>
        static string FOscCheckMicCuffTitle;
        public static string OscCheckMicCuffTitle
        {
            get
            {
                if (null == FOscCheckMicCuffTitle)
                {
                    FOscCheckMicCuffTitle = BpErrorCodes.OscCheckMicCuffTitle;
                    if ((null == FOscCheckMicCuffTitle) || (0 == FOscCheckMicCuffTitle.Length))
                        FOscCheckMicCuffTitle = "Check Cuff";
                }
                return FOscCheckMicCuffTitle;
            }
        }

        static string FOscCheckMicCuffMessage;
        public static string OscCheckMicCuffMessage
        {
            get
            {
                if (null == FOscCheckMicCuffMessage)
                {
                    FOscCheckMicCuffMessage = BpErrorCodes.OscCheckMicCuffMessage;
                    // The fallback message spans two lines.
                    if ((null == FOscCheckMicCuffMessage) || (0 == FOscCheckMicCuffMessage.Length))
                        FOscCheckMicCuffMessage = "Check the cuff for correct\nsize and placement.";
                }
                return FOscCheckMicCuffMessage;
            }
        }

        static string FOscExcessiveArmMovementTitle;
        public static string OscExcessiveArmMovementTitle
        {
            get
            {
                if (null == FOscExcessiveArmMovementTitle)
                {
                    FOscExcessiveArmMovementTitle = BpErrorCodes.OscExcessiveArmMovementTitle;
                    // The fallback title is shorter than ExcessiveArmMovementTitle's and has no
                    // mention of microphone noise.
                    if ((null == FOscExcessiveArmMovementTitle) || (0 == FOscExcessiveArmMovementTitle.Length))
                        FOscExcessiveArmMovementTitle = "Excessive Arm\nMovement";
                }
                return FOscExcessiveArmMovementTitle;
            }
        }

        static string FOscExcessiveArmMovementMessage;
        public static string OscExcessiveArmMovementMessage
        {
            get
            {
                if (null == FOscExcessiveArmMovementMessage)
                {
                    FOscExcessiveArmMovementMessage = BpErrorCodes.OscExcessiveArmMovementMessage;
                    // The doubled backslashes store a literal backslash followed by c around the
                    // mode name. They are not C# escape sequences and reach the display unchanged.
                    if ((null == FOscExcessiveArmMovementMessage) || (0 == FOscExcessiveArmMovementMessage.Length))
                        FOscExcessiveArmMovementMessage = "If patient is exercising,\npress DKA/OSC button to\nenter \\cDKA EXERCISE Mode\\c.";
                }
                return FOscExcessiveArmMovementMessage;
            }
        }
        #endregion Properties
    }
}
