using System;
using System.Collections.Generic;

namespace ElsaFen.KadenzDKA.BootServices
{
    /// <summary>
    /// Event handler for when data is needed. This provides a locked-step method of communication
    /// avoiding any data queue loss.
    /// </summary>
    /// <param name="sender">don't care</param>
    /// <param name="e">the argument container to be filled by the caller</param>
    public delegate void BootEventHandler(object sender, BootProgrammingEventArgs e);

    /// <summary>
    /// Event handler for when data is parsed from the recently loaded file.
    /// </summary>
    /// <param name="sender">don't care</param>
    /// <param name="e">the argument container to be filled by the caller</param>
    public delegate void IntelHexFileEventHandler(object sender, IntelHexFileEventArgs e);

    /// <summary>
    /// Status for a file load
    /// </summary>
    public enum IntelHexFileResults
    {
        /// <summary>
        /// The file has loaded
        /// </summary>
        Loaded = 0,
        /// <summary>
        /// The user has declined to load a file
        /// </summary>
        Skipped,
        /// <summary>
        /// The user has cancelled the entire process
        /// </summary>
        Cancelled,
        /// <summary>
        /// An error has occurred
        /// </summary>
        Error,
        /// <summary>
        /// Programming is complete
        /// </summary>
        Done,
    }

    #region SendRecvBootData Delegate Definition

    /// <summary>
    /// A delegate used to send data (using a Single-Master-Protocol) to the child device.
    /// This accepts a collection of bytes with a timeout value. If the timeout value 
    /// exceeds the actual delay between the Master sending and the Master receiving, 
    /// processing is unguaranteed.
    /// </summary>
    /// <param name="bootData">bytes to send to the slave</param>
    /// <param name="timeOutMilliSeconds">When to give up.</param>
    /// <returns>Results that are returned.</returns>
    public delegate List<byte> BootSendRecvDelegate(byte[] bootData, int timeOutMilliSeconds);
    #endregion SendRecvBootData Delegate Definition

    /// <summary>
    /// Status for a programming attempt
    /// </summary>
    public enum ProgrammingResults
    {
        /// <summary>
        /// Data has been programmed
        /// </summary>
        Loaded = 0,
        /// <summary>
        /// User has decided not to load this time
        /// </summary>
        Skipped,
        /// <summary>
        /// User has cancelled the entire process
        /// </summary>
        Cancelled,
        /// <summary>
        /// An error has occurred
        /// </summary>
        Error,
        /// <summary>
        /// Programming is complete
        /// </summary>
        Done,
    }
}
