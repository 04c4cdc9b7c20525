using System;
using System.Collections.Generic;
using System.Linq;

using ElsaFen;
using ElsaFen.BpControl;
 

namespace TangoUI
{
    /// <summary>
    /// One class that stores a single session readings BP history on for each user that exists on the unit.
    /// </summary>
    class BpHistory
    {
        List<smiBpReading> FReadings = new List<smiBpReading>();

        public BpHistory()
        {
        }

        private void Clear()
        {
            this.FReadings.Clear();
        }
    }

    /// <summary>
    /// One class that stores a single session readings BP history on for each user that exists on the unit.
    /// </summary>
    public class RawBpHistory
    {
        List<smiBpReading> FReadings = new List<smiBpReading>();

        public RawBpHistory()
        {
        }

        private void Clear()
        {
            this.FReadings.Clear();
        }
    }

    /// <summary>
    /// Base for a menu setting whose value is a choice index, read and written through the two
    /// callbacks.
    /// </summary>
    public abstract class tmdSetting
    {
        public SetSettingStoreIndexDelegate SetPersistentValue = null;
        public GetSettingStoreIndexDelegate GetPersistentValue = null;

        public abstract string CurrentValueText{get;}

        public abstract int ChoiceCount { get; }
        public abstract string Choices(int aIndex);

        public bool IsChanged
        {
            get
            {
                return FIsChanged;
            }

            set
            {
                FIsChanged = value;
            }
        }

        /// <summary>
        /// Defaults to yes, but test will prove this.
        /// </summary>
        private bool FIsChanged = true;

        public tmdSetting(SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPerisitentIndex)
        {
            this.SetPersistentValue = aSetPersistentIndex;
            this.GetPersistentValue = aGetPerisitentIndex;
        }

        /// <summary>
        /// A stored index at or past ChoiceCount reads back as the last choice; with ChoiceCount 0
        /// the Byte cast wraps to 255.
        /// </summary>
        public virtual Byte CurrentIndex
        {
            get
            {
                if (this.GetPersistentValue == null)
                {
                    throw new System.SystemException(String.Format("No get method defined for {0}", this.ToString()));
                }

                Byte FKey = this.GetPersistentValue();

                if (FKey >= this.ChoiceCount)
                {
                    return (Byte)(ChoiceCount - 1);
                }

                return FKey;
            }
            set
            {
                if (this.SetPersistentValue == null)
                {
                    throw new System.SystemException(String.Format("No set method defined {0}", this.ToString()));
                }

                // A write counts as a change only when it differs from the stored value, or when
                // there is no getter to compare with; an equal write never clears the flag.
                if (this.GetPersistentValue != null)
                {
                    if (value != this.GetPersistentValue())
                    {
                        this.FIsChanged = true;
                    }
                }
                else
                {
                    this.FIsChanged = true;
                }

                // Stores the raw value with no range check; only the getter clamps.
                SetPersistentValue(value);
            }
        }
    }
    
    /// <summary>
    /// Special handling case for settings where  the value is an integer, which can be stepped in or out.
    /// 
    /// For example, the unit lockout feature is able to step in 10 minutes at a time, and it can go up to 255 minutes.
    /// Similarly, we can limit the volume to step in 10 steps, with 0 being no sound through a speaker.
    /// </summary>
    class tmdSettingIntValue : tmdSetting
    {
        Byte FMaxCount;
        int FOffset;
        protected internal string FDefaultText = tmdCommonText.SettingDefault;
        protected internal bool FIsAllowedDefault = true;
        int FMultiplier = 1;

        public tmdSettingIntValue(Byte aMaxCount, bool aIsAllowAuto, int aMultiplier, int aOffset, SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPersistentIndex)
            : base(aSetPersistentIndex, aGetPersistentIndex)
        {
            this.FMaxCount = aMaxCount;
            this.FIsAllowedDefault = aIsAllowAuto;
            this.FMultiplier = aMultiplier;
            this.FOffset = aOffset;
        }

        public override string CurrentValueText
        {
            get
            {
                return Choices(CurrentIndex);
            }
        }

        /// <summary>
        /// Integer division rounds toward zero, so 35 with multiplier 10 gives index 3, and a value
        /// below the offset can give a negative index.
        /// </summary>
        public int IndexForValue( int aValue )
        {
            // With default allowed, value 0 always means index 0, the default entry, whatever the
            // offset.
            if(FIsAllowedDefault && aValue == 0)
            {
                return 0;
            }
            
            int aIndex=0;
            
            // Multiplier 0 makes every value map to index 0, which avoids dividing by zero.
            if(FMultiplier!=0){
                aIndex = (int)((int)(aValue - FOffset) / FMultiplier);
            }
            return aIndex;
        }

        protected internal int ValueForIndex(int aIndex)
        {
            return ((int)aIndex * FMultiplier) + FOffset;
        }

        public int CurrentIntValue
        {
            get
            {
                // Index 0 with default allowed reports 0, not offset, to match IndexForValue.
                if (this.CurrentIndex == 0 && FIsAllowedDefault)
                {
                    return 0;
                }

                return this.ValueForIndex(this.CurrentIndex);
            }
        }

        public override int ChoiceCount
        {
            get
            {
                return this.FMaxCount;
            }
        }

        public override string Choices(int aIndex)
        {
            if (aIndex == 0 && FIsAllowedDefault)
            {
                return FDefaultText;
            }

            return ValueForIndex(aIndex).ToString();
        }

        public String DefaultText
        {
            get { return FDefaultText; }
            set { FDefaultText = value; }
        }
    }

    /// <summary>
    /// Derivation of tmdSettingIntValue that overrides the string mapping to form a floating decimal point value from an integer.
    /// </summary>
    class tmdSettingIntPressureValue : tmdSettingIntValue
    {
        public tmdSettingIntPressureValue(Byte aMaxCount, bool aIsAllowAuto, int aMultiplier, int aOffset, SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPersistentIndex)
            : base(aMaxCount, aIsAllowAuto, aMultiplier, aOffset, aSetPersistentIndex, aGetPersistentIndex)
        {
        }

        public override string Choices(int aIndex)
        {
            if (aIndex == 0 && FIsAllowedDefault)
            {
                return FDefaultText;
            }

            return smiPressureSupport.PressureValueToString( this.ValueForIndex(aIndex) );
        }
    }


    /// <summary>
    /// Allows a settings to become boolean in nature: sometimes true/false is the right answer, so we have a special class for this.
    /// </summary>
    public class tmdSettingBoolValue : tmdSetting
    {
        List<String> FChoices = new List<string>();

        public tmdSettingBoolValue(SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPerisitentIndex)
            : base(aSetPersistentIndex, aGetPerisitentIndex)
        {
        }

        public override string CurrentValueText
        {
            get
            {
                return Choices(CurrentIndex);
            }
        }

        public override int ChoiceCount
        {
            get
            {
                // True or False for results.
                return 2;
            }
        }

        /// <summary>
        /// Any nonzero stored index reads as true, though the getter clamps to 1 anyway.
        /// </summary>
        public bool GetCurrentBooleanValue()
        {
            return (CurrentIndex != 0);
        }

        public void SetCurrentBooleanValue(bool aValue)
        {
            if (aValue == true)
            {
                this.CurrentIndex = 1;
            }
            else
            {
                this.CurrentIndex = 0;
            }
        }


        /// <summary>
        /// Every index other than 0 gives the true text.
        /// </summary>
        public override string Choices(int aIndex)
        {
            if (aIndex == 0)
            {
                return tmdCommonText.False;
            }
            
            return tmdCommonText.True;
        }
    }

    
    /// <summary>
    /// Most settings in the tango occur in a discrete state, like the list of colors.  THIS version defines
    /// a simple list that is numbers.
    /// </summary>
    public class tmdSettingIntList : tmdSetting
    {
        private int FChoiceCountLimit = 0;
        protected bool FIsAllowedDefault = false;
        protected string FDefaultText = tmdCommonText.SettingDefault;
        protected List<int> FChoices = new List<int>();

        public tmdSettingIntList(SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPerisitentIndex)
            : base(aSetPersistentIndex, aGetPerisitentIndex)
        {
        }

        public tmdSettingIntList(SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPerisitentIndex, bool aIsAllowDefault)
            : this(aSetPersistentIndex, aGetPerisitentIndex)
        {
            this.FIsAllowedDefault = aIsAllowDefault;

            // In the case the auto mode is allowed, it will be the default.
            if (this.FIsAllowedDefault == true)
            {
                // Put in first so the default takes index 0, the slot that reads as default text.
                this.AddChoice(0);    // Default entry.
            }
        }

        public void LimitChoiceCount(int aValue)
        {
            this.FChoiceCountLimit = aValue;
        }

        public override int ChoiceCount
        {
            get
            {
                // A limit of 0 means no limit; a limit above the list size is ignored, so the
                // count never passes the list.
                if (this.FChoiceCountLimit == 0 || this.FChoices.Count < this.FChoiceCountLimit)
                {
                    return this.FChoices.Count;
                }
                return this.FChoiceCountLimit;
            }
        }

        public override string Choices(int aIndex)
        {
            // Looks up the list directly, so an index past the list throws and LimitChoiceCount
            // does not guard it.
            int lValue = this.FChoices[(int)aIndex];
                
            // A 0 value shows the default text only when default is allowed; else it shows "0".
            if (lValue == 0 && FIsAllowedDefault)
            {
                return FDefaultText;
            }

            return lValue.ToString();
        }

        /// <summary>
        /// Searches only the first ChoiceCount entries, so values past the limit give -1; with
        /// duplicates the first wins.
        /// </summary>
        public int IndexForValue(int aValue)
        {
            for (int i = 0; i < ChoiceCount; i++)
            {
                if (aValue == this.FChoices[i])
                {
                    return i;
                }
            }
            return -1;
        }

        public int CurrentIntValue
        {
            get
            {
                // Uses the clamped CurrentIndex, yet an empty list still throws here.
                return this.FChoices[this.CurrentIndex];
            }
        }
        
        public override string CurrentValueText
        {
            get
            {
                return Choices(CurrentIndex);
            }
        }

        /// <summary>
        /// This method is slightly confusing because it defines a list of configurable choices, based upon the 
        /// AddChoice method. 
        /// </summary>
        /// <param name="aValue"></param>
        public void AddChoice(int aValue)
        {
            this.FChoices.Add(aValue);
        }

        public String DefaultText
        {
            get { return FDefaultText; }
            set { FDefaultText = value; }
        }
    }

    /// <summary>
    /// Derivations of the setting int list that format the int value as time.
    /// </summary>
    public class tmdSettingIntMinuteList : tmdSettingIntList
    {
        public tmdSettingIntMinuteList(SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPerisitentIndex)
            : base(aSetPersistentIndex, aGetPerisitentIndex)
        {
        }

        public tmdSettingIntMinuteList(SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPerisitentIndex, bool aIsAllowDefault)
            : this(aSetPersistentIndex, aGetPerisitentIndex)
        {
            this.FIsAllowedDefault = aIsAllowDefault;

            // In the case the auto mode is allowed, it will be the default.
            if (aIsAllowDefault == true)
            {
                this.AddChoice(0);    // Default entry.
            }
        }

        public override string Choices(int aIndex)
        {
            // Minutes show as hours and minutes: 90 gives " 1:30", and the hour is padded to two
            // characters.
            int lValue = this.FChoices[(int)aIndex];

            if (lValue == 0 && FIsAllowedDefault)
            {
                return FDefaultText;
            }

            int lHour = lValue / 60;
            int lMinute = lValue % 60;
            return String.Format("{0,2}:{1:00}", lHour, lMinute);
        }
    }
}
