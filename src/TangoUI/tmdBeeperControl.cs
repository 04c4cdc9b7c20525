using System;
using System.Threading;
using ElsaFen.Tango;
using NativeCode;

namespace TangoUI
{
    /// <summary>
    /// Sounds the beep of each event on the hardware beeper as a pattern of on and off times. The
    /// alarm patterns repeat until the alarm is acknowledged (PlaySoundFromFile(null)) or another
    /// beep replaces them.
    /// </summary>
    internal static class tmdBeeperControl
    {
        private static readonly object FLock = new object();
        private static Timer FTimer;
        private static int[] FPattern;
        private static int FStep;
        private static bool FIsRepeating;

        /// <summary>
        /// Milliseconds on, off, on, off ... for each beep.
        /// </summary>
        internal static int[] GetPattern(BeepType aBeepType)
        {
            switch (aBeepType)
            {
                case BeepType.ProgramStart: return new int[] { 300, 0 };
                case BeepType.ReadingStart: return new int[] { 100, 0 };
                case BeepType.ReadingStop: return new int[] { 100, 100, 100, 0 };
                case BeepType.ReadingError: return new int[] { 500, 200, 500, 0 };
                case BeepType.ReadingAbort: return new int[] { 500, 0 };
                case BeepType.ButtonPress: return new int[] { 30, 0 };
                case BeepType.ReadingAlarm: return new int[] { 150, 100, 150, 100, 150, 400, 150, 100, 150, 3000 };
                case BeepType.ReadingOutOfRange: return new int[] { 150, 100, 150, 100, 150, 3000 };
                default: return null;
            }
        }

        public static void StartBeeper(BeepType aBeepType)
        {
            lock (FLock)
            {
                StopPattern();
                FPattern = GetPattern(aBeepType);
                if (null == FPattern)
                {
                    return;
                }
                FStep = 0;
                FIsRepeating = (BeepType.ReadingAlarm == aBeepType) || (BeepType.ReadingOutOfRange == aBeepType);
                FTimer = new Timer(DoPatternStep, FPattern, 0, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Plays a sound file; null silences the current sound (an acknowledged alarm).
        /// </summary>
        public static void PlaySoundFromFile(string aFileName)
        {
            ForceStopBeeper();
            if (null != aFileName)
            {
                Win32.PlaySound(aFileName, IntPtr.Zero, Win32.PlaySoundFlags.SND_FILENAME | Win32.PlaySoundFlags.SND_ASYNC);
            }
        }

        public static void ForceStopBeeper()
        {
            lock (FLock)
            {
                StopPattern();
            }
        }

        private static void StopPattern()
        {
            if (null != FTimer)
            {
                FTimer.Dispose();
                FTimer = null;
            }
            if (null != FPattern)
            {
                FPattern = null;
                TangoHwSupport.BeeperStop();
            }
        }

        private static void DoPatternStep(object aPattern)
        {
            lock (FLock)
            {
                // A timer of a pattern that was replaced may still fire once.
                if (!ReferenceEquals(aPattern, FPattern))
                {
                    return;
                }
                if (FStep >= FPattern.Length)
                {
                    if (!FIsRepeating)
                    {
                        StopPattern();
                        return;
                    }
                    FStep = 0;
                }
                if (0 == (FStep % 2))
                {
                    TangoHwSupport.BeeperStart();
                }
                else
                {
                    TangoHwSupport.BeeperStop();
                }
                FTimer.Change(FPattern[FStep++], Timeout.Infinite);
            }
        }
    }
}
