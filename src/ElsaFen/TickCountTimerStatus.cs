namespace ElsaFen
{
    /// <summary>
    /// Enumeration of the various states a timer may find itself
    /// </summary>
    public enum TickCountTimerStatus
    {
        /// <summary>
        /// Placeholder
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The timer will never expire - query status will always return NeverExpire until a Start method is invoked
        /// </summary>
        NeverExpire,

        /// <summary>
        /// The timer has expired
        /// </summary>
        AlwaysExpire,

        /// <summary>
        /// The timer has started and is counting down
        /// </summary>
        Timing,
    }
}
