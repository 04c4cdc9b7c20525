namespace ElsaFen.BpControl
{
    /// <summary>
    /// Event handler for when a packet is received
    /// </summary>
    public delegate void smiPacketReceivedEventHandler(object aSender, smiPacketReceivedEventArgs e);

    /// <summary>
    /// Defines the different types of BP
    /// </summary>
    public enum enumBpType
    {
        /// <summary>
        /// Zero means no BP type has been set yet.
        /// </summary>
        Unknown = 0,

        Oscillometric,

        DKA,

        DemoOsc,

        DemoDKA,
    }

    /// <summary>
    /// Error codes reported for a measurement. Values are fixed by explicit numbers, so reordering
    /// members changes every value that follows.
    /// </summary>
    public enum tmdBpErrorCodes
    {
        /// <summary>
        /// No error
        /// </summary>
        NoError = 0,
        /// <summary>
        /// Check cuff or the cuff may be mispositioned
        /// </summary>
        CheckMicCuff,
        /// <summary>
        /// Hold very still during measurement
        /// </summary>
        ExcessiveArmMovement,
        /// <summary>
        /// Check if patient's systolic blood pressure is outside the measurement range. (SYS &lt; 30 mmHg or SYS &gt; 245 mmHg for unknown disease states)
        /// </summary>
        MeasurementOutOfRange,
        /// <summary>
        /// These continue one by one after MeasurementOutOfRange.
        /// </summary>
        ExceededMeasurementTime,
        NoEcgDetected,
        CheckEcg,
        InflationTooLow,
        CheckMicEcg,
        RepeatBP,
        /// <summary>
        /// Allow the cuff to deflate to zero before re-measuring
        /// </summary>
        MeasurementDelayed = 83,
        /// <summary>
        /// Continues from 83, so this is 84.
        /// </summary>
        DurationVoilation,
        BlockedHose,
        /// <summary>
        /// User aborted measurement
        /// </summary>
        UserAbort,
        AirLeak,
        /// <summary>
        /// Safety timer shutdown
        /// </summary>
        SafetyTimeout,
        CuffOverpressure,
        ServiceLow,
        /// <summary>
        /// The explicit 97 must match the count from 83; if a member is added before it, the values
        /// will collide or leave gaps.
        /// </summary>
        ServiceHigh = 97,
        /// <summary>
        /// Repeat the BP
        /// </summary>
        InternalRepeatBp = 1000,
        /// <summary>
        /// Repeat the BP
        /// </summary>
        InternalRepeatBpEc3 = 1003,
    }
}
