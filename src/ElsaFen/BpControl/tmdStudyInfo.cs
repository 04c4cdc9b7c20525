/*
 * Keeps the state of a study built from readings: the reading in progress, a history capped at 50
 * entries, and the start and end times that the duration properties measure from. StartReading
 * clears the current reading, stamps its start and starts the study if none is running, while
 * EndReading stamps the end and records whether the reading was valid. EndStudy empties the
 * history and the current reading and marks the study stopped, leaving the study start time until
 * the next StartStudy.
 */
using System;
using System.Collections.Generic;

namespace ElsaFen.BpControl
{
    public class tmdStudyInfo
    {
        bool FIsLastReadingValid = false;
        bool FIsStudyInProgress = false;
        /// <summary>
        /// Set only through EndReading, so until EndReading or ClearCurrentReading first runs it
        /// holds the default DateTime.
        /// </summary>
        DateTime FLastReadingEndTime;
        DateTime FLastReadingStartTime;
        DateTime FLastStudyStartTime;
        List<smiBpReading> FBpReadings = new List<smiBpReading>();
        smiBpReading FCurrentBpReading = null;
        public static readonly int cMaxBpReadingCount = 50;

        public tmdStudyInfo()
        {
                    FLastStudyStartTime = DateTime.Now;
                    FLastReadingStartTime = DateTime.Now;
                    FCurrentBpReading = new smiBpReading();
        }

        /// <summary>
        /// Appends, then removes from the front until the count is at most cMaxBpReadingCount; the
        /// 51st add removes the first entry.
        /// </summary>
        public void AddBpReading(smiBpReading aBpReading)
        {
            FBpReadings.Add(aBpReading);
            if (FBpReadings.Count > cMaxBpReadingCount)
            {
                while (FBpReadings.Count > cMaxBpReadingCount)
                {
                    FBpReadings.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Clears the same reading object in place and records an end marked invalid, so
        /// IsLastReadingValid becomes false.
        /// </summary>
        public void ClearCurrentReading()
        {
            FCurrentBpReading.Clear();
            EndReading(false);
        }

        public void ClearReadings()
        {
            ClearCurrentReading();
            FBpReadings.Clear();
        }

        public void StartReading()
        {
            // Also stamps an end time just before the new start time.
            ClearCurrentReading();
            FLastReadingStartTime = DateTime.Now;
            if (!FIsStudyInProgress)
            {
                StartStudy();
            }
        }

        public void EndReading(bool aIsReadingValid)
        {
            FLastReadingEndTime = DateTime.Now;
            FIsLastReadingValid = aIsReadingValid;
        }

        public void StartStudy()
        {
            FLastStudyStartTime = DateTime.Now;
            FIsStudyInProgress = true;
        }

        public void EndStudy()
        {
            ClearReadings();
            // The study start time is kept; only StartStudy resets it.
            IsStudyInProgress = false;
        }

        public smiBpReading CurrentBpReading
        {
            get { return FCurrentBpReading; }
            set
            {
                if (FCurrentBpReading != value)
                {
                    FCurrentBpReading = value;
                }
            }
        }

        public bool IsLastReadingValid
        {
            get { return FIsLastReadingValid; }
        }

        public bool IsStudyInProgress
        {
            get { return FIsStudyInProgress; }
            set
            {
                if (FIsStudyInProgress != value)
                {
                    FIsStudyInProgress = value;
                }
            }
        }

        public List<smiBpReading> BpReadings
        {
            get { return FBpReadings; }
        }

        public TimeSpan PostReadingDuration
        {
            get
            {
                // Duration() returns the absolute value, so a clock set backwards still gives a
                // non-negative span.
                TimeSpan lTimeSpan = (DateTime.Now.Subtract(FLastReadingEndTime));
                return lTimeSpan.Duration();
            }
        }

        public TimeSpan ReadingDuration
        {
            get
            {
                TimeSpan lTimeSpan = (DateTime.Now.Subtract(FLastReadingStartTime));
                return lTimeSpan.Duration();
            }
        }

        public TimeSpan StudyDuration
        {
            get
            {
                TimeSpan lTimeSpan = (DateTime.Now.Subtract(FLastStudyStartTime));
                return lTimeSpan.Duration();
            }
        }
    }
}
