namespace ElsaFen.BpControl
{
    /// <summary>
    /// Values of the BP module's commands and replies.
    /// </summary>
    internal static class smiBpCommand
    {
        /// <summary>
        /// smiBpReading.Unsure: zero when the module had no doubt about the reading, otherwise the
        /// code of its doubt.
        /// </summary>
        internal static class UnsureFlag
        {
            public const int NoProblem = 0;
        }
    }
}
