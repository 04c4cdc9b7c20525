/*
 * Holds an integer value that Next and Previous move by a fixed step, clamped to an inclusive
 * min-max range, shown as text through CurrentSetting.
 */
namespace TangoUI
{
    /// <summary>
    /// A menu items for Contrast, Brightness, Elastance, and Imaging Depth selections.
    /// </summary>
    public class tmdDisplayMenuItemValue : tmdSubMenu
    {
        private int FMax;
        private int FMin;
        private int FStep;
        private int FValue;

        public tmdDisplayMenuItemValue(string aText, int aMin, int aMax, int aStep, int aCurrent)
            : base(aText)
        {
            FMin = aMin;
            FMax = aMax;
            FStep = aStep;
            // Stored as given; only Next and Previous clamp.
            FValue = aCurrent;
        }

        public override string CurrentSetting
        {
            get
            {
                return FValue.ToString();
            }
        }

        public override void Next()
        {
            // Overshoot clamps to FMax: max 10, step 3, value 9 gives 10.
            int lValue = FValue + FStep;
            if (lValue <= FMax) FValue = lValue;
            else FValue = FMax;
        }

        public override void Previous()
        {
            // Likewise clamps below at FMin.
            int lValue = FValue - FStep;
            if (lValue >= FMin) FValue = lValue;
            else FValue = FMin;
        }
    }
}
