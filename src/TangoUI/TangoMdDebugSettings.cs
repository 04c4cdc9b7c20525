/*
 * Exposes the map and SpO2 diagnostic bytes of a tmdDebugSettingsStore as tmdSettingBoolValue
 * objects.
 */
namespace TangoUI
{
    class TangoMdDebugSettings
    {
        #region Members

        public tmdSettingBoolValue FIsMapAllowed;
        public tmdSettingBoolValue FIsSpO2Allowed;

        #endregion

        #region Constructor

        /// <summary>
        /// Each value gets the store's matching setter and getter as delegates bound to aSettings,
        /// so reads and writes go to the store passed in.
        /// </summary>
        public TangoMdDebugSettings(tmdDebugSettingsStore aSettings)
        {
            FIsMapAllowed = new tmdSettingBoolValue(
                new SetSettingStoreIndexDelegate(aSettings.SetDiagnosticSettingMap),
                new GetSettingStoreIndexDelegate(aSettings.GetDiagnosticSettingMap));
            FIsSpO2Allowed = new tmdSettingBoolValue(
                new SetSettingStoreIndexDelegate(aSettings.SetDiagnosticSettingSpO2),
                new GetSettingStoreIndexDelegate(aSettings.GetDiagnosticSettingSpO2));
        }
        #endregion

    }

}
