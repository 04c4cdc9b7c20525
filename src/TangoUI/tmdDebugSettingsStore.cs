/*
 * Stores two diagnostic bytes, map defaulting to 0 and SpO2 to 1, with get and set methods that
 * TangoMdDebugSettings wraps through delegates. The fields are public too, so they can be changed
 * without those methods.
 */
namespace TangoUI
{
    public class tmdDebugSettingsStore
    {
        #region Data Members

        public byte FDiagnosticSettingMap = 0;
        public byte FDiagnosticSettingSpO2 = 1;

        #endregion

        #region Public Interface

        public void SetDiagnosticSettingMap(byte aValue)
        {
            FDiagnosticSettingMap = aValue;
        }

        public byte GetDiagnosticSettingMap()
        {
            return FDiagnosticSettingMap;
        }

        public void SetDiagnosticSettingSpO2(byte aValue)
        {
            FDiagnosticSettingSpO2 = aValue;
        }

        public byte GetDiagnosticSettingSpO2()
        {
            return FDiagnosticSettingSpO2;
        }

        #endregion
    }
}
