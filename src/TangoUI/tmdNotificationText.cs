/*
 * Supplies the title and message texts for the unit's prompts and error notices, reading each from
 * CommonText once and caching it in a static field. Each getter checks its field against null by
 * reference, so CommonText is read only on the first call. After that the field holds a non-null
 * string, and later calls return it unchanged. Most getters swap a null or empty result for a
 * built-in English default. NewPatientPromptMessage and AbortBpMessage replace only null, and they
 * replace it with an empty string. The two Format properties return composite format strings with
 * a {0} placeholder rather than finished text.
 */
using ElsaFen;

namespace TangoUI
{
		/// <summary>
		/// Summary description for tmdNotificationText
		/// </summary>
		internal class tmdNotificationText
		{
				#region Private Fields
				// ==========================================================

				private static string FOscModePromptTitle = null;
				/// <summary>
				/// A null field means its text has not been read yet; the matching getter below
				/// fills it on first access and never sets it back to null.
				/// </summary>
				private static string FOscModePromptMessage = null;
				private static string FTransparentModePromptTitle = null;
				private static string FTransparentModePromptMessage = null;
				private static string FNewPatientPromptTitle = null;
				private static string FNewPatientPromptMessage = null;
				private static string FTransparentModeResetMessage = null;
				private static string FBpInProgressTitle = null;
				private static string FBpInProgressMessage = null;
				private static string FAbortBpTitle = null;
				private static string FAbortBpMessage = null;
				private static string FFactoryDefaultsTitle = null;
				private static string FFactoryDefaultsMessage = null;

				/// <summary>
				/// Texts for error notices; the fields ending in Format hold format strings that
				/// still need an argument.
				/// </summary>
				private static string FHardwareInitializationErrorTitle = null;
				private static string FHardwareInitializationErrorMessageFormat = null;
				private static string FSystemErrorTitle = null;
				private static string FInternalCommErrorTitle = null;
				private static string FInternalCommErrorMessageFormat = null;
				#endregion
				/// <summary>
				/// The first call takes CommonText's value, and a null or empty result becomes the
				/// default "OSC Mode". Either way the field is non-null afterwards, so the lookup
				/// is not repeated.
				/// </summary>
				public static string OscModePromptTitle
				{
						get
						{
								if (object.ReferenceEquals(null, FOscModePromptTitle))
								{
										FOscModePromptTitle = CommonText.OscModePromptTitle;
										if (string.IsNullOrEmpty(FOscModePromptTitle)) { FOscModePromptTitle = "OSC Mode"; }
								}
								return FOscModePromptTitle;
						}
				}
				public static string OscModePromptMessage
				{
						get
						{
								if (object.ReferenceEquals(null, FOscModePromptMessage))
								{
										FOscModePromptMessage = CommonText.OscModePromptMessage;
										// This default breaks its lines with carriage returns
										// (\r), while the other defaults in this class use \n. The
										// \\c pairs stay in the text exactly as written.
										if (string.IsNullOrEmpty(FOscModePromptMessage)) { FOscModePromptMessage = "You have chosen \\cOSC NON-EXERCISE mode\\c.\rPatient must remain still during BP\rmeasurments.\r\rContinue in OSC Mode?"; }
								}
								return FOscModePromptMessage;
						}
				}
				public static string TransparentModePromptTitle
				{
						get
						{
								if (object.ReferenceEquals(null, FTransparentModePromptTitle))
								{
										FTransparentModePromptTitle = CommonText.TransparentModePromptTitle;
										// The default title is split over two lines by \n.
										if (string.IsNullOrEmpty(FTransparentModePromptTitle)) { FTransparentModePromptTitle = "Transparent\nMode"; }
								}
								return FTransparentModePromptTitle;
						}
				}
				public static string TransparentModePromptMessage
				{
						get
						{
								if (object.ReferenceEquals(null, FTransparentModePromptMessage))
								{
										FTransparentModePromptMessage = CommonText.TransparentModePromptMessage;
										if (string.IsNullOrEmpty(FTransparentModePromptMessage)) { FTransparentModePromptMessage = "Enter transparent mode?"; }
								}
								return FTransparentModePromptMessage;
						}
				}
				public static string NewPatientPromptTitle
				{
						get
						{
								if (object.ReferenceEquals(null, FNewPatientPromptTitle))
								{
										FNewPatientPromptTitle = CommonText.NewPatientPromptTitle;
										if (string.IsNullOrEmpty(FNewPatientPromptTitle)) { FNewPatientPromptTitle = "New Patient?"; }
								}
								return FNewPatientPromptTitle;
						}
				}
				public static string NewPatientPromptMessage
				{
						get
						{
								if (object.ReferenceEquals(null, FNewPatientPromptMessage))
								{
										// Unlike most getters, this one replaces only null, so an
										// empty string from CommonText is kept and cached. The
										// fallback is string.Empty rather than a default text.
										FNewPatientPromptMessage = CommonText.NewPatientPromptMessage;

										if (object.ReferenceEquals(null, FNewPatientPromptMessage)) { FNewPatientPromptMessage = string.Empty; }
								}
								return FNewPatientPromptMessage;
						}
				}
				public static string TransparentModeResetMessage
				{
						get
						{
								if (object.ReferenceEquals(null, FTransparentModeResetMessage))
								{
										FTransparentModeResetMessage = CommonText.TransparentModeResetMessage;
										// An empty CommonText value is treated the same as a
										// missing one here and replaced by the default.
										if (string.IsNullOrEmpty(FTransparentModeResetMessage)) { FTransparentModeResetMessage = "Reset unit to exit."; }
								}
								return FTransparentModeResetMessage;
						}
				}
				public static string BpInProgressTitle 
				{
						get
						{
								if (object.ReferenceEquals(null, FBpInProgressTitle))
								{
										FBpInProgressTitle = CommonText.BpInProgressTitle;
										if (string.IsNullOrEmpty(FBpInProgressTitle)) { FBpInProgressTitle = "Relax arm"; }
								}
								return FBpInProgressTitle;
						}
				}
				public static string BpInProgressMessage 
				{
						get
						{
								if (object.ReferenceEquals(null, FBpInProgressMessage))
								{
										FBpInProgressMessage = CommonText.BpInProgressMessage;
										if (string.IsNullOrEmpty(FBpInProgressMessage)) { FBpInProgressMessage = "BP in progress"; }
								}
								return FBpInProgressMessage;
						}
				}
				public static string AbortBpTitle 
				{
						get
						{
								if (object.ReferenceEquals(null, FAbortBpTitle))
								{
										FAbortBpTitle = CommonText.AbortBpTitle;
										// Title-only default; the matching message has no text
										// default of its own.
										if (string.IsNullOrEmpty(FAbortBpTitle)) { FAbortBpTitle = "ABORT"; }
								}
								return FAbortBpTitle;
						}
				}
				public static string AbortBpMessage 
				{
						get
						{
								if (object.ReferenceEquals(null, FAbortBpMessage))
								{
										FAbortBpMessage = CommonText.AbortBpMessage;
										// As with NewPatientPromptMessage, a missing message
										// becomes string.Empty, so callers get an empty string
										// rather than null.
										if (object.ReferenceEquals(null, FAbortBpMessage)) { FAbortBpMessage = string.Empty; }
								}
								return FAbortBpMessage;
						}
				}
				public static string FactoryDefaultsTitle
				{
						get
						{
								if (object.ReferenceEquals(null, FFactoryDefaultsTitle))
								{
										FFactoryDefaultsTitle = CommonText.FactoryDefaultsTitle;
										// The default title is split over two lines by \n, like
										// the other two-word titles here.
										if (string.IsNullOrEmpty(FFactoryDefaultsTitle)) { FFactoryDefaultsTitle = "Factory\nDefaults"; }
								}
								return FFactoryDefaultsTitle;
						}
				}
				public static string FactoryDefaultsMessage
				{
						get
						{
								if (object.ReferenceEquals(null, FFactoryDefaultsMessage))
								{
										FFactoryDefaultsMessage = CommonText.FactoryDefaultsMessage;
										if (string.IsNullOrEmpty(FFactoryDefaultsMessage)) { FFactoryDefaultsMessage = "Setting reset to factory\ndefaults."; }
								}
								return FFactoryDefaultsMessage;
						}
				}
				public static string HardwareInitializationErrorTitle 
				{
						get
						{
								if (object.ReferenceEquals(null, FHardwareInitializationErrorTitle))
								{
										FHardwareInitializationErrorTitle = CommonText.HardwareInitializationErrorTitle;
										// The default title is two lines joined by \n.
										if (string.IsNullOrEmpty(FHardwareInitializationErrorTitle)) { FHardwareInitializationErrorTitle = "Cycle unit\npower"; }
								}
								return FHardwareInitializationErrorTitle;
						}
				}
				public static string HardwareInitializationErrorMessageFormat 
				{
						get
						{
								if (object.ReferenceEquals(null, FHardwareInitializationErrorMessageFormat))
								{
										FHardwareInitializationErrorMessageFormat = CommonText.HardwareInitializationErrorMessageFormat;
										// The default ends with a {0:X2} placeholder, which
										// string.Format renders as uppercase hexadecimal with at
										// least two digits. For example, an argument of 10 gives
										// "[0A]" and 255 gives "[FF]".
										if (string.IsNullOrEmpty(FHardwareInitializationErrorMessageFormat)) { FHardwareInitializationErrorMessageFormat = "There was a problem\ninitilizing the hardware.\nIf problem persists, contact\nElsaFen - [{0:X2}]"; }
								}
								return FHardwareInitializationErrorMessageFormat;
						}
				}
				public static string SystemErrorTitle
				{
						get
						{
								if (object.ReferenceEquals(null, FSystemErrorTitle))
								{
										FSystemErrorTitle = CommonText.SystemErrorTitle;
										// This class has no matching message property for the
										// system error, only this title.
										if (string.IsNullOrEmpty(FSystemErrorTitle)) { FSystemErrorTitle = "System error"; }
								}
								return FSystemErrorTitle;
						}
				}
				public static string InternalCommErrorTitle
				{
						get
						{
								if (object.ReferenceEquals(null, FInternalCommErrorTitle))
								{
										FInternalCommErrorTitle = CommonText.InternalCommErrorTitle;
										// The default title is split over two lines by \n.
										if (string.IsNullOrEmpty(FInternalCommErrorTitle)) { FInternalCommErrorTitle = "Internal\nComm Error"; }
								}
								return FInternalCommErrorTitle;
						}
				}
				public static string InternalCommErrorMessageFormat 
				{
						get
						{
								if (object.ReferenceEquals(null, FInternalCommErrorMessageFormat))
								{
										FInternalCommErrorMessageFormat = CommonText.InternalCommErrorMessageFormat;
										// The {0} placeholder takes its argument with default
										// formatting, so 42 produces "[Ref#42]" on the last of the
										// three lines.
										if (string.IsNullOrEmpty(FInternalCommErrorMessageFormat)) { FInternalCommErrorMessageFormat = "If this persists, contact\ntechnical support.\n[Ref#{0}]"; }
								}
								return FInternalCommErrorMessageFormat;
						}
				}


		}
}
