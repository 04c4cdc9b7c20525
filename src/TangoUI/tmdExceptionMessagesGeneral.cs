/*
 * Supplies the general exception message texts, each loaded once and then cached. Every property
 * reads its public static backing field; if the field is still null it fills it from the matching
 * ExceptionMessagesGeneral member, or from a built-in literal when that member gives null or empty
 * text. After the first read the field is non-null, so later reads return the cached string
 * without going back to the source. Properties whose names end in Format return composite format
 * strings with numbered placeholders, meant to be passed to string.Format.
 */
namespace TangoUI
{
  /// <summary>
  /// Holds no instance state: the static fields are the whole cache, shared by every caller in the
  /// process.
  /// </summary>
  class tmdExceptionMessagesGeneral
  {
    /// <summary>
    /// Backing caches for the properties below. They are public, so other code can assign them
    /// directly; setting one to null makes the next property read load it again.
    /// </summary>
    public static string FCannotOpenUpdateInfo;
    public static string FCommunicationBufferOverflow;
    public static string FCorrectVariantNotFoundFormat;
    public static string FCouldNotChangeSystemTime;
    public static string FDeflateRateOorFormat;
    public static string FDisplayReadingErrorCalledWithNoError;
    public static string FInitialPressureOutOfRangeFormat;
    public static string FInvalidStringToSpecifyARectangle;
    public static string FInvalidUpdateFileSizeFormat;
    public static string FMaxPressureOutOfRangeFormat;
    public static string FMissingUpdateFileFormat;
    public static string FNewerVersionNotFoundFormat;
    public static string FProblemLoadingConfigurationFormat;
    public static string FProblemSavingConfigurationFormat;
    public static string FUnknownError;
    public static string FUpdateInfoNotAvailable;
    public static string FUserCreatedException;


    public static string CannotOpenUpdateInfo
    {
      get
      {
        // Only null counts as "not loaded yet". If the field was assigned an empty string from
        // outside, it is returned as is and the fallback below is not applied.
        if (object.ReferenceEquals(null, FCannotOpenUpdateInfo))
        {
          // This source is read once per field, the first time the property is read after the
          // field is null.
          FCannotOpenUpdateInfo = ExceptionMessagesGeneral.CannotOpenUpdateInfo;
          // An empty result is treated like a missing one, so the property never hands back an
          // empty message after its own load.
          if (string.IsNullOrEmpty(FCannotOpenUpdateInfo))
          {
            FCannotOpenUpdateInfo = "Cannot open update info";
          }
        }
        // Always non-null here, because the fallback replaces both null and empty.
        return FCannotOpenUpdateInfo;
      }
    }

    public static string CommunicationBufferOverflow
    {
      get
      {
        if (object.ReferenceEquals(null, FCommunicationBufferOverflow))
        {
          FCommunicationBufferOverflow = ExceptionMessagesGeneral.CommunicationBufferOverflow;
          if (string.IsNullOrEmpty(FCommunicationBufferOverflow))
          {
            FCommunicationBufferOverflow = "Communication buffer overflow";
          }
        }
        return FCommunicationBufferOverflow;
      }
    }

    public static string CorrectVariantNotFoundFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FCorrectVariantNotFoundFormat))
        {
          // Loaded and cached in the same way as the other messages, including the fallback on
          // null or empty.
          FCorrectVariantNotFoundFormat = ExceptionMessagesGeneral.CorrectVariantNotFoundFormat;
          if (string.IsNullOrEmpty(FCorrectVariantNotFoundFormat))
          {
            FCorrectVariantNotFoundFormat = "Jun";
          }
        }
        return FCorrectVariantNotFoundFormat;
      }
    }

    public static string CouldNotChangeSystemTime
    {
      get
      {
        if (object.ReferenceEquals(null, FCouldNotChangeSystemTime))
        {
          FCouldNotChangeSystemTime = ExceptionMessagesGeneral.CouldNotChangeSystemTime;
          if (string.IsNullOrEmpty(FCouldNotChangeSystemTime))
          {
            FCouldNotChangeSystemTime = "version not found: {0}";
          }
        }
        return FCouldNotChangeSystemTime;
      }
    }

    /// <summary>
    /// Format string with one argument. For example, string.Format with 250 and the fallback text
    /// gives "Invalid deflate rate [250]".
    /// </summary>
    public static string DeflateRateOorFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FDeflateRateOorFormat))
        {
          FDeflateRateOorFormat = ExceptionMessagesGeneral.DeflateRateOorFormat;
          if (string.IsNullOrEmpty(FDeflateRateOorFormat))
          {
            FDeflateRateOorFormat = "Invalid deflate rate [{0}]";
          }
        }
        return FDeflateRateOorFormat;
      }
    }

    public static string DisplayReadingErrorCalledWithNoError
    {
      get
      {
        if (object.ReferenceEquals(null, FDisplayReadingErrorCalledWithNoError))
        {
          FDisplayReadingErrorCalledWithNoError = ExceptionMessagesGeneral.DisplayReadingErrorCalledWithNoError;
          if (string.IsNullOrEmpty(FDisplayReadingErrorCalledWithNoError))
          {
            FDisplayReadingErrorCalledWithNoError = "DisplayReadingError called with no error";
          }
        }
        return FDisplayReadingErrorCalledWithNoError;
      }
    }

    /// <summary>
    /// One-argument format string; the fallback puts the value inside square brackets, the same
    /// pattern as the max pressure message.
    /// </summary>
    public static string InitialPressureOutOfRangeFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FInitialPressureOutOfRangeFormat))
        {
          FInitialPressureOutOfRangeFormat = ExceptionMessagesGeneral.InitialPressureOutOfRangeFormat;
          if (string.IsNullOrEmpty(FInitialPressureOutOfRangeFormat))
          {
            FInitialPressureOutOfRangeFormat = "Invalid initial pressure [{0}]";
          }
        }
        return FInitialPressureOutOfRangeFormat;
      }
    }

    /// <summary>
    /// Plain message with no placeholders, so it can be used without string.Format.
    /// </summary>
    public static string InvalidStringToSpecifyARectangle
    {
      get
      {
        if (object.ReferenceEquals(null, FInvalidStringToSpecifyARectangle))
        {
          FInvalidStringToSpecifyARectangle = ExceptionMessagesGeneral.InvalidStringToSpecifyARectangle;
          if (string.IsNullOrEmpty(FInvalidStringToSpecifyARectangle))
          {
            FInvalidStringToSpecifyARectangle = "Invalid string to specify a rectangle";
          }
        }
        return FInvalidStringToSpecifyARectangle;
      }
    }

    /// <summary>
    /// One-argument format string. With the fallback, an argument of 0 gives "Invalid update file
    /// size: 0".
    /// </summary>
    public static string InvalidUpdateFileSizeFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FInvalidUpdateFileSizeFormat))
        {
          FInvalidUpdateFileSizeFormat = ExceptionMessagesGeneral.InvalidUpdateFileSizeFormat;
          if (string.IsNullOrEmpty(FInvalidUpdateFileSizeFormat))
          {
            FInvalidUpdateFileSizeFormat = "Invalid update file size: {0}";
          }
        }
        return FInvalidUpdateFileSizeFormat;
      }
    }

    public static string MaxPressureOutOfRangeFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FMaxPressureOutOfRangeFormat))
        {
          FMaxPressureOutOfRangeFormat = ExceptionMessagesGeneral.MaxPressureOutOfRangeFormat;
          if (string.IsNullOrEmpty(FMaxPressureOutOfRangeFormat))
          {
            FMaxPressureOutOfRangeFormat = "Invalid max pressure [{0}]";
          }
        }
        return FMaxPressureOutOfRangeFormat;
      }
    }

    /// <summary>
    /// One-argument format string; with the fallback, {0} ends up after the colon and space.
    /// </summary>
    public static string MissingUpdateFileFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FMissingUpdateFileFormat))
        {
          FMissingUpdateFileFormat = ExceptionMessagesGeneral.MissingUpdateFileFormat;
          if (string.IsNullOrEmpty(FMissingUpdateFileFormat))
          {
            FMissingUpdateFileFormat = "Missing update File: {0}";
          }
        }
        return FMissingUpdateFileFormat;
      }
    }

    /// <summary>
    /// Uses the same one-placeholder pattern as the other update-related Format messages.
    /// </summary>
    public static string NewerVersionNotFoundFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FNewerVersionNotFoundFormat))
        {
          FNewerVersionNotFoundFormat = ExceptionMessagesGeneral.NewerVersionNotFoundFormat;
          if (string.IsNullOrEmpty(FNewerVersionNotFoundFormat))
          {
            FNewerVersionNotFoundFormat = "Newer version not found: {0}";
          }
        }
        return FNewerVersionNotFoundFormat;
      }
    }

    /// <summary>
    /// Needs four format arguments, because the fallback refers to {0} through {3}. With too few
    /// arguments, string.Format throws a FormatException.
    /// </summary>
    public static string ProblemLoadingConfigurationFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FProblemLoadingConfigurationFormat))
        {
          FProblemLoadingConfigurationFormat = ExceptionMessagesGeneral.ProblemLoadingConfigurationFormat;
          if (string.IsNullOrEmpty(FProblemLoadingConfigurationFormat))
          {
            // The \n escapes put the source, error type and message on separate lines. For
            // example, arguments "A", "B", "C", "D" give "Problem Loading the configuration
            // settings for A", then "From:B", "Error type:C" and "Message:D".
            FProblemLoadingConfigurationFormat = "Problem Loading the configuration settings for {0}\nFrom:{1}\nError type:{2}\nMessage:{3}";
          }
        }
        return FProblemLoadingConfigurationFormat;
      }
    }

    /// <summary>
    /// Takes the same four arguments in the same order as the loading message, so one call site
    /// pattern can serve both.
    /// </summary>
    public static string ProblemSavingConfigurationFormat
    {
      get
      {
        if (object.ReferenceEquals(null, FProblemSavingConfigurationFormat))
        {
          FProblemSavingConfigurationFormat = ExceptionMessagesGeneral.ProblemSavingConfigurationFormat;
          if (string.IsNullOrEmpty(FProblemSavingConfigurationFormat))
          {
            FProblemSavingConfigurationFormat = "Problem saving the configuration settings for {0}\nFrom:{1}\nError type:{2}\nMessage:{3}";
          }
        }
        return FProblemSavingConfigurationFormat;
      }
    }

    /// <summary>
    /// Plain message with no placeholders, cached like the others.
    /// </summary>
    public static string UnknownError
    {
      get
      {
        if (object.ReferenceEquals(null, FUnknownError))
        {
          FUnknownError = ExceptionMessagesGeneral.UnknownError;
          if (string.IsNullOrEmpty(FUnknownError))
          {
            FUnknownError = "Unknown error";
          }
        }
        return FUnknownError;
      }
    }

    /// <summary>
    /// Plain message with no placeholders, filled on the first read in the same way.
    /// </summary>
    public static string UpdateInfoNotAvailable
    {
      get
      {
        if (object.ReferenceEquals(null, FUpdateInfoNotAvailable))
        {
          FUpdateInfoNotAvailable = ExceptionMessagesGeneral.UpdateInfoNotAvailable;
          if (string.IsNullOrEmpty(FUpdateInfoNotAvailable))
          {
            FUpdateInfoNotAvailable = "Update info not available";
          }
        }
        return FUpdateInfoNotAvailable;
      }
    }

    /// <summary>
    /// The last cached message; once read, it stays in its field until the field is set back to
    /// null.
    /// </summary>
    public static string UserCreatedException
    {
      get
      {
        if (object.ReferenceEquals(null, FUserCreatedException))
        {
          FUserCreatedException = ExceptionMessagesGeneral.UserCreatedException;
          if (string.IsNullOrEmpty(FUserCreatedException))
          {
            FUserCreatedException = "User created exception";
          }
        }
        return FUserCreatedException;
      }
    }

  }
}
