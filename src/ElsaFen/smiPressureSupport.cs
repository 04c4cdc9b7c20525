using System;

namespace ElsaFen
{
    /// <summary>
    /// Pressures are kept in mmHg and shown in the unit chosen under View > Pressure Units.
    /// </summary>
    public static class smiPressureSupport
    {
        private static bool FIsPressureMmHg = true;
        private static string FPressureUnitTextMmHg = "mmHg";
        private static string FPressureUnitTextKPa = "kPa";

        public static bool IsPressureMmHg
        {
            get { return FIsPressureMmHg; }
            set { FIsPressureMmHg = value; }
        }

        public static string PressureUnitTextMmHg
        {
            get { return FPressureUnitTextMmHg; }
            set { FPressureUnitTextMmHg = value; }
        }

        public static string PressureUnitTextKPa
        {
            get { return FPressureUnitTextKPa; }
            set { FPressureUnitTextKPa = value; }
        }

        public static string PressureUnitText
        {
            get { return FIsPressureMmHg ? FPressureUnitTextMmHg : FPressureUnitTextKPa; }
        }

        /// <summary>
        /// kPa in tenths, rounded: 1 mmHg = 0.133322 kPa, so 120 mmHg gives 160 (16.0 kPa).
        /// </summary>
        public static int ConvertMmHgToKPaX10(int aMmHg)
        {
            return (int)Math.Round(aMmHg * 1.33322, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A pressure in the current unit: "120" in mmHg, "16.0" in kPa.
        /// </summary>
        public static string PressureValueToString(int aMmHg)
        {
            if (FIsPressureMmHg)
            {
                return aMmHg.ToString();
            }
            int lKPaX10 = ConvertMmHgToKPaX10(aMmHg);
            return string.Format("{0}.{1}", lKPaX10 / 10, Math.Abs(lKPaX10 % 10));
        }
    }
}
