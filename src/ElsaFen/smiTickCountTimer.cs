/*
 * Measures elapsed time against a timeout using a uint tick count taken from Win32.GetTickCount at
 * start or restart. Each expiry check subtracts the start tick from the current tick and compares
 * the result with the timeout period. The status field can fix the answer at always expired or
 * never expired instead. Restart and CheckIsExpiredAndRestart both rebase the start tick and set
 * the status back to Timing. A timer built with Undefined throws on every expiry check, including
 * the one inside TicksToGo, until one of those two methods runs.
 */
using NativeCode;
using System;

namespace ElsaFen
{
    public class smiTickCountTimer
    {
        #region Constants

        /// <summary>
        /// The constants treat one tick as a millisecond: 1000 per second and 60000 per minute.
        /// </summary>
        public const uint cTicksPerSecond = 1000;
        public const uint cTicksPerMinute = 60000;
        
        #endregion

        #region Private fields

        private uint FStartTickCount;
        private uint FTimeoutPeriod;
        private TickCountTimerStatus FTimerStatus;

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// The start tick is sampled here whatever the status is, so a timer created as Timing
        /// counts from construction.
        /// </summary>
        public smiTickCountTimer(uint aTimeout, TickCountTimerStatus aTimerStatus)
        {
            FTimeoutPeriod = aTimeout;
            FStartTickCount = Win32.GetTickCount();
            FTimerStatus = aTimerStatus;
        } // smiTickCountTimer

        public smiTickCountTimer(uint aTimeout) :
            this(aTimeout, TickCountTimerStatus.Timing)
        {
        } // smiTickCountTimer

        #endregion

        #region Public methods

        // Define timeout period
        public uint TimeoutPeriod
        {
            set { FTimeoutPeriod = value; }
            get { return FTimeoutPeriod; }
        } // TimeoutPeriod

        /// <summary>
        /// Zero or negative seconds give 0, and a Timing timer with a period of 0 is expired at
        /// once because elapsed &gt;= 0 always holds. Otherwise the result is seconds times 1000,
        /// e.g. 30 gives 30000. The uint product is unchecked, so more than 4294967 seconds wraps
        /// around.
        /// </summary>
        public uint ConvertSecondsToTimeoutPeriod(int aSeconds)
        {
            if (0 >= aSeconds)
            {
                return 0;
            }
            else
            {
                return (uint)aSeconds * cTicksPerSecond;
            }
        } // ConvertSecondsToTimeoutPeriod

        // Check if timer has expired
        public bool IsExpired(uint aTickCount)
        {
            switch (FTimerStatus)
            {
                case TickCountTimerStatus.Undefined:
                    throw new System.Exception("Uninitialized tickcount timer");
                case TickCountTimerStatus.NeverExpire:
                    return false;
                case TickCountTimerStatus.AlwaysExpire:
                    return true;
                case TickCountTimerStatus.Timing:
                default:
                    // Unsigned subtraction keeps the elapsed count right across a counter wrap: a
                    // start of 0xFFFFFF00 and a current tick of 0x00000100 give 0x200, which is
                    // 512 ticks. Any status value not listed above also lands here.
                    return ((aTickCount - FStartTickCount) >= FTimeoutPeriod);
            }
        } // IsExpired

        public bool IsExpired()
        {
            return IsExpired(Win32.GetTickCount());
        } // IsExpired

        /// <summary>
        /// One tick sample serves both the expiry test and the new start, so no ticks are lost
        /// between them. If the status is Undefined, IsExpired throws before the timer is rebased,
        /// and the state is left unchanged.
        /// </summary>
        public bool CheckIsExpiredAndRestart()
        {
            uint lTickCount = Win32.GetTickCount();
            bool lIsExpired = IsExpired(lTickCount);
            FStartTickCount = lTickCount;
            FTimerStatus = TickCountTimerStatus.Timing;

            return lIsExpired;
        } // CheckIsExpiredAndRestart

        // Calculates the number of ticks remaining before timer expiration
        public uint TicksToGo()
        {
            uint lOldestTickCount = Win32.GetTickCount();
            if (IsExpired(lOldestTickCount))
            {
                // Timer has already expired
                return 0;
            }
            else if (TickCountTimerStatus.Timing == FTimerStatus)
            {
                // This is reached only when the timer has not expired, so elapsed is below the
                // period and the subtraction can't underflow; e.g. a period of 5000 with 1200
                // elapsed gives 3800.
                return FTimeoutPeriod - (lOldestTickCount - FStartTickCount);
            }
            else
            {
                // NeverExpire lands here, so a stopped timer reports 0 ticks to go, just as an
                // expired one does.
                return 0;
            }
        } // TicksToGo

        // Calculates the number of ticks expired since timer started
        public uint TicksFromStart()
        {
            uint lOldestTickCount = Win32.GetTickCount();
            // Only a running timer reports elapsed ticks. Stopped or Undefined timers give 0 and,
            // unlike IsExpired, never throw.
            if (TickCountTimerStatus.Timing == FTimerStatus)
            {
                return lOldestTickCount - FStartTickCount;
            }
            else
            {
                return 0;
            }
        } // TicksFromStart

        // Restarts the timer using the existing timeout period
        public void Restart()
        {
            FStartTickCount = Win32.GetTickCount();
            FTimerStatus = TickCountTimerStatus.Timing;
        } // Restart
        
        public void Restart(uint aTimeoutPeriod)
        {
            // Redefine timeout period
            TimeoutPeriod = aTimeoutPeriod;
            Restart();
        } // Restart

        /// <summary>
        /// Fixes IsExpired at true or false until Restart runs; the start tick and the period are
        /// left as they are.
        /// </summary>
        public void StopTiming(bool aIsAlwaysExpired)
        {
            if (aIsAlwaysExpired)
            {
                FTimerStatus = TickCountTimerStatus.AlwaysExpire;
            }
            else
            {
                FTimerStatus = TickCountTimerStatus.NeverExpire;
            }
        } // StopTiming

        #endregion

        #region Public properties

        public TickCountTimerStatus TimerStatus
        {
            get { return FTimerStatus; }
        } // TimerStatus
        
        #endregion
    }
} // ElsaFen
