/// <summary>
/// Defines the various variants of the Tango
/// </summary>
public enum TangoVariants
{
    /// <summary>
    /// The variant has not yet been computed
    /// </summary>
    None = 0,

    /// <summary>
    /// Tango operates like an original MD
    /// </summary>
    GE,

    /// <summary>
    /// An alternate "simple" supplier named Solberel
    /// </summary>
    Solberel,

    /// <summary>
    /// An alternate "simple" supplier named Belrilix
    /// </summary>
    Belrilix,
}
