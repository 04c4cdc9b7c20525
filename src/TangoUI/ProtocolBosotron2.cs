/*
 * Links stress-test settings to protocol handlers and implements the Bosotron 2 handler.
 * tmdStressProtocols turns the texts offered in setting lists back into StressProtocol and
 * EcgTrigger values, maps each StressSystem to a protocol and trigger pair, and creates the
 * handler for a protocol, reusing the current handler when its type already matches.
 * tmdProtocolBosotron2 keeps the latest reading as a ready-made ASCII reply in FCurrentBp.
 * SetNewBp rebuilds and sends that reply. Single-character commands received in ProcessCharacters
 * either resend it, clear the readings and return a version line, or ask the main form to start a
 * measurement.
 */
using System;
using System.Text;

using ElsaFen.BpControl;

namespace TangoUI
{
    static class tmdStressProtocols
    {
        /// <summary>
        /// The comparison is an exact, case-sensitive string match against the same texts
        /// AddEcgTriggerSelections offers; any other text, including null, gives EcgTrigger.None.
        /// </summary>
        public static EcgTrigger GetEcgTrigger(string aTriggerName)
        {
            if(tmdCommonText.EcgSignalAnalog == aTriggerName) return EcgTrigger.Analog;
            if(tmdCommonText.EcgSignalDigitalFalling == aTriggerName) return EcgTrigger.DigitalFalling;
            if(tmdCommonText.EcgSignalDigitalRising == aTriggerName) return EcgTrigger.DigitalRising;
            if(tmdCommonText.EcgSignalInternal == aTriggerName) return EcgTrigger.Internal;
            return EcgTrigger.None;
        }

        /// <summary>
        /// The four choices are the texts GetEcgTrigger recognises, so a choice read back from the
        /// list maps to its trigger; None and SerialSync have no choice here.
        /// </summary>
        public static void AddEcgTriggerSelections(tmdSettingList aThisSetting)
        {
            aThisSetting.AddChoice(tmdCommonText.EcgSignalAnalog);
            aThisSetting.AddChoice(tmdCommonText.EcgSignalDigitalFalling);
            aThisSetting.AddChoice(tmdCommonText.EcgSignalDigitalRising);
            aThisSetting.AddChoice(tmdCommonText.EcgSignalInternal);
        }

        /// <summary>
        /// Each of these texts is both the choice shown by AddStressProtocolSelections and the key
        /// GetStressProtocol matches, so changing one value changes both the list and the lookup.
        /// </summary>
        public static string Biosound = "Biosound";
        public static string Bosch = "Bosch";
        public static string Bosostron = "Bosostron";
        public static string Cambridge = "Cambridge";
        public static string Ergoline = "Ergoline";
        public static string FukudaDenshi = "Fukuda Denshi";
        public static string Marquette = "Marquette";
        public static string NihonKohden = "Nihon Kohden";
        public static string Solberel = "Solberel";
        public static string Reynolds = "Reynolds";
        public static string Stresslink = "Stresslink";
        public static string ElsaFen = "ElsaFen";
        public static string Standard = "Standard";

        // Textual representation of the Stress Protocol.
        public static StressProtocol GetStressProtocol(string aStressProtocol)
        {
            // The checks are exact and case-sensitive, e.g. "Bosch" gives StressProtocol.Bosch but
            // "bosch" gives StressProtocol.None.
            if(Biosound == aStressProtocol) return StressProtocol.Biosound;
            if(Bosch == aStressProtocol) return StressProtocol.Bosch;
            if(Bosostron == aStressProtocol) return StressProtocol.Bosostron;
            if(Cambridge == aStressProtocol) return StressProtocol.Cambridge;
            if(Ergoline == aStressProtocol) return StressProtocol.Ergoline;
            if(FukudaDenshi == aStressProtocol) return StressProtocol.FukudaDenshi;
            if(Marquette == aStressProtocol) return StressProtocol.Marquette;
            if(NihonKohden == aStressProtocol) return StressProtocol.NihonKohden;
            if(Solberel == aStressProtocol) return StressProtocol.Solberel;
            if(Reynolds == aStressProtocol) return StressProtocol.Reynolds;
            if(Stresslink == aStressProtocol) return StressProtocol.Stresslink;
            if(ElsaFen == aStressProtocol) return StressProtocol.ElsaFen;
            if(Standard == aStressProtocol) return StressProtocol.Standard;
            return StressProtocol.None;
        }

        /// <summary>
        /// These are the thirteen texts GetStressProtocol matches, added in the same order it
        /// checks them.
        /// </summary>
        public static void AddStressProtocolSelections(tmdSettingList aThisSetting)
        {
            aThisSetting.AddChoice(Biosound);
            aThisSetting.AddChoice(Bosch);
            aThisSetting.AddChoice(Bosostron);
            aThisSetting.AddChoice(Cambridge);
            aThisSetting.AddChoice(Ergoline);
            aThisSetting.AddChoice(FukudaDenshi);
            aThisSetting.AddChoice(Marquette);
            aThisSetting.AddChoice(NihonKohden);
            aThisSetting.AddChoice(Solberel);
            aThisSetting.AddChoice(Reynolds);
            aThisSetting.AddChoice(Stresslink);
            aThisSetting.AddChoice(ElsaFen);
            aThisSetting.AddChoice(Standard);
        }

        // Map a Stress System to a StressProtocol an EcgTrigger:
        public static void GetStressProtocolFromStressSystem(StressSystem aStressSystem, out StressProtocol aStressProtocol, out EcgTrigger aEcgTrigger)
        {
            // Both out parameters are set before the switch, so every path leaves them assigned.
            aStressProtocol  = StressProtocol.None;
            aEcgTrigger      = EcgTrigger.None;

            switch(aStressSystem)  
            {
                // Each case sets a protocol and trigger pair, e.g. CardioSys gives ElsaFen with an
                // Internal trigger and Medset gives Bosostron with an Internal trigger.
                case StressSystem.AmedtecEcgPro:   aStressProtocol = StressProtocol.Marquette;    aEcgTrigger = EcgTrigger.DigitalFalling; break;
                case StressSystem.AT10_60:         aStressProtocol = StressProtocol.Bosch;        aEcgTrigger = EcgTrigger.DigitalFalling; break;
                case StressSystem.CardioCard:      aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.CardioDirect:    aStressProtocol = StressProtocol.Reynolds;     aEcgTrigger = EcgTrigger.DigitalFalling; break;
                case StressSystem.CardioPerfect:   aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.CardioSys:       aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.Internal;       break;
                case StressSystem.Case12_15_16:    aStressProtocol = StressProtocol.Marquette;    aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Case8000:        aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Centra:          aStressProtocol = StressProtocol.Marquette;    aEcgTrigger = EcgTrigger.DigitalRising;  break;
                // Both Cambridge systems map to CambridgeHeart, not to the Cambridge value that
                // the "Cambridge" text selects; CreateStressSystemHandler gives both values the
                // same handler type.
                case StressSystem.CH2000:          aStressProtocol = StressProtocol.CambridgeHeart;    aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.CS200:           aStressProtocol = StressProtocol.Bosch;        aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Custom:          aStressProtocol = StressProtocol.None;         aEcgTrigger = EcgTrigger.None;           break;
                case StressSystem.Ecg1550_1560:    aStressProtocol = StressProtocol.NihonKohden;  aEcgTrigger = EcgTrigger.Analog;         break;
                // SerialSync is set only here, for the three FukudaDenshi systems; GetEcgTrigger
                // never returns it.
                case StressSystem.Fcp7541_7542:    aStressProtocol = StressProtocol.FukudaDenshi; aEcgTrigger = EcgTrigger.SerialSync;     break;
                case StressSystem.Formula:         aStressProtocol = StressProtocol.Biosound;     aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.GECardioSoft:    aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.GECase:          aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.HearTwaveII:     aStressProtocol = StressProtocol.CambridgeHeart;    aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.IQmarkEzStress:  aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Mac5000:         aStressProtocol = StressProtocol.Ergoline;     aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.MacVuStress:     aStressProtocol = StressProtocol.Marquette;    aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Max1:            aStressProtocol = StressProtocol.Marquette;    aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.MedilogStress:   aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Medset:          aStressProtocol = StressProtocol.Bosostron;    aEcgTrigger = EcgTrigger.Internal;       break;
                case StressSystem.ML3600:          aStressProtocol = StressProtocol.FukudaDenshi; aEcgTrigger = EcgTrigger.SerialSync;     break;
                case StressSystem.ML9000:          aStressProtocol = StressProtocol.FukudaDenshi; aEcgTrigger = EcgTrigger.SerialSync;     break;
                case StressSystem.Norav:           aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Q3000_4000:      aStressProtocol = StressProtocol.Solberel;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Q4500_5000:      aStressProtocol = StressProtocol.Solberel;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.QrsCard:         aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.QStress:         aStressProtocol = StressProtocol.Solberel;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Quest:           aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.Sts2100:         aStressProtocol = StressProtocol.NihonKohden;  aEcgTrigger = EcgTrigger.Analog;         break;
                case StressSystem.StressVue:       aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;
                case StressSystem.XScribe:         aStressProtocol = StressProtocol.ElsaFen;      aEcgTrigger = EcgTrigger.DigitalRising;  break;

            // None and any StressSystem value without a case get None for both outputs, the same
            // as Custom.
            case StressSystem.None: 
                default:
                aStressProtocol = StressProtocol.None;
                aEcgTrigger     = EcgTrigger.None;
                break;
            }
        }

        // Given a stress protocol and the existing handler, return the new handler:
        // If the current handler matches the requested one, return it as is.
        public static tmdProtocolBase CreateStressSystemHandler(StressProtocol aNewProtocol, tmdProtocolBase aOldProtocol)
        {
            // This stays null for StressProtocol.None or any value without a case, and that leads
            // to a null handler below.
            Type tSystemType = null;
            switch(aNewProtocol)
            {
                case StressProtocol.Biosound:      tSystemType = typeof(tmdProtocolBiosound); break;
                case StressProtocol.Bosch:         tSystemType = typeof(tmdProtocolBosch); break;
                case StressProtocol.Bosostron:     tSystemType = typeof(tmdProtocolBosotron2); break;
                // Cambridge, CambridgeHeart, Marquette and Reynolds all use tmdProtocolMarquette,
                // so switching among them keeps the existing handler object.
                case StressProtocol.Cambridge:     tSystemType = typeof(tmdProtocolMarquette); break;     
                case StressProtocol.CambridgeHeart: tSystemType = typeof(tmdProtocolMarquette); break;
                case StressProtocol.Ergoline:      tSystemType = typeof(tmdProtocolErgoline); break;    
                case StressProtocol.FukudaDenshi:  tSystemType = typeof(tmdProtocolFukuda); break;   
                case StressProtocol.Marquette:     tSystemType = typeof(tmdProtocolMarquette); break;
                case StressProtocol.NihonKohden:   tSystemType = typeof(tmdProtocolBelrilix); break;
                case StressProtocol.Solberel:       tSystemType = typeof(tmdProtocolSolberel); break;
                case StressProtocol.Reynolds:      tSystemType = typeof(tmdProtocolMarquette); break;
                case StressProtocol.Stresslink:    tSystemType = typeof(tmdProtocolStresslink); break;
                // ElsaFen and Standard share one handler type.
                case StressProtocol.ElsaFen:
                case StressProtocol.Standard:      tSystemType = typeof(tmdProtocolElsaFen); break;
                case StressProtocol.None:
                break;
            }

            // A handler of the requested type is kept, e.g. switching from ElsaFen to Standard
            // returns the current tmdProtocolElsaFen object unchanged. When the requested type is
            // null and a handler exists, the check fails and null is returned below.
            if(null != aOldProtocol && tSystemType == aOldProtocol.GetType()) return aOldProtocol;
            // A Fukuda handler that is being replaced has FOnEcgTriggerDetect cleared, so the
            // discarded object no longer holds that delegate.
            if(null != aOldProtocol && aOldProtocol is tmdProtocolFukuda) ((tmdProtocolFukuda)aOldProtocol).FOnEcgTriggerDetect = null;

            // No protocol requested: no handler.
            if(null == tSystemType) return null;
            
            // Create the new StressProtocol:
            return (tmdProtocolBase)Activator.CreateInstance(tSystemType);
        }
    };
}
 
namespace TangoUI
{
    /// <summary>
    /// A Bosotron 2 handler that answers one-letter commands and reports readings as fixed-layout
    /// ASCII lines.
    /// </summary>
    class tmdProtocolBosotron2 : tmdProtocolBase
    {
        /// <summary>
        /// Holds the reading reply, so the constructor fills it with a blank reading and the
        /// version with the version line.
        /// </summary>
        private byte[] FCurrentBp;
        /// <summary>
        /// The reply sent after an 'I' command; it is set once in the constructor.
        /// </summary>
        private byte[] FProtocolVersion;
        private byte[] FBosotron2Format =
        {
                (byte)'%', (byte)'0', (byte)'2', (byte)'u', (byte)',',
                (byte)'%', (byte)'0', (byte)'3', (byte)'u', (byte)',',
                (byte)'%', (byte)'0', (byte)'3',(byte)'u',  (byte)',',
                (byte)'%', (byte)'0', (byte)'3',(byte)'u',  (byte)'\r',
        };
        public tmdProtocolBosotron2() :
            base()
        {
            // A placeholder reply that 'M' sends until ClearCurrentBpReading or SetNewBp replaces
            // it.
            FCurrentBp = System.Text.Encoding.ASCII.GetBytes( "Nr.00, SYST:     mmHg , DIAST:     mmHg ,PULS:   6/min\r\n" );

            FProtocolVersion = System.Text.Encoding.ASCII.GetBytes( "bosotron 2 Vers. 07\r\n" );

        }

        /// <summary>
        /// A call with more characters than this is ignored entirely, after the base class has seen
        /// it.
        /// </summary>
        readonly int cMaxAllowableCharactersToProcess = 5;

        public override void ProcessCharacters(UInt32 aCount, byte[] aNewCharacters)
        {	// "aCount" is number of characters in buffer to process.  Can process partial buffer (length of valid data is "aCount")
            // The base class processes every chunk, including those the checks below reject.
            base.ProcessCharacters(aCount, aNewCharacters);

            // Commands act only on the BP screen and outside stat mode.
            if(!IsBpScreen())      return;
            if(IsStatMode())       return;
            if(aCount > cMaxAllowableCharactersToProcess) return;

            // Bytes are handled in order, and unknown bytes are skipped. For example, "IM" first
            // clears the readings and sends the version, then sends the reply rebuilt from an
            // empty reading.
            for(int tIndex = 0; tIndex < aCount; tIndex++)
            {
                switch(aNewCharacters[tIndex])
                {
                    case (byte)'I': 
                        // The main form clears its readings before the stored reply is reset, so a
                        // later 'M' does not resend an old value.
                        Program.FMainForm.StressSystemClearReadings(true, true, false);
                        ClearCurrentBpReading();
                        SendToWorld(0, (uint)FProtocolVersion.Length, FProtocolVersion);
                        break;
                    case (byte)'M': 
                        // Resends the stored reply without starting a new measurement.
                        SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
                        break;
                    // Only starts the measurement; its result comes back later through SetNewBp.
                    case (byte)'S': Program.FMainForm.StressSystemStartBp();		                            break;
                }
            }
        }

       
        // Bosotron2 QualityCode: always reported as 0 (no error).
        private int GetBosotron2QualityCode(smiBpReading aBp)
        {
            return 0;
        }

        /// <summary>
        /// Builds the reply line, stores it in FCurrentBp and returns its length in bytes.
        /// </summary>
        private int StoreBpReading(smiBpReading aBp)
        {	// maximum string is "Nr.00, SYST: 100 mmHg , DIAST: 100 mmHg ,PULS: 100/min"
            string tString;

            // Only two digits fit the Nr. field, so the number wraps, e.g. reading 123 is sent as
            // 23.
            uint tReadingNumber = (uint)(aBp.ReadingNumber % 100u);
            // A reading that fails IsGoodBp keeps its number but sends zeros for all three values,
            // so the line keeps the same layout.
            if (IsGoodBp(aBp))
            {
                // d3 pads to at least three digits, e.g. reading 7 at 120/80 and a pulse of 72
                // gives "Nr.07, SYST: 120 mmHg , DIAST: 080 mmHg ,PULS: 072/min".
                tString = String.Format("Nr.{0:d2}, SYST: {1:d3} mmHg , DIAST: {2:d3} mmHg ,PULS: {3:d3}/min\r\n", 
                                                    (int)tReadingNumber, 
                                                    (int)aBp.SystolicReading.RawValue,
                                                    (int)aBp.DiastolicReading.RawValue,
                                                    (int)aBp.HeartRateReading.RawValue);
            }
            else
            {
                tString = String.Format("Nr.{0:d2}, SYST: {1:d3} mmHg , DIAST: {2:d3} mmHg ,PULS: {3:d3}/min\r\n", 
                                                (int)tReadingNumber, 
                                                0, 0, 0);
            }

            // This replaces the reply that later 'M' commands send.
            FCurrentBp = System.Text.Encoding.ASCII.GetBytes( tString );
            return FCurrentBp.Length;	// Return the size the string.
        }

        // Public stuff:
        //
        // abstract base class override
        //
        public override int ClearCurrentBpReading()
        {	
            // Storing an empty reading resets the reply, and the method returns the new reply's
            // length.
            smiBpReading tEmpty = new smiBpReading();
            return StoreBpReading(tEmpty);
        }

        // tStress tester virtual override
        public override void SetNewBp(smiBpReading aBp, bool aIsFromAbort)
        {
            // aIsFromAbort set to `true' if sending the last reading at completion of a BP session.
            StoreBpReading(aBp);
            // Every new reading is sent at once, whatever aIsFromAbort is; it is the same line a
            // later 'M' would return.
            SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
        }
    }
}
