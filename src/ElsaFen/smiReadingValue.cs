using ElsaFen;
using System;

namespace ElsaFen
{
    /// <summary>
    /// One numeric reading plus its display text. FText is recomputed whenever Value is set, so the
    /// text always matches the last value that was set.
    /// </summary>
    public class smiReadingValue
    {
        /// <summary>
        /// not to be modified outside smiReading.
        /// </summary>
        internal bool FIsOutOfRange = false;


        /// <summary>
        /// Bounds are inclusive: a value equal to the minimum or maximum is shown as a normal
        /// number, not clamped.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public int cValueRangeMinimum;


        [System.Xml.Serialization.XmlIgnore()]
        public int cValueRangeMaximum;


        /// <summary>
        /// not to be modified outside smiReading.
        /// </summary>
        internal bool FIsClampReading = false;


        /// <summary>
        /// Starts as undefined so that a reading never set shows the undefined text rather than a
        /// number.
        /// </summary>
        internal int FRawValue = smiReading.cValueUndefined;


        /// <summary>
        /// May be modified by subclasses.  External users should use ResetReadingText.
        /// </summary>
        internal string FText = string.Empty;


        /// <summary>
        /// Default constructor.
        /// 
        /// Note: this should ONLLY be used by pressure objects.  I could not get the
        /// interface approach to work.
        /// </summary>
        public smiReadingValue()
        {
        }

        /// <summary>
        /// Constructor that includes minimum and maximum clamping values.  This assumes
        /// that the reading values are in consistent between display and processing
        /// units.  Specifically, this does not apply to smiReadingValuePressure objects
        /// because the display is in either mmHg or kPa.  At this top level, we do not
        /// know.
        /// </summary>
        /// <param name="aMinimum"></param>
        /// <param name="aMaximum"></param>
        public smiReadingValue(int aMinimum, int aMaximum)
        {
            // Only this constructor turns clamping on; with the default constructor, values are
            // never shown with "<" or ">".
            FIsClampReading = true;
            this.cValueRangeMinimum = aMinimum;
            this.cValueRangeMaximum = aMaximum;
        }



        /// <summary>
        /// Resets the alarm flags.
        /// </summary>
        public void ResetAlarms()
        {
            FIsAlarmedLow = false;
            FIsAlarmed = false;
        }


        private bool FIsAlarmedLow = false;

        /// <summary>
        /// Sets the low-high-normal alarm flag calculation.
        /// This will be reset when the value changes.
        /// </summary>
        public bool IsAlarmedLow
        {
            get { return FIsAlarmedLow; }
            set
            {
                FIsAlarmedLow = value;
            }
        }


        private bool FIsAlarmed = false;


        /// <summary>
        /// Sets the low-high alarm flag calculation.
        /// This will be reset when the value changes.
        /// </summary>
        public bool IsAlarmed
        {
            get { return FIsAlarmed; }
            set
            {
                FIsAlarmed = value;
            }
        }


        /// <summary>
        /// Returns true if the current value is out of a predefined range.
        /// </summary>
        public bool IsOutOfRange
        {
            get { return FIsOutOfRange; }
        }


        /// <summary>
        /// Returns the current reading that has not been modified for reading clamping or
        /// pressure display units.  This should be used by graphing components.
        /// </summary>
        public int RawValue
        {
            // Negative values, such as the not-available and undefined markers, read back as 0, so
            // graphs never plot a marker value as a pressure.
            get { if (0 <= this.FRawValue) return this.FRawValue; return 0; }
        }


        /// <summary>
        /// Determines if the reading value should be displayed as more that the clamping value.
        /// E.g. HR = 250 means >200 because it is out of the range.
        /// </summary>
        /// <param name="aIsReadingClamped">true if the reading text was clamped.</param>
        internal virtual void CheckForReadingClamp(out bool aIsReadingClamped)
        {
            // A raw value of 0 below the minimum is not marked clamped, so it falls through to the
            // normal text "0" instead of "<min".
            aIsReadingClamped = false;

            if (this.FIsClampReading)
            {
                if (this.FRawValue < this.cValueRangeMinimum)
                {
                    if (this.FRawValue != 0)
                    {
                        // E.g. heart rate 30 with minimum 40 shows "<40".
                        this.FText = string.Format("<{0}", this.cValueRangeMinimum);
                        aIsReadingClamped = true;
                    }
                    return;
                }
                if (this.cValueRangeMaximum < this.FRawValue)
                {
                    // E.g. heart rate 250 with maximum 200 shows ">200".
                    this.FText = string.Format(">{0}", this.cValueRangeMaximum);
                    aIsReadingClamped = true;
                    return;
                }

                // Did not clamp
            }
        }


        /// <summary>
        /// Override to get reading string for display.  ResetReadingText already does
        /// clamp checking, but this allows the display to update without setting the reading value.
        /// </summary>
        /// <returns></returns>
        internal virtual string GetNormalReadingText()
        {
            return this.FRawValue.ToString();
        }


        /// <summary>
        /// Determines what text should be displayed.  The New Text sytem
        /// can use the original output for this function.
        /// </summary>
        public void ResetReadingText()
        {
            // The marker values are checked before clamping, so they never show up as "<min".
            if (smiReading.cValueNotAvailable == this.FRawValue)
            {
                this.FText = smiReading.sTextValueNotAvailable;
                return;
            }
            if (smiReading.cValueUndefined == this.FRawValue)
            {
                this.FText = smiReading.sTextValueUndefined;
                return;
            }

            // When clamped, CheckForReadingClamp has already written FText, so the normal text
            // must not overwrite it.
            bool IsClamped; this.CheckForReadingClamp(out IsClamped); if (IsClamped) return;

            this.FText = this.GetNormalReadingText();
        }


        /// <summary>
        /// Get and set accessor for the value of this reading object.  Calling Set will also
        /// determine the text that should be displayed depending on the clamping status and
        /// the reading value.
        /// </summary>
        public int Value
        {
            get { return FRawValue; }
            set
            {
                this.FRawValue = value;

                // The marker values also clear the out-of-range and alarm flags, so a cleared
                // reading never keeps a stale alarm.
                if (smiReading.cValueNotAvailable == this.FRawValue)
                {
                    this.FIsOutOfRange = false;
                    this.FIsAlarmed = false;
                    this.FText = smiReading.sTextValueNotAvailable;
                    return;
                }
                if (smiReading.cValueUndefined == this.FRawValue)
                {
                    this.FIsOutOfRange = false;
                    this.FIsAlarmed = false;
                    this.FText = smiReading.sTextValueUndefined;
                    return;
                }

                bool IsClamped; this.CheckForReadingClamp(out IsClamped);
                if (IsClamped)
                {
                    // IsAlarmed is left as it was here; only the marker values reset it.
                    this.FIsOutOfRange = true;
                    return;
                }

                this.FIsOutOfRange = false;
                this.FText = this.GetNormalReadingText();
            }
        }


        /// <summary>
        /// Get accessor that returns either the clamped value or the current reading value
        /// depending on the clamping setting.
        /// </summary>
        public int ClampedValue
        {
            get
            {
                if (!this.FIsClampReading) return this.FRawValue;
                // Zero and negative markers are returned unchanged, not raised to the minimum.
                if (0 >= this.FRawValue) return this.FRawValue;

                if (this.FRawValue < this.cValueRangeMinimum)
                {
                    return (this.cValueRangeMinimum);
                }
                if (this.cValueRangeMaximum < this.FRawValue)
                {
                    return (this.cValueRangeMaximum);
                }
                return this.FRawValue;
            }
        }


        /// <summary>
        /// Get method for the display text that represents this value.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.FText;
        }


        /// <summary>
        /// Get method that returns the length of the string that represents the reading.
        /// </summary>
        /// <returns></returns>
        public int TextLength()
        {
            return this.FText.Length;
        }
    }


    /// <summary>
    /// The double product object is a reading consiting of two other numbers that has a
    /// column heading in an AimCate Report.
    /// </summary>
    public class smiReadingDoubleProduct : smiReadingValue
    {
        /// <summary>
        /// The range is set to the full int span, but clamping stays off because the base default
        /// constructor was used.
        /// </summary>
        public smiReadingDoubleProduct()
        {
            cValueRangeMinimum = Int32.MinValue;
            cValueRangeMaximum = Int32.MaxValue;
            this.Clear();
        }

        private int FSystolic = -1;
        private int FHeartRate = -1;


        public void Clear()
        {
            this.FText = string.Empty;
            this.FSystolic = -1;
            this.FHeartRate = -1;
        }

        /// <summary>
        /// Accessor to format the two underlying values.
        /// </summary>
        /// <param name="aSystolic"></param>
        /// <param name="aHeartRate"></param>
        public void SetValues(int aSystolic, int aHeartRate)
        {
            this.FSystolic = aSystolic;
            this.FHeartRate = aHeartRate;
            // The text is only formatted when both inputs are positive; otherwise the previous
            // text, empty after Clear, is kept.
            if (0 < this.FSystolic && 0 < this.FHeartRate)
                this.FText = this.GetNormalReadingText();
        }

        internal override string GetNormalReadingText()
        {
            int parts;

            if (smiPressureSupport.IsPressureMmHg)
            {
                // Systolic times heart rate, shown in thousands with one decimal. E.g. 120 * 70 =
                // 8400, plus 50 gives 8450, divided by 100 gives 84, shown as "8.4".
                int mult = this.FSystolic * this.FHeartRate;
                mult += 50;
                parts = mult / 100;
            }
            else
            {
                int sys = smiPressureSupport.ConvertMmHgToKPaX10(this.FSystolic);
                int mult = sys * FHeartRate;
                parts = mult / 100;
            }

            // parts holds tenths: 84 splits into 84 / 10 = 8 and 84 % 10 = 4.
            return(string.Format("{0}.{1}", parts / 10, parts % 10));
        }
    }


    /// <summary>
    /// Container for reading values that represent pressures like those in the
    /// OSCCURRENT and FORGET_VIOLATION messages.
    /// </summary>
    public class smiReadingValuePressure : smiReadingValue
    {
        public smiReadingValuePressure()
        {
        }

        public smiReadingValuePressure(int aMinimum, int aMaximum) : base(aMinimum, aMaximum) { }



        /// <summary>
        /// Same rules as the base class, but the limits are formatted in the current pressure
        /// units, since the limits are stored in the processing units.
        /// </summary>
        internal override void CheckForReadingClamp(out bool aIsReadingClamped)
        {
            aIsReadingClamped = false;

            if (this.FIsClampReading)
            {
                if (this.FRawValue < this.cValueRangeMinimum)
                {
                    if (this.FRawValue != 0)
                    {
                        this.FText = string.Format("<{0}", smiPressureSupport.PressureValueToString(this.cValueRangeMinimum));
                        aIsReadingClamped = true;
                    }
                    return;
                }
                if (this.cValueRangeMaximum < this.FRawValue)
                {
                    this.FText = string.Format(">{0}", smiPressureSupport.PressureValueToString(this.cValueRangeMaximum));
                    aIsReadingClamped = true;
                    return;
                }
            }
        }


        internal override string GetNormalReadingText()
        {
            // Display text depends on the current unit setting; RawValue stays unconverted.
            return (smiPressureSupport.PressureValueToString(this.FRawValue));
        }
    }
}
