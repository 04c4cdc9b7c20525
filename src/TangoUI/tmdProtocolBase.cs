/*
 * Shared base class for the protocols that talk to a stress system over a byte link. Incoming
 * chunks go through ProcessCharacters, which clears the partial input after a silence longer than
 * the inter-character timeout, echoes the raw bytes to OnReceiveRawBytes and wakes a powered-down
 * device when the BP screen is not shown. Subclasses call SendToWorld to reply; it reports the
 * bytes to OnSendRawBytes and forwards them only after SetCommLinkToStressSystem has set a sender.
 * Queries about UI state go through Program.FMainForm and return false, or do nothing, while it is
 * null.
 */
using System;

using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango.Screen;

namespace TangoUI
{
    public abstract class tmdProtocolBase
    {
        /// <summary>
        /// The hooks receive an offset, a count and the buffer. Receive hooks always get offset 0
        /// and the whole chunk.
        /// </summary>
        public delegate void MonitorBytesDelegate(UInt32 aOffset, UInt32 aCount, byte[] aBytes);
        public MonitorBytesDelegate OnReceiveRawBytes;
        public MonitorBytesDelegate OnSendRawBytes;
        public MonitorBytesDelegate OnRecognizeCommand;

        private smiTickCountTimer FTimerInterCharacterTimeout = new smiTickCountTimer(cMaxAllowableInterCharacterPeriod);
        private const uint cMaxAllowableInterCharacterPeriod = 1000; // 1000 ms
        private SendBytes FSender;
        protected ElsaFen.smiLogger FLogger = null;
        private Boolean FIsLogEnabled = false;
        private Boolean FHasReceivedCommand = false;
        private Boolean FIsStressSystemConnectionProblemReported = false;

        protected tmdProtocolBase()
        {
        }

        public abstract void SetNewBp(smiBpReading aBp, Boolean aIsFromAbort);

        public abstract int ClearCurrentBpReading();      

        public Boolean IsLogEnabled
        {
            get { return FIsLogEnabled; }
            set { FIsLogEnabled = value; }
        }
        /// <summary>
        /// The logger is created only when logging is enabled, so nothing is written while
        /// IsLogEnabled is false.
        /// </summary>
        protected void TryLog(smiLoggerStatusLevel aLevel, String aText)
        {
            if (!IsLogEnabled) 
                return;

            if (null == FLogger)
                FLogger = new smiLogger("\\Protocol.log");

            if (null == FLogger)
                return;

            FLogger.Log(aLevel, aText);
        }
        public Boolean HasReceivedCommand
        {
            get { return FHasReceivedCommand; }
            set { FHasReceivedCommand = value; }
        }

        /// <summary>
        /// Does nothing here. Subclasses override it to drop partly received input when the timeout
        /// expires.
        /// </summary>
        public virtual void ResetInputBuffer()
        {
        }

        public virtual void ProcessCharacters(UInt32 aCount, byte[] aNewCharacters)
        {
            // Runs before the bytes are handled, so a chunk that arrives after a gap longer than
            // 1000 ms starts from an empty buffer.
            if (FTimerInterCharacterTimeout.CheckIsExpiredAndRestart())
                ResetInputBuffer();

            if (null != OnReceiveRawBytes)
                OnReceiveRawBytes(0, aCount, aNewCharacters);

			if (!IsBpScreen() && IsPoweredDown())
			{
				SignalActivity();
			}
        }
        /// <summary>
        /// Sets HasReceivedCommand, which stays true until a caller resets it through the property.
        /// </summary>
        internal void CommandRecognized(UInt32 aOffset, UInt32 aCount, byte[] aBytes)
        {
            FHasReceivedCommand = true;

            if (null != OnRecognizeCommand)
                OnRecognizeCommand(aOffset, aCount, aBytes);
        }
        public virtual void SendInitString() { }
        internal void SendToWorld(UInt32 aOffset, UInt32 aCount, byte[] aBytes)
        {
            if (null != OnSendRawBytes)
                OnSendRawBytes(aOffset, aCount, aBytes);

            // Without a link the bytes are dropped, and the missing link is reported once per
            // instance, not once per send.
            if (null == FSender)
            {
                if (!FIsStressSystemConnectionProblemReported)
                {
                    FIsStressSystemConnectionProblemReported = true;
                    Program.LogException(Program.cErrorNumberBackgroundException, "No communication link to stress system defined");
                }
                return;
            }
            FSender.Send(aOffset, aCount, aBytes);
        }

        public void SetCommLinkToStressSystem(SendBytes aSender)
        {
            if (!ReferenceEquals(FSender, aSender))
                FSender = aSender;
        }

        /// <summary>
        /// A systolic-only reading with abort status still counts as good unless its systolic or
        /// heart rate value is out of range. Any other reading is good only with success status.
        /// </summary>
        protected bool IsGoodBp(smiBpReading aBp)
        {
            if ((int)smiBpControl.Status.cBP_STATUS_ABORT == aBp.ErrorCode && aBp.IsSysOnly)
            {
                if (aBp.SystolicReading.FIsOutOfRange || aBp.HeartRateReading.IsOutOfRange)
                    return false;
                else
                    return true;
            }

            return (((int)smiBpControl.Status.cBP_STATUS_SUCCESS) == aBp.ErrorCode); 
        }

        internal bool IsStatMode()
        {
            if (null == Program.FMainForm)
                return false;

            return Program.FMainForm.IsStatMode;
        }

        internal bool IsBpScreen()
        {
            if (null == Program.FMainForm)
                return false;

            return (ReferenceEquals(Program.FCurrentForm, Program.FMainForm));
        }
        internal bool IsBpInProgress()
        {
            if (null == Program.FMainForm)
                return false;

            return Program.FMainForm.BpControl.IsBpInProgress();
        }
        internal bool IsPoweredDown()
        {
            if (null == Program.FMainForm)
                return false;

            return Program.FMainForm.IsPoweredDown;
        }
        internal void SignalActivity()
        {
            if (null == Program.FMainForm)
                return;

            Program.FMainForm.RestartUserActivityTimer();
        }
    }
}
