/*
 * Holds four byte-sized application settings with plain get and set methods and no range checks.
 * The waveform choice can be set from a bool, stored as 1 or 0, or from a raw byte stored as
 * given. DiagnosticPlaceholder is reachable both as a property and through its own get and set
 * methods, all on the same field.
 */
namespace TangoUI
{
    /// <summary>
    /// This is a class to hold settings that need to stay around after 
    /// the tango application exits
    /// </summary>
    public class tmdCurrentAppSettings
    {
        #region Data Members

        public byte FWaveformDisplay; // true for ecg/false for pleth
        private byte FDiagnosticPlaceholder;
        private byte FKSoundGain;
        private byte FEcgGain;

        #endregion

        #region Public Interface

        /// <summary>
        /// Stores true as 1 and false as 0; GetWaveformDisplay returns the byte, not a bool.
        /// </summary>
        public void SetWaveformDisplay(bool aIsEcg)
        {
            if (aIsEcg)
            {
                FWaveformDisplay = 1;
            }
            else
            {
                FWaveformDisplay = 0;
            }
        }

        /// <summary>
        /// Any byte is accepted, so values other than 0 and 1 pass through unchanged.
        /// </summary>
        public void SetWaveformDisplay(byte aValue)
        {
            FWaveformDisplay = aValue;
        }

        public byte GetWaveformDisplay()
        {
            return FWaveformDisplay;
        }

        public byte DiagnosticPlaceholder
        {
            get { return FDiagnosticPlaceholder; }
            set { FDiagnosticPlaceholder = value; }
        }

        public void SetDiagnosticPlaceholder(byte aValue)
        {
            FDiagnosticPlaceholder = aValue;
        }

        public byte GetDiagnosticPlaceholder()
        {
            return FDiagnosticPlaceholder;
        }

        public void SetKSoundGain(byte aValue)
        {
            FKSoundGain = aValue;
        }

        public byte GetKSoundGain()
        {
            return FKSoundGain;
        }

        public void SetEcgGain(byte aValue)
        {
            FEcgGain = aValue;
        }

        public byte GetEcgGain()
        {
            return FEcgGain;
        }

        #endregion
    }
}
