namespace ElsaFen
{
    /// <summary>
    /// Event handler for when a buffer of bytes is handed over
    /// </summary>
    public delegate void BufferEventHandler(object sender, ref byte[] aBuffer);

    /// <summary>
    /// Status levels for the logger
    /// </summary>
    public enum smiLoggerStatusLevel
    {
        /// <summary>
        /// Logger is disabled
        /// </summary>
        None = 0,
        /// <summary>
        /// Informational messages only
        /// </summary>
        Info,
        /// <summary>
        /// Reports expected state - useful for when comparing a smart card log to a program log
        /// </summary>
        CurrentTime,
        /// <summary>
        /// Not severe, but worth considering
        /// </summary>
        Error,
        /// <summary>
        /// Due to error, program will "soft" exit
        /// </summary>
        FatalError,
    }

    /// <summary>
    /// Event handler for when a message is to be sent
    /// </summary>
    public delegate void smiMessageEventHandler(object sender, smiMessageEventArgs e);
}
