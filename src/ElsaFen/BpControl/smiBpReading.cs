using System;
using System.IO.Ports;
using ElsaFen;

namespace ElsaFen.BpControl
{
    /// <summary>
    /// One blood-pressure result. Systolic and diastolic limits switch between the oscillometric
    /// and auscultatory sets depending on the cuff type.
    /// </summary>
    public class smiBpReading
    {
        private const int cCountTestCodeBytes = 8;

        // The default ranges for the reading objects
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitHeartRateLow = 40;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitHeartRateHigh = 200;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitOscillometricSystolicLow = 40;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitOscillometricSystolicHigh = 260;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitOscillometricDiastolicLow = 20;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitOscillometricDiastolicHigh = 160;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitAuscultatorySystolicLow = 40;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitAuscultatorySystolicHigh = 270;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitAuscultatoryDiastolicLow = 20;
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cLimitAuscultatoryDiastolicHigh = 160;

        /// <summary>
        /// Counts 0-7.  7 is the beat count.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public static readonly int cTestCodeByteIndexBeatCount = 7;

        /// <summary>
        /// The systolic drop alarm adjusts the value to 0 in some emails.
        /// This is set for the BP_RESULT message.
        /// </summary>
        private bool FIsAlarmSystolicDrop = false;


        /// <summary>
        /// Tracks the reading numbers from the first_byte message from Touch 1
        /// </summary>
        private uint FReadingNumber = 0;


        private enumBpType FBpType = enumBpType.Unknown;


        private int FErrorCode = 0;


        private int FUnsure = 0;


        private int FModuleErrorCode = 0;


        /// <summary>
        /// True if the cuff should be auscultatory or Korotkoff Sounds for TenSPLUS.
        /// </summary>
        private bool FIsDka = false;


        /// <summary>
        /// true if the event firing system should go off for this reading; MD Series  2000.
        /// </summary>
        private volatile bool FIsNew = false;


        // 7/15/2008 - vSnr is the new noise spectral function for the Tango family
        private ushort FvSnr;

        public bool IsSysOnly = false;
        public bool IsNewPatent = false;
        private smiReadingValue FMapReading = new smiReadingValuePressure();
        /// <summary>
        /// Exactly eight bytes; Copy and Clear loop over fixed indices 0..7.
        /// </summary>
        public byte[] FTestCodes = new byte[cCountTestCodeBytes];
        private DateTime FDateTime = DateTime.MinValue;

        /// <summary>
        /// Heart-rate limits are the same for every cuff type; only the pressure limits change.
        /// </summary>
        private smiReadingValue FHeartRate = new smiReadingValue(
            smiBpReading.cLimitHeartRateLow, smiBpReading.cLimitHeartRateHigh);
        /// <summary>
        /// Starts with the auscultatory limits, which the BpType setter and Copy overwrite.
        /// </summary>
        private smiReadingValue FSystolic = new smiReadingValuePressure(
            smiBpReading.cLimitAuscultatorySystolicLow, smiBpReading.cLimitAuscultatorySystolicHigh);
        private smiReadingValue FDiastolic = new smiReadingValuePressure(
            smiBpReading.cLimitAuscultatoryDiastolicLow, smiBpReading.cLimitAuscultatoryDiastolicHigh);


        public smiBpReading()
        {
            // Clear sets every value to undefined but leaves the limits as constructed.
            this.Clear();

            // 2007-08-10 - Problems from pocket 800 to a pressure reading
            this.FMapReading.FIsClampReading = false;
        }


        // Placed in the BP Control classes
        public smiBpReading(smiBpReading aReading)
        {
            // 2007-08-10 - Problems from pocket 800 to a pressure reading
            this.FMapReading.FIsClampReading = false;

            this.Copy(aReading);
        }


        /// <summary>
        /// Copies the members of another reading, adjusting the limits for its cuff type.
        /// </summary>
        public void Copy(smiBpReading aReading)
        {
            // Limits are chosen from the source's IsDka flag, not its BpType, and are applied
            // before the values so that the clamp text is computed against the new limits.
            this.FIsDka = aReading.FIsDka;
            if (this.FIsDka)
            {
                this.FSystolic.cValueRangeMaximum = cLimitAuscultatorySystolicHigh;
                this.FSystolic.cValueRangeMinimum = cLimitAuscultatorySystolicLow;

                this.FDiastolic.cValueRangeMaximum = cLimitAuscultatoryDiastolicHigh;
                this.FDiastolic.cValueRangeMinimum = cLimitAuscultatoryDiastolicLow;
            }
            else
            {
                this.FSystolic.cValueRangeMaximum = cLimitOscillometricSystolicHigh;
                this.FSystolic.cValueRangeMinimum = cLimitOscillometricSystolicLow;

                this.FDiastolic.cValueRangeMaximum = cLimitOscillometricDiastolicHigh;
                this.FDiastolic.cValueRangeMinimum = cLimitOscillometricDiastolicLow;
            }

            // The field is copied directly, bypassing the BpType setter, so its limit adjustment
            // does not run here.
            this.FBpType = aReading.FBpType;
            this.FIsAlarmSystolicDrop = aReading.FIsAlarmSystolicDrop;
            // Value is assigned before IsAlarmed because setting Value to a marker clears the
            // alarm flag.
            this.FSystolic.Value = aReading.FSystolic.Value;
            this.FSystolic.IsAlarmed = aReading.FSystolic.IsAlarmed;
            this.FDiastolic.Value = aReading.FDiastolic.Value;
            this.FDiastolic.IsAlarmed = aReading.FDiastolic.IsAlarmed;
            // MAP carries no alarm flag, so only its value is copied.
            this.FMapReading.Value = aReading.FMapReading.Value;
            this.FHeartRate.Value = aReading.FHeartRate.Value;
            this.FHeartRate.IsAlarmed = aReading.FHeartRate.IsAlarmed;
            this.FErrorCode = aReading.FErrorCode;
            this.FUnsure = aReading.FUnsure;
            this.FvSnr = aReading.FvSnr;
            this.FModuleErrorCode = aReading.ModuleErrorCode;
            this.FDateTime = aReading.FDateTime;
            this.FReadingNumber = aReading.FReadingNumber;
            this.IsSysOnly = aReading.IsSysOnly;
            this.FIsNew = aReading.FIsNew;

            for (int i = 0; i < cCountTestCodeBytes; ++i)
            {
                this.FTestCodes[i] = aReading.FTestCodes[i];
            }
        }


        /// <summary>
        /// Reset members to constructed state.
        /// 
        /// This does not change the minimum or maximum values.
        /// </summary>
        public void Clear()
        {
            this.IsSysOnly = false;
            this.FIsAlarmSystolicDrop = false;
            this.FSystolic.Value = smiReading.cValueUndefined;
            this.FDiastolic.Value = smiReading.cValueUndefined;
            this.FMapReading.Value = smiReading.cValueUndefined;
            this.FHeartRate.Value = smiReading.cValueUndefined;
            this.FErrorCode = 0;
            this.FUnsure = 0;
            this.FvSnr = 0;
            this.FModuleErrorCode = 0;
            this.FReadingNumber = 0;
            for (int i = 0; i < cCountTestCodeBytes; ++i)
            {
                this.FTestCodes[i] = 0;
            }
        }


        public void Clear(bool aIsSysOnly)
        {
            this.Clear();
            this.IsSysOnly = aIsSysOnly;
        }


        /// <summary>
        /// Reset members to the not-available state.
        /// 
        /// This does not change the minimum or maximum values.
        /// </summary>
        public void Reset()
        {
            // Unlike Clear, this uses the not-available marker, so the values show the
            // not-available text instead of the undefined text.
            this.IsSysOnly = false;
            this.FIsAlarmSystolicDrop = false;
            this.FSystolic.Value = smiReading.cValueNotAvailable;
            this.FDiastolic.Value = smiReading.cValueNotAvailable;
            this.FMapReading.Value = smiReading.cValueNotAvailable;
            this.FHeartRate.Value = smiReading.cValueNotAvailable;
            this.FErrorCode = 0;
            this.FUnsure = 0;
            this.FvSnr = 0;
            this.FModuleErrorCode = 0;
            this.FReadingNumber = 0;
            for (int i = 0; i < cCountTestCodeBytes; ++i)
            {
                this.FTestCodes[i] = 0;
            }
        }


        public bool IsAlarmSystolicDrop
        {
            get { return FIsAlarmSystolicDrop; }
            set { FIsAlarmSystolicDrop = value; }
        }


        public uint ReadingNumber
        {
            get { return FReadingNumber; }
            set { FReadingNumber = value; }
        }


        public enumBpType BpType
        {
            get { return FBpType; }
            set
            {
                // Limits are only reapplied when the type actually changes. Values already set
                // keep the text computed under the old limits until they are set again.
                if (FBpType != value)
                {
                    FBpType = value;

                    // Adjust limits based on type
                    switch (FBpType)
                    {
                        case enumBpType.Oscillometric:
                        case enumBpType.DemoOsc:
                            FSystolic.cValueRangeMinimum = cLimitOscillometricSystolicLow;
                            FSystolic.cValueRangeMaximum = cLimitOscillometricSystolicHigh;
                            FDiastolic.cValueRangeMinimum = cLimitOscillometricDiastolicLow;
                            FDiastolic.cValueRangeMaximum = cLimitOscillometricDiastolicHigh;
                            break;
                        // Every type other than oscillometric and demo oscillometric gets the
                        // auscultatory limits.
                        default:    // Korotkoff Sounds
                            FSystolic.cValueRangeMinimum = cLimitAuscultatorySystolicLow;
                            FSystolic.cValueRangeMaximum = cLimitAuscultatorySystolicHigh;
                            FDiastolic.cValueRangeMinimum = cLimitAuscultatoryDiastolicLow;
                            FDiastolic.cValueRangeMaximum = cLimitAuscultatoryDiastolicHigh;
                            break;
                    }
                }
            }
        }


        public DateTime DateTime
        {
            get { return FDateTime; }
            set { FDateTime = value; }
        }


        public int Diastolic
        {
            get { return this.FDiastolic.Value; }
            set { this.FDiastolic.Value = value; }
        }


        /// <summary>
        /// Returns the diastolic reading object because the text is dependant on
        /// several factors.
        /// </summary>
        public smiReadingValue DiastolicReading
        {
            get { return FDiastolic; }
        }


        public int ErrorCode
        {
            get { return FErrorCode; }
            set
            {
                if (FErrorCode != value)
                {
                    FErrorCode = value;
                }
            }
        }


        public int Unsure
        {
            get { return FUnsure; }
            set
            {
                if (FUnsure != value)
                {
                    FUnsure = value;
                }
            }
        }


        public int ModuleErrorCode
        {
            get { return FModuleErrorCode; }
            set
            {
                if (FModuleErrorCode != value)
                {
                    FModuleErrorCode = value;
                }
            }
        }


        public int HeartRate
        {
            set
            {
                // Setting the same value again skips the setter, so the text and out-of-range flag
                // are not recomputed.
                if (FHeartRate.Value != value)
                {
                    FHeartRate.Value = value;
                }
            }
        }


        public smiReadingValue HeartRateReading
        {
            get { return FHeartRate; }
            set { FHeartRate = value; }
        }


        /// <summary>
        /// True if the cuff should be auscultatory or Korotkoff Sounds for TenSPLUS.
        /// </summary>
        public bool IsDka
        {
            get { return FIsDka; }
            set { this.FIsDka = value; }
        }


        /// <summary>
        /// This function is not thread-safe and should only be called from the main thread.
        /// Used for the poll from the MD Series  2000.
        /// </summary>
        public bool IsNewReading()
        {
            return FIsNew;
        }


        /// <summary>
        /// This function is not thread-safe and should only be called from the main thread when the reading is processesed.
        /// Used for the poll from the MD Series  2000.
        /// </summary>
        public void ClearNewReading()
        {
            FIsNew = false;
        }


        /// <summary>
        /// Volatile so that a flag set on the receive thread is seen by the polling thread without
        /// locking.
        /// </summary>
        public bool IsNew
        {
            get { return FIsNew; }
            set
            {
                if (FIsNew != value)
                {
                    FIsNew = value;
                }
            }
        }


        public smiReadingValue MapReading
        {
            get { return FMapReading; }
        }


        public int Map
        {
            get { return FMapReading.Value; }
            set
            {
                if (FMapReading.Value != value)
                {
                    FMapReading.Value = value;
                }
            }
        }


        public int Systolic
        {
            get { return FSystolic.Value; }
            set { this.FSystolic.Value = value; }
        }


        /// <summary>
        /// Returns the systolic reading object because the text is dependant on several
        /// factors.
        /// </summary>
        public smiReadingValue SystolicReading
        {
            get { return this.FSystolic; }
        }


        public ushort vSnr
        {
            get { return this.FvSnr; }
            set { this.FvSnr = value; }
        }
    }
}
