namespace TangoUI
{
    /// <summary>
    /// Static production flags shared by the whole program. TangoVariant 'U' adds the safety delay
    /// setting, and IsMapAllowed is read and written by the diagnostics actions.
    /// </summary>
    public class tmdProductionParameters
    {
        static private char sTangoVariant = 'N';
        static private string sCheckSum = string.Empty;
        static private bool sIsSpO2Allowed = false;
        static private bool sIsExcludeSpO2 = false;
        static private bool sIsSpO2OEM = false;
        static private bool sIsMapAllowed = false;
        static private bool sIsMapCalibrated = false;
        static private bool sIsInvasiveAllowed = false;

        static public char TangoVariant
        {
            get
            {
                return sTangoVariant;
            }
            set
            {
                sTangoVariant = value;
            }
        }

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

        static public bool IsSpO2Allowed
        {
            get
            {
                return sIsSpO2Allowed;
            }
            set
            {
                sIsSpO2Allowed = value;
            }
        }

        static public bool IsExcludeSpO2
        {
            get
            {
                return sIsExcludeSpO2;
            }
            set
            {
                sIsExcludeSpO2 = value;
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

        static public bool IsMapAllowed
        {
            get
            {
                return sIsMapAllowed;
            }
            set
            {
                sIsMapAllowed = value;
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
