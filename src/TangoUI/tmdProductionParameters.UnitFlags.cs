/*
 * Adds four production flags to the static production parameter class as plain static get/set
 * properties over private fields, with no validation or storage here.
 */
namespace TangoUI
{
    public static partial class tmdProductionParameters
    {
        /// <summary>
        /// Starts empty, and the three boolean flags start false, until a setter runs.
        /// </summary>
        static private string sCheckSum = string.Empty;
        static private bool sIsSpO2OEM = false;
        static private bool sIsMapCalibrated = false;
        static private bool sIsInvasiveAllowed = false;

        /// <summary>
        /// Returns whatever string was last assigned.
        /// </summary>
        static public string CheckSum
        {
            get
            {
                return sCheckSum;
            }
            set
            {
                sCheckSum = value;
            }
        }

        static public bool IsSpO2OEM
        {
            get
            {
                return sIsSpO2OEM;
            }
            set
            {
                sIsSpO2OEM = value;
            }
        }

        static public bool IsMapCalibrated
        {
            get
            {
                return sIsMapCalibrated;
            }
            set
            {
                sIsMapCalibrated = value;
            }
        }

        static public bool IsInvasiveAllowed
        {
            get
            {
                return sIsInvasiveAllowed;
            }
            set
            {
                sIsInvasiveAllowed = value;
            }
        }
    }
}
